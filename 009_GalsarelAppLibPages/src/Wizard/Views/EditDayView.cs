/*
 * Builds, in code, the page for editing one day of a thermostat program, bound to an
 * EditDayViewModel resolved from the container. The page holds four set-point toggles, a
 * horizontally scrolling timeline of slots, start and end time buttons, and delete and save
 * confirmation rows, all laid out in a 15-row grid over a background image. The start and end time
 * pickers exist only while the page is shown: they are created and added to the grid in
 * OnAppearing, and removed and disposed in OnDisappearing. Each time button opens its picker
 * preloaded with the view model's current hour and minute. The OK handler parses the choice back
 * into the view model, turning hour 24 into midnight with zero minutes.
 */
using System;
using System.Collections.ObjectModel;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Buttons;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Color = Xamarin.Forms.Color;

namespace Galsarel.App.LibPages.Wizard.Views
{
    public class EditDayView : ViewBase
    {
        /// <summary>
        /// Serves as the BindingContext for every binding below and is also read and written
        /// directly by the time-button and picker handlers.
        /// </summary>
        private EditDayViewModel _vm;
        private const string CancelPictureSource = "cancel.png";
        private const string CheckPictureSource = "img_04.png";
        /// <summary>
        /// Binding path shared by all four set-point toggles, so one view-model flag enables or
        /// disables them together.
        /// </summary>
        private const string SetPointsEnabled = "SetPointsEnabled";
        /// <summary>
        /// Path shared by the start label, the start button and, through InitializePicker, the
        /// start picker, so all three show and hide together.
        /// </summary>
        private const string IsStartTimePickerVisible = "IsStartTimePickerVisible";
        private const string IsEndTimePickerVisible = "IsEndTimePickerVisible";
        /// <summary>
        /// Null whenever the page is not shown, because OnAppearing creates it and OnDisappearing
        /// disposes it. The click handlers check for null before using it.
        /// </summary>
        private SyncFTimePicker _startTimePicker;
        private SyncFTimePicker _endTimePicker;
        /// <summary>
        /// The grid reference stays fixed, but its children change at runtime as the pickers are
        /// added to rows 8 and 11 and removed again.
        /// </summary>
        private readonly Grid _contentGrid;

