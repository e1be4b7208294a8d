/*
 * Builds, in code, a wizard page where the user picks a preset (Off, Away, Home or Night) and a
 * start and end time for a new time slot, all bound to an AddTimeSlotViewModel resolved from the
 * Autofac container. The two time buttons show the view model's hour and minute, and tapping one
 * seeds its dialog picker with those values and opens it. The pickers are not built in the
 * constructor: OnAppearing creates them and places them in spacer rows of the time grid, and
 * OnDisappearing unhooks, removes and disposes them, so they exist only while the page is shown.
 * Pressing OK parses the picker's hour and minute back into the view model's start or end
 * TimeSpan, treating hour 24 as midnight.
 */
using Autofac;

using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Buttons;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Wizard.ViewModels;

using System;

using Xamarin.Forms;

namespace Galsarel.App.LibPages.Wizard.Views
{
    public class AddTimeSlotView : ViewBase
    {
        /// <summary>
        /// Resolved once in the constructor and used both as BindingContext and directly by the
        /// picker OK handlers, which write the chosen times straight to it.
        /// </summary>
        private readonly AddTimeSlotViewModel _vm;

        /// <summary>
        /// Null until OnAppearing and again after OnDisappearing; the click handlers and
        /// DisposePicker check for null before using it.
        /// </summary>
        private SyncFTimePicker _startTimePicker;

        private SyncFTimePicker _endTimePicker;

        /// <summary>
        /// Six-row grid for the start and end labels and buttons; rows 2 and 5 are 10-unit spacers
        /// that also host the start and end pickers added at runtime.
        /// </summary>
        private readonly Grid _setTimeGrid;

        public AddTimeSlotView()
        {
            _vm = Bootstrapper.Instance.Container.Resolve<AddTimeSlotViewModel>();
            BindingContext = _vm;

            Title = Galsarel.App.LibPages.Localization.AppResources.WIZARD_THERMOSTAT_PROGRAMS;

            LabelLibPages lblHeader = new LabelLibPages
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Text = Galsarel.App.LibPages.Localization.AppResources.WIZARD_TITLE_ADD_TIME_SLOT
            };
            // Each preset button takes its temperature text and on-colour from the view model, and
            // the two-way Toggled binding lets a tap set the matching Selected flag on the view
            // model.
            ToggleButton OffButton = new ToggleButton(ColorToggleMode.Transparency);
            OffButton.SetDayModeTemp(string.Empty);
            OffButton.SetBinding(ToggleButton.OnColorProperty, new Binding("OnColorOffValue"));
            OffButton.SetBinding(DefaultButton.TextProperty, new Binding("OffTempValue"));
            OffButton.SetBinding(ToggleButton.ToggledProperty, new Binding("OffSelected", BindingMode.TwoWay));

            // Home
            ToggleButton HomeButton = new ToggleButton(ColorToggleMode.Transparency);
            HomeButton.SetDayModeTemp(string.Empty);
            HomeButton.SetBinding(ToggleButton.OnColorProperty, new Binding("OnColorHomeValue"));
            HomeButton.SetBinding(DefaultButton.TextProperty, new Binding("HomeTempValue"));
            HomeButton.SetBinding(ToggleButton.ToggledProperty, new Binding("HomeSelected", BindingMode.TwoWay));

            // Away
            ToggleButton AwayButton = new ToggleButton(ColorToggleMode.Transparency);
            AwayButton.SetDayModeTemp(string.Empty);
            AwayButton.SetBinding(ToggleButton.OnColorProperty, new Binding("OnColorAwayValue"));
            AwayButton.SetBinding(DefaultButton.TextProperty, new Binding("AwayTempValue"));
            AwayButton.SetBinding(ToggleButton.ToggledProperty, new Binding("AwaySelected", BindingMode.TwoWay));

            //Night
            ToggleButton NightButton = new ToggleButton(ColorToggleMode.Transparency);
            NightButton.SetDayModeTemp(string.Empty);
            NightButton.SetBinding(ToggleButton.OnColorProperty, new Binding("OnColorNightValue"));
            NightButton.SetBinding(DefaultButton.TextProperty, new Binding("NightTempValue"));
            NightButton.SetBinding(ToggleButton.ToggledProperty, new Binding("NightSelected", BindingMode.TwoWay));

            Grid PresetLayout = new Grid
            {
                ColumnDefinitions =
                                {
                                    new ColumnDefinition {Width = GridLength.Star},
                                    new ColumnDefinition {Width = GridLength.Star},
                                    new ColumnDefinition {Width = GridLength.Star},
                                    new ColumnDefinition {Width = GridLength.Star}
                                },
                ColumnSpacing = 0,
                RowSpacing = 0
            };

            // Columns run Off, Away, Home, Night, which is not the order in which the buttons are
            // built.
            PresetLayout.Children.Add(OffButton, 0, 0);
            PresetLayout.Children.Add(AwayButton, 1, 0);
            PresetLayout.Children.Add(HomeButton, 2, 0);
            PresetLayout.Children.Add(NightButton, 3, 0);

