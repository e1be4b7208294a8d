/*
 * Builds the home dashboard page in Xamarin.Forms. The page has an outdoor-weather header, a
 * two-by-two grid of four thermostat tiles, and a bottom area that is either the whole-house
 * action buttons or a timeline panel for the current whole-house mode. The constructor binds
 * everything to a DashboardViewModel taken from the Bootstrapper and subscribes to two
 * MessagingCenter messages: a timeline refresh that rebuilds or updates the bottom area, and a
 * geolocation error flag that swaps the weather readings for an error label. A refresh compares
 * the view model's AllHouseMode with the mode last built. On a change it replaces the grids in
 * rows 2 and 4 of the master grid; with an unchanged Manual, ThermostatOff or BoostMode it only
 * reloads the existing timeline. Tiles and timeline data are put into rebuilt grids from their
 * SizeChanged handlers, and leaving the page takes two back presses within four seconds.
 */
using System;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Helpers;
using Galsarel.App.Common.Thermostat;
using static Galsarel.App.Common.Thermostat.Constants;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Thermostat.Views
{
    /// <summary>
    /// Its layout is built once in the constructor; afterwards only the children in rows 2 and 4 of
    /// _masterGrid are replaced, and that work is marshalled onto the main thread.
    /// </summary>
    public class DashboardView : ViewBase
    {
        /// <summary>
        /// Binding path on the page's view model that each whole-house, Edit and Cancel button
        /// reads through a NegationConverter, so those buttons are disabled while the property is
        /// true.
        /// </summary>
        private const string AllGwHaveConnectionProblems = "AllGwHaveConnectionProblems";
        /// <summary>
        /// Resolved from DependencyService at the end of the constructor and used only by
        /// OnBackButtonPressed to show the exit hint.
        /// </summary>
        private readonly IAlert _alert;

        /// <summary>
        /// The page's BindingContext; child views that don't set their own context inherit it, so
        /// the string bindings on buttons, labels and the timeline resolve against it.
        /// </summary>
        private readonly DashboardViewModel _viewModel;
        /// <summary>
        /// Five rows: header (Auto), a 2-unit gap, the thermostat grid (star), another 2-unit gap,
        /// and the bottom area; only the last row's height changes between modes.
        /// </summary>
        private readonly Grid _masterGrid;
        /// <summary>
        /// The four tile views are created once and each keeps its own BindingContext (Thermostat1
        /// to Thermostat4); rebuilding the thermostat grid re-adds these same instances rather than
        /// creating new tiles.
        /// </summary>
        private readonly DashboardItemView _thermostat1;
        private readonly DashboardItemView _thermostat2;
        private readonly DashboardItemView _thermostat3;
        private readonly DashboardItemView _thermostat4;

        /// <summary>
        /// Holds whichever bottom panel sits in master row 4, the button grid or a timeline panel;
        /// set to null while a mode change is being rebuilt.
        /// </summary>
        private Grid _allButtonOrTimelineGrid;
        /// <summary>
        /// Inner timeline control of the current timeline panel; null until a timeline panel is
        /// first created and right after ClearTimelineGrid, and SetTimelineGridMode dereferences
        /// it.
        /// </summary>
        private BelsavoTimelineGrid _timelineGrid;
        /// <summary>
        /// Occupies master row 2 and is replaced by a fresh empty grid on every mode change.
        /// </summary>
        private Grid _gridThermostats;

        /// <summary>
        /// Mode the bottom area was last built for; a refresh rebuilds only when the view model's
        /// AllHouseMode differs from it.
        /// </summary>
        private ThermostatViewMode _previousAllHouseMode;
        public enConnectionStatus ConnectionStatus;
        /// <summary>
        /// Milliseconds since DateTime.MinValue of the last press that showed the exit hint;
        /// starting at 0, the first press always shows the hint because the current count is far
        /// above 4000.
        /// </summary>
        private double _lastBackPressTime;
        private Image _externalTemperatureIcon;
        private LabelTitleLibPages _externalTemperature;
        private Image _externalWeatherIcon;
        private LabelTitleLibPages _externalWeather;
        private LabelActionResultLibPages _errorLabel;
        private StackLayout _externalTemperatureRight;

        public DashboardView()
        {
            // The view model becomes the page's binding context, which every string binding below
            // resolves against unless a child sets its own.
            _viewModel = Bootstrapper.InstanceOf<DashboardViewModel>();
            BindingContext = _viewModel;
            Title = AppResources.SWIPEMENU_HOME;

            // Builds the header and assigns the label and image fields that the GeolocationError
            // handler toggles, so it must run before that subscription can fire.
            var gridTemperatureExternal = CreateExternalTemperatureGrid();
            _allButtonOrTimelineGrid = CreateButtonGrid();

            // Each tile's BindingContext is its own thermostat item, so the
            // "ThermostatSelectedCommand" path below is looked up on that item, not on
            // DashboardViewModel.
            _thermostat1 = new DashboardItemView
            {
                BindingContext = _viewModel.Thermostat1
            };

            _thermostat1.SetBinding(DashboardItemView.ClickCommandProperty, "ThermostatSelectedCommand");

            _thermostat2 = new DashboardItemView
            {
                BindingContext = _viewModel.Thermostat2
            };
            _thermostat2.SetBinding(DashboardItemView.ClickCommandProperty, "ThermostatSelectedCommand");

            _thermostat3 = new DashboardItemView
            {
                BindingContext = _viewModel.Thermostat3
            };
            _thermostat3.SetBinding(DashboardItemView.ClickCommandProperty, "ThermostatSelectedCommand");

            _thermostat4 = new DashboardItemView
            {
                BindingContext = _viewModel.Thermostat4
            };
            _thermostat4.SetBinding(DashboardItemView.ClickCommandProperty, "ThermostatSelectedCommand");

            _gridThermostats = CreateThermostatsGrid();
            // Tile 1 goes top-left, 2 top-right, 3 bottom-left, 4 bottom-right;
            // GridThermostatsOnSizeChanged uses the same cells for rebuilt grids.
            _gridThermostats.Children.Add(_thermostat1, 0, 0);
            _gridThermostats.Children.Add(_thermostat2, 1, 0);
            _gridThermostats.Children.Add(_thermostat3, 0, 1);
            _gridThermostats.Children.Add(_thermostat4, 1, 1);

            // With the header and bottom panel sized Auto and the two fixed 2-unit gaps, the star
            // row 2 gives the thermostat grid all remaining height.
            _masterGrid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions =
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = new GridLength(2)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(2)},
                    new RowDefinition {Height = GridLength.Auto}
                }
            };
            _masterGrid.Children.Add(gridTemperatureExternal, 0, 0);
            _masterGrid.Children.Add(_gridThermostats, 0, 2);
            _masterGrid.Children.Add(_allButtonOrTimelineGrid, 0, 4);

            // The background image and the master grid both get proportional bounds (0,0,1,1) with
            // AbsoluteLayoutFlags.All, so each fills the page and the grid, added second, is drawn
            // over the image.
            Content = new AbsoluteLayout()
            {
                Children =
                {
                    { new Image {Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill}, new Rectangle(
    0,
    0,
    1,
    1), AbsoluteLayoutFlags.All},
                    { _masterGrid, new Rectangle(
    0,
    0,
    1,
    1), AbsoluteLayoutFlags.All}
                }
            };

            // The initial bottom grid is always the button grid, so that mode is recorded here and
            // the first refresh rebuilds for any other mode.
            _previousAllHouseMode = ThermostatViewMode.AllButton;

            // Any ViewModelBase sender can trigger this refresh and the string payload is ignored;
            // the Safe wrapper handles messages that arrive off the UI thread.
            MessagingCenter.Subscribe<ViewModelBase, string>(this, CommunicationMessage.AllHouseTimelineRefresh.ToString(), (source, str) =>
                    SafeCreateAllHouseOrTimelineGrid());

            // The bool payload means geolocation failed: true hides the temperature, weather icon,
            // weather text and right-hand stack and shows _errorLabel in the cells they occupied,
            // false does the reverse; the outdoor temperature icon is not toggled.
            MessagingCenter.Subscribe<string, bool>(this,
                CommunicationMessage.GeolocationError.ToString(),
                (p, result) =>
                { 
                    _externalTemperature.IsVisible = !result;
                    _externalWeatherIcon.IsVisible = !result;
                    _externalWeather.IsVisible = !result;
                   _externalTemperatureRight.IsVisible = !result;
                   _errorLabel.IsVisible = result;
                   // The event is logged on each message carrying true, not only on the first.
                   if (_errorLabel.IsVisible)
                   {
                       DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.EV_DASHBOARD_EXTERNAL_ERROR_TITLE, "Empty address");
                   }

                });

            _alert = DependencyService.Get<IAlert>();
        }

        /// <summary>
        /// Grid changes must run on the main thread; when already there the rebuild runs
        /// synchronously, otherwise it is queued and runs later.
        /// </summary>
        private void SafeCreateAllHouseOrTimelineGrid()
        {
            if (ThreadHelper.IsOnMainThread)
            {
                CreateAllHouseOrTimelineGrid();
            }
            else
            {
                Device.BeginInvokeOnMainThread(CreateAllHouseOrTimelineGrid);
            }
        }

        /// <summary>
        /// Example: previous AllButton, view model now BoostMode, so shouldCreateGrid is true; both
        /// old grids are removed, SetModeGrid builds a new thermostat grid and boost panel, they go
        /// into rows 2 and 4, and the previous mode becomes BoostMode. A later refresh still in
        /// BoostMode only calls SetTimelineGridMode on the existing timeline.
        /// </summary>
        private void CreateAllHouseOrTimelineGrid()
        {
            var shouldCreateGrid = _previousAllHouseMode != _viewModel.AllHouseMode;
            if (shouldCreateGrid)
            {
                // Both grids are detached and nulled before the switch so the new ones can take
                // the same rows; the null checks cover a rebuild after a failed one, which has
                // already cleared them.
                if (_allButtonOrTimelineGrid != null)
                {
                    _masterGrid.Children.Remove(_allButtonOrTimelineGrid);
                    _allButtonOrTimelineGrid = null;
                }

                if (_gridThermostats != null)
                {
                    _masterGrid.Children.Remove(_gridThermostats);
                    _gridThermostats = null;
                }
            }

            try
            {
                switch (_viewModel.AllHouseMode)
                {
                    // With an unchanged AllButton mode the existing button grid is left as it is.
                    case ThermostatViewMode.AllButton:
                        if (shouldCreateGrid)
                        {
                            // Same five rows as the constructor's, restoring an Auto-height bottom
                            // row after a timeline mode made it a star row.
                            _masterGrid.RowDefinitions = new RowDefinitionCollection
                            {
                                new RowDefinition {Height = GridLength.Auto},
                                new RowDefinition {Height = new GridLength(2)},
                                new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                                new RowDefinition {Height = new GridLength(2)},
                                new RowDefinition {Height = GridLength.Auto}
                            };
                            _gridThermostats = CreateThermostatsGrid();
                            // The tiles are not added here; the handler adds them when the new
                            // grid's size changes after it is placed.
                            _gridThermostats.SizeChanged += GridThermostatsOnSizeChanged;
                            _allButtonOrTimelineGrid = CreateButtonGrid();
                        }
                        break;
                    // ThermostatOff shares the manual layout; the manual panel still tells the two
                    // apart by reading AllHouseMode itself.
                    case ThermostatViewMode.Manual:
                    case ThermostatViewMode.ThermostatOff:
                        SetModeGrid(shouldCreateGrid, ThermostatViewMode.Manual);
                        break;
                    case ThermostatViewMode.BoostMode:
                        SetModeGrid(shouldCreateGrid, ThermostatViewMode.BoostMode);
                        break;
                }

                // Added after the switch so both new grids exist, in the same rows the constructor
                // uses.
                if (shouldCreateGrid)
                {
                    _masterGrid.Children.Add(_gridThermostats, 0, 2);
                    _masterGrid.Children.Add(_allButtonOrTimelineGrid, 0, 4);
                }

                // Updated only when no exception was thrown; after a failure the old mode stays
                // recorded, so the next refresh is again treated as a mode change and builds fresh
                // grids.
                _previousAllHouseMode = _viewModel.AllHouseMode;
            }
            catch (Exception e)
            {
                // Errors are logged through cLogger and not rethrown, so a failed rebuild leaves
                // rows 2 and 4 as they stood when it stopped.
                cLogger.TraceIt("DashboardView", e.Message, cLogger.enLoggingType.Error, Utils.GetCurrentTime(), e);
            }

        }

        /// <summary>
        /// The mode argument only picks the boost or the manual panel. When rebuilding, the last
        /// master row becomes a star row of weight 1, so the thermostat grid and the panel split
        /// the leftover height equally: a 704-unit page with a 100-unit header leaves 704 − 100 − 4
        /// = 600, giving 300 each.
        /// </summary>
        private void SetModeGrid(bool shouldCreateGrid, ThermostatViewMode mode)
        {
            if (shouldCreateGrid)
            {
                _masterGrid.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = new GridLength(2)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(2)},
                    new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                };
                _gridThermostats = CreateThermostatsGrid();
                _gridThermostats.SizeChanged += GridThermostatsOnSizeChanged;
                _allButtonOrTimelineGrid = mode ==
                                           ThermostatViewMode.BoostMode
                    ? CreateBoostModeTimelineGrid()
                    : CreateManualModeTimelineGrid();

                // The timeline gets its mode and upcoming events once the panel is laid out; the
                // handler runs on every size change and sets AllHouseCommandOn each time.
                _allButtonOrTimelineGrid.SizeChanged += (s, e) =>
                {
                    SetTimelineGridMode();
                    _timelineGrid.AllHouseCommandOn = true;
                };
            }
            else
            {
                // With an unchanged timeline mode the existing timeline is updated in place with
                // the current mode and events instead of being rebuilt.
                SetTimelineGridMode();
            }
        }

        /// <summary>
        /// Requires _timelineGrid to be set; the Create...TimelineGrid methods assign it before
        /// either path here can reach this.
        /// </summary>
        private void SetTimelineGridMode()
        {
            _timelineGrid.Mode = _viewModel.AllHouseMode;
            _timelineGrid.AddTimelineItems(_viewModel.UpcomingEvents, false);
        }

        /// <summary>
        /// Adds the same four tile instances to whichever grid _gridThermostats currently holds, in
        /// the constructor's 2×2 cells; it reads the field, not the sender.
        /// </summary>
        private void GridThermostatsOnSizeChanged(object sender, EventArgs eventArgs)
        {
            _gridThermostats.Children.Add(_thermostat1, 0, 0);
            _gridThermostats.Children.Add(_thermostat2, 1, 0);
            _gridThermostats.Children.Add(_thermostat3, 0, 1);
            _gridThermostats.Children.Add(_thermostat4, 1, 1);
        }

        /// <summary>
        /// Returns an empty two-by-two grid with equal star rows and columns and padding of 16
        /// horizontally and 4 vertically; callers add the tiles.
        /// </summary>
        private Grid CreateThermostatsGrid()
        {
            var grid = new Grid
            {
                BackgroundColor = BelsavoColor.Gray30,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)}
                },
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition {Height = new GridLength(4, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(4, GridUnitType.Star)}
                },
                Padding = new Thickness(16, 4)
            };

            return grid;
        }

        /// <summary>
        /// Builds the panel for Manual and ThermostatOff: Manual gives the away image and title,
        /// any other mode the off image and title, followed by a timeline and Edit and Cancel
        /// buttons.
        /// </summary>
        private Grid CreateManualModeTimelineGrid()
        {
            var imageGrid = new StackLayout { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.Center, Orientation = StackOrientation.Horizontal };
            imageGrid.Children.Add(new Image
            {
                Source = _viewModel.AllHouseMode == ThermostatViewMode.Manual
                    ? "away_small.png"
                    : "img_off_small.png"
            });

            var titleTimelineLabel = new LabelLibPages
            {
                Text = _viewModel.AllHouseMode == ThermostatViewMode.Manual
                    ? AppResources.TITLE_ALLHOUSE_AWAY
                    : AppResources.TITLE_ALLHOUSE_TURN_OFF,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            // The previous timeline's timer is stopped before _timelineGrid is pointed at the new
            // instance.
            ClearTimelineGrid();

            // Mode is set here at construction; SetTimelineGridMode sets it again, with the
            // events, when the panel's size changes.
            _timelineGrid = new BelsavoTimelineGrid(false)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Mode = _viewModel.AllHouseMode
            };
            // The elapsed-time command binds to CancelCommand on the inherited DashboardViewModel,
            // the same command the Cancel button uses.
            _timelineGrid.SetBinding(BelsavoTimelineGrid.ElapsedTimeCommandProperty, new Binding("CancelCommand"));

            // Row 1 has zero height and no child, so title, image and timeline follow each other
            // directly.
            var gridTimeline = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = new GridLength(0)},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                }
            };

            gridTimeline.Children.Add(titleTimelineLabel, 0, 0);
            gridTimeline.Children.Add(imageGrid, 0, 2);
            gridTimeline.Children.Add(_timelineGrid, 0, 3);

            // Each button's chained SetBindingEx calls bind its click to a view model command and
            // its IsEnabled to the negated AllGwHaveConnectionProblems.
            var editButton = new DefaultButton(ImageOrientation.Left)
                {
                    FullSize = true,
                    Source = "icon_edit.png",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = BelsavoColor.Gray40
                }.SetBindingEx(
                    DefaultButton.ClickCommandProperty, "EditCommand").SetBindingEx(DefaultButton.IsEnabledProperty,
                    AllGwHaveConnectionProblems, new NegationConverter());

            var cancelButton = new DefaultButton(ImageOrientation.Left)
                {
                    Source = "cancel.png",
                    FullSize = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = BelsavoColor.Gray40
                }.SetBindingEx(
                    DefaultButton.ClickCommandProperty, "CancelCommand").SetBindingEx(DefaultButton.IsEnabledProperty,
                    AllGwHaveConnectionProblems, new NegationConverter());

            // Two equal columns put Edit in the left half and Cancel in the right.
            var belowButtonGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)}
                },
                VerticalOptions = LayoutOptions.Start
            };

            belowButtonGrid.Children.Add(editButton, 0, 0);
            belowButtonGrid.Children.Add(cancelButton, 1, 0);

            // Outer panel with the timeline block above the buttons; this grid is what callers
            // store in _allButtonOrTimelineGrid.
            var grid = new Grid
            {
                Padding = new Thickness(16, 1, 16, 0),
                BackgroundColor = BelsavoColor.Gray40,
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                }
            };

            grid.Children.Add(gridTimeline, 0, 0);
            grid.Children.Add(belowButtonGrid, 0, 1);

            return grid;
        }

        /// <summary>
        /// Same layout and bindings as the manual panel, with a fixed boost title and image; it
        /// also stops the previous timeline's timer through ClearTimelineGrid.
        /// </summary>
        private Grid CreateBoostModeTimelineGrid()
        {
            var boostImage = new Image { Source = "img_boost_small.png" };
            boostImage.VerticalOptions = LayoutOptions.Center;
            boostImage.HorizontalOptions = LayoutOptions.Center;
            
            var titleTimelineLabel = new LabelLibPages
            {
                Text = AppResources.TITLE_ALLHOUSE_BOOST,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold
            };

            ClearTimelineGrid();

            _timelineGrid = new BelsavoTimelineGrid(false)
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Mode = _viewModel.AllHouseMode
            };
            _timelineGrid.SetBinding(BelsavoTimelineGrid.ElapsedTimeCommandProperty, new Binding("CancelCommand"));

            var gridTimeline = new Grid
            {
                VerticalOptions = LayoutOptions.Center,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = new GridLength(0)},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                }
            };

            gridTimeline.Children.Add(titleTimelineLabel, 0, 0);
            gridTimeline.Children.Add(boostImage, 0, 2);
            gridTimeline.Children.Add(_timelineGrid, 0, 3);

            var editButton = new DefaultButton(ImageOrientation.Left)
                {
                    FullSize = true,
                     Source = "icon_edit.png",
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = BelsavoColor.Gray40
                }.SetBindingEx(
                    DefaultButton.ClickCommandProperty, "EditCommand").SetBindingEx(
                    DefaultButton.IsEnabledProperty, AllGwHaveConnectionProblems, new NegationConverter());

            var cancelButton = new DefaultButton(ImageOrientation.Left)
                {
                     Source = "cancel.png",
                    FullSize = true,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center,
                    BackgroundColor = BelsavoColor.Gray40
                }.SetBindingEx(
                    DefaultButton.ClickCommandProperty, "CancelCommand").SetBindingEx(DefaultButton.IsEnabledProperty,
                    AllGwHaveConnectionProblems, new NegationConverter());

            var belowButtonGrid = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(5, GridUnitType.Star)}
                },
                VerticalOptions = LayoutOptions.Start
            };

            belowButtonGrid.Children.Add(editButton, 0, 0);
            belowButtonGrid.Children.Add(cancelButton, 1, 0);

            var grid = new Grid
            {
                Padding = new Thickness(16, 1, 16, 0),
                BackgroundColor = BelsavoColor.Gray40,
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto}
                }
            };
            grid.Children.Add(gridTimeline, 0, 0);
            grid.Children.Add(belowButtonGrid, 0, 1);

            return grid;
        }

        /// <summary>
        /// Header with the address on top, then the outdoor temperature icon, the temperature, and
        /// the weather icon with its text.
        /// </summary>
        private Grid CreateExternalTemperatureGrid()
        {
            var lblAddress = new LabelLibPages { VerticalTextAlignment = TextAlignment.Center, VerticalOptions = LayoutOptions.Center };
            lblAddress.SetBinding(Label.TextProperty, "HomeLocation");
            // Hidden at start and shown only by the GeolocationError handler.
            _errorLabel = new LabelActionResultLibPages()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = AppResources.GEOLOCATION_ERROR,
                LineBreakMode = LineBreakMode.WordWrap,
                IsVisible = false,
                FontSize = 14
            };

            _externalTemperature = new LabelTitleLibPages()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                FontSize = 20
            };
            _externalTemperature.SetBinding(Label.TextProperty, "ExternalTemperatureDegrees");

            _externalTemperatureIcon = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile("icon_out_temp.png")
            };
            
            _externalWeather = new LabelTitleLibPages()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
            };
            _externalWeather.SetBinding(Label.TextProperty, "ExternalWeather");

            _externalWeather.FontSize = 15;

            // The file source is set first; the binding to ExternalIcon below then sets Source
            // from the view model's value.
            _externalWeatherIcon = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                Source = ImageSource.FromFile(NotManagedFields.weatherIcon),
            };
            _externalWeatherIcon.SetBinding(Image.SourceProperty, "ExternalIcon");

            _externalTemperatureRight = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, false),
                Children =
                {
                    _externalWeatherIcon,
                    _externalWeather
                }
            };

            // Columns weigh 2:2:6, so a 400-unit width gives 80, 80 and 240; the star rows 4 and 6
            // share the height above a fixed 2-unit row.
            var grid = new Grid
            {
                Padding = new Thickness(0, 0, 0, 0),
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(2, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(6, GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(4, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(6, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(2)}
                },
                BackgroundColor = BelsavoColor.Gray30
            };

            grid.Children.Add(lblAddress, 0, 0);
            // The address spans across the header's columns in the top row.
            Grid.SetColumnSpan(lblAddress, 4);
            
            // The error label covers column 1 onward in rows 1 and 2, the same cells as the
            // temperature and right-hand stack, which the handler hides when the label shows.
            grid.Children.Add(_errorLabel, 1, 1);
            Grid.SetColumnSpan(_errorLabel, 3);
            Grid.SetRowSpan(_errorLabel, 2);
            
            // The temperature icon sits in column 0 and stays visible in both states.
            grid.Children.Add(_externalTemperatureIcon, 0, 1);
            grid.Children.Add(_externalTemperature, 1, 1);
            grid.Children.Add(_externalTemperatureRight, 2, 1);
          
            return grid;
        }
        
        /// <summary>
        /// Bottom panel for AllButton mode: a bold caption over three buttons bound to the
        /// whole-house manual, boost and off commands.
        /// </summary>
        private Grid CreateButtonGrid()
        {
            var labelAllHouseOperation = new LabelLibPages { VerticalTextAlignment = TextAlignment.End, VerticalOptions = LayoutOptions.End, Text = AppResources.DASHBOARD_ALL_HOUSE_ACTION, FontAttributes = FontAttributes.Bold };

            var btnAllHouseManual = new DefaultButton(ImageOrientation.Left)
            {
                FullSize = true,
                BackgroundColor = Color.Transparent,
                ImageHeightRequest = 37,
                ImageWidthRequest = 37,
                Source = "away.png"
            }.SetBindingEx(DefaultButton.ClickCommandProperty, "AllHouseManualCommand").SetBindingEx(DefaultButton.IsEnabledProperty, AllGwHaveConnectionProblems, new NegationConverter());            
            
            // The boost button's image is 75 units against 37 for the other two, with a fixed 75
            // height and a 5-unit margin.
            var btnAllHouseBoost = new DefaultButton(ImageOrientation.Left)
            {
                FullSize = true,
                BackgroundColor = Color.Transparent,
                ImageHeightRequest = 75,
                ImageWidthRequest = 75,
                HeightRequest = 75,
                Margin = 5,
                Source = "icon_boost.png"
            }.SetBindingEx(DefaultButton.ClickCommandProperty, "AllHouseBoostCommand").SetBindingEx(DefaultButton.IsEnabledProperty, AllGwHaveConnectionProblems, new NegationConverter());

            var btnAllHouseOff = new DefaultButton(ImageOrientation.Left)
            {
                FullSize = true,
                BackgroundColor = Color.Transparent,
                ImageHeightRequest = 37,
                ImageWidthRequest = 37,
                Source = "icon_off.png"
            }.SetBindingEx(DefaultButton.ClickCommandProperty, "AllHouseOffCommand").SetBindingEx(DefaultButton.IsEnabledProperty, AllGwHaveConnectionProblems, new NegationConverter());

            // Columns 3:4:3 give the centre boost button 40% of the width; the last row is a fixed
            // 5-unit strip below the buttons.
            var grid = new Grid
            {
                BackgroundColor = BelsavoColor.White20,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(4, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star)}
                },
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition{ Height = 5}
                }
            };

            grid.Children.Add(labelAllHouseOperation, 0, 0);
            Grid.SetColumnSpan(labelAllHouseOperation, 3);
            grid.Children.Add(btnAllHouseManual, 0, 1);
            grid.Children.Add(btnAllHouseBoost, 1, 1);
            grid.Children.Add(btnAllHouseOff, 2, 1);

            return grid;
        }

        /// <summary>
        /// Stops the current timeline's timer and drops the reference, doing nothing when no
        /// timeline exists yet; callers assign a new timeline right after.
        /// </summary>
        private void ClearTimelineGrid()
        {
            if (_timelineGrid != null)
            {
                _timelineGrid.StopTimer();
                _timelineGrid = null;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The page is left only when the previous press was at most 4000 ms ago; otherwise the
            // hint is shown, the time is stored and the press is consumed. Times are milliseconds
            // since DateTime.MinValue (UTC). With a last press at 10,000 and now 13,000, 10,000 < 9,000 is
            // false and the page closes; at 15,000, 10,000 < 11,000 is true and the hint shows
            // again.
            if (_lastBackPressTime < (DateTime.UtcNow - DateTime.MinValue).TotalMilliseconds - 4000)
            {
                _alert.LongAlert(AppResources.BACK_BUTTON_MESSAGE);
                _lastBackPressTime = (DateTime.UtcNow - DateTime.MinValue).TotalMilliseconds;
                return true;
            }
           
            // The flag on the shared cAppData instance is set only on the path that lets the page
            // leave, just before the base handler runs.
            cAppData.Instance.IsForcedBackground = true;
            return base.OnBackButtonPressed();
        }
    }
}
