/*
 * Builds the wizard step where the user sets two times of day. Each time is shown as a time button
 * whose hour and minute follow string properties of a view model resolved from the container. A
 * tap presets a dialog time picker to those values and opens it. The two pickers exist only while
 * the page is shown: they are created in OnAppearing, then removed and disposed in OnDisappearing.
 * Confirming a picker parses its selection, flags hour 24 as midnight and writes a TimeSpan back
 * to the view model.
 */
using System;
using System.Collections.ObjectModel;
using Autofac;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Buttons;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using xLanguage = Galsarel.App.LibPages.Localization.AppResources;

namespace Galsarel.App.LibPages.Wizard.Views
{
    /// <summary>
    /// The wizard's step for the time the day starts (waking up) and ends (going to bed), laid
    /// out as the away time step.
    /// </summary>
    public class SetWakeUpTimeView : ViewBase
    {
        /// <summary>
        /// Kept as a field as well as the BindingContext, because the button lambdas and the OK
        /// handler read and write its start and end values directly.
        /// </summary>
        private readonly SetWakeUpTimeViewModel _vm;
        private readonly Grid _contentGrid;
        private SyncFTimePicker _startTimePicker;
        private SyncFTimePicker _endTimePicker;

        public SetWakeUpTimeView()
        {
            _vm = Bootstrapper.Instance.Container.Resolve<SetWakeUpTimeViewModel>();
            BindingContext = _vm;
            Title = xLanguage.WIZARD_THERMOSTAT_PROGRAMS;

            var title = new LabelLibPages
            {
                Text = xLanguage.TITLE_WIZARD_SETTIME,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };
            var errorLabel = new LabelActionResultLibPages { VerticalOptions = LayoutOptions.Center };
            errorLabel.SetBinding(Label.TextProperty, "PageErrorText");

            var cmdBack = new DefaultButton(Common.ImageOrientation.Top) { Source = "img_06.png", FullSize = true, HorizontalOptions = LayoutOptions.Start };
            cmdBack.SetBinding(DefaultButton.ClickCommandProperty, "BackCommand");
            var cmdNext = new DefaultButton(Common.ImageOrientation.Top) { Source = "img_07.png", FullSize = true, HorizontalOptions = LayoutOptions.End };
            cmdNext.SetBinding(DefaultButton.ClickCommandProperty, "NextCommand");

            // Eight rows: title, start caption, start button, end caption, end button, a star row
            // that takes the spare height, the error label and the button bar. NewPicker later
            // places each picker in row 2 or 4, so the row numbers passed in OnAppearing depend on
            // this order.
            _contentGrid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };
            _contentGrid.Children.Add(title, 0, 0);
            _contentGrid.Children.Add(new LabelLibPages { Text = xLanguage.WIZARD_SETTEMPERATURE_PROGRAM_HOME }, 0, 1);
            // The lambda reads _startTimePicker when the button is tapped, not now: the field is
            // still null while the constructor runs and is filled only in OnAppearing.
            _contentGrid.Children.Add(TimeButton("SelectedStartHour", "SelectedStartMinute", () => Open(_startTimePicker, _vm.SelectedStartHour, _vm.SelectedStartMinute)), 0, 2);
            _contentGrid.Children.Add(new LabelLibPages { Text = xLanguage.WIZARD_SETTEMPERATURE_PROGRAM_NIGHT }, 0, 3);
            _contentGrid.Children.Add(TimeButton("SelectedEndHour", "SelectedEndMinute", () => Open(_endTimePicker, _vm.SelectedEndHour, _vm.SelectedEndMinute)), 0, 4);
            _contentGrid.Children.Add(errorLabel, 0, 6);
            _contentGrid.Children.Add(new Grid
            {
                ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() },
                Children = { { cmdBack, 0, 0 }, { cmdNext, 1, 0 } }
            }, 0, 7);

