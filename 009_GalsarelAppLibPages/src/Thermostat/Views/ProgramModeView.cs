/*
 * Builds a thermostat home screen in code from three stacked rows: an outdoor weather strip, an
 * indoor temperature and humidity panel, and a bottom panel whose layout depends on the view
 * model's current mode (program, manual, off, boost or none). The view model is resolved from the
 * container and set as the binding context, so most labels and button commands follow its
 * properties by name. LoadGrid rebuilds the bottom row when the mode changes and otherwise refills
 * the existing timeline; it runs at construction, on each timeline refresh message and from the
 * disconnect toolbar item. A bound connection-problem flag swaps toolbar items and can remove a
 * disconnected overlay. The back button asks for a second press within four seconds when the view
 * model is null or reports no more than one gateway.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Helpers;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Commons.Controls.Views;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;
using Galsarel.App.LibPages.Thermostat.ViewModels;

namespace Galsarel.App.LibPages.Thermostat.Views
{
    /// <summary>
    /// Displays the Thermostat details in case of manual or program mode.
    /// </summary>
    public class ProgramModeView : ViewBase
    {

        #region Public members

        /// <summary>
        /// Registered under the same name as the view model property it is bound to at the end of
        /// the constructor. Each change of value runs OnIsDisconnectedVisible. The default is
        /// false, so no disconnect item is shown until the binding reports a problem.
        /// </summary>
        public static readonly BindableProperty IsDisconnectedVisibleProperty = BindableProperty.Create(AreConnectionProblems, typeof(bool), typeof(ProgramModeView), false, BindingMode.OneWay, propertyChanged: OnIsDisconnectedVisible);

        public bool IsDisconnectedVisible
        {
            get { return (bool)GetValue(IsDisconnectedVisibleProperty); }
            set { SetValue(IsDisconnectedVisibleProperty, value); }
        }

        #endregion

        #region Private members

        /// <summary>
        /// Used both as the bindable property's name and as the binding path on the view model. The
        /// button IsEnabled bindings read the same path through a NegationConverter, so every
        /// action button is disabled while connection problems are reported.
        /// </summary>
        private const string AreConnectionProblems = "AreConnectionProblems";
        private readonly IAlert _alert;
        /// <summary>
        /// Timeline used by the manual, off and boost panels. ClearTimelineGrid stops and nulls
        /// both timelines before any bottom panel is built, so at most one of this and
        /// _programModeTimeline is non-null after a rebuild.
        /// </summary>
        private BelsavoTimelineGrid _timelineGrid;
        /// <summary>
        /// Timeline used by the program-mode panel, which is also built for the None mode. LoadGrid
        /// fills it with the program name, the now-label and the upcoming events.
        /// </summary>
        private BelsavoTimelineGrid _programModeTimeline;
        /// <summary>
        /// Mode the bottom row was last built for. LoadGrid compares it with the view model's mode
        /// to choose between rebuilding the row and refilling the existing timeline.
        /// </summary>
        private ThermostatViewMode _previousMode;
        /// <summary>
        /// This holds milliseconds since DateTime.MinValue (UTC) of the last back press that showed the warning.
        /// It starts at 0.
        /// </summary>
        private double _lastBackPressTime;
        /// <summary>
        /// Outer grid that LoadGrid wraps in a new ScrollView on every call. Rows 0 and 1 hold
        /// _gridRow1 and _gridRow2, row 2 holds _gridRow3, and the disconnected overlay is laid
        /// over all three rows when it is shown.
        /// </summary>
        private Grid _masterGrid;
        private Grid _gridRow1;
        private Grid _gridRow2;
        /// <summary>
        /// Mode-dependent bottom panel. It is removed and set to null on a mode change so that the
        /// next panel can take row 2.
        /// </summary>
        private Grid _gridRow3;
        private Image _externalTemperatureIcon;
        private LabelTitleLibPages _externalTemperature;
        private Image _externalWeatherIcon;
        private LabelTitleLibPages _externalWeather;
        /// <summary>
        /// Shown instead of the outdoor temperature and weather when a geolocation error had been
        /// reported before the outdoor row was built.
        /// </summary>
        private LabelActionResultLibPages _errorLabel;
        private StackLayout _externalTemperatureRight;
        /// <summary>
        /// Overlay covering all rows of _masterGrid. The disconnect toolbar item adds it; it is
        /// removed when the connection flag clears, when its close event fires or when the page
        /// disappears.
        /// </summary>
        private DisconnectedView _disconnectedView;
        /// <summary>
        /// Created once in the constructor. OnIsDisconnectedVisible swaps it with the base class's
        /// EmptyToolbarItem.
        /// </summary>
        private ToolbarItem _disconnectToolBarItem;
        /// <summary>
        /// The five action buttons are created once by CreateControls and placed into each newly
        /// built bottom panel, so their command and enabled bindings carry over across mode
        /// changes.
        /// </summary>
        private DefaultButton _btnEditManual;
        private DefaultButton _btnCancelManual;
        private DefaultButton _btnManualMode;
        private DefaultButton _btnOnOff;
        private DefaultButton _buttonBoost;
        private AbsoluteLayout _mainLayout;
        private readonly ProgramModeViewModel _viewModel;
        /// <summary>
        /// Set from the geolocation error message. It is read only when the outdoor row is built,
        /// so a new value takes effect the next time OnAppearing rebuilds that row.
        /// </summary>
        private bool _isLocationError;

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public ProgramModeView()
        {
            // Resolved first, because CreateControls, LoadGrid and the bindings below all read
            // from this instance.
            _viewModel = Bootstrapper.Instance.Container.Resolve<ProgramModeViewModel>();
            BindingContext = _viewModel;

            Title = AppResources.SWIPEMENU_HOME;

            // CreateMasterGrid places its arguments at rows 0 and 1 in the order given.
            // _isLocationError is still false here, because the geolocation subscription is made
            // later, so the first outdoor row starts with the temperature controls visible.
            _gridRow1 = CreateExternalTemperatureGrid();
            _gridRow2 = CreateHomeTemperatureGrid();
            _masterGrid = CreateMasterGrid(_gridRow1, _gridRow2);                

            _disconnectedView = new DisconnectedView()
            {
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // The buttons must exist before LoadGrid runs, because the bottom panels it builds
            // place them.
            CreateControls();

            // First build of the bottom row. It runs before _previousMode is copied from the view
            // model, so this call compares the mode against the field's default enum value.
            LoadGrid();

            // A successful LoadGrid also assigns this at its end. Repeating it here keeps the
            // field in step with the view model even when that call threw and only logged the
            // error.
            _previousMode = _viewModel.Mode;

            // Subscribe for TIMELINE REFRESH notification.
            MessagingCenter.Subscribe<ViewModelBase, string>(this, CommunicationMessage.TimelineRefresh.ToString(), (source, str) =>
            {
                LoadGrid();
            });

            // Subscribe for GEOLOCATORERROR notification.
            MessagingCenter.Subscribe<string, bool>(this, CommunicationMessage.GeolocationError.ToString(), (p, result) =>
            {
                _isLocationError = result;
            });

            _alert = DependencyService.Get<IAlert>();

            // Tapping the item places the disconnected overlay at row 0 across all three rows. It
            // then calls LoadGrid, which rewraps the master grid. On a mode change, LoadGrid also
            // re-adds the overlay last so that it stays above the new bottom row.
            _disconnectToolBarItem = new ToolbarItem(string.Empty, Constants.SmallDisconnectedSpinnerImage, () =>
            {
                _masterGrid.Children.Add(_disconnectedView, 0, 0);
                Grid.SetRowSpan(_disconnectedView, 3);

                LoadGrid();
            }, ToolbarItemOrder.Default, 0);

            // set binding with the view model.
            SetBinding(IsDisconnectedVisibleProperty, new Binding(AreConnectionProblems));
        }

        #endregion

        #region Private methods        

        /// <summary>
        /// Builds the shared action buttons. Edit and cancel use the same gray background as the
        /// panels. Manual, boost and off are transparent icons: boost is 75 units, matching the
        /// fixed 75-unit button row of the program panel, and the others are 37. Each command is
        /// bound by name to the view model, and each IsEnabled is the negation of the
        /// connection-problem flag.
        /// </summary>
        private void CreateControls()
        {
            _btnEditManual = new DefaultButton(ImageOrientation.Horizontal) { FullSize = true, Source = "icon_edit.png", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, BackgroundColor = BelsavoColor.Gray40 };

            _btnEditManual.SetBinding(DefaultButton.ClickCommandProperty, new Binding("EditClick"));
            _btnEditManual.SetBinding(DefaultButton.IsEnabledProperty, new Binding(AreConnectionProblems, converter: new NegationConverter()));

            _btnCancelManual = new DefaultButton(ImageOrientation.Horizontal) { Source = "cancel.png", FullSize = true, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, BackgroundColor = BelsavoColor.Gray40 };

            _btnCancelManual.SetBinding(DefaultButton.ClickCommandProperty, new Binding("CancelClick"));
            _btnCancelManual.SetBinding(DefaultButton.IsEnabledProperty, new Binding(AreConnectionProblems, converter: new NegationConverter()));


            _btnManualMode = new DefaultButton(ImageOrientation.Horizontal) { BackgroundColor = Color.Transparent, FullSize = true, ImageHeightRequest = 37, ImageWidthRequest = 37, Source = "icon_manual.png" };

            _btnManualMode.SetBinding(DefaultButton.ClickCommandProperty, new Binding("SwitchToManualModeClick"));
            _btnManualMode.SetBinding(DefaultButton.IsEnabledProperty, new Binding(AreConnectionProblems, converter: new NegationConverter()));

            _buttonBoost = new DefaultButton(ImageOrientation.Horizontal) { FullSize = true, BackgroundColor = Color.Transparent, ImageHeightRequest = 75, ImageWidthRequest = 75, HeightRequest = 75, Source = "icon_boost.png" };

            _buttonBoost.SetBinding(DefaultButton.ClickCommandProperty, new Binding("SwitchToBoostModeClick"));
            _buttonBoost.SetBinding(DefaultButton.IsEnabledProperty, new Binding(AreConnectionProblems, converter: new NegationConverter()));

            _btnOnOff = new DefaultButton(ImageOrientation.Horizontal) { FullSize = true, BackgroundColor = Color.Transparent, ImageHeightRequest = 37, ImageWidthRequest = 37, Source = "icon_off.png" };

            _btnOnOff.SetBinding(DefaultButton.ClickCommandProperty, new Binding("SwitchToOffModeClick"));
            _btnOnOff.SetBinding(DefaultButton.IsEnabledProperty, new Binding(AreConnectionProblems, converter: new NegationConverter()));
        }

        /// <summary>
        /// Brings the bottom row in line with the view model's mode. When the mode changed, or is
        /// None, the old panel is removed and a new one is built. A new timeline receives its data
        /// only from the panel's first SizeChanged event, after it has been laid out; an unchanged
        /// mode refills the existing timeline at once. The page content is then replaced by a
        /// background image under a scroll view holding the master grid. An exception is logged and
        /// leaves _previousMode unchanged.
        /// </summary>
        private void LoadGrid()
        {
            // Captured by the SizeChanged handlers below. Each LoadGrid call gets its own flag, so
            // each newly built panel is filled at most once, on its first resize, and later
            // resizes do not refill it.
            bool once = true;
            try
            {
                // Example: previous Program and now Manual gives true and a new manual panel.
                // Previous Program and still Program gives false, and the existing program
                // timeline is refilled. None always gives true, so the None panel is rebuilt on
                // every call.
                bool isNewMode = _previousMode != _viewModel.Mode || _viewModel.Mode == ThermostatViewMode.None;
                // The null check skips removal when no bottom panel has been built yet.
                if (_gridRow3 != null && isNewMode)
                {
                    _masterGrid.Children.Remove(_gridRow3);
                    _gridRow3 = null;
                }

                switch (_viewModel.Mode)
                {
                    case ThermostatViewMode.Program:
                        if (isNewMode)
                        {
                            // The panel is built now. The timeline gets its mode, data provider,
                            // label and events only when the panel is first sized.
                            _gridRow3 = CreateProgramModeTimelineGrid();
                            _gridRow3.SizeChanged += (s, evt) =>
                            {
                                if (once)
                                {
                                    once = false;
                                    // The label shows the localized default program name when the
                                    // data provider's profile file is named
                                    // device_program_profile_0.xml, and the provider's ProgramName
                                    // otherwise.
                                    _programModeTimeline.Mode = _viewModel.Mode;
                                    // Set Data Provider
                                    _programModeTimeline.DataProvider = _viewModel.DataProvider;
                                    // Set label text
                                    _programModeTimeline.SetLabelText(_viewModel.DataProvider.ProfileFileName == "device_program_profile_0.xml" ? AppResources.DEFAULT_NAME_PROGRAM : _viewModel.DataProvider.ProgramName, ThermoColor.CoolAntigelo);
                                    _programModeTimeline.ShowNowLabel = true;
                                    _programModeTimeline.AddTimelineItems(_viewModel.UpcomingEvents, false);
                                }
                            };
                        }
                        else
                        {
                            // The mode is the same as before, so the program timeline from the
                            // earlier build is updated in place with the same steps as the
                            // deferred fill.
                            _programModeTimeline.Mode = _viewModel.Mode;
                            // Set Data Provider
                            _programModeTimeline.DataProvider = _viewModel.DataProvider;
                            // Set label text
                            _programModeTimeline.SetLabelText(_viewModel.DataProvider.ProfileFileName == "device_program_profile_0.xml" ? AppResources.DEFAULT_NAME_PROGRAM : _viewModel.DataProvider.ProgramName, ThermoColor.CoolAntigelo);
                            _programModeTimeline.ShowNowLabel = true;
                            _programModeTimeline.AddTimelineItems(_viewModel.UpcomingEvents, false);
                        }

                        break;

                    // Manual and off share one panel builder. It uses the mode to pick the icon
                    // and the title, and to decide whether the set point is shown.
                    case ThermostatViewMode.Manual:
                    case ThermostatViewMode.ThermostatOff:
                        if (isNewMode)
                        {
                            // Built now and filled by SetTimelineGrid on the panel's first size
                            // change.
                            _gridRow3 = CreateManualModeTimelineGrid();
                            _gridRow3.SizeChanged += (s, evt) =>
                            {
                                if (once)
                                {
                                    once = false;
                                    SetTimelineGrid();
                                }
                            };
                        }
                        else
                        {
                            // The mode is unchanged, so the timeline built by an earlier call is
                            // refilled.
                            SetTimelineGrid();
                        }
                        break;

                    // The boost panel follows the same deferred-fill pattern as manual and off.
                    case ThermostatViewMode.BoostMode:
                        if (isNewMode)
                        {
                            _gridRow3 = CreateBoostModeTimelineGrid();

                            _gridRow3.SizeChanged += (s, evt) =>
                            {
                                if (once)
                                {
                                    once = false;
                                    SetTimelineGrid();
                                }
                            };
                        }
                        else
                        {
                            SetTimelineGrid();
                        }
                        break;

                    // None reuses the program panel layout but never fills its timeline, so the
                    // timeline keeps the weekly-program label set when it was created.
                    case ThermostatViewMode.None:
                        if (isNewMode)
                        {
                            _gridRow3 = CreateProgramModeTimelineGrid();
                        }
                        break;
                }

                // Only a newly built panel needs placing; when the mode is unchanged, the existing
                // panel stays in row 2.
                if (isNewMode)
                {
                    _masterGrid.Children.Add(_gridRow3, 0, 2);

                    // Removing and re-adding the overlay moves it to the end of the child list, so
                    // it is drawn over the panel just added.
                    if (_masterGrid.Children.Contains(_disconnectedView)) 
                    {
                        _masterGrid.Children.Remove(_disconnectedView);
                        _masterGrid.Children.Add(_disconnectedView);
                    }
                }

                // The content tree is rebuilt on every call: _masterGrid goes into a new
                // ScrollView above a background image. The proportional rectangle (0,0,1,1) with
                // AbsoluteLayoutFlags.All makes both children fill the page.
                var scroll = new ScrollView() { Content = _masterGrid };

                Image backgorund = new Image() { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };

                Content = new AbsoluteLayout
                {
                    Children =
                        {
                            { backgorund, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
                            { scroll, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All }
                        }
                };

                // Recorded only after the layout succeeded, so after a failed call the next call
                // still treats a differing mode as a mode change.
                _previousMode = _viewModel.Mode;
            }
            catch (Exception ex)
            {
                // The error is logged with the current time rather than rethrown, so callers such
                // as the message handlers and the toolbar tap never see the failure.
                cLogger.TraceIt("ProgramModeView", ex.Message, cLogger.enLoggingType.Error, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), ex, false);
            }
        }
         
        /// <summary>
        /// Sets the timeline grid.
        /// </summary>
        private void SetTimelineGrid()
        {
            // Used for the manual, off and boost modes. It reads _timelineGrid, which the matching
            // Create method set; building the program panel nulls it through ClearTimelineGrid.
            _timelineGrid.Mode = _viewModel.Mode;
            _timelineGrid.DataProvider = _viewModel.DataProvider;
            _timelineGrid.AddTimelineItems(_viewModel.UpcomingEvents, false);
        }

        /// <summary>
        /// Creates the boost mode timeline grid.
        /// </summary>
        /// <returns>Grid.</returns>
        private Grid CreateBoostModeTimelineGrid()
        {
            // Vertical stack: bold boost title, a 7-unit gap, the small boost image and then the
            // timeline. Below them is a row with the edit and cancel buttons.
            Image imgBoost = new Image()
            {
                Source = "img_boost_small.png",
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center
            };

            LabelLibPages labelManualStatus = new LabelLibPages()
            {
                Text = AppResources.TITLE_BOOST,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };            
            
            // Stops and drops any earlier timeline before the new one is assigned, so the old
            // timer no longer runs for a panel that is about to be removed.
            ClearTimelineGrid();

            _timelineGrid = new BelsavoTimelineGrid(true)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Mode = _viewModel.Mode
            };

            // The timeline's elapsed-time command is bound to the same CancelClick command as the
            // cancel button, resolved through the inherited binding context.
            _timelineGrid.SetBinding(BelsavoTimelineGrid.ElapsedTimeCommandProperty, new Binding("CancelClick"));

            Grid topGrid = new Grid() { VerticalOptions = LayoutOptions.Center };

            topGrid.RowDefinitions = new RowDefinitionCollection() { new RowDefinition() { Height = GridLength.Auto }, 
                new RowDefinition(){ Height = new GridLength(7) }, 
                new RowDefinition(){Height = GridLength.Auto},
                new RowDefinition(){Height = GridLength.Auto}      };

            topGrid.Children.Add(labelManualStatus, 0, 0);
            topGrid.Children.Add(imgBoost, 0, 2);
            topGrid.Children.Add(_timelineGrid, 0, 3);

            // Two 5-star columns split the width evenly; for example, 300 units gives 150 for edit
            // and 150 for cancel.
            Grid secondTopGrid = new Grid() { ColumnDefinitions = new ColumnDefinitionCollection() { new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) } }, VerticalOptions = LayoutOptions.Start };

            secondTopGrid.Children.Add(_btnEditManual, 0, 0);
            secondTopGrid.Children.Add(_btnCancelManual, 1, 0);

            Grid masterGrid = new Grid
            {
                Padding = 16,
                BackgroundColor = BelsavoColor.Gray40
            };

            // The star row takes the height that remains after the auto-sized button row.
            masterGrid.RowDefinitions = new RowDefinitionCollection() {
                new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition() { Height = GridLength.Auto } };

            masterGrid.Children.Add(topGrid, 0, 0);
            masterGrid.Children.Add(secondTopGrid, 0, 1);

            return masterGrid;
        }

        /// <summary>
        /// Creates the manual mode timeline grid.
        /// </summary>
        /// <returns>Grid.</returns>
        private Grid CreateManualModeTimelineGrid()
        {
            // Set point label bound to the view model. It is added only in manual mode, so the off
            // panel shows just the off icon.
            LabelLibPages txtTemperature = new LabelLibPages()
            {
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
            };

            txtTemperature.SetBinding(Label.TextProperty, new Binding("SetPointTemperatureDegrees"));

            //Row 1 - Status manual mode
            StackLayout manualStatusLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.Center };

            // The icon and the title both come from the mode at build time. Manual and
            // ThermostatOff are different modes, so switching between them makes LoadGrid rebuild
            // the panel, and both are picked again.
            manualStatusLayout.Children.Add(new Image() { Source = _viewModel.Mode == ThermostatViewMode.Manual ? "icon_hand.png" : "img_off_small.png" });

            if(_viewModel.Mode == ThermostatViewMode.Manual)  
                manualStatusLayout.Children.Add(txtTemperature);

            LabelLibPages labelManualStatus = new LabelLibPages()
            {
                Text = _viewModel.Mode == ThermostatViewMode.Manual ? AppResources.TITLE_THERMOSTAT_MANUAL : AppResources.TITLE_THERMOSTAT_OFF,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            ClearTimelineGrid();

            _timelineGrid = new BelsavoTimelineGrid(true)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Mode = _viewModel.Mode
            };

            _timelineGrid.SetBinding(BelsavoTimelineGrid.ElapsedTimeCommandProperty, new Binding("CancelClick"));

            Grid topGrid = new Grid() { VerticalOptions = LayoutOptions.Center };

            topGrid.RowDefinitions = new RowDefinitionCollection() { new RowDefinition() { Height = GridLength.Auto }, 
                new RowDefinition(){ Height = new GridLength(7) }, 
                new RowDefinition(){Height = GridLength.Auto},
                new RowDefinition(){Height = GridLength.Auto}      };
            topGrid.Children.Add(labelManualStatus, 0, 0);
            topGrid.Children.Add(manualStatusLayout, 0, 2);
            topGrid.Children.Add(_timelineGrid, 0, 3);

            Grid secondTopGrid = new Grid() { ColumnDefinitions = new ColumnDefinitionCollection() { new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(5, GridUnitType.Star) } } , VerticalOptions = LayoutOptions.Start};
            secondTopGrid.Children.Add(_btnEditManual, 0, 0);
            secondTopGrid.Children.Add(_btnCancelManual, 1, 0);

            Grid masterGrid = new Grid
            {
                Padding = 16,
                BackgroundColor = BelsavoColor.Gray40
            };

            masterGrid.RowDefinitions = new RowDefinitionCollection() {
                new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition() { Height = GridLength.Auto } };
            masterGrid.Children.Add(topGrid, 0, 0);
            masterGrid.Children.Add(secondTopGrid, 0, 1);


            return masterGrid;
        }

        /// <summary>
        /// Creates the program mode timeline grid.
        /// </summary>
        /// <returns>Grid.</returns>
        private Grid CreateProgramModeTimelineGrid()
        {
            // The fixed width of 80 keeps the centered set point label the same width whatever its
            // text.
            LabelTitleLibPages txtTemperature = new LabelTitleLibPages()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                WidthRequest = 80
            };

            txtTemperature.SetBinding(Label.TextProperty, new Binding("SetPointTemperatureDegrees"));

            StackLayout programLayout = new StackLayout() { HorizontalOptions = LayoutOptions.Center };

            programLayout.Children.Add(txtTemperature);

            ClearTimelineGrid();

            _programModeTimeline = new BelsavoTimelineGrid(true)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,

            };
            _programModeTimeline.SetBinding(BelsavoTimelineGrid.ElapsedTimeCommandProperty, new Binding("CancelClick"));
            // Placeholder label. LoadGrid replaces it with the program name once the panel is
            // first sized, except in None mode.
            _programModeTimeline.SetLabelText(AppResources.WEEKLY_PROGRAM, ThermoColor.CoolAntigelo);

            Grid topChildrenGrid = new Grid() { RowDefinitions = new RowDefinitionCollection { new RowDefinition() { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto } } };

            topChildrenGrid.Children.Add(programLayout, 0, 0);
            topChildrenGrid.Children.Add(_programModeTimeline, 0, 1);
            topChildrenGrid.VerticalOptions = LayoutOptions.Center;

            Grid btnsGrid = new Grid() { Padding = new Thickness(16), BackgroundColor = BelsavoColor.Gray40 };

            // Columns 3:4:3 give the boost button the middle 40 percent; for example, 300 units
            // splits into 90, 120 and 90. The second row is fixed at 75 units, the size of the
            // boost icon.
            btnsGrid.ColumnDefinitions = new ColumnDefinitionCollection() { new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(3, GridUnitType.Star) } };
            btnsGrid.RowDefinitions = new RowDefinitionCollection() { new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }, new RowDefinition() { Height = new GridLength(75) } };

            btnsGrid.Children.Add(topChildrenGrid, 0, 0);
            // The status block spans all three columns above the buttons.
            Grid.SetColumnSpan(topChildrenGrid, 3);

            btnsGrid.Children.Add(_btnManualMode, 0, 1);
            btnsGrid.Children.Add(_buttonBoost, 1, 1);
            btnsGrid.Children.Add(_btnOnOff, 2, 1);

            return btnsGrid;
        }

        /// <summary>
        /// Clears the timeline grid.
        /// </summary>
        private void ClearTimelineGrid()
        {
            // Both timelines are stopped and dropped whatever panel comes next, so only the
            // timeline created after this call keeps a running timer.
            if (_timelineGrid != null)
            {
                _timelineGrid.StopTimer();
                _timelineGrid = null;
            }

            if (_programModeTimeline != null)
            {
                _programModeTimeline.StopTimer();
                _programModeTimeline = null;
            }
        }

        /// <summary>
        /// Creates the home temperature grid.
        /// </summary>
        /// <returns>Grid.</returns>
        private Grid CreateHomeTemperatureGrid()
        {
            // Row 0 (30 units) holds the location name, row 1 is a 15-unit gap, and row 2 holds
            // the indoor temperature between the location image and the humidity reading.
            LabelLibPages homeLocation = new LabelLibPages()
            {
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Center
            };

            homeLocation.SetBinding(Label.TextProperty, new Binding("LocationName"));

            var locationButton = new Image()
            {
                Margin = new Thickness(0, 0, 0, Device.OnPlatform(15, 15, 15)),
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.End
            };

            // The view model's LoadState supplies the image source directly.
            locationButton.SetBinding(Image.SourceProperty, new Binding("LoadState"));

            LabelLibPages internalTempLabel = new LabelLibPages()
            {
                FontSize = Device.OnPlatform(65, 65, 65)
            };

            internalTempLabel.SetBinding(Label.TextProperty, new Binding("InternalTemperatureDegrees"));

            LabelTitleLibPages humidityTempLabel = new LabelTitleLibPages();

            humidityTempLabel.SetBinding(Label.TextProperty, new Binding("HumidityPerc"));

            var humidityStackLayout = new StackLayout() { Orientation = StackOrientation.Horizontal, VerticalOptions = LayoutOptions.End, HorizontalOptions = LayoutOptions.Start, Margin = new Thickness(0, 0, 0, Device.OnPlatform<int>(10, 10, 10))};
            humidityStackLayout.Children.Add(new Image() { Source = ImageSource.FromFile("icon_humidity.png") });
            humidityStackLayout.Children.Add(humidityTempLabel);

            var temperatureGrid = new Grid() { RowSpacing = 0, ColumnSpacing = 0, VerticalOptions = LayoutOptions.Center };

            // The ratio 2.5:5:2.5 gives the temperature half the width; for example, 400 units
            // splits into 100, 200 and 100.
            temperatureGrid.ColumnDefinitions = new ColumnDefinitionCollection() {
                new ColumnDefinition() {Width = new GridLength(2.5, GridUnitType.Star)},
                new ColumnDefinition() {Width = new GridLength(5, GridUnitType.Star)},
                new ColumnDefinition() {Width = new GridLength(2.5, GridUnitType.Star)}
            };

            temperatureGrid.Children.Add(locationButton, 0, 0);
            temperatureGrid.Children.Add(internalTempLabel, 1, 0);
            temperatureGrid.Children.Add(humidityStackLayout, 2, 0);

            Grid masterGrid = new Grid()
            {
                BackgroundColor = BelsavoColor.Gray40,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Margin = new Thickness(0, 2, 0, 0),
                VerticalOptions = LayoutOptions.Center
            };

            masterGrid.RowDefinitions = new RowDefinitionCollection() {
                new RowDefinition() { Height = Device.OnPlatform<int>(30, 30, 30) },
                new RowDefinition() { Height = Device.OnPlatform<int>(15, 15, 15) },
                new RowDefinition() { Height = GridLength.Auto }
            };

            masterGrid.Children.Add(homeLocation, 0, 0);
            masterGrid.Children.Add(temperatureGrid, 0, 2);

            return masterGrid;
        }

        /// <summary>
        /// Creates the external temperature grid.
        /// </summary>
        /// <returns>Grid.</returns>
        private Grid CreateExternalTemperatureGrid()
        {
            // Builds the outdoor strip with the location name above the outdoor temperature and
            // weather. When a geolocation error was recorded, it shows an error message in their
            // place.
            LabelLibPages txtLocationName = new LabelLibPages()
            {
                VerticalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.Center,
            };

            txtLocationName.SetBinding(Label.TextProperty, new Binding("HomeLocation"));

            _errorLabel = new LabelActionResultLibPages()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = AppResources.GEOLOCATION_ERROR,
                LineBreakMode = LineBreakMode.WordWrap,
                IsVisible = false,
                FontSize = Device.OnPlatform<int>(14, 14, 14),
            };

            _externalTemperature = new LabelTitleLibPages
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = Device.OnPlatform<int>(20, 20, 20)
            };

            _externalTemperature.SetBinding(Label.TextProperty, new Binding("ExternalTemperatureDegrees"));

            _externalTemperatureIcon = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile("icon_out_temp.png")
            };

            _externalWeather = new LabelTitleLibPages()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            _externalWeather.SetBinding(Label.TextProperty, new Binding("ExternalWeather"));
            _externalWeather.FontSize = Device.OnPlatform<int>(15, 15, 15);

            _externalWeatherIcon = new Image()
            {
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile(NotManagedFields.weatherIcon)
            };

            _externalWeatherIcon.SetBinding(Image.SourceProperty, new Binding("ExternalIcon"));

            _externalTemperatureRight = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false) };
            _externalTemperatureRight.Children.Add(_externalWeatherIcon);
            _externalTemperatureRight.Children.Add(_externalWeather);

            // Checked once per build. After a reported geolocation error, the temperature and
            // weather controls are hidden, the error label is shown and a Firebase event records
            // an empty address.
            if (_isLocationError)
            {
                _externalTemperature.IsVisible = false;
                _externalWeatherIcon.IsVisible = false;
                _externalWeather.IsVisible = false;
                _externalTemperatureRight.IsVisible = false;
                _errorLabel.IsVisible = true;
                DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.ThermostatEmptyAddress, "Empty address", "");
            }

            // Columns 2:2:6 take 20, 20 and 60 percent of the width. Rows 4:6 share the height
            // above a fixed 2-unit bottom row.
            Grid externalTemperatureGrid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) },
                    new ColumnDefinition() { Width = new GridLength(6, GridUnitType.Star) }
                },
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition() { Height = new GridLength(4, GridUnitType.Star) },
                    new RowDefinition() { Height = new GridLength(6, GridUnitType.Star) },
                    new RowDefinition() { Height = new GridLength(2, GridUnitType.Absolute) }
                },
                BackgroundColor = BelsavoColor.Gray30
            };

            externalTemperatureGrid.Children.Add(txtLocationName, 0, 0);
            Grid.SetColumnSpan(txtLocationName, 4);
            // The error label starts at column 1, row 1, in the cells of the temperature and
            // weather controls it stands in for when they are hidden.
            externalTemperatureGrid.Children.Add(_errorLabel, 1, 1);
            Grid.SetColumnSpan(_errorLabel, 3);
            Grid.SetRowSpan(_errorLabel, 2);
            externalTemperatureGrid.Children.Add(_externalTemperatureIcon, 0, 1);    
            externalTemperatureGrid.Children.Add(_externalTemperature, 1, 1);
            externalTemperatureGrid.Children.Add(_externalTemperatureRight, 2, 1);          

            return externalTemperatureGrid;
        }

        /// <summary>
        /// Places each given grid in column 0 at successive rows from 0, in argument order. The two
        /// auto rows fit the outdoor and indoor rows, and LoadGrid later adds the bottom panel at
        /// row 2.
        /// </summary>
        private Grid CreateMasterGrid(params Grid[] rows)
        {
            Grid grid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition() { Height = GridLength.Auto },
                    new RowDefinition() { Height = GridLength.Auto },
                }
            };

            int index = 0;
            foreach ( Grid row in rows )
                grid.Children.Add(row, 0, index++ );

            return grid;
        }
        #endregion

        #region Events        

        /// <summary>
        /// Property-changed callback for IsDisconnectedVisible. Each branch removes both toolbar
        /// items before adding one, so the toolbar never holds either item twice and exactly one of
        /// the two is left. Clearing the flag also removes the overlay. Setting the flag does not
        /// add the overlay; only a tap on the toolbar item does.
        /// </summary>
        private static void OnIsDisconnectedVisible(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is ProgramModeView programModeView)
            {
                // Values that are not bool are ignored.
                if (newValue is bool)
                {
                    bool isVisible = (bool)newValue;

                    if (isVisible)
                    {
                        programModeView.ToolbarItems.Remove(programModeView._disconnectToolBarItem);
                        programModeView.ToolbarItems.Remove(programModeView.EmptyToolbarItem);
                        programModeView.ToolbarItems.Add(programModeView._disconnectToolBarItem);
                    }
                    else
                    {
                        programModeView.ToolbarItems.Remove(programModeView.EmptyToolbarItem);
                        programModeView.ToolbarItems.Remove(programModeView._disconnectToolBarItem);
                        programModeView.ToolbarItems.Add(programModeView.EmptyToolbarItem);

                        programModeView._masterGrid.Children.Remove(programModeView._disconnectedView);
                    }
                }
            }
        }

        /// <summary>
        /// Handler for the overlay's close event. It is attached in OnAppearing and detached in
        /// OnDisappearing.
        /// </summary>
        private void OnCloseClicked(object sender, EventArgs arg)
        {
            _masterGrid.Children.Remove(_disconnectedView);
        }
        /// <summary>
        /// With a null view model or at most one gateway, the first press shows a message and is
        /// consumed by returning true. A second press within 4000 ms marks the app as forced to
        /// background and falls through to the base handling. With more than one gateway, the base
        /// handling runs directly.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            bool result = false;

            if (_viewModel == null || !_viewModel.HasMoreThanOneGateway)
            {
                // Both sides are milliseconds since DateTime.MinValue. Example: a message shown at
                // T followed by a press at T+3000 fails the test (T is not below T-1000), so the
                // press closes. A press at T+5000 passes and shows the message again. Because the
                // field starts at 0, the first press always shows the message.
                if (_lastBackPressTime < (DateTime.UtcNow - DateTime.MinValue).TotalMilliseconds - 4000)
                {
                    // Show some message to the customer.
                    _alert.LongAlert(AppResources.BACK_BUTTON_MESSAGE);
                    _lastBackPressTime = (DateTime.UtcNow - DateTime.MinValue).TotalMilliseconds;
                    result = true;
                }
                else
                {
                    // Allow back press to close the app
                    cAppData.Instance.IsForcedBackground = true;
                    result = base.OnBackButtonPressed();
                }
            }
            else
            {
                result = base.OnBackButtonPressed();
            }
            
            return result;
        }

        /// <summary>
        /// Rebuilds the outdoor and indoor rows each time the page appears, at the same rows 0 and
        /// 1, so a geolocation error received since the last build is reflected.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (_gridRow1 != null && _gridRow2 != null)
            {
                _masterGrid.Children.Remove(_gridRow1);
                _masterGrid.Children.Remove(_gridRow2);

                _gridRow1 = CreateExternalTemperatureGrid();
                _gridRow2 = CreateHomeTemperatureGrid();

                _masterGrid.Children.Add(_gridRow1, 0, 0);
                _masterGrid.Children.Add(_gridRow2, 0, 1);

            }
                

            // Paired with the removal in OnDisappearing, so the handler is attached once per
            // appearance.
            _disconnectedView.CloseClicked += OnCloseClicked;
        }

        /// <summary>
        /// Stops whichever timeline is live and removes the overlay, so the overlay is not shown
        /// when the page appears again until the toolbar item is tapped.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _timelineGrid?.StopTimer();
            _programModeTimeline?.StopTimer();
            
            _masterGrid.Children.Remove(_disconnectedView);
            _disconnectedView.CloseClicked -= OnCloseClicked;
        }
        #endregion
    }
}
