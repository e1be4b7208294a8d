/*
 * Wraps the picker control in a dark-themed dialog with its own CANCEL and OK footer buttons, and
 * turns their clicks into two custom events. A SelectionChanged handler records the latest old and
 * new selection into OldValue and NewValue. The OK handler reads those properties and raises
 * CustomOkButtonClicked with them. If no selection change has been recorded yet, it raises
 * CustomCancelButtonClicked instead. Callers subscribe to the events and decide themselves when to
 * open and close the picker.
 */
using System;
using System.Collections.ObjectModel;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;
using Syncfusion.SfPicker.XForms;
using SelectionChangedEventArgs = Syncfusion.SfPicker.XForms.SelectionChangedEventArgs;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Commons.Controls.Pickers
{
    public class SyncFPicker : SfPicker
    {
        /// <summary>
        /// Carries the last recorded old and new selections, and is raised only when
        /// OnSelectionChanged has captured both.
        /// </summary>
        public event EventHandler<ButtonSelectionChangedEventArgs> CustomOkButtonClicked;
        /// <summary>
        /// Raised with null event args, both by the cancel button and by OK when no selection has
        /// been recorded.
        /// </summary>
        public event EventHandler<EventArgs> CustomCancelButtonClicked;

        public SyncFPicker(PickerMode pickerMode = PickerMode.Default, PickerType pickerType = PickerType.Undefined)
        {
            PickerType = pickerType;
            HorizontalOptions = LayoutOptions.Center;
            VerticalOptions = LayoutOptions.Center;
            PickerMode = pickerMode;
            PickerWidth = 300;
            // Starts closed; the caller sets IsOpen to show it.
            IsOpen = false;

            ColumnHeaderBackgroundColor = BelsavoColor.Gray26;
            BackgroundColor = BelsavoColor.Gray26;
            HeaderTextColor = Color.White;
            ColumnHeaderTextColor = Color.White;
            BorderColor = BelsavoColor.Gray26;
            HeaderBackgroundColor = BelsavoColor.Gray26;
            SelectedItemTextColor = Color.White;
            UnSelectedItemTextColor = Color.LightGray;
            SelectionBackgroundColor = Color.White;

            DefaultButton btnCancel = new DefaultButton(ImageOrientation.Left)
            {
                Text = AppResources.CANCEL.ToUpper(),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(DefaultButton)),
                BackgroundColor = BelsavoColor.Gray26,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#009F89")
            };

            btnCancel.Clicked += (object sender, EventArgs args) =>
            {
                CustomCancelButtonClicked?.Invoke(this, null);
            };

            DefaultButton btnOk = new DefaultButton(ImageOrientation.Left)
            {
                Text = AppResources.OK.ToUpper(),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(DefaultButton)),
                BackgroundColor = BelsavoColor.Gray26,
                HorizontalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#009F89")
            };

            btnOk.Clicked += (object sender, EventArgs args) =>
            {
                // NewValue and OldValue stay null until the first SelectionChanged, so pressing OK
                // on an untouched picker is reported as a cancel.
                if (OldValue != null && NewValue != null)
                    CustomOkButtonClicked?.Invoke(this, new ButtonSelectionChangedEventArgs(OldValue, NewValue));
                else
                    CustomCancelButtonClicked?.Invoke(this, null);
            };

            // The two star columns split the free width as spacers, which pushes the auto-sized
            // CANCEL and OK buttons (columns 2 and 3) to the right edge.
            Grid footerViewGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection {new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Star },
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = GridLength.Auto}},
                BackgroundColor = BelsavoColor.Gray26
            };

            footerViewGrid.Children.Add(btnCancel, 2, 0);
            footerViewGrid.Children.Add(btnOk, 3, 0);

            FooterView = footerViewGrid;
            ShowHeader = true;
            ShowFooter = true;
            EnableLooping = true;

            SelectionChanged += OnSelectionChanged;
        }

        /// <summary>
        /// Each value is wrapped in a fresh one-item collection. After any change both properties
        /// are therefore non-null, even if the event value itself was null, and the OK check
        /// passes.
        /// </summary>
        private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var newValue = new Collection<object>();
            newValue.Add(e.NewValue);
            NewValue = newValue;

            var oldValue = new Collection<object>();
            oldValue.Add(e.OldValue);
            OldValue = oldValue;
        }

        public Collection<object> NewValue { get; set; }

        public Collection<object> OldValue { get; set; }

        /// <summary>
        /// Only stores the constructor argument; nothing in this class reads it back.
        /// </summary>
        public PickerType PickerType { get; set; }
    }
}