            Content = new Grid
            {
                Children =
                {
                    new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill },
                    new ScrollView { Content = _contentGrid }
                }
            };
        }

        private static TimeButton TimeButton(string hour, string minute, Action clicked)
        {
            var button = new TimeButton { HeightRequest = 60, WidthRequest = 200 };
            // Written with its namespace because inside this class the bare name TimeButton also
            // names this method, so TimeButton.HourProperty would not resolve to the control type.
            button.SetBinding(Commons.Controls.Buttons.TimeButton.HourProperty, hour);
            button.SetBinding(Commons.Controls.Buttons.TimeButton.MinuteProperty, minute);
            button.Clicked += (s, e) => clicked();
            return button;
        }

        /// <summary>
        /// The preset selection is a three-item list of hour, a colon and minute, the same layout
        /// the OK handler reads back at index 0 and 2. For example, hour 7 and minute 30 give the
        /// items 7, : and 30.
        /// </summary>
        private static void Open(SyncFTimePicker picker, string hour, string minute)
        {
            if (picker != null)
            {
                picker.SelectedItem = new ObservableCollection<object> { hour, ":", minute };
                picker.IsOpen = true;
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The ?? keeps a picker that already exists, so a repeated OnAppearing without
            // OnDisappearing adds no second picker to the grid. Rows 2 and 4 put each picker on
            // its own time button's row.
            _startTimePicker = _startTimePicker ?? NewPicker(PickerType.StartTime, xLanguage.WIZARD_SETTEMPERATURE_PROGRAM_HOME, 2);
            _endTimePicker = _endTimePicker ?? NewPicker(PickerType.EndTime, xLanguage.WIZARD_SETTEMPERATURE_PROGRAM_NIGHT, 4);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Each picker is closed first, so a dialog left open is dismissed with the page; it is
            // then taken out of the grid and disposed. A null entry, as before any OnAppearing, is
            // skipped.
            foreach (var picker in new[] { _startTimePicker, _endTimePicker })
            {
                if (picker != null)
                {
                    picker.IsOpen = false;
                    _contentGrid.Children.Remove(picker);
                    picker.Dispose();
                }
            }
            _startTimePicker = null;
            _endTimePicker = null;
        }

        private SyncFTimePicker NewPicker(PickerType pickerType, string header, int row)
        {
            // Both pickers share one OK handler, which tells them apart by the PickerType set
            // here.
            var picker = new SyncFTimePicker(PickerMode.Dialog, pickerType) { HeaderText = header };
            picker.CustomOkButtonClicked += OnTimePickerOkButtonClicked;
            picker.CustomCancelButtonClicked += (s, e) => picker.IsOpen = false;
            _contentGrid.Children.Add(picker, 0, row);
            return picker;
        }

        /// <summary>
        /// Hour 24 is the end of the day (minutes 0).
        /// </summary>
        private void OnTimePickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            var picker = (SyncFTimePicker)sender;
            // The value needs at least three items, with items 0 and 2 parsing as whole numbers. A
            // null, a shorter list or a non-numeric item leaves the view model unchanged, and item
            // 1, the separator, is never read.
            if (e.NewValue != null && e.NewValue.Count > 2 && int.TryParse(e.NewValue[0] as string, out int h) && int.TryParse(e.NewValue[2] as string, out int m))
            {
                if (picker.PickerType == PickerType.StartTime)
                {
                    _vm.StartTimeMidnight = h == 24;
                    // For hour 24 the minutes are forced to 0, so 24 and 30 give a TimeSpan of
                    // exactly one day. Other hours keep their minutes, so 6 and 45 give 06:45.
                    _vm.SelectedStartTime = new TimeSpan(h, _vm.StartTimeMidnight ? 0 : m, 0);
                }
                else
                {
                    _vm.EndTimeMidnight = h == 24;
                    _vm.SelectedEndTime = new TimeSpan(h, _vm.EndTimeMidnight ? 0 : m, 0);
                }
            }
            // The picker is closed whether or not parsing succeeded, so a bad selection never
            // leaves the dialog open.
            picker.IsOpen = false;
        }
    }
}
