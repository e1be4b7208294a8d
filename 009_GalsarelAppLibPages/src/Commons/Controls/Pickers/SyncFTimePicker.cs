/*
 * Runs a Syncfusion time picker whose columns hold hours 00..24, a colon, and quarter-hour
 * minutes. Selecting hour 24 narrows the minute column to 00 alone, and leaving 24 restores the
 * quarter-hour list; both go through ReplaceMinuteValues, which also sets the selected minute to
 * 00. OnOpened applies the same narrowing when the picker opens on 24, then saves the minute
 * column so that OnClosed can put it back unless OK confirmed. Cancel and OK in a custom footer
 * are reported through CustomCancelButtonClicked and CustomOkButtonClicked.
 */
using System;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Localization;
using System.Collections.ObjectModel;
using Syncfusion.SfPicker.XForms;
using SelectionChangedEventArgs = Syncfusion.SfPicker.XForms.SelectionChangedEventArgs;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace Galsarel.App.LibPages.Commons.Controls.Pickers
{
    public class SyncFTimePicker : SfPicker
    {
        /// <summary>
        /// Minute labels; each one appears twice in the minute column built by
        /// PopulateTimeCollection.
        /// </summary>
        private const string Minute00 = "00";
        private const string Minute15 = "15";
        private const string Minute30 = "30";
        private const string Minute45 = "45";
        private const int SeparatorWidth = 20;

        /// <summary>
        /// Set only when OK raises CustomOkButtonClicked and cleared on each opening; while it is
        /// false, OnClosed puts _oldMinuteCollection back into column 2.
        /// </summary>
        private bool _isSelectionConfirmed;
        private ObservableCollection<object> _oldMinuteCollection;

        /// <summary>
        /// Filled once by PopulateTimeCollection and added to Time as column 2. After
        /// ReplaceMinuteValues swaps that column, this field still refers to the original
        /// eight-entry list.
        /// </summary>
        public ObservableCollection<object> Minute;

        public ObservableCollection<object> Hour;

        public ObservableCollection<object> Separator;

        public Collection<object> NewValue { get; set; }

        public Collection<object> OldValue { get; set; }

        public event EventHandler<ButtonSelectionChangedEventArgs> CustomOkButtonClicked;

        public event EventHandler<EventArgs> CustomCancelButtonClicked;

        public SyncFTimePicker(PickerMode pickerMode = PickerMode.Default, PickerType pickerType = PickerType.Undefined)
        {
            PickerType = pickerType;
            // Time becomes the ItemsSource and holds the hour, separator and minute lists in that
            // order.
            Time = new ObservableCollection<object>();
            Hour = new ObservableCollection<object>();
            Separator = new ObservableCollection<object>();
            Minute = new ObservableCollection<object>();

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

            // Unlike Cancel, OK checks no change flag. It raises the event whenever both values
            // are set, and those may still hold values from an earlier SelectionChanged.
            okBtn.Clicked += (sender, args) =>
            {
                if (OldValue != null && NewValue != null)
                {
                    _isSelectionConfirmed = true;
                    CustomOkButtonClicked?.Invoke(this, new ButtonSelectionChangedEventArgs(OldValue, NewValue));
                }
            };

            var grid = new Grid { BackgroundColor = BelsavoColor.Gray26, ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Auto },
                new ColumnDefinition { Width = GridLength.Auto }
            } };

            // Cancel and OK take the two Auto columns after two star columns, which places them at
            // the right of the footer.
            grid.Children.Add(cancelBtn, 2, 0);
            grid.Children.Add(okBtn, 3, 0);

            FooterView = grid;
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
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
            HeaderText = AppResources.TIME_PICKER_TITLE;
            // Columns are added to the same Time collection after it is assigned as ItemsSource.
            ItemsSource = Time;
            PopulateTimeCollection();
            SelectionChanged += OnSelectionChanged;
            Opened += OnOpened;
            Closed += OnClosed;
            OnColumnLoaded += OnOnColumnLoaded;
        }

        public ObservableCollection<object> Time { get; set; }

        public PickerType PickerType { get; set; }

        private void PopulateTimeCollection()
        {
            // The upper bound is inclusive, giving 25 hours 00..24; hours below 10 get a leading
            // zero, so 7 becomes "07".
            for (var i = 0; i <= 24; i++)
            {
                if (i < 10)
                {
                    Hour.Add("0" + i);
                }
                else
                {
                    Hour.Add(i.ToString());
                }
            }
            Separator.Add(":");
            
            // Eight entries: the four quarter hours listed twice.
            Minute.Add(Minute00);
            Minute.Add(Minute15);
            Minute.Add(Minute30);
            Minute.Add(Minute45);
            Minute.Add(Minute00);
            Minute.Add(Minute15);
            Minute.Add(Minute30);
            Minute.Add(Minute45);
            Time.Add(Hour);
            Time.Add(Separator);
            Time.Add(Minute);
        }

        //in order to invalidate the wrong time selections, we need to override the NewValue & OldValue columns
        //sfPicker doesn't return the correct ones
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //NewValue & OldValue are always null so we need to check IsOpen
            //if isOpen is closed than we populate with the picker value, either case to be able to discard samples if hour is 24 and min not
            //in case we have a false positive than we pass also the correct value and the SfPicker_Closed is triggered correctly
            //regarding OldValue if is null is because a false positive came
            var picker = sender as SyncFTimePicker;
            // On iOS, a missing old value is replaced by the new one, so the hour 24 checks below
            // see no change of hour. On other platforms, a call while the picker is closed takes
            // both values from SelectedItem, making them equal, so neither branch below runs.
            if (Device.RuntimePlatform == Device.iOS)
            {
                NewValue = e.NewValue as Collection<object>;
                if (e.OldValue != null)
                {
                    OldValue = e.OldValue as Collection<object>;
                }
                else
                {
                    OldValue = NewValue;
                }
            }
            else
            {
                if (IsOpen)
                {
                    NewValue = e.NewValue as Collection<object>;
                    OldValue = e.OldValue as Collection<object>;
                }
                else
                {
                    NewValue = SelectedItem as Collection<object>;
                    OldValue = SelectedItem as Collection<object>;
                }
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
            if (picker?.ItemsSource is not null)
            {
                // Example: moving from 23 to 24 leaves only 00 in column 2; moving from 24 to 10
                // restores the eight-entry list. ReplaceMinuteValues sets the minute to 00 in both
                // cases, so the minute also resets after leaving 24.
                if (string.Equals(integerNewValue, "24") && !string.Equals(integerOldValue, "24"))
                {
                    ReplaceMinuteValues(new ObservableCollection<object>
                    {
                        Minute00
                    });
                    // Repeats the minute reset that ReplaceMinuteValues has already made.
                    if (SelectedItem is ObservableCollection<object> { Count: > 1 } selectedItems)
                    {
                        selectedItems[2] = Minute00;
                    }
                }
                else if (string.Equals(integerOldValue, "24") && !string.Equals(integerNewValue, "24"))
                {
                    ReplaceMinuteValues(
                        new ObservableCollection<object>
                        {
                            Minute00,
                            Minute15,
                            Minute30,
                            Minute45,
                            Minute00,
                            Minute15,
                            Minute30,
                            Minute45
                        });
                }
            }
        }



        private void OnOnColumnLoaded(object sender, ColumnLoadedEventArgs e)
        {
            if (e.Column == 0 || e.Column == 2)
            {
                e.EnableLooping = true;
                // With PickerWidth 300, hour and minute columns get (300 - 20) / 2 = 140 each and
                // the separator gets 20.
                e.ColumnWidth = ((int)PickerWidth - SeparatorWidth) / 2;
            }
            if (e.Column == 1)
            {
                e.ColumnWidth = SeparatorWidth;
            }
        }

        private void OnOpened(object sender, EventArgs e)
        {
            //for 24 we just have 00 in Min
            if (SelectedItem is ObservableCollection<object> { Count: > 0 } selectedItems && selectedItems[0] != null && selectedItems[0].ToString().Equals("24"))
            {
                // Opening with hour 24 already selected shows only 00 in the minute column;
                // ReplaceMinuteValues acts only while IsOpen is true.
                ReplaceMinuteValues(new ObservableCollection<object>
                {
                    Minute00
                });
            }
            _isSelectionConfirmed = false;
            // The snapshot is taken after any narrowing, so closing without OK returns column 2 to
            // what it showed at opening.
            _oldMinuteCollection = (((SyncFTimePicker)sender)?.ItemsSource as ObservableCollection<object>)?[2] as ObservableCollection<object>;
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // After a confirmed OK, the column in use at closing stays, including the single 00
            // list for hour 24.
            if (ItemsSource is ObservableCollection<object> { Count: > 2 } itemsSource && !_isSelectionConfirmed)
            {
                //in this way we reconstruct the initial status
                itemsSource[2] = _oldMinuteCollection;
            }
        }

        /// <summary>
        /// Swaps column 2 and sets the selected minute to 00, only while the picker is open and
        /// both ItemsSource and SelectedItem are collections with more than one entry.
        /// </summary>
        private void ReplaceMinuteValues(ObservableCollection<object> newMinuteCollection)
        {
            if (ItemsSource is ObservableCollection<object> { Count: > 1 } fullItemsSource && IsOpen)
            {
                fullItemsSource[2] = newMinuteCollection;
                if (SelectedItem is ObservableCollection<object> { Count: > 1 } selectedItems)
                {
                    object x = Minute00;
                    selectedItems[2] = x;
                }
            }
        }
    }
}
