/*
 * Builds the away-mode page in code. It resolves an AwayModeViewModel from the container, makes it
 * the binding context, and lays out a title, a day button, a time button, an error label and an OK
 * button in a scrollable grid over a background image. Day and time pickers are created on each
 * appearance and disposed on disappearance, and their OK handlers write the chosen day and time
 * back into the view model. A bound IsDisconnectedVisible flag, fed by
 * AllGwHaveConnectionProblems, swaps the toolbar between a disconnected-spinner item and the base
 * EmptyToolbarItem. Tapping the spinner overlays a DisconnectedView.
 */
using System;
using System.Collections.ObjectModel;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Syncfusion.SfPicker.XForms;
using Xamarin.Forms;
using Galsarel.App.LibPages.AllHouse.ViewModels;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.Buttons;
using Galsarel.App.LibPages.Commons.Controls.Pickers;
using Galsarel.App.LibPages.Commons.Controls.Views;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;

namespace Galsarel.App.LibPages.AllHouse.Views
{
    public class AwayModeView : ViewBase
    {
        #region Private member fields

        /// <summary>
        /// Binding paths are taken with nameof, so renaming a view model property changes these
        /// strings as well.
        /// </summary>
        private const string DayItems = nameof(AwayModeViewModel.DayItems);
        private const string SelectedDay = nameof(AwayModeViewModel.SelectedDay);
        private const string AllGwHaveConnectionProblems = nameof(AwayModeViewModel.AllGwHaveConnectionProblems);
        private const string IsTimeEnabledAndConnected = nameof(AwayModeViewModel.IsTimeEnabledAndConnected);

        /// <summary>
        /// Resolved once per page and used as the binding context; the picker handlers also write
        /// to it directly.
        /// </summary>
        private readonly AwayModeViewModel _vm;

        /// <summary>
        /// Both pickers are null outside the span between OnAppearing and OnDisappearing, so every
        /// use checks for null first.
        /// </summary>
        private SyncFTimePicker _timePicker;
        private SyncFPicker _dayPicker;

        /// <summary>
        /// Holds the visible controls and also the pickers, which are added to rows 8 and 11 later.
        /// </summary>
        private Grid _contentGrid;
        private readonly ToolbarItem _disconnectToolBarItem;
        private readonly DisconnectedView _disconnectedView;
        /// <summary>
        /// Root grid: background, then the scroll view, then the DisconnectedView overlay when
        /// shown, so the overlay is drawn on top as the last child.
        /// </summary>
        private readonly Grid _layoutGrid;

        #endregion

        #region Constructors