            var lblStart = new LabelLibPages
            {
                Text = Galsarel.App.LibPages.Localization.AppResources.START,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            var cmdStartTime = new TimeButton()
            {
                HeightRequest = 60,
                WidthRequest = 200
            };
            cmdStartTime.SetBinding(TimeButton.HourProperty, new Binding("SelectedStartHour"));
            cmdStartTime.SetBinding(TimeButton.MinuteProperty, new Binding("SelectedStartMinute"));
            // Does nothing while the picker does not exist, that is before OnAppearing or after
            // OnDisappearing.
            cmdStartTime.Clicked += (s, e) =>
            {
                if (_startTimePicker != null)
                {
                    // The three items mirror the layout the OK handler reads back: hour at index
                    // 0, a ":" separator at index 1, minute at index 2.
                    _startTimePicker.SelectedItem = new System.Collections.ObjectModel.ObservableCollection<object>
                    {
                        _vm.SelectedStartHour,
                        ":",
                        _vm.SelectedStartMinute
                    };
                    _startTimePicker.IsOpen = true;
                }
            };

            var lblEnd = new LabelLibPages
            {
                Text = Galsarel.App.LibPages.Localization.AppResources.END,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            var cmdEndTime = new TimeButton()
            {
                HeightRequest = 60,
                WidthRequest = 200
            };
            cmdEndTime.SetBinding(TimeButton.HourProperty, new Binding("SelectedEndHour"));
            cmdEndTime.SetBinding(TimeButton.MinuteProperty, new Binding("SelectedEndMinute"));
            // Same as the start button, using the end hour and minute and the end picker.
            cmdEndTime.Clicked += (s, e) =>
            {
                if (_endTimePicker != null)
                {
                    _endTimePicker.SelectedItem = new System.Collections.ObjectModel.ObservableCollection<object>
                    {
                        _vm.SelectedEndHour,
                        ":",
                        _vm.SelectedEndMinute
                    };
                    _endTimePicker.IsOpen = true;
                }
            };

            LabelActionResultLibPages lblError = new LabelActionResultLibPages();
            // The error message comes from the view model's ErrorText property.
            lblError.SetBinding(Label.TextProperty, "ErrorText");

            _setTimeGrid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 10 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = 10 },
                }
            };
            _setTimeGrid.Children.Add(lblStart, 0, 0);
            _setTimeGrid.Children.Add(cmdStartTime, 0, 1);
            _setTimeGrid.Children.Add(lblEnd, 0, 3);
            _setTimeGrid.Children.Add(cmdEndTime, 0, 4);

            var cmdBack = new DefaultButton(Common.ImageOrientation.Horizontal)
            {
                AutomationId = "cmdBack",
                Source = "cancel.png",
                FullSize = true,
                BackgroundColor=BelsavoColor.Red,
                HorizontalOptions= LayoutOptions.Start,
            };
            // Going back and confirming are left to the view model's BackCommand and
            // ConfirmCommand.
            cmdBack.SetBinding(DefaultButton.ClickCommandProperty, new Binding("BackCommand"));

            var cmdNext = new DefaultButton(Common.ImageOrientation.Horizontal)
            {
                AutomationId = "cmdNext",
                Source = "img_04.png",
                FullSize = true,
                HorizontalOptions = LayoutOptions.End,
            };
            cmdNext.SetBinding(DefaultButton.ClickCommandProperty, new Binding("ConfirmCommand"));