        public EditDayView()
        {
            _vm = Bootstrapper.Instance.Container.Resolve<EditDayViewModel>();
            BindingContext = _vm;

            Title = AppResources.WIZARD_THERMOSTAT_PROGRAMS;

            var lblTitle = new LabelLibPages
            {
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            // The binding has no Source, so "Title" is resolved on the view model, not on the
            // page's own Title set above.
            lblTitle.SetBinding(Label.TextProperty, new Binding("Title"));

            // Each toggle follows the same pattern: a bound colour, bound text, a two-way Selected
            // flag so a tap is written back to the view model, and the shared enabled flag.
            var tglOffTemp = new ToggleButton(ColorToggleMode.Transparency);
            tglOffTemp.SetDayModeTemp(string.Empty);
            tglOffTemp.SetBinding(ToggleButton.OnColorProperty, new Binding("OnColorOffValue"));
            tglOffTemp.SetBinding(ToggleButton.TextProperty, new Binding("OffTempValue"));
            tglOffTemp.SetBinding(ToggleButton.ToggledProperty, new Binding("OffSelected", BindingMode.TwoWay));
            tglOffTemp.SetBinding(ToggleButton.IsToggleEnabledProperty, new Binding(SetPointsEnabled));

            var tglHomeTemp = new ToggleButton(ColorToggleMode.Transparency);
            tglHomeTemp.SetDayModeTemp(string.Empty);
            tglHomeTemp.SetBinding(ToggleButton.OnColorProperty, new Binding("OnColorHomeValue"));
            tglHomeTemp.SetBinding(ToggleButton.TextProperty, new Binding("HomeTempValue"));
            tglHomeTemp.SetBinding(ToggleButton.ToggledProperty, new Binding("HomeSelected", BindingMode.TwoWay));
            tglHomeTemp.SetBinding(ToggleButton.IsToggleEnabledProperty, new Binding(SetPointsEnabled));

            var tglAwayTemp = new ToggleButton(ColorToggleMode.Transparency);
            tglAwayTemp.SetDayModeTemp(string.Empty);
            tglAwayTemp.SetBinding(ToggleButton.OnColorProperty, new Binding("OnColorAwayValue"));
            tglAwayTemp.SetBinding(ToggleButton.TextProperty, new Binding("AwayTempValue"));
            tglAwayTemp.SetBinding(ToggleButton.ToggledProperty, new Binding("AwaySelected", BindingMode.TwoWay));
            tglAwayTemp.SetBinding(ToggleButton.IsToggleEnabledProperty, new Binding(SetPointsEnabled));

            var tglNightTemp = new ToggleButton(ColorToggleMode.Transparency);
            tglNightTemp.SetDayModeTemp(string.Empty);
            tglNightTemp.SetBinding(ToggleButton.OnColorProperty, new Binding("OnColorNightValue"));
            tglNightTemp.SetBinding(ToggleButton.TextProperty, new Binding("NightTempValue"));
            tglNightTemp.SetBinding(ToggleButton.ToggledProperty, new Binding("NightSelected", BindingMode.TwoWay));
            tglNightTemp.SetBinding(ToggleButton.IsToggleEnabledProperty, new Binding(SetPointsEnabled));

            var btnAddTimeSlot = new DefaultButton(ImageOrientation.Left)
            {
                Source = "add.png",
                HeightRequest = -1,
                VerticalOptions = LayoutOptions.Center,
                BackgroundColor = Color.Transparent,
                Orientation = ImageOrientation.Center,
                Text = AppResources.WIZARD_PROGRAMEDIT_ADDTIMESLOT
            };
            btnAddTimeSlot.SetBinding(DefaultButton.ClickCommandProperty, new Binding("AddTimeSlotCommand"));
            // The view model decides whether adding a slot is offered at the moment.
            btnAddTimeSlot.SetBinding(IsVisibleProperty, new Binding("IsAddSlotVisible"));

            var lblStart = new LabelLibPages
            {
                Text = AppResources.START,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            lblStart.SetBinding(IsVisibleProperty, new Binding(IsStartTimePickerVisible));

            var lblEnd = new LabelLibPages
            {
                Text = AppResources.END,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            lblEnd.SetBinding(IsVisibleProperty, new Binding(IsEndTimePickerVisible));

            var statusLabel = new LabelLibPages()
            {
                Text = String.Empty
            };

            // The time buttons display hour and minute bound one-way from the view model. A new
            // value reaches the view model only through the picker's OK handler.
            var btnStartTime = new TimeButton()
            {
                HeightRequest = 60,
                WidthRequest = 200
            };

            btnStartTime.SetBinding(IsVisibleProperty, new Binding(IsStartTimePickerVisible));
            btnStartTime.SetBinding(TimeButton.HourProperty, new Binding("SelectedStartHour"));
            btnStartTime.SetBinding(TimeButton.MinuteProperty, new Binding("SelectedStartMinute"));
            // The picker is preloaded as three columns (hour, ":", minute), the same layout that
            // OnTimePickerOkButtonClicked reads back at indexes 0 and 2. If the page has not
            // appeared yet, the picker is null and the click does nothing.
            btnStartTime.Clicked += (s, e) =>
            {
                if (_startTimePicker != null)
                {
                    _startTimePicker.SelectedItem = new ObservableCollection<object>
                    {
                        _vm.SelectedStartHour,
                        ":",
                        _vm.SelectedStartMinute
                    };

                    _startTimePicker.IsOpen = true;
                }
            };

            var btnEndTime = new TimeButton()
            {
                HeightRequest = 60,
                WidthRequest = 200
            };

            btnEndTime.SetBinding(IsVisibleProperty, new Binding(IsEndTimePickerVisible));
            btnEndTime.SetBinding(TimeButton.HourProperty, new Binding("SelectedEndHour"));
            btnEndTime.SetBinding(TimeButton.MinuteProperty, new Binding("SelectedEndMinute"));
            // Mirrors the start button, using the end hour and minute and the end picker.
            btnEndTime.Clicked += (s, e) =>
            {
                if (_endTimePicker != null)
                {
                    _endTimePicker.SelectedItem = new ObservableCollection<object>
                    {
                        _vm.SelectedEndHour,
                        ":",
                        _vm.SelectedEndMinute
                    };

                    _endTimePicker.IsOpen = true;
                }
            };

            // A fixed timeline height of 80 fits inside the 130-unit grid row that hosts the
            // scroll view.
            var belsavoTimeline = new BelsavoTimelineListView(true)
            {
                TimelineHeight = 80
            };
            
            // These bindings link the timeline to the view model: its slot items, view mode,
            // current day and slot, and the commands raised when the day changes or an item is
            // selected.
            belsavoTimeline.SetBinding(BelsavoTimelineListView.ItemsSourceProperty, new Binding("ProgramDayItems"));
            belsavoTimeline.SetBinding(BelsavoTimelineListView.TimelineViewModeProperty,
                new Binding("TimelineViewMode", BindingMode.Default));
            belsavoTimeline.SetBinding(BelsavoTimelineListView.CurrentDayProperty,
                new Binding("CurrentDay"));
            belsavoTimeline.SetBinding(BelsavoTimelineListView.CurrentSlotProperty, new Binding("CurrentSlot"));
            belsavoTimeline.SetBinding(BelsavoTimelineListView.DayChangedCommandProperty,
                new Binding("DayChangedCommand"));
            belsavoTimeline.SetBinding(BelsavoTimelineListView.SelectItemCommandProperty,
                new Binding("SelectItemCommand"));

            // The delete and save rows each pair a red cancel button on the left with a confirm
            // button on the right. Each row is shown by its own view-model flag.
            var btnCancelDelete = new DefaultButton(ImageOrientation.Left)
            {
                Source = CancelPictureSource,
                FullSize = true,
                BackgroundColor = BelsavoColor.Red,
                HorizontalOptions = LayoutOptions.Start
            };
            
            btnCancelDelete.SetBinding(DefaultButton.ClickCommandProperty, new Binding("CancelDeleteCommand"));

            var btnConfirmDelete = new DefaultButton(ImageOrientation.Left)
            {
                Source = CheckPictureSource,
                FullSize = true,
                HorizontalOptions = LayoutOptions.End
            };

            btnConfirmDelete.SetBinding(DefaultButton.ClickCommandProperty, new Binding("ConfirmDeleteCommand"));

            var btnCancelSave = new DefaultButton(ImageOrientation.Left)
            {
                Source = CancelPictureSource,
                FullSize = true,
                BackgroundColor = BelsavoColor.Red,
                HorizontalOptions = LayoutOptions.Start
            };

            btnCancelSave.SetBinding(DefaultButton.ClickCommandProperty, new Binding("CancelSaveCommand"));

            var btnConfirmSave = new DefaultButton(ImageOrientation.Left)
            {
                Source = CheckPictureSource,
                FullSize = true,
                HorizontalOptions = LayoutOptions.End
            };

            btnConfirmSave.SetBinding(DefaultButton.ClickCommandProperty, new Binding("ConfirmCommand"));
            
            var statusLabelAR = new LabelActionResultLibPages();

            // Uses the string-path overload, so the error text also comes from the view model.
            statusLabelAR.SetBinding(Label.TextProperty, "ErrorText");

            Image backgroundImage = new Image()
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };
            
            // Two equal star columns give each button half of the available width.
            var deleteDialogGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)}
                },
                Children =
                {
                    {btnCancelDelete, 0, 0},
                    {btnConfirmDelete, 1, 0}
                }
            };
            deleteDialogGrid.SetBinding(IsVisibleProperty, new Binding("IsDeleteDialogVisible"));

