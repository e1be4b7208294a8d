/*
 * Builds the wizard step where the user sets the start and end of an away period. Two TimeButtons
 * show the start and end hour and minute bound from SetAwayTimeViewModel, and tapping one opens a
 * dialog SyncFTimePicker preloaded with the current value. The pickers exist only while the page
 * is shown: OnAppearing creates them and adds them to the content grid, and OnDisappearing
 * unhooks, removes and disposes them. Confirming a picker parses the chosen hour and minute and
 * writes a TimeSpan plus a midnight flag into the view model, and the bindings then show the
 * result on the buttons.
 */
using Autofac;
using Xamarin.Forms;

using xLanguage = Galsarel.App.LibPages.Localization.AppResources;

using Syncfusion.SfPicker.XForms;
using System.Collections.ObjectModel;
using System;

using Galsarel.App.LibPages.Wizard.ViewModels;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.ViewModel;

namespace Galsarel.App.LibPages.Wizard.Views
{
    public class SetAwayTimeView : ViewBase
    {
        private SetAwayTimeViewModel _vm;

        /// <summary>
        /// These fields are null outside the span from OnAppearing to OnDisappearing, and the click
        /// handlers and DisposePicker both check for null.
        /// </summary>
        private SyncFTimePicker _startTimePicker;
        private SyncFTimePicker _endTimePicker;

        /// <summary>
        /// Kept so pickers can be added to and removed from the same grid after construction.
        /// </summary>
        private readonly Grid _contentGrid;