            Image img = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            Grid BottomBtns = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions =
                                {
                                    new ColumnDefinition {Width = GridLength.Star},
                                    new ColumnDefinition {Width = GridLength.Star}
                                }
            };

            BottomBtns.Children.Add(cmdBack, 0, 0);
            BottomBtns.Children.Add(cmdNext, 1, 0);

            // Rows hold the header (40), the preset buttons, a 40-unit gap, the time grid taking
            // the remaining height, the error label and then the back and next buttons.
            var GridLayout = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions =
                                {
                                    new RowDefinition {Height = 40},
                                    new RowDefinition {Height = GridLength.Auto},
                                    new RowDefinition {Height = 40},
                                    new RowDefinition {Height = GridLength.Star},
                                    new RowDefinition {Height = GridLength.Auto},
                                    new RowDefinition {Height = GridLength.Auto},
                                }
            };

            GridLayout.Children.Add(lblHeader, 0, 0);
            GridLayout.Children.Add(PresetLayout, 0, 1);
            GridLayout.Children.Add(_setTimeGrid, 0, 3);
            GridLayout.Children.Add(lblError, 0, 4);
            GridLayout.Children.Add(BottomBtns, 0, 5);

            ScrollView scrv = new ScrollView { Content = GridLayout };

            // Image and scroll view share the single cell; the scroll view is added later and so
            // draws over the background image.
            Grid Grid = new Grid();
            Grid.Children.Add(img);
            Grid.Children.Add(scrv);

            Content = Grid;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance; InitializePicker only builds a picker whose field is null,
            // so repeated calls without a disappearance add nothing.
            InitializeAllTimePickers();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Passing the same handler used at creation is what lets the unsubscribe remove it.
            DisposePicker(ref _startTimePicker, OnStartTimePickerOkButtonClicked);
            DisposePicker(ref _endTimePicker, OnEndTimePickerOkButtonClicked);
        }

        private void InitializeAllTimePickers()
        {
            // Positions 2 and 5 are the spacer rows of _setTimeGrid, below the start and end
            // buttons respectively.
            InitializePicker(ref _startTimePicker, OnStartTimePickerOkButtonClicked, 2);
            InitializePicker(ref _endTimePicker, OnEndTimePickerOkButtonClicked, 5);
        }
        /// <summary>
        /// Takes the field by ref so one helper can create and store either picker; the new picker
        /// opens as a dialog, gets the given OK handler plus the shared cancel handler, and joins
        /// _setTimeGrid at row gridPosition.
        /// </summary>
        private void InitializePicker(ref SyncFTimePicker picker, EventHandler<ButtonSelectionChangedEventArgs> eventhandler, int gridPosition)
        {
            if (picker == null)
            {
                picker = new SyncFTimePicker(Syncfusion.SfPicker.XForms.PickerMode.Dialog, PickerType.Undefined);

                picker.CustomOkButtonClicked += eventhandler;
                picker.CustomCancelButtonClicked += OnTimePickerCancelButtonClicked;

                _setTimeGrid.Children.Add(picker, 0, gridPosition);
            }
        }

        /// <summary>
        /// Undoes InitializePicker: closes the picker, detaches both handlers, removes it from the
        /// grid, disposes it and nulls the field so the next OnAppearing builds a fresh one.
        /// </summary>
        private void DisposePicker(ref SyncFTimePicker picker, EventHandler<ButtonSelectionChangedEventArgs> eventhandler)
        {
            if (picker != null)
            {
                picker.IsOpen = false;
                picker.CustomOkButtonClicked -= eventhandler;
                picker.CustomCancelButtonClicked -= OnTimePickerCancelButtonClicked;
                _setTimeGrid.Children.Remove(picker);
                picker.Dispose();
                picker = null;
            }

        }

        /// <summary>
        /// Shared by both pickers; it only closes the sender and leaves the view model unchanged.
        /// </summary>
        private void OnTimePickerCancelButtonClicked(object sender, EventArgs e)
        {
            if (sender is SyncFTimePicker p)
            {
                p.IsOpen = false;
            }
        }


        /// <summary>
        /// Reads the hour from index 0 and the minute from index 2. Hour 24 sets StartTimeMidnight
        /// and forces the minutes to 0, so "24", ":", "30" gives a TimeSpan of 24:00:00 (one day),
        /// while "07", ":", "15" gives 07:15:00.
        /// </summary>
        private void OnStartTimePickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            var p = sender as SyncFTimePicker;

            try
            {
                // The "is var" pattern always matches; the null and count checks do the filtering,
                // and without a usable selection the view model is left unchanged.
                if (e.NewValue is var selection
                    && selection != null
                    && selection.Count > 1)
                {
                    // A null, non-string or non-numeric entry makes int.Parse throw; the catch
                    // logs it and the finally block still closes the picker.
                    var hour = int.Parse(selection[0] as string);
                    var minute = int.Parse(selection[2] as string);

                    _vm.StartTimeMidnight = hour == 24;
                    _vm.SelectedStartTime = new TimeSpan(hour, _vm.StartTimeMidnight ? 0 : minute, 0);
                }
            }
            catch (Exception ex)
            {
                Galsarel.App.Common.cLogger.TraceIt("AddTimeSlotView OnStartTimePickerOkButtonClicked", "Error managing click: ", Common.cLogger.enLoggingType.Error, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), ex);
            }
            finally
            {
                // Runs whether the parse succeeded, failed or was skipped, so OK always dismisses
                // the dialog.
                if (p != null)
                {
                    p.IsOpen = false;
                }
            }
        }

        /// <summary>
        /// Same parsing as the start handler, writing EndTimeMidnight and SelectedEndTime; hour 24
        /// again means midnight with zero minutes.
        /// </summary>
        private void OnEndTimePickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            var p = sender as SyncFTimePicker;

            try
            {
                if (e.NewValue is var selection
                    && selection != null
                    && selection.Count > 1)
                {
                    var hour = int.Parse(selection[0] as string);
                    var minute = int.Parse(selection[2] as string);

                    _vm.EndTimeMidnight = hour == 24;
                    _vm.SelectedEndTime = new TimeSpan(hour, _vm.EndTimeMidnight ? 0 : minute, 0);

                    p.IsOpen = false;
                }
            }
            catch (Exception ex)
            {
                Galsarel.App.Common.cLogger.TraceIt("AddTimeSlotView OnEndTimePickerOkButtonClicked", "Error managing click: ", Common.cLogger.enLoggingType.Error, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), ex);
            }
            finally
            {
                if (p != null)
                {
                    p.IsOpen = false;
                }
            }
        }
    }
}