            var saveDialogGrid = new Grid
            {
                RowSpacing = 0,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) }
                },
                Children =
                {
                    {btnCancelSave, 0, 0},
                    {btnConfirmSave, 1, 0}
                }
            };
            saveDialogGrid.SetBinding(IsVisibleProperty, new Binding("IsConfirmVisible"));

            var deleteLabel = new LabelLibPages
            {
                Text = AppResources.WIZARD_TITLE_DELETE_TIME_SLOT,
                LineBreakMode = LineBreakMode.WordWrap
            };
            deleteLabel.SetBinding(IsVisibleProperty, new Binding("IsDeleteDialogVisible"));

            // Horizontal scrolling lets the timeline be wider than the screen without squeezing
            // its slots.
            var scrollView = new ScrollView
            {
                Padding = new Thickness(0),
                Content = belsavoTimeline,
                Orientation = ScrollOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Center
            };

            // Four equal 25-star columns each take a quarter of the width. Left to right they hold
            // Off, Away, Home and Night, which differs from the order the toggles were created in.
            var belsavoTimelineGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = new GridLength(25, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(25, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(25, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(25, GridUnitType.Star)}
                },
                ColumnSpacing = 0,
                RowSpacing = 0,
                Padding = new Thickness(30, 0, 30, 0),
                Children =
                {
                    {tglOffTemp, 0, 0},
                    {tglAwayTemp, 1, 0},
                    {tglHomeTemp, 2, 0},
                    {tglNightTemp, 3, 0}
                }
            };

            // The row indexes below are fixed positions used by the Children.Add calls. Rows 8 and
            // 11 stay empty until InitializePicker adds the pickers, so reordering these rows
            // means updating both the Add calls and the positions passed in InitializeAllPickers.
            _contentGrid = new Grid()
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{Height = 25}, //LABEL
                    new RowDefinition{Height = 70}, //BELSAVO TEMP BAR
                    new RowDefinition{Height = 130}, //BELSAVO TIMELINE
                    new RowDefinition{Height= GridLength.Auto}, //SPACE
                    new RowDefinition{Height = GridLength.Auto}, //STATUS LABEL
                    new RowDefinition{Height = GridLength.Auto}, //START LABEL
                    new RowDefinition{Height = GridLength.Auto}, //ADD TIMESLOT
                    new RowDefinition{Height = GridLength.Auto}, //START BUTTON
                    new RowDefinition{Height = 10}, //START PICKER
                    new RowDefinition{Height = GridLength.Auto}, //END LABEL
                    new RowDefinition{Height = GridLength.Auto}, //END BUTTON
                    new RowDefinition{Height = 10}, //END PICKER
                    new RowDefinition{Height = GridLength.Star}, //DELETE LABEL
                    new RowDefinition{Height = GridLength.Auto}, //DELETE DIALOG
                    new RowDefinition{Height = GridLength.Auto}, //SAVE DIALOG
                }
            };

            _contentGrid.Children.Add(lblTitle, 0, 0);
            _contentGrid.Children.Add(belsavoTimelineGrid, 0, 1);
            _contentGrid.Children.Add(scrollView, 0, 2);
            _contentGrid.Children.Add(statusLabel, 0, 4);
            _contentGrid.Children.Add(lblStart, 0, 5);
            _contentGrid.Children.Add(btnAddTimeSlot, 0, 6);
            _contentGrid.Children.Add(btnStartTime, 0, 7);
            _contentGrid.Children.Add(lblEnd, 0, 9);
            _contentGrid.Children.Add(btnEndTime, 0, 10);
            _contentGrid.Children.Add(deleteLabel, 0, 12);
            // Shares row 12 with deleteLabel, so the two overlap, and this label, being added
            // later, is drawn on top.
            _contentGrid.Children.Add(statusLabelAR, 0, 12);
            _contentGrid.Children.Add(deleteDialogGrid, 0, 13);
            _contentGrid.Children.Add(saveDialogGrid, 0, 14);

            var finalScrollView = new ScrollView
            {
                Content = _contentGrid
            };

            // With no rows or columns defined, both children sit in the same cell. The image is
            // added first, so it lies behind the scrolling content.
            var finalGrid = new Grid();
            finalGrid.Children.Add(backgroundImage);
            finalGrid.Children.Add(finalScrollView);
            
            Content = finalGrid;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Pickers are built on every appearance because OnDisappearing discards them.
            InitializeAllPickers();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Tearing the pickers down unhooks their event handlers from this page. Because each
            // field is left null, the next OnAppearing builds fresh pickers.
            DisposePicker(ref _startTimePicker);
            DisposePicker(ref _endTimePicker);
        }
        
        private void InitializeAllPickers()
        {
            // Positions 8 and 11 are the grid rows kept free for the start and end pickers.
            InitializePicker(ref _startTimePicker, PickerType.StartTime, 
                IsStartTimePickerVisible, 8);
            InitializePicker(ref _endTimePicker, PickerType.EndTime, 
                IsEndTimePickerVisible, 11);
        }

        /// <summary>
        /// Takes the field by ref so the new picker is stored in it. If a picker already exists,
        /// the call does nothing, so two appearances without a disappearance in between do not add
        /// duplicates.
        /// </summary>
        private void InitializePicker(ref SyncFTimePicker picker, PickerType pickerType, string isVisibleBinding, int gridPosition)
        {
            if (picker == null)
            {
                picker = new SyncFTimePicker(PickerMode.Dialog, pickerType);
                // The picker binds to the same visibility path as its label and button, so it
                // shows and hides with them.
                picker.SetBinding(IsVisibleProperty, new Binding(isVisibleBinding));
                picker.CustomOkButtonClicked += OnTimePickerOkButtonClicked;
                picker.CustomCancelButtonClicked += OnTimePickerCancelButtonClicked;
                _contentGrid.Children.Add(picker, 0, gridPosition);
            }
        }

        /// <summary>
        /// Unsubscribes, closes the picker, removes it from the grid, disposes it, and then nulls
        /// the field through ref. The null is what makes the button handlers skip the picker and
        /// lets InitializePicker build a new one.
        /// </summary>
        private void DisposePicker(ref SyncFTimePicker picker)
        {
            if (picker != null)
            {
                picker.CustomOkButtonClicked -= OnTimePickerOkButtonClicked;
                picker.CustomCancelButtonClicked -= OnTimePickerCancelButtonClicked;
                picker.IsOpen = false;
                _contentGrid.Children.Remove(picker);
                picker.Dispose();
                picker = null;
            }
        }

        /// <summary>
        /// Only closes the picker, leaving the view model's times unchanged.
        /// </summary>
        private void OnTimePickerCancelButtonClicked(object sender, EventArgs e)
        {
            if (sender is SyncFTimePicker picker)
            {
                picker.IsOpen = false;
            }
        }

        private void OnTimePickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            // Both pickers share this handler, and PickerType tells start and end apart.
            var picker = sender as SyncFTimePicker;
            if (picker != null)
            {
                try
                {
                    var item = e.NewValue;
                    // The selection is expected in the layout the button handlers set: hour at
                    // index 0, separator at 1, minute at 2.
                    if (item != null && item.Count > 1)
                    {
                        // Both values are parsed before anything is assigned. A non-numeric or
                        // non-string entry makes int.Parse throw, the catch logs it, and the view
                        // model is left untouched for that click.
                        var hour = int.Parse(item[0] as string);
                        var minute = int.Parse(item[2] as string);
                        if (picker.PickerType == PickerType.StartTime)
                        {
                            // The midnight flag is assigned first and then read to choose the
                            // minute. For example, a selection of "24", ":", "30" sets the flag
                            // and gives new TimeSpan(24, 0, 0), a full day. A selection of "07",
                            // ":", "45" clears the flag and gives 07:45:00.
                            _vm.StartTimeMidnight = hour == 24;
                            _vm.SelectedStartTime = new TimeSpan(hour,
                                _vm.StartTimeMidnight ? 00 : minute, 00);
                        }
                        else if (picker.PickerType == PickerType.EndTime)
                        {
                            // Same rule as for the start time, applied to the end time and its
                            // midnight flag.
                            _vm.EndTimeMidnight = hour == 24;
                            _vm.SelectedEndTime = new TimeSpan(hour,
                                _vm.EndTimeMidnight ? 00 : minute, 00);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged as an error with this class and method name, and the
                    // page does not report it any further.
                    cLogger.TraceIt($"{nameof(EditDayView)} OnTimePickerOkButtonClicked", "Error managing click: ", cLogger.enLoggingType.Error, Utils.GetCurrentTime(), ex, false);
                }
                finally
                {
                    // Runs in every case (parsed, failed, or an empty or short selection), so the
                    // dialog always closes after OK.
                    picker.IsOpen = false;
                }
            }
        }
    }
}