        public SetAwayTimeView()
        {
            _vm = Bootstrapper.Instance.Container.Resolve<SetAwayTimeViewModel>();
            BindingContext = _vm;
            Title = xLanguage.WIZARD_THERMOSTAT_PROGRAMS;

            LabelLibPages title = new LabelLibPages
            {
                Text = xLanguage.TITLE_WIZARD_SETTIME,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            LabelLibPages startTimeLabel = new LabelLibPages
            {
                Text = xLanguage.WIZARD_SETTIME_START_AWAY,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            LabelLibPages endTimeLabel = new LabelLibPages
            {
                Text = xLanguage.WIZARD_SETTIME_END_AWAY,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            
            // Shows the view model's PageErrorText in row 11, just above the Back/Next buttons.
            LabelActionResultLibPages summaryLabel = new LabelActionResultLibPages {VerticalOptions = LayoutOptions.Center};
            summaryLabel.SetBinding(Label.TextProperty, "PageErrorText");

            var startTimePickerButton = new Commons.Controls.Buttons.TimeButton
            {
                HeightRequest = 60,
                WidthRequest = 200
            };
            startTimePickerButton.SetBinding(Commons.Controls.Buttons.TimeButton.HourProperty, "SelectedStartHour");
            startTimePickerButton.SetBinding(Commons.Controls.Buttons.TimeButton.MinuteProperty, "SelectedStartMinute");
            startTimePickerButton.Clicked += (s, e) =>
            {
                if (_startTimePicker != null)
                {
                    // The three items (hour, ":" separator, minute) match the layout the OK
                    // handler reads back, with the hour at index 0 and the minute at index 2.
                    _startTimePicker.SelectedItem = new ObservableCollection<object> {_vm.SelectedStartHour, ":", _vm.SelectedStartMinute};
                    _startTimePicker.IsOpen = true;
                }
            };

            var endTimePickerButton = new Commons.Controls.Buttons.TimeButton
            {
                HeightRequest = 60,
                WidthRequest = 200
            };
            endTimePickerButton.SetBinding(Commons.Controls.Buttons.TimeButton.HourProperty, "SelectedEndHour");
            endTimePickerButton.SetBinding(Commons.Controls.Buttons.TimeButton.MinuteProperty, "SelectedEndMinute");
            endTimePickerButton.Clicked += (s, e) =>
            {
                if (_endTimePicker != null)
                {
                    _endTimePicker.SelectedItem = new ObservableCollection<object> { _vm.SelectedEndHour, ":", _vm.SelectedEndMinute };
                    _endTimePicker.IsOpen = true;
                }
            };


            DefaultButton cmdBack = new DefaultButton(Common.ImageOrientation.Top)
            {
                Source = "img_06.png",
                FullSize = true,
                HorizontalOptions = LayoutOptions.Start
            };
            cmdBack.SetBinding(DefaultButton.ClickCommandProperty, "BackCommand");

            DefaultButton cmdNext = new DefaultButton(Common.ImageOrientation.Top)
            {
                Source = "img_07.png",
                FullSize = true,
                HorizontalOptions = LayoutOptions.End
            };
            cmdNext.SetBinding(DefaultButton.ClickCommandProperty, "NextCommand");

            Image img = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            // Two equal star columns put Back at the left edge and Next at the right edge of the
            // full width.
            Grid buttonsGrid = new Grid
            {
                HorizontalOptions =LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions =
                {
                    new ColumnDefinition{
                        Width = new GridLength(1, GridUnitType.Star)
                    },
                    new ColumnDefinition{
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                }
            };
            buttonsGrid.Children.Add(cmdBack, 0, 0);
            buttonsGrid.Children.Add(cmdNext, 1, 0);
            // Row 0 holds the title, 2 the start label, 3 the start button, 6 the end label, 7 the
            // end button, 11 the error text and 12 the buttons. Rows 4 and 8 (10 units each) stay
            // empty here until InitializePicker places the pickers in them. Rows 1, 5 and 9 are
            // spacers, and row 10 takes the remaining height.
            var grid = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),

                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition{ Height = new GridLength(7)},
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition{Height=new GridLength(10)},
                    new RowDefinition{Height=new GridLength(10)},
                    new RowDefinition { Height = new GridLength(40) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition{Height=new GridLength(10)},
                    new RowDefinition { Height = new GridLength(8) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto }
                }
            };

            _contentGrid = grid;
            _contentGrid.Children.Add(title, 0, 0);
            _contentGrid.Children.Add(startTimeLabel, 0, 2);
            _contentGrid.Children.Add(startTimePickerButton, 0, 3);
            _contentGrid.Children.Add(endTimeLabel, 0, 6);
            _contentGrid.Children.Add(endTimePickerButton, 0, 7);
            _contentGrid.Children.Add(summaryLabel, 0, 11);
            _contentGrid.Children.Add(buttonsGrid, 0, 12);

            ScrollView scrollView = new ScrollView { Content = _contentGrid };

            Content = new Grid
            {
                Children =
                {
                    img,
                    scrollView
                }

            };
        }

        /// <summary>
        /// Pickers are built on each appearance, not in the constructor, to pair with
        /// OnDisappearing, which tears them down.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            
            InitializeAllPickers();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Passing the fields by ref lets DisposePicker set them to null. The next OnAppearing
            // then creates fresh pickers, and the time buttons ignore clicks until it does.
            DisposePicker(ref _startTimePicker);
            DisposePicker(ref _endTimePicker);
        }

        private void InitializeAllPickers()
        {
            // The last argument is the grid row for the picker, directly below the matching time
            // button.
            InitializePicker(ref _startTimePicker, PickerType.StartTime, xLanguage.WIZARD_SETTIME_START_AWAY, 4);
            InitializePicker(ref _endTimePicker, PickerType.EndTime, xLanguage.WIZARD_SETTIME_END_AWAY, 8);

        }
        /// <summary>
        /// Because of the null check, a repeated call does nothing, so appearing twice without
        /// disappearing neither adds a second picker nor subscribes the handlers twice.
        /// </summary>
        private void InitializePicker(ref SyncFTimePicker picker, PickerType pickerType, String headerText, int gridPosition)
        {
            if (picker == null)
            {
                picker = new SyncFTimePicker(PickerMode.Dialog, pickerType)
                {
                    HeaderText = headerText
                };
                picker.CustomOkButtonClicked += OnTimePickerOkButtonClicked;
                picker.CustomCancelButtonClicked += OnTimePickerCancelButtonClicked;
                _contentGrid.Children.Add(picker, 0, gridPosition);
            }
        }
        private void DisposePicker(ref SyncFTimePicker picker)
        {
            if (picker != null)
            {
                // Handlers are detached before Dispose so the view keeps no subscriptions on a
                // disposed picker.
                picker.CustomOkButtonClicked -= OnTimePickerOkButtonClicked;
                picker.CustomCancelButtonClicked -= OnTimePickerCancelButtonClicked;
                picker.IsOpen = false;
                _contentGrid.Children.Remove(picker);
                picker.Dispose();
                picker = null;
            }
        }
        /// <summary>
        /// Closing leaves the picker in the grid for the next tap and does not change the view
        /// model.
        /// </summary>
        private void OnTimePickerCancelButtonClicked(object sender, System.EventArgs e)
        {
            //hanno cliccato cancel, chiude la picker
            if (sender is SyncFTimePicker picker)
            {
                picker.IsOpen = false;
            }
        }
        /// <summary>
        /// NewValue is read as [hour, separator, minute]. With ["07", ":", "30"] from the start
        /// picker, StartTimeMidnight becomes false and SelectedStartTime becomes 07:30:00. Hour 24
        /// marks midnight and forces the minutes to 0, so ["24", ":", "15"] sets the flag to true
        /// and gives TimeSpan(24, 0, 0), which is one day.
        /// </summary>
        private void OnTimePickerOkButtonClicked(object sender, Commons.ButtonSelectionChangedEventArgs e)
        {
            var picker = sender as SyncFTimePicker;
            try
            {
                if (picker != null)
                {
                    var colNewValue = e.NewValue;
                    // A null or one-item selection leaves the view model unchanged, and the
                    // finally block still closes the picker.
                    if (colNewValue != null && colNewValue.Count > 1)
                    {
                        // int.Parse throws on a non-numeric or null entry. Both values are parsed
                        // before any assignment, so a failure writes nothing to the view model and
                        // the catch block logs it.
                        int h = int.Parse(colNewValue[0] as string);
                        int m = int.Parse(colNewValue[2] as string);
                        // The PickerType given when the picker was created decides which pair of
                        // view model properties is written.
                        if (picker.PickerType == PickerType.StartTime)
                        {
                            _vm.StartTimeMidnight = h == 24;
                            _vm.SelectedStartTime = new TimeSpan(h, _vm.StartTimeMidnight ? 0 : m, 0);
                        }
                        else if (picker.PickerType == PickerType.EndTime)
                        {
                            _vm.EndTimeMidnight = h == 24;
                            _vm.SelectedEndTime = new TimeSpan(h, _vm.EndTimeMidnight ? 0 : m, 0);
                        }
                    }
                    
                }
            }
            catch (Exception exc)
            {
                Common.cLogger.TraceIt("SetAwayTimeView OnTimePickerOkButtonClicked", "Error managing click: ", Common.cLogger.enLoggingType.Exception, Common.Thermostat.Utils.GetCurrentTime(), exc);
            }
            finally
            {
                // This runs whether the values were applied, skipped or failed, so the dialog
                // always closes after OK.
                if (picker != null)
                {
                    picker.IsOpen = false;
                }
            }
        }
    }
}