        public AwayModeView()
        {
            _vm = Bootstrapper.Instance.Container.Resolve<AwayModeViewModel>();
            BindingContext = _vm;

            _layoutGrid = new Grid();

            Title = AppResources.SWIPEMENU_HOME;

            _disconnectedView = new DisconnectedView();
            // The toolbar action adds the overlay to the root grid. It is removed by
            // OnCloseClicked or when the connection flag turns false.
            _disconnectToolBarItem = new ToolbarItem(string.Empty, Constants.SmallDisconnectedSpinnerImage, () => { _layoutGrid.Children.Add(_disconnectedView); });

            var titleLabel = new LabelLibPages
                {
                    Text = AppResources.TITLE_ALLHOUSE_AWAY,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                    FontAttributes = FontAttributes.Bold,
                };

            var labelTemp = new LabelLibPages
                                {
                                    Text = AppResources.RESET_TEMPERATURE_UNTIL,
                                    VerticalOptions = LayoutOptions.CenterAndExpand,
                                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                };

            var labelError = new LabelActionResultLibPages
            {
                VerticalOptions = LayoutOptions.Center,
            };
            labelError.SetBinding(Label.TextProperty, new Binding(nameof(AwayModeViewModel.PageErrorText)));

            var dayButton = new DefaultButton(ImageOrientation.ImageLeftTextRight)
            {
                HeightRequest = 60,
                WidthRequest = 200,
                BackgroundColor = BelsavoColor.Gray60,
                HorizontalOptions = LayoutOptions.Center,
                FontSize = 30,
                TextColor = Color.White,
            };
            dayButton.SetBinding(DefaultButton.TextProperty, new Binding(SelectedDay));
            // The day button is enabled only while AllGwHaveConnectionProblems is false.
            dayButton.SetBinding(IsEnabledProperty, new Binding(AllGwHaveConnectionProblems, converter: new NegationConverter()));
            dayButton.Clicked += (s, e) =>
                {
                    // The picker exists only while the page is shown, so a tap at any other time
                    // does nothing.
                    if (_dayPicker == null)
                    {
                        return;
                    }

                    // The current day is preselected so the dialog opens on the view model's
                    // value.
                    _dayPicker.SelectedItem = _vm.SelectedDay;
                    _dayPicker.IsOpen = true;
                };

            var timeButton = new TimeButton
            {
                HeightRequest = 60,
                WidthRequest = 200
            };
            timeButton.SetBinding(TimeButton.HourProperty, new Binding(nameof(AwayModeViewModel.SelectedHour)));
            timeButton.SetBinding(TimeButton.MinuteProperty, new Binding(nameof(AwayModeViewModel.SelectedMinute)));
            // Unlike the day button, the time button uses IsTimeEnabledAndConnected directly,
            // without the negation converter.
            timeButton.SetBinding(TimeButton.ButtonEnabledProperty, new Binding(IsTimeEnabledAndConnected));
            timeButton.Clicked += (s, e) =>
                {
                    if (_timePicker == null)
                    {
                        return;
                    }

                    // The selection has three columns: hour, a ":" separator, and minute.
                    // OnTimePickerOkButtonClicked reads the same shape back at positions 0 and 2.
                    _timePicker.SelectedItem = new ObservableCollection<object> { _vm.SelectedHour, ":", _vm.SelectedMinute };
                    _timePicker.IsOpen = true;
                };

            var ok = new DefaultButton(ImageOrientation.ImageLeftTextRight)
                         {
                             FullSize = true,
                             AutomationId = "cmdGotIt",
                             Source = "img_04.png",
                             HorizontalOptions = LayoutOptions.Center,
                             VerticalOptions = LayoutOptions.End
                         };
            ok.SetBinding(DefaultButton.ClickCommandProperty, new Binding(nameof(AwayModeViewModel.OkClick)));
            ok.SetBinding(IsEnabledProperty, new Binding(AllGwHaveConnectionProblems, converter: new NegationConverter()));

            var background = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };
            // Rows 0, 3, 5, 8, 10 and 11 hold controls, and the others are fixed spacers. Row 10
            // is star-sized and takes the leftover height, while row 11 has a fixed 92 for the OK
            // button.
            _contentGrid = new Grid { Margin = new Thickness(15, 15, 15, 35), RowDefinitions = new RowDefinitionCollection
                                                                                        {
                                                                                            new RowDefinition {Height = GridLength.Auto},
                                                                                            new RowDefinition {Height = 7},
                                                                                            new RowDefinition {Height = 40},
                                                                                            new RowDefinition {Height = GridLength.Auto},
                                                                                            new RowDefinition {Height = 40},
                                                                                            new RowDefinition {Height = GridLength.Auto},
                                                                                            new RowDefinition {Height = 10},
                                                                                            new RowDefinition {Height = 8},
                                                                                            new RowDefinition {Height = GridLength.Auto},
                                                                                            new RowDefinition {Height = 10},
                                                                                            new RowDefinition {Height = GridLength.Star},
                                                                                            new RowDefinition {Height = 92}
                                                                                        }};

            _contentGrid.Children.Add(titleLabel, 0, 0);
            _contentGrid.Children.Add(labelTemp, 0, 3);
            _contentGrid.Children.Add(dayButton, 0, 5);
            _contentGrid.Children.Add(timeButton, 0, 8);
            _contentGrid.Children.Add(labelError, 0, 10);
            _contentGrid.Children.Add(ok, 0, 11);

