/*
 * Runs a Syncfusion picker with three columns: an integer part, a separator and a decimal digit.
 * It keeps the decimal column in line with the lowest and highest values of the range supplied
 * through ItemsSource. On the first opening after a source is set, OnOpened records the first and
 * last entries of columns 0 and 2. Later, any selection that moves onto or off the lowest or
 * highest integer makes OnSelectionChanged swap column 2 for a narrower or a full digit list. The
 * decimal column shown at opening is saved and put back on closing unless OK confirmed the choice.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Localization;
using Syncfusion.SfPicker.XForms;
using SelectionChangedEventArgs = Syncfusion.SfPicker.XForms.SelectionChangedEventArgs;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace Galsarel.App.LibPages.Commons.Controls.Pickers
{
    public class SyncFTemperaturePicker : SfPicker
    {
        /// <summary>
        /// Decimal column as it stood at the end of OnOpened, after any bound adjustment; OnClosed
        /// writes it back into ItemsSource[2] unless OK confirmed the selection.
        /// </summary>
        private ObservableCollection<object> _oldDecimalValues;
        private const int SeparatorWidth = 20;
        /// <summary>
        /// Bounds taken as strings from the first and last entries of columns 0 and 2 when the
        /// picker opens with _isFirstTime set; the integer selection is compared with them to
        /// choose which digit list column 2 shows.
        /// </summary>
        private string _firstInteger;
        private string _firstDecimal;
        private string _lastInteger;
        private string _lastDecimal;
        /// <summary>
        /// True until OnOpened has read the bounds. The constructor sets it again, and so does
        /// OnPropertyChanging when a source with more than two columns is about to be replaced, so
        /// each new source has its bounds read on its next opening.
        /// </summary>
        private bool _isFirstTime;
        /// <summary>
        /// Set by every SelectionChanged and cleared on each opening; OK pressed with no change
        /// during the opening raises the cancel event instead.
        /// </summary>
        private bool _isSelectionChanged;
        /// <summary>
        /// Set only when OK raises CustomOkButtonClicked and cleared on each opening; while it is
        /// false, closing restores the saved decimal column.
        /// </summary>
        private bool _isSelectionConfirmed;

        /// <summary>
        /// Values reported by the last SelectionChanged event; the OK button hands them to
        /// CustomOkButtonClicked.
        /// </summary>
        public Collection<object> NewValue { get; set; }

        public Collection<object> OldValue { get; set; }

        public event EventHandler<ButtonSelectionChangedEventArgs> CustomOkButtonClicked;

        public event EventHandler<EventArgs> CustomCancelButtonClicked;

        public PickerType PickerType { get; set; }

        public SyncFTemperaturePicker(PickerMode pickerMode = PickerMode.Default, PickerType pickerType = PickerType.Undefined)
        {
            var cancelBtn = new DefaultButton(ImageOrientation.Left)
            {
                Text = AppResources.CANCEL.ToUpper(),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(DefaultButton)),
                BackgroundColor = BelsavoColor.Gray26,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#009F89")
            };

            cancelBtn.Clicked += (sender, args) =>
            {
                CustomCancelButtonClicked?.Invoke(this, null);
            };

            var okBtn = new DefaultButton(ImageOrientation.Left)
            {
                Text = AppResources.OK.ToUpper(),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(DefaultButton)),
                BackgroundColor = BelsavoColor.Gray26,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#009F89")
            };

            // OK raises CustomOkButtonClicked only when the selection changed during this opening
            // and both values are known. An unchanged picker raises CustomCancelButtonClicked
            // instead, and a change with a missing value raises neither event.
            okBtn.Clicked += (sender, args) =>
            {
                if (_isSelectionChanged)
                {
                    //to be more efficient just check inside if to be sure about OldValue not null
                    if ((OldValue != null) && (NewValue != null))
                    {
                        _isSelectionConfirmed = true;
                        CustomOkButtonClicked?.Invoke(this, new ButtonSelectionChangedEventArgs(OldValue, NewValue));
                    }
                }
                else
                {
                    CustomCancelButtonClicked?.Invoke(this, null);
                }
            };
            // The two star columns take the spare width, so Cancel and OK in the two Auto columns
            // sit at the right end of the footer.
            var grid = new Grid { BackgroundColor = BelsavoColor.Gray26, ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto }
            } };

            grid.Children.Add(cancelBtn, 2, 0);
            grid.Children.Add(okBtn, 3, 0);

            FooterView = grid;

            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            PickerType = pickerType;
            PickerMode = pickerMode;
            PickerWidth = 300;
            IsOpen = false;
            BackgroundColor = BelsavoColor.Gray26;
            HeaderTextColor = Color.White;
            BorderColor = BelsavoColor.Gray26;
            HeaderBackgroundColor = BelsavoColor.Gray26;
            SelectedItemTextColor = Color.White;
            UnSelectedItemTextColor = Color.LightGray;
            SelectionBackgroundColor = Color.White;
            EnableLooping = true;
            ShowFooter = true;
            ShowHeader = true;
            SelectionChanged += OnSelectionChanged;
            OnColumnLoaded += OnOnColumnLoaded;
            Opened += OnOpened;
            Closed += OnClosed;
            PropertyChanging += OnPropertyChanging;
            // Makes the first opening read the bounds of whatever source is set by then.
            _isFirstTime = true;
        }

        private void OnPropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            // PropertyChanging fires before the new value is stored, so the count tested is that
            // of the source being replaced.
            if (e.PropertyName == nameof(ItemsSource))
            {
                if ((ItemsSource as ObservableCollection<object>)?.Count > 2) { _isFirstTime = true; }
            }
        }

        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            _isSelectionChanged = true;
            //if we are here, it means that the selection is changed
            var picker = sender as SyncFTemperaturePicker;
            var selectedDecimal = new object();
            NewValue = e.NewValue as Collection<object>;
            OldValue = e.OldValue as Collection<object>;
            // SelectedIndex is read as one index per column; index 2 gives the position of the
            // chosen digit in the decimal column currently shown. That digit is kept by
            // ReplaceDecimalValues when the new list contains it. If the index cannot be parsed,
            // selectedDecimal stays a fresh object that no list contains, so the first new digit
            // is selected.
            var twoDigitValue = (SelectedIndex as Collection<int>)?[2].ToString();
            if (int.TryParse(twoDigitValue, out var selectedIndex))
            {
                // Yields null when column 2 is not an ObservableCollection.
                selectedDecimal = ((ItemsSource as ObservableCollection<object>)?[2] is ObservableCollection<object> decimals) ? decimals[selectedIndex] : null;
            }

            var integerNewValue = string.Empty;
            if (NewValue?.Count > 0)
            {
                integerNewValue = NewValue[0] as string;
            }

            var integerOldValue = string.Empty;
            if (OldValue?.Count > 0)
            {
                integerOldValue = OldValue[0] as string;
            }
            // A non-string first value becomes null through the as cast, which skips every
            // adjustment below.
            if (picker?.ItemsSource is not null && integerNewValue is not null && integerOldValue is not null)
            {
                // Only a change of integer causes a swap. Example: integers run 13..28, and at
                // opening the decimal column read 5 first and 3 last. Moving from 14 to 13 leaves
                // digits 5..9, moving to 28 leaves 0..3, and moving from 13 or 28 to any other
                // integer restores 0..9. A jump from one bound straight to the other is handled by
                // the first two branches.
                if (integerNewValue.Equals(_firstInteger) && integerNewValue.Equals(integerOldValue) is false)
                {
                    ReplaceDecimalValues(GenerateDecimals(_firstDecimal, true), selectedDecimal);
                }
                else if (integerNewValue.Equals(_lastInteger) && integerNewValue.Equals(integerOldValue) is false)
                {
                    ReplaceDecimalValues(GenerateDecimals(_lastDecimal, false), selectedDecimal);
                }
                else if (integerOldValue.Equals(_firstInteger) && (integerNewValue.Equals(integerOldValue) is false))
                {
                    // The int overload builds the full 0..9 list without passing it through
                    // Utils.MultiplyElements.
                    ReplaceDecimalValues(GenerateDecimals(0, 9), selectedDecimal);
                }
                else if (integerOldValue.Equals(_lastInteger) && (integerNewValue.Equals(integerOldValue) is false))
                {
                    ReplaceDecimalValues(GenerateDecimals(0, 9), selectedDecimal);
                }
            }
        }

        private void OnOnColumnLoaded(object sender, ColumnLoadedEventArgs e)
        {
            if (e.Column == 0 || e.Column == 2)
            {
                e.EnableLooping = true;
                // With PickerWidth 300, each value column gets (300 - 20) / 2 = 140 and the
                // separator gets 20.
                e.ColumnWidth = ((int)PickerWidth - SeparatorWidth) / 2;
            }
            if (e.Column == 1)
            {
                e.ColumnWidth = SeparatorWidth;
            }
        }

        private void OnOpened(object sender, EventArgs e)
        {
            // Selection is set to false when the picker opens
            try
            {
                // The change flag is per opening, so OK reacts only to moves made since this
                // opening.
                _isSelectionChanged = false;
                if (_isFirstTime)
                {
                    var columns = ItemsSource as ObservableCollection<object>;
                    var integerValues = columns?[0] as ObservableCollection<object>;
                    var decimalValues = columns?[2] as ObservableCollection<object>;
                    // A column without entries leaves its bounds null, and no selection will then
                    // match them.
                    _firstInteger = integerValues?.FirstOrDefault()?.ToString();
                    _firstDecimal = decimalValues?.FirstOrDefault()?.ToString();
                    _lastInteger = integerValues?.LastOrDefault()?.ToString();
                    _lastDecimal = decimalValues?.LastOrDefault()?.ToString();
                    _isFirstTime = false;
                    // SelectedItem is read as one selected value per column; the digit at index 2
                    // is the one ReplaceDecimalValues tries to keep.
                    var integerValue = (SelectedItem as ObservableCollection<object>)?[0];
                    var decimalValue = (SelectedItem as ObservableCollection<object>)?[2];
                    if (integerValue != null)
                    {
                        // The digit list shown at opening follows the selected integer. Example
                        // with integers 13..28: 20 gets 0..9, 13 gets first decimal..9, and 28
                        // gets 0..last decimal.
                        if ((!integerValue.Equals(_firstInteger)) && (!integerValue.Equals(_lastInteger)))
                        {
                            //normal behaviour; e.g. 23.2
                            ReplaceDecimalValues(GenerateDecimals(0, 9), decimalValue);
                        }
                        else if ((integerValue.Equals(_firstInteger)) && (integerValue.Equals(_lastInteger)))
                        {
                            // A range with a single integer keeps first decimal..last decimal, and
                            // nothing is replaced unless both bounds parse as numbers.
                            if (int.TryParse(_lastDecimal, out var d2) && int.TryParse(_firstDecimal, out var d1))
                            {
                                ReplaceDecimalValues(GenerateDecimals(d1, d2), decimalValue);
                            }
                        }
                        else if (integerValue.Equals(_firstInteger))
                        {
                            //for min e.g. 13
                            ReplaceDecimalValues(GenerateDecimals(_firstDecimal, true), decimalValue);
                        }
                        else if (integerValue.Equals(_lastInteger))
                        {
                            //for max. e.g. 28
                            ReplaceDecimalValues(GenerateDecimals(_lastDecimal, false), decimalValue);
                        }
                    }
                }
                // The snapshot is taken after the adjustment above, so a cancelled opening returns
                // to the column that matched the selection at opening.
                _isSelectionConfirmed = false;
                _oldDecimalValues = ((sender as SyncFTemperaturePicker)?.ItemsSource as ObservableCollection<object>)?[2] as ObservableCollection<object>;
            }
            catch (Exception ex)
            {
                cLogger.TraceIt("OnOpened", ex.Message, cLogger.enLoggingType.Trace, Utils.GetCurrentTime(), ex);
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            try
            {
                var itemsSource = ItemsSource as ObservableCollection<object>;
                // A confirmed OK leaves the swapped column in place; a source with fewer than
                // three columns is left untouched.
                if (itemsSource is { Count: > 2 } && !_isSelectionConfirmed)
                {
                    //in this way we reconstruct the initial status
                    itemsSource[2] = _oldDecimalValues;
                }
            }
            catch (Exception ex)
            {
                cLogger.TraceIt("OnClosed", ex.Message, cLogger.enLoggingType.Trace, Utils.GetCurrentTime(), ex);
            }
        }

        /// <summary>
        /// Puts a new digit list into column 2 and reselects a digit: initialDecimal if the list
        /// contains it, otherwise its first entry, or null for an empty list. Does nothing unless
        /// the source has at least three columns, the picker is open and the list is not null.
        /// </summary>
        private void ReplaceDecimalValues(ObservableCollection<object> newDecimalCollection, object initialDecimal = null)
        {
            var fullItemsSource = ItemsSource as ObservableCollection<object>;
            try
            {
                if (fullItemsSource is { Count: > 2 } && IsOpen && newDecimalCollection is not null)
                {
                    fullItemsSource[2] = newDecimalCollection;
                    if (SelectedItem is ObservableCollection<object> { Count: > 2 } selectedItems)
                    {
                        //validation when replace 24999 to 240 and we want to maintain initial selection
                        selectedItems[2] = newDecimalCollection.Contains(initialDecimal) ? initialDecimal : newDecimalCollection.FirstOrDefault();
                    }
                }
            }
            catch (Exception ex)
            {
                // On an exception, the column is still assigned whenever a source exists, then the
                // error is logged; the selected digit is not adjusted on this path.
                if (fullItemsSource is not null)
                {
                    fullItemsSource[2] = newDecimalCollection;
                }
                cLogger.TraceIt("ReplaceDecimalValues", ex.Message, cLogger.enLoggingType.Trace, Utils.GetCurrentTime(), ex);
            }
        }

        /// <summary>
        /// Builds the digits from the parsed value up to 9 when isFirstDecimal is true, otherwise
        /// from 0 up to the value; for example, "5" gives 5..9 or 0..5. A value that is not an
        /// integer gives an empty list. The result is passed through Utils.MultiplyElements before
        /// it is returned.
        /// </summary>
        private static ObservableCollection<object> GenerateDecimals(string value, bool isFirstDecimal)
        {
            var decimalValues = new ObservableCollection<object>();
            if (int.TryParse(value, out var decimals))
            {
                if (isFirstDecimal)
                {
                    for (var i = decimals; i <= 9; i++)
                    {
                        decimalValues.Add(i.ToString());
                    }
                }
                else
                {
                    for (var i = 0; i <= decimals; i++)
                    {
                        decimalValues.Add(i.ToString());
                    }
                }
            }

            return Utils.MultiplyElements(decimalValues);
        }

        /// <summary>
        /// Builds the inclusive range as strings; a minValue above maxValue yields an empty list.
        /// </summary>
        private static ObservableCollection<object> GenerateDecimals(int minValue, int maxValue)
        {
            var decimalValues = new ObservableCollection<object>();
            for (var i = minValue; i <= maxValue; i++)
            {
                decimalValues.Add(i.ToString());
            }

            return decimalValues;
        }
    }
}
