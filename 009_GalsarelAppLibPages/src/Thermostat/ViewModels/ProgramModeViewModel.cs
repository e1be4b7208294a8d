/*
 * Backs the thermostat home screen for one gateway. It displays readings, the active mode and a
 * timeline of upcoming events, and offers commands to change mode. OnShowEvent takes the gateway
 * ID from app data and attaches handlers to the connection service and that gateway's connection
 * timer. GetDataForGateway then replays the current status and configuration through the same
 * handlers the events use. OnStatusChanged copies the status into bindable properties and calls
 * SwitchMode, which turns the status timestamps into a mode change; MessageThermostatModeChanged
 * then rebuilds UpcomingEvents for program, manual, off or boost mode. GatewayID is the shared
 * state every handler filters on, and OnDissapearing detaches the connection handlers and resets
 * it.
 */
using Autofac;
using CarouselView.FormsPlugin.Abstractions;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Service.Helpers;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Wizard;
using Galsarel.App.LibPages.XmlStoreData;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace Galsarel.App.LibPages.Thermostat.ViewModels
{
    /// <summary>
    /// View model bound to the thermostat home page; its state is refreshed from gateway status
    /// pushes and from the replay in GetDataForGateway.
    /// </summary>
    public class ProgramModeViewModel : ViewModelBase
    {
        private const string Colon = ":";
        private const string MinusSign = "-";
        private const string Space = " ";
        /// <summary>
        /// SwitchMode compares incoming start and end timestamps with this marker; a match is
        /// handled like an empty string and replaced by a fallback time.
        /// </summary>
        private const string Np = "np";
        private const string DegreeSymbol = "\u00B0";
        /// <summary>
        /// "f1" formats with exactly one decimal place, using the current culture's separator; for
        /// example 21.5M gives "21.5" or "21,5", and DegreeSymbol is appended after it.
        /// </summary>
        private const string F1StringFormat = "f1";

        /// <summary>
        /// Timer for the current GatewayID, looked up in OnShowEvent and kept so OnDissapearing can
        /// detach the same two handlers; null when the service has none for this gateway.
        /// </summary>
        ConnectionTimer _connectionTimer;
        readonly IConnectionService _connectionService;
        ThermostatViewMode _thermoMode;
        ImageSource _loadState;
        /// <summary>
        /// Backing field of UpcomingEvents; assign through the property so the timeline refresh
        /// message is sent.
        /// </summary>
        List<TimelineItem> upcomingEvents;
        bool _hasMoreThanOneGateway;

        /// <summary>
        /// Copied from app data each time the page is shown and set back to 0 when it disappears;
        /// every event handler compares the incoming gateway ID with it and ignores other gateways.
        /// </summary>
        int GatewayID { get; set; } = 0;

        // Upper line of the home view
        decimal _externalTemperature = 12.0M;
        string _externalIcon = string.Empty;

        // Buttom of the home view
        decimal _setPointTemperature = 20.0M;
        string _locationName = String.Empty;

        // Right side of the home view
        decimal _internalTemperature = 0.0M;

        // Down of the home view
        string _homeLocation = string.Empty;
        /// <summary>
        /// Display defaults used until something sets the matching property; OnStatusChanged
        /// overwrites humidity, but no code here writes the weather text.
        /// </summary>
        string _externalWeather = "Cloudy";
        decimal _humidity = 65.0M;

        // Others configurations
        bool _isCelsius = true;

        // Connection problems
        bool _areConnectionProblems = false;

        // Thread loading
        bool _threadLoadProgramsRunning = false;

        /// <summary>
        /// Returned as CanExecute by all five commands; ProceedToCommandScreen and CancelClicked
        /// clear it and set it back after a one-second timer.
        /// </summary>
        public bool AreThermostatCommandsEnabled { get; set; } = true;

        public ICommand EditClick { get; set; }

        public ICommand CancelClick { get; set; }

        public ICommand SwitchToManualModeClick { get; set; }

        public ICommand SwitchToBoostModeClick { get; set; }

        public ICommand SwitchToOffModeClick { get; set; }

        /// <summary>
        /// The navigator is stored because every command handler and OnShowEvent reach the page
        /// through Navigator.View(this); the connection service is resolved once and reused when
        /// showing, hiding and loading data.
        /// </summary>
        public ProgramModeViewModel(INavigator navigator)
        {
            Navigator = navigator;
            Mode = ThermostatViewMode.None;
            _connectionService = DependencyService.Get<IConnectionService>();

            EditClick = new Command(() => EditClicked(), () => AreThermostatCommandsEnabled);
            CancelClick = new Command(async () => await CancelClicked(), () => AreThermostatCommandsEnabled);
            SwitchToManualModeClick = new Command(() => SwitchToManualModeClicked(), () => AreThermostatCommandsEnabled);
            SwitchToBoostModeClick = new Command(() => SwitchToBoostModeClicked(), () => AreThermostatCommandsEnabled);
            SwitchToOffModeClick = new Command(() => SwitchToOffModeClicked(), () => AreThermostatCommandsEnabled);

            // Only in the distance build mode is the distance message handled; the second string
            // argument is shown in metres after the house name, so a payload of 12 yields "<house>
            // (12 m)".
            if (Constants.enCompileModeType == Constants.enCompileMode.air_release_Distance)
            {
                MessagingCenter.Subscribe<string, string>(string.Empty, CommunicationMessage.ThermostatPlantDistance.ToString(), (str, str1) =>
                {
                    HomeLocation = $"{cAppData.Instance.House_Name} ({str1} m)";
                });
            }

            // Registered with this instance as subscriber, so a house rename rebuilds HomeLocation
            // through SetNewHouseName even while the page is hidden.
            MessagingCenter.Subscribe<object, enPagesType>(this, CommunicationMessage.HomeNameUpdate.ToString(), SetNewHouseName);
        }

        protected override void OnShowEvent()
        {
            base.OnShowEvent();

            // Must be set before the handlers are attached and before GetDataForGateway, because
            // all of them filter on GatewayID.
            GatewayID = cAppData.Instance.GatewayID;

            ThermostatTime.Instance.SetRefreshFromInternet(GatewayID, false);

            var currentPage = Navigator.View(this);

            var configData = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, GatewayID);
            // IsCelsius raises notifications only when the preference actually changes from the
            // current value.
            IsCelsius = configData.IsCelsius;

            // plantData is null when PlantGatewaysInfo is null or no plant has the current ID; the
            // block below is then skipped and the back button, gateway count and location name
            // stay as they were.
            var plantData = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID);

            // Register for events.
            _connectionService.ConfigurationChanged += OnConfigurationChanged;
            _connectionService.StatusChanged += OnStatusChanged;
            _connectionService.NewFirmwareAvailable += OnNewFirmwareAvailable;

            // The ?. on each element lets null entries in the timer list be skipped instead of
            // throwing.
            _connectionTimer = _connectionService.ConnectionTimers?.FirstOrDefault(p => p?.GatewayId == GatewayID);

            if (_connectionTimer != null)
            {
                _connectionTimer.ConnectionProblems += OnConnectionProblems;
                _connectionTimer.NoConnectionProblems += OnNoConnectionProblems;

                // The timer events only report later transitions, so its current state is copied
                // now.
                AreConnectionProblems = _connectionTimer.AreConnectionProblems;
            }

            if (plantData != null)
            {
                // With a null Gateways list the lifted comparison null > 1 is false, so the page
                // counts as single-gateway and hides the back button; OnBackButtonPressed reads
                // the same flag.
                HasMoreThanOneGateway = plantData.Gateways?.Count > 1;
                NavigationPage.SetHasBackButton(currentPage, HasMoreThanOneGateway);
                var gateway = plantData.Gateways?.FirstOrDefault(gw => gw?.ID == GatewayID);
                // The name is padded with one space on each side; with no matching gateway the
                // result is two spaces.
                LocationName = $" {gateway?.Name} ";
                // A missing gateway or one with no status yet is shown as a connection problem;
                // GetDataForGateway below can clear it again when an MQTT or local connection is
                // up.
                if (gateway?.Status == null)
                {
                    AreConnectionProblems = true;
                }
            }

            // Runs after the handlers and connection flags are set, so the status and connection
            // state it replays override the values assigned above.
            GetDataForGateway();

            // Update the external temperature
            OnPropertyChanged("ExternalTemperatureDegrees");

            // Allow sleep mode.
            MessagingCenter.Send(nameof(ProgramModeViewModel), CommunicationMessage.EnableSleepMode.ToString());

            if (cAppDataLogin.Instance.RememberLogin == 1)
            {
                // One-shot timer (1000 ms on iOS, 500 ms elsewhere) started only when
                // RememberLogin is 1; returning false stops it after the first tick.
                Device.StartTimer(TimeSpan.FromMilliseconds(Device.RuntimePlatform == Device.iOS ? 1000 : 500), () =>
                {
                    DependencyService.Get<IRatingService>().ShowRatingPage(21);
                    return false;
                });
            }
        }

        protected override void OnDissapearing()
        {
            // Detaches the configuration, status and timer handlers attached in OnShowEvent so a
            // hidden page stops reacting to them.
            base.OnDissapearing();

            // Unregister from events.
            _connectionService.ConfigurationChanged -= OnConfigurationChanged;
            _connectionService.StatusChanged -= OnStatusChanged;
            if (_connectionTimer != null)
            {
                _connectionTimer.ConnectionProblems -= OnConnectionProblems;
                _connectionTimer.NoConnectionProblems -= OnNoConnectionProblems;
            }

            // Clearing the flag and GatewayID leaves nothing from this gateway behind; the next
            // OnShowEvent loads both again.
            AreConnectionProblems = false;
            GatewayID = 0;
        }

        private void SwitchToOffModeClicked()
        {
            // Navigation is requested first; the off-mode view model is then prepared from the
            // next scheduled temperature change, or with its defaults when there is no provider or
            // no upcoming change.
            ProceedToCommandScreen(enPageFunctionResult.GotoThermostatOffScreen);
            var offModeVm = Bootstrapper.InstanceOf<OffModeViewModel>();
            var nextTemp = DataProvider?.GetNextTemperatureChange(ThermostatTime.Instance.Now);
            if (nextTemp != null)
            {
                offModeVm.SetData((DateTime)nextTemp);
            }
            else
            {
                offModeVm.SetDataDefault();
            }
        }

        private void SwitchToBoostModeClicked()
        {
            ProceedToCommandScreen(enPageFunctionResult.GotoThermostatBoostScreen);
        }

        private void SwitchToManualModeClicked()
        {
            // Same flow as off mode, but the manual screen also receives the current set point and
            // the provider, so defaults are used unless both the next change and the provider
            // exist.
            ProceedToCommandScreen(enPageFunctionResult.GotoThermostatManualScreen);
            var manualModeVm = Bootstrapper.InstanceOf<ManualModeViewModel>();
            var nextTemp = DataProvider?.GetNextTemperatureChange(ThermostatTime.Instance.Now);
            if (nextTemp != null && DataProvider != null)
            {
                manualModeVm.SetData(SetPointTemperature, (DateTime)nextTemp, DataProvider);
            }
            else
            {
                manualModeVm.SetDataDefault();
            }
        }

        /// <summary>
        /// Shared by the mode commands: disables every command, lets the current page handle the
        /// navigation result for its own page type, and re-enables after 1000 ms so a quick second
        /// tap cannot open the screen twice.
        /// </summary>
        private void ProceedToCommandScreen(enPageFunctionResult mode)
        {
            AreThermostatCommandsEnabled = false;

            var view = Navigator.View(this);
            view.OnFunctionResult(view.lcPagesType, mode, null);

            Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
            {
                AreThermostatCommandsEnabled = true;
                return false;
            });
        }

        /// <summary>
        /// Reopens the editor for the active mode; CurrentModeEndTime is the end recorded from the
        /// last status, so the editor starts from the running mode's end. Program and None modes do
        /// nothing.
        /// </summary>
        private void EditClicked()
        {
            switch (Mode)
            {
                case ThermostatViewMode.Manual:
                    ProceedToCommandScreen(enPageFunctionResult.GotoThermostatManualScreen);
                    var manualModeVm = Bootstrapper.InstanceOf<ManualModeViewModel>();
                    if (DataProvider != null)
                    {
                        manualModeVm.SetData(SetPointTemperature, CurrentModeEndTime, DataProvider);
                    }
                    else
                    {
                        manualModeVm.SetDataDefault();
                    }

                    break;
                case ThermostatViewMode.ThermostatOff:
                    ProceedToCommandScreen(enPageFunctionResult.GotoThermostatOffScreen);
                    var offModeVm = Bootstrapper.InstanceOf<OffModeViewModel>();
                    offModeVm.SetData(CurrentModeEndTime);
                    break;
                case ThermostatViewMode.BoostMode:
                    ProceedToCommandScreen(enPageFunctionResult.GotoThermostatBoostScreen);

                    break;
            }
        }

        /// <summary>
        /// Returns the thermostat to automatic program mode by sending a SetThermostatProgram
        /// request through the page while a spinner is shown; commands stay disabled during the
        /// request.
        /// </summary>
        private async Task CancelClicked()
        {
            AreThermostatCommandsEnabled = false;

            var view = Navigator.View(this);
            if (view != null)
            {
                try
                {
                    await view.ShowSpinningOperationAsync(AppResources.ResourceManager.GetString("SENDING_MESSAGE"));

                    var currentMode = cAppData.Instance.GetSelectedThermostatFunction();
                    // Without a known heating or cooling function the request cannot be built, so
                    // the spinner is stopped and a generic error is shown for 3000 ms; this return
                    // leaves before the re-enable timer below.
                    if (currentMode == null)
                    {
                        await view.StopSpinningOperationAsync();
                        view.ShowError(AppResources.GENERIC_ERROR + " (0016)", 3000);
                        return;
                    }

                    // Every value is sent as a string; the gateway ID here is read from app data
                    // rather than from the GatewayID field.
                    Dictionary<string, object> lcParams = new Dictionary<string, object>
                    {
                        { "mode", "AUTOMATIC" },
                        { "temperature_format", "CELSIUS" },
                        { "use_date_and_time_validity", "FALSE" },
                        { "function", currentMode.ToString() }, // "COOL"
                        { "program_number", "0" },
                        { "GatewayId" , cAppData.Instance.GatewayID.ToString() }
                    };

                    view.OnActRequest(view.lcPagesType, enPageRequestType.SetThermostatProgram, lcParams);
                }
                catch (Exception)
                {
                    await view.StopSpinningOperationAsync();
                }
            }

            // Reached after the request is raised, after a caught exception, or when no view was
            // found.
            Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
            {
                AreThermostatCommandsEnabled = true;
                return false;
            });
        }

        /// <summary>
        /// Turns the raw status timestamps into a mode change. An empty or Np end is replaced by
        /// one hour from the device clock, written as year-month-dayThh:mm:ss with two-digit
        /// fields; a clock at 9:05:07 gives a time part of 10:05:07.
        /// </summary>
        public void SwitchMode(ThermostatViewMode mode, string endTime, string startTime)
        {
            DateTime tempEnd = DateTime.Now.AddHours((double)1);  // default 1 hour if something is wrong when processing
            if (string.IsNullOrEmpty(endTime) || endTime == Np)
            {
                endTime = tempEnd.Year.ToString() + "-" +
                   tempEnd.Month.ToString().PadLeft(2, '0') + "-" +
                   tempEnd.Day.ToString().PadLeft(2, '0') + "T" +
                   tempEnd.Hour.ToString().PadLeft(2, '0') + ":" +
                   tempEnd.Minute.ToString().PadLeft(2, '0') + ":" +
                   tempEnd.Second.ToString().PadLeft(2, '0');
            }

            // DateTime.Parse uses the current culture and throws FormatException on text it cannot
            // read; there is no fallback for a malformed status value.
            tempEnd = DateTime.Parse(endTime);

            // SelectedTime is the remaining span measured from the thermostat clock, while the
            // fallback end and the default start use the device clock.
            var subscriber = new SubscriberChangeThermostatMode()
            {
                Mode = mode,
                SelectedTime = tempEnd - ThermostatTime.Instance.Now,
                SelectedDay = string.Empty
            };

            // With an open-ended status, manual and off modes get DateTime.MaxValue as end and the
            // localized forever label; boost and program always use the parsed end.
            if (TimelineUtils.Forever && (mode == ThermostatViewMode.Manual || mode == ThermostatViewMode.ThermostatOff))
            {
                subscriber.SelectedDay = AppResources.THERMOSTAT_FOREVER;
                subscriber.End = DateTime.MaxValue;
            }
            else
            {
                subscriber.End = Convert.ToDateTime(endTime);
            }

            // An empty or Np start means the mode is treated as starting now on the device clock.
            if (string.IsNullOrEmpty(startTime) || startTime == Np)
            {
                subscriber.Start = DateTime.Now;
            }
            else
            {
                subscriber.Start = DateTime.Parse(startTime);
            }

            MessageThermostatModeChanged(this, subscriber);
        }

        /// <summary>
        /// Records the mode and its end and rebuilds the timeline. For timed manual and off modes
        /// the label is the remaining time as hours:minutes followed by SelectedDay;
        /// (int)TotalHours allows more than 24 hours, so 26 h 5 min becomes "26:05 " plus an empty
        /// day. Boost uses the end's clock time as label.
        /// </summary>
        void MessageThermostatModeChanged(ViewModelBase sender, SubscriberChangeThermostatMode newMode)
        {
            Mode = newMode.Mode;
            CurrentModeEndTime = newMode.End;
            switch (newMode.Mode)
            {
                case ThermostatViewMode.Program:
                    GenerateProgramEvents();
                    break;
                case ThermostatViewMode.Manual:
                    string selectedDay = TimelineUtils.Forever ? newMode.SelectedDay : String.Format("{0:00}:{1:mm} {2}", (int)newMode.SelectedTime.TotalHours, newMode.SelectedTime, newMode.SelectedDay);
                    GenerateManualEvents(newMode.Start, newMode.End, selectedDay);
                    break;
                case ThermostatViewMode.ThermostatOff:
                    string day = TimelineUtils.Forever ? newMode.SelectedDay : String.Format("{0:00}:{1:mm} {2}", (int)newMode.SelectedTime.TotalHours, newMode.SelectedTime, newMode.SelectedDay);
                    GenerateOffEvents(newMode.Start, newMode.End, day);
                    break;
                case ThermostatViewMode.BoostMode:
                    GenerateBoostEvents(newMode.Start, newMode.End, newMode.End.ToString("HH:mm"));
                    break;
            }
        }

        /// <summary>
        /// Raises a change notification on every assignment, even when the value is the same;
        /// DelayLoadPrograms reads it from a background task to decide whether to keep retrying.
        /// </summary>
        public ThermostatViewMode Mode
        {
            get
            {
                return _thermoMode;
            }
            set
            {
                _thermoMode = value;
                OnPropertyChanged("Mode");
            }
        }

        /// <summary>
        /// Raises no notification; only EditClicked reads it, and it is DateTime.MaxValue for
        /// open-ended manual and off modes.
        /// </summary>
        public DateTime CurrentModeEndTime { get; set; }

        /// <summary>
        /// Skips equal values; a real change also refreshes the formatted text, which is computed
        /// from the field on each read.
        /// </summary>
        public decimal ExternalTemperature
        {
            get
            {
                return _externalTemperature;
            }
            set
            {
                if (_externalTemperature == value)
                {
                    return;
                }

                _externalTemperature = value;
                OnPropertyChanged("ExternalTemperature");
                OnPropertyChanged("ExternalTemperatureDegrees");
            }
        }

        public string ExternalIcon
        {
            get
            {
                return _externalIcon;
            }
            set
            {
                if (_externalIcon == value)
                {
                    return;
                }

                _externalIcon = value;
                OnPropertyChanged("ExternalIcon");
            }
        }

        /// <summary>
        /// Unlike the internal and set point texts, the Fahrenheit value is rounded to one decimal
        /// before formatting.
        /// </summary>
        public string ExternalTemperatureDegrees => GetTemperature(_externalTemperature);

        /// <summary>
        /// Always notifies, even when the value is the same, and always refreshes the formatted
        /// text.
        /// </summary>
        public decimal SetPointTemperature
        {
            get
            {
                return _setPointTemperature;
            }
            set
            {
                _setPointTemperature = value;
                OnPropertyChanged("SetPointTemperature");
                OnPropertyChanged("SetPointTemperatureDegrees");
            }
        }

        /// <summary>
        /// The stored value is always Celsius and is converted only for display; with Celsius,
        /// 20.0M gives "20.0°" in a culture using a dot.
        /// </summary>
        public string SetPointTemperatureDegrees
        {
            get
            {
                return _isCelsius
                    ? SetPointTemperature.ToString(F1StringFormat, CultureInfo.CurrentCulture.NumberFormat) + DegreeSymbol
                    : DataCommon.CelsiusToFahrenheit(SetPointTemperature).ToString(F1StringFormat, CultureInfo.CurrentCulture.NumberFormat) + DegreeSymbol;
            }
        }

        public string LocationName
        {
            get
            {
                return _locationName;
            }
            set
            {
                if (_locationName == value)
                {
                    return;
                }

                _locationName = value;
                OnPropertyChanged("LocationName");
            }
        }

        /// <summary>
        /// Set from each status update; like the set point, it notifies on every assignment.
        /// </summary>
        public decimal InternalTemperature
        {
            get
            {
                return _internalTemperature;
            }
            set
            {
                _internalTemperature = value;
                OnPropertyChanged("InternalTemperature");
                OnPropertyChanged("InternalTemperatureDegrees");
            }
        }

        /// <summary>
        /// Same formatting rule as SetPointTemperatureDegrees: the Celsius value, converted only
        /// when IsCelsius is false.
        /// </summary>
        public string InternalTemperatureDegrees
        {
            get
            {
                return _isCelsius
                    ? InternalTemperature.ToString(F1StringFormat, CultureInfo.CurrentCulture.NumberFormat) + DegreeSymbol
                    : DataCommon.CelsiusToFahrenheit(InternalTemperature).ToString(F1StringFormat, CultureInfo.CurrentCulture.NumberFormat) + DegreeSymbol;
            }
        }

        /// <summary>
        /// Written by the distance subscription, SetNewHouseName, OnConfigurationChanged and
        /// OnStatusChanged; the last writer wins.
        /// </summary>
        public string HomeLocation
        {
            get
            {
                return _homeLocation;
            }
            set
            {
                if (_homeLocation == value)
                {
                    return;
                }

                _homeLocation = value;
                OnPropertyChanged("HomeLocation");
            }
        }

        public string ExternalWeather
        {
            get
            {
                return _externalWeather;
            }
            set
            {
                if (_externalWeather == value)
                {
                    return;
                }

                _externalWeather = value;
                OnPropertyChanged("ExternalWeather");
            }
        }

        public decimal Humidity
        {
            get
            {
                return _humidity;
            }
            set
            {
                if (_humidity == value)
                {
                    return;
                }

                _humidity = value;
                OnPropertyChanged("Humidity");
                OnPropertyChanged("HumidityPerc");
            }
        }

        /// <summary>
        /// "f0" rounds to a whole percent, so 65.4M gives "65%".
        /// </summary>
        public string HumidityPerc => _humidity.ToString("f0", CultureInfo.CurrentCulture.NumberFormat) + "%";

        /// <summary>
        /// Resolved from the container on every access and not cached, so each read follows
        /// ProfileManager's current selection; it can be null, which the callers check.
        /// </summary>
        public TimelineItemsDataProvider DataProvider => Bootstrapper.Instance.Container.Resolve<ProfileManager>().SelectedUserProfileProvider;

        public ImageSource LoadState
        {
            get
            {
                return _loadState;
            }
            set
            {
                if (_loadState == value)
                {
                    return;
                }

                _loadState = value;
                OnPropertyChanged("LoadState");
            }
        }

        /// <summary>
        /// Raises no PropertyChanged; the setter instead broadcasts TimelineRefresh through
        /// MessagingCenter on whatever thread assigns it, so DelayLoadPrograms assigns on the main
        /// thread.
        /// </summary>
        public List<TimelineItem> UpcomingEvents
        {
            get
            {
                return upcomingEvents;
            }
            set
            {
                upcomingEvents = value;
                MessagingCenter.Send<ViewModelBase, string>(this, CommunicationMessage.TimelineRefresh.ToString(), string.Empty);
            }
        }

        public bool HasMoreThanOneGateway
        {
            get
            {
                return _hasMoreThanOneGateway;
            }
            set
            {
                _hasMoreThanOneGateway = value;
                OnPropertyChanged("HasMoreThanOneGateway");
            }
        }

        /// <summary>
        /// Acts only on a real change and re-raises the internal and set point properties so their
        /// texts reformat; ExternalTemperatureDegrees is raised separately in OnShowEvent.
        /// </summary>
        public bool IsCelsius
        {
            get
            {
                return _isCelsius;
            }
            set
            {
                if (value != _isCelsius)
                {
                    _isCelsius = value;
                    OnPropertyChanged("InternalTemperature");
                    OnPropertyChanged("InternalTemperatureDegrees");
                    OnPropertyChanged("SetPointTemperature");
                    OnPropertyChanged("SetPointTemperatureDegrees");
                }
            }
        }

        /// <summary>
        /// Written by OnShowEvent, the two timer handlers, GetDataForGateway and OnDissapearing;
        /// always notifies.
        /// </summary>
        public bool AreConnectionProblems
        {
            get
            {
                return _areConnectionProblems;
            }
            set
            {
                _areConnectionProblems = value;
                OnPropertyChanged("AreConnectionProblems");
            }
        }

        /// <summary>
        /// Converts to Fahrenheit only when IsCelsius is false, rounds that result to one decimal
        /// and formats it with the degree sign.
        /// </summary>
        string GetTemperature(decimal externalTemp)
        {
            var temperatureValue = _isCelsius ? externalTemp : Math.Round(DataCommon.CelsiusToFahrenheit(externalTemp), 1);
            string tempDegrees = temperatureValue.ToString(F1StringFormat, CultureInfo.CurrentCulture.NumberFormat) + DegreeSymbol;
            return tempDegrees;
        }

        /// <summary>
        /// Loads the program files for heating or cooling, as chosen by the shared wizard data that
        /// OnStatusChanged sets from the gateway function, and lists today's items. An empty result
        /// starts a background retry unless one is already pending.
        /// </summary>
        public void GenerateProgramEvents()
        {
            if (DataProvider == null)
            {
                // Assigning null still sends the refresh message, so the timeline clears.
                UpcomingEvents = null;
                return;
            }

            DataProvider.LoadDataFromFiles(Bootstrapper.Instance.Container.Resolve<WizardSharedData>().TemperatureProgramType == TemperatureProgramType.Heating);
            UpcomingEvents = DataProvider.ItemsForDay(WeekDaysUtils.Today).ToList();

            if ((UpcomingEvents == null || UpcomingEvents.Count == 0) && (!_threadLoadProgramsRunning))
            {
                Task.Run(() => DelayLoadPrograms(1000));
            }
        }

        /// <summary>
        /// The running flag is set before the first wait so GenerateProgramEvents does not start a
        /// second loop. Each empty result recurses after another wait of the same 1000 ms that
        /// GenerateProgramEvents passes in, until items appear or Mode is no longer Program.
        /// </summary>
        public async Task DelayLoadPrograms(int delay)
        {
            _threadLoadProgramsRunning = true;
            await Task.Delay(delay);
            if (Mode == ThermostatViewMode.Program)
            {
                DataProvider.LoadDataFromFiles(Bootstrapper.Instance.Container.Resolve<WizardSharedData>().TemperatureProgramType == TemperatureProgramType.Heating);
                var tmp = DataProvider.ItemsForDay(WeekDaysUtils.Today).ToList();
                if (tmp == null || tmp.Count == 0)
                {
                    await DelayLoadPrograms(1000);
                }
                else
                {
                    // The list is handed to the UI thread because the UpcomingEvents setter
                    // broadcasts to subscribers; the flag is cleared there too, after the list is
                    // set.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        UpcomingEvents = tmp;
                        _threadLoadProgramsRunning = false;
                    });
                }
            }
        }

        /// <summary>
        /// Builds start, an optional now bar and a labelled end; the now bar is left out when
        /// Forever is set, where the end is DateTime.MaxValue. These items carry IsCelsius, unlike
        /// the off and boost items.
        /// </summary>
        public void GenerateManualEvents(DateTime startDate, DateTime endDate, string endLabel)
        {
            var events = new List<TimelineItem>()
            {
                new TimelineItem
                {
                    Background = BelsavoColor.LightGray60,
                    Date = startDate,
                    IsCelsius = IsCelsius,
                },
            };

            if (!TimelineUtils.Forever)
            {
                events.Add(
                   new TimelineItem
                   {
                       Background = BelsavoColor.LightGray,
                       Date = ThermostatTime.Instance.Now,
                       IsNowBar = true,
                       IsCelsius = IsCelsius,
                   });
            }

            events.Add(
                      new TimelineItem
                      {
                          Background = BelsavoColor.LightGray60,
                          Date = endDate,
                          Label = endLabel,
                          IsCelsius = IsCelsius,
                      });

            UpcomingEvents = events;
        }

        public void GenerateBoostEvents(DateTime startDate, DateTime endDate, string endLabel)
        {
            // Any function other than COOL, including none, gives the now bar the heating colour.
            var currentMode = cAppData.Instance.GetSelectedThermostatFunction();

            // Always three items: start, a now bar in the function's colour and an end labelled
            // with its clock time.
            var events = new List<TimelineItem>()
            {
                new TimelineItem {  Background = BelsavoColor.LightGray60, Date = startDate },
                new TimelineItem
                {
                    Background = currentMode == Constants.enFunction.COOL ? ThermoColor.CoolGiorno : ThermoColor.HeatGiorno,
                    Date = ThermostatTime.Instance.Now,
                    IsNowBar = true
                },
                new TimelineItem
                {
                    Background = BelsavoColor.LightGray60,
                    Date = endDate,
                    Label = endLabel
                }
            };
            UpcomingEvents = events;
        }

        public void GenerateOffEvents(DateTime startDate, DateTime endDate, string endLabel)
        {
            // Same shape as the manual timeline (start, now bar only when not Forever, labelled
            // end) but without IsCelsius on the items.
            var events = new List<TimelineItem>()
            {
                new TimelineItem
                {
                    Background = BelsavoColor.LightGray60,
                    Date = startDate
                },
            };

            if (!TimelineUtils.Forever)
            {
                events.Add(
                    new TimelineItem
                    {
                        Background = BelsavoColor.LightGray,
                        Date = ThermostatTime.Instance.Now,
                        IsNowBar = true
                    });
            }

            events.Add(
                    new TimelineItem
                    {
                        Background = BelsavoColor.LightGray60,
                        Date = endDate,
                        Label = endLabel
                    });
            UpcomingEvents = events;
        }

        protected override bool OnBackButtonPressed()
        {
            // Detect if the user is in the thermostats list or not.
            if (HasMoreThanOneGateway)
            {
                // To handle this we send a message to SlideMenuPageViewModel to navigate to the list of thermostats.
                MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.ThermostatsList);
            }
            else
            {
                // With a single gateway there is no list to return to, so the back press is left
                // to the default handling.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Both arguments are ignored; the name is rebuilt from the current plant's record, with
        /// its last distance added in the distance build mode. Nothing changes when no plant
        /// matches.
        /// </summary>
        private void SetNewHouseName(object arg1, enPagesType arg2)
        {
            var plantData = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID);

            if (plantData != null)
            {
                if (Constants.enCompileModeType == Constants.enCompileMode.air_release_Distance)
                {
                    HomeLocation = plantData.Name + string.Format(" ({0} m)", plantData.LastDistance);
                }
                else
                {
                    HomeLocation = plantData.Name;
                }
            }
        }

        /// <summary>
        /// Called by the configuration event and directly by GetDataForGateway; configurations for
        /// other gateways are ignored.
        /// </summary>
        private void OnConfigurationChanged(GWsInfo gateway, ThermostatConfigurationProvider configurationProvider, PlantGWsInfo currentPlant)
        {
            if (gateway.ID == GatewayID)
            {
                LocationName = $" {gateway.Name} ";
                IsCelsius = configurationProvider.IsCelsius;

                // Update house name and distance.
                if (Constants.enCompileModeType == Constants.enCompileMode.air_release_Distance)
                {
                    HomeLocation = cAppData.Instance.House_Name + string.Format(" ({0} m)", currentPlant.LastDistance);
                }
            }
        }

        private void OnStatusChanged(PlantGWsInfo currentPlant, GWsInfo gateway)
        {
            // When status is null, the whole update is skipped and every displayed value is kept.
            var status = gateway?.Status;
            if (gateway.ID == GatewayID && status != null)
            {
                // The shared program type is set here, before SwitchMode, because
                // GenerateProgramEvents reads it to pick heating or cooling files; other functions
                // leave LoadState unchanged.
                switch (status.Function)
                {
                    case Constants.enFunction.HEAT:
                        Bootstrapper.Instance.Container.Resolve<WizardSharedData>().TemperatureProgramType = TemperatureProgramType.Heating;
                        var heatState = status.LoadState_Heating == Constants.enLoadState.ON;
                        // The icon is shown only while the heating load is ON; null hides it.
                        LoadState = heatState ? ImageSource.FromFile("icon_heating_on.png") : null;
                        break;
                    case Constants.enFunction.COOL:
                        Bootstrapper.Instance.Container.Resolve<WizardSharedData>().TemperatureProgramType = TemperatureProgramType.Cooling;
                        var coolState = status.LoadState_Cooling == Constants.enLoadState.ON;
                        LoadState = coolState ? ImageSource.FromFile("icon_cooling_on.png") : null;
                        break;
                }

                Humidity = status.Relative_humidity_value;
                InternalTemperature = status.Ambient_temperature_value;
                SetPointTemperature = status.TempSetpoint;
                HomeLocation = Constants.enCompileModeType == Constants.enCompileMode.air_release_Distance
                                  ? cAppData.Instance.House_Name + string.Format(" ({0} m)", currentPlant?.LastDistance)
                                  : cAppData.Instance.House_Name;
                // Must be set before SwitchMode, since SwitchMode and the event builders read
                // Forever.
                TimelineUtils.Forever = status.Use_date_and_time_validity == Constants.enValidity.Valid_until_further_notice;
                LocationName = $" {gateway.Name} ";

                var profileManager = Bootstrapper.InstanceOf<ProfileManager>();
                // Set before SwitchMode, so the DataProvider read during timeline generation goes
                // through the profile selection made here.
                profileManager.SelectedUserProfileId = status.Program_number;

                // Any mode other than BOOST, MANUAL or PROGRAM is displayed as off.
                switch (status.Mode)
                {
                    case Constants.enMode.BOOST:
                        SwitchMode(ThermostatViewMode.BoostMode, status.TSTimedOff, status.TSTimedOn);
                        break;
                    case Constants.enMode.MANUAL:
                        SwitchMode(ThermostatViewMode.Manual, status.TSTimedOff, status.TSTimedOn);
                        break;
                    case Constants.enMode.PROGRAM:
                        SwitchMode(ThermostatViewMode.Program, status.TSTimedOff, status.TSTimedOn);
                        break;
                    default:
                        SwitchMode(ThermostatViewMode.ThermostatOff, status.TSTimedOff, status.TSTimedOn);
                        break;
                }

                // Runs after the timeline is rebuilt; true only for the HEAT function.
                profileManager.SelectedUserProfileProvider?.UpdateTemperatureProgramType(status.Function == Constants.enFunction.HEAT);

                // The gateway's stored IP address is replaced only when the status reports a
                // non-empty one.
                if (!string.IsNullOrEmpty(status.ThermostatIP))
                {
                    gateway.IPAddress = status.ThermostatIP;
                }

                bool isGoogleTime;
                // The value is turned into text and parsed back, so the app-wide flag is copied
                // only when that text reads "True" or "False" in any letter case; anything else
                // leaves it untouched.
                if (bool.TryParse(status.Is_device_date_and_time_valid.ToString(), out isGoogleTime))
                {
                    cAppData.Instance.Is_device_date_and_time_valid = isGoogleTime;
                }
            }
        }

        private void OnConnectionProblems(object sender, EventArgs args)
        {
            // Senders that are not ConnectionTimer instances, or timers for other gateways, are
            // ignored.
            var timer = sender as ConnectionTimer;
            if (timer != null && timer.GatewayId == GatewayID)
            {
                AreConnectionProblems = true;
            }
        }

        private void OnNoConnectionProblems(object sender, EventArgs args)
        {
            // Mirror of OnConnectionProblems: the matching timer clears the flag.
            var timer = sender as ConnectionTimer;
            if (timer != null && timer.GatewayId == GatewayID)
            {
                AreConnectionProblems = false;
            }
        }

        private void OnNewFirmwareAvailable(GatewayConnection gatewayConnection)
        {
            // Item2 records that the alert was already raised. It is set before sending, so this
            // handler and GetDataForGateway together raise the firmware message at most once per
            // connection object, and the message is posted on the main thread.
            if (gatewayConnection?.Gateway?.ID == GatewayID && !gatewayConnection.FirmwareUpdateReceivedAndAlerted.Item2)
            {
                gatewayConnection.FirmwareUpdateReceivedAndAlerted = new Tuple<bool, bool>(gatewayConnection.FirmwareUpdateReceivedAndAlerted.Item1, true);
                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(string.Empty, CommunicationMessage.FirmwareUpdated.ToString(), enPagesType.MTermostatFirmware));
            }
        }

        /// <summary>
        /// Replays the stored status and configuration through the same handlers the events use, so
        /// the screen fills at once instead of waiting for the next push. When the service has no
        /// connection for GatewayID, nothing is loaded.
        /// </summary>
        private void GetDataForGateway()
        {
            var gatewayConnection = _connectionService.GetGatewayConnection(GatewayID);

            if (gatewayConnection != null)
            {
                // Find returns null when no plant matches; OnStatusChanged reads the plant's
                // distance with ?. in that case.
                var currentPlant = cAppData.Instance.PlantGatewaysInfo.Find(plant => plant.ID == cAppData.Instance.PlantID);
                var configurationProvider = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, gatewayConnection.Gateway.PlantID, gatewayConnection.Gateway.ID);

                OnStatusChanged(currentPlant, gatewayConnection.Gateway);
                OnConfigurationChanged(gatewayConnection.Gateway, configurationProvider, currentPlant);

                // An MQTT or local connection counts as connected and clears the flag seeded in
                // OnShowEvent.
                if (gatewayConnection.MQTTConnection || gatewayConnection.LocalConnection)
                {
                    AreConnectionProblems = false;

                    // Item1 marks a received update and Item2 a raised alert; only a received
                    // update that has not been alerted yet triggers the message.
                    if (gatewayConnection.FirmwareUpdateReceivedAndAlerted.Item1 && !gatewayConnection.FirmwareUpdateReceivedAndAlerted.Item2)
                    {
                        gatewayConnection.FirmwareUpdateReceivedAndAlerted = new Tuple<bool, bool>(gatewayConnection.FirmwareUpdateReceivedAndAlerted.Item1, true);
                        Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(string.Empty, CommunicationMessage.FirmwareUpdated.ToString(), enPagesType.MTermostatFirmware));
                    }
                }
            }
        }
    }
}