            // The grid is wrapped in a scroll view so the content can scroll when it is taller
            // than the page.
            var sc = new ScrollView {Content = _contentGrid};

            _layoutGrid.Children.Add(background);
            _layoutGrid.Children.Add(sc);

            Content = _layoutGrid;

            // The binding is set last so that _layoutGrid, _disconnectedView and
            // _disconnectToolBarItem, which the change callback uses, are already assigned.
            SetBinding(IsDisconnectedVisibleProperty, new Binding(AllGwHaveConnectionProblems));
        }

        #endregion

        #region Bindable Properties

        /// <summary>
        /// Registered under the name "AreConnectionProblems", which differs from the CLR property
        /// name. The default is false, and Xamarin.Forms calls the change callback only when the
        /// value actually changes.
        /// </summary>
        public static readonly BindableProperty IsDisconnectedVisibleProperty = BindableProperty.Create("AreConnectionProblems",
                                                                              typeof(bool),
                                                                              typeof(AwayModeView), false,
                                                                              BindingMode.OneWay, null,
                                                                              OnIsDisconnectedVisible);

        public bool IsDisconnectedVisible
        {
            get { return (bool)GetValue(IsDisconnectedVisibleProperty); }
            set { SetValue(IsDisconnectedVisibleProperty, value); }
        }

        /// <summary>
        /// In each branch, both toolbar items are removed before one is added back, so the toolbar
        /// ends up with exactly one of them no matter how often the value flips. On false, the
        /// overlay is also taken off the root grid.
        /// </summary>
        private static void OnIsDisconnectedVisible(BindableObject bindable, object oldValue, object newValue)
        {
            var callView = bindable as AwayModeView;
            if (callView != null && newValue is bool)
            {
                var isVisible = (bool)newValue;
                if (isVisible)
                {
                    callView.ToolbarItems.Remove(callView._disconnectToolBarItem);
                    callView.ToolbarItems.Remove(callView.EmptyToolbarItem);
                    callView.ToolbarItems.Add(callView._disconnectToolBarItem);
                }
                else
                {
                    callView.ToolbarItems.Remove(callView.EmptyToolbarItem);
                    callView.ToolbarItems.Remove(callView._disconnectToolBarItem);
                    callView.ToolbarItems.Add(callView.EmptyToolbarItem);
                    callView._layoutGrid.Children.Remove(callView._disconnectedView);
                }
            }
        }

        #endregion

        #region Overrides of ViewBase

        /// <summary>
        /// The pickers are recreated here because OnDisappearing disposes them. The close handler
        /// is attached here and detached in OnDisappearing, so the two calls stay paired.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            InitializeTimePicker();
            InitializeDayPicker();

            _disconnectedView.CloseClicked += OnCloseClicked;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // For each picker, the steps run in order: close it, unhook its events, remove it from
            // the grid, dispose it, and set the field to null. Setting null lets the button guards
            // and the Initialize methods detect that it is gone.
            if (_timePicker != null)
            {
                _timePicker.IsOpen = false;
                _timePicker.CustomOkButtonClicked -= OnTimePickerOkButtonClicked;
                _timePicker.CustomCancelButtonClicked -= OnTimePickerCancelButtonClicked;
                _contentGrid.Children.Remove(_timePicker);
                _timePicker.Dispose();
                _timePicker = null;
            }
            
            if (_dayPicker != null)
            {
                _dayPicker.IsOpen = false;
                _dayPicker.CustomOkButtonClicked -= OnDayPickerOkButtonClicked;
                _dayPicker.CustomCancelButtonClicked -= OnDayPickerCancelButtonClicked;
                _contentGrid.Children.Remove(_dayPicker);
                _dayPicker.Dispose();
                _dayPicker = null;
            }

            // Midnight is cleared so a 24:00 choice does not carry over to the next visit.
            _vm.Midnight = false;
            _disconnectedView.CloseClicked -= OnCloseClicked;
        }

        #endregion

        #region Methods

        private void InitializeTimePicker()
        {
            // This guard stops a second picker from being created if OnAppearing runs again
            // without OnDisappearing in between.
            if (_timePicker != null)
            {
                return;
            }

            _timePicker = new SyncFTimePicker(PickerMode.Dialog, Commons.Controls.Pickers.PickerType.Undefined);
            _timePicker.CustomOkButtonClicked += OnTimePickerOkButtonClicked;
            _timePicker.CustomCancelButtonClicked += OnTimePickerCancelButtonClicked;

            // Shares row 11 with the OK button. In dialog mode, the picker shows its own popup
            // when IsOpen is set.
            _contentGrid.Children.Add(_timePicker, 0, 11);
        }

        private void InitializeDayPicker()
        {
            if (_dayPicker != null)
            {
                return;
            }

            _dayPicker = new SyncFPicker(PickerMode.Dialog, Commons.Controls.Pickers.PickerType.Undefined) { HeaderText = AppResources.DAY_PICKER_TITLE };
            // DayItems resolves against the page's view model once the picker is a child of the
            // grid and inherits its binding context.
            _dayPicker.SetBinding(Syncfusion.SfPicker.XForms.SfPicker.ItemsSourceProperty, new Binding(DayItems)); 
            _dayPicker.CustomOkButtonClicked += OnDayPickerOkButtonClicked;
            _dayPicker.CustomCancelButtonClicked += OnDayPickerCancelButtonClicked;

            _contentGrid.Children.Add(_dayPicker, 0, 8);
        }

        /// <summary>
        /// Closes the picker without writing anything to the view model.
        /// </summary>
        private void OnTimePickerCancelButtonClicked(object sender, EventArgs e)
        {
            _timePicker.IsOpen = false;
        }

        private void OnTimePickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            // The work is delayed by 200 ms. The timer callback returns false, so it runs only
            // once.
            Device.StartTimer(TimeSpan.FromMilliseconds(200),
                () =>
            {
                var selectedTimes = e.NewValue;
                if (selectedTimes != null && selectedTimes.Count > 1)
                {
                        // Columns 0 and 2 are parsed as integer strings. Column 1 is the ":"
                        // separator.
                        var hour = int.Parse(selectedTimes[0] as string);
                        var min = int.Parse(selectedTimes[2] as string);
                        // Hour 24 marks midnight and forces the minutes to zero. For example,
                        // "24", ":", "30" gives TimeSpan(24, 0, 0), which is one day, with
                        // Midnight set to true. "07", ":", "45" gives 07:45 with Midnight set to
                        // false.
                        _vm.Midnight = hour == 24;
                        _vm.SelectedTime = new TimeSpan(hour, _vm.Midnight ? 0 : min, 0);
                        // The page may have disappeared during the 200 ms delay and nulled the
                        // picker, so it is checked again here.
                        if (_timePicker != null)
                        {
                            _timePicker.IsOpen = false;
                        }
                }

                return false;
            });
        }

        private void OnDayPickerCancelButtonClicked(object sender, EventArgs e)
        {
            _dayPicker.IsOpen = false;
        }

        private void OnDayPickerOkButtonClicked(object sender, ButtonSelectionChangedEventArgs e)
        {
            // Takes the first column as the day string. If NewValue is null, SelectedDay is set to
            // null.
            _vm.SelectedDay = e.NewValue?[0] as string;
            _dayPicker.IsOpen = false;
        }

        /// <summary>
        /// Handler for the overlay's close event. It takes the DisconnectedView off the root grid.
        /// </summary>
        private void OnCloseClicked(object sender, EventArgs arg)
        {
            _layoutGrid.Children.Remove(_disconnectedView);
        }

        #endregion
    }
}
