/*
 * Drives the dashboard page. It fills up to four tiles from the current plant's gateways, keeps
 * them in step with the connection service's status events and the connection timers, and works
 * out whether every tile shares one override. OnShowEvent hooks StatusChanged and the timers'
 * problem events, and OnDissapearing unhooks them, so updates arrive only while the page is shown.
 * ShowAllHouseMode runs after every status change, and its result chooses between the whole-house
 * buttons and the override's timeline. Edit and Cancel act on that result through the navigator's
 * view and MessagingCenter.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.AllHouse.ViewModels;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Thermostat.ViewModels
{
    /// <summary>
    /// The home's dashboard: up to four thermostat tiles, the outside weather and the whole-house
    /// commands. All the home's thermostats in one override (away, boost or off) show it as the
    /// whole-house mode, with its timeline, edit and cancel; otherwise the three whole-house buttons.
    /// </summary>
    public class DashboardViewModel : ViewModelBase
    {
        private const string DegreeSymbol = "\u00B0";

        private readonly IConnectionService _connectionService;
        /// <summary>
        /// The timers this page subscribed to, kept so OnDissapearing can unhook them even after
        /// the service has replaced its ConnectionTimers list.
        /// </summary>
        private readonly List<ConnectionTimer> _connectionTimers = new List<ConnectionTimer>();
        private decimal _externalTemperature;
        private string _externalIcon = string.Empty;
        private string _externalWeather = string.Empty;
        private string _homeLocation = string.Empty;
        private bool _allGwHaveConnectionProblems;
        private List<TimelineItem> _upcomingEvents;

        public DashboardViewModel(INavigator navigator)
        {
            Navigator = navigator;
            _connectionService = DependencyService.Get<IConnectionService>();

            // The three whole-house buttons only open their pages through Open.
            AllHouseManualCommand = new Command(() => Open(enPageFunctionResult.AwayModeAllHouse));
            AllHouseBoostCommand = new Command(() => Open(enPageFunctionResult.BoostModeAllHouse));
            AllHouseOffCommand = new Command(() => Open(enPageFunctionResult.OffModeAllHouse));
            EditCommand = new Command(Edit);
            CancelCommand = new Command(Cancel);

            // Selecting a tile asks the view to switch to that tile's gateway.
            MessagingCenter.Subscribe<DashboardItemViewModel, string>(this, CommunicationMessage.ThermostatDashboardSelected.ToString(), (item, s) =>
            {
                var view = Navigator.View(this);
                view?.OnFunctionResult(view.lcPagesType, enPageFunctionResult.ChangePlant, new Dictionary<string, object> { { "Gateway", item.Gateway } });
            });
            // The whole-house pages ask whether a whole-house command is on (they then edit it).
            MessagingCenter.Subscribe<string, Action<bool>>(this, CommunicationMessage.AllHouseCommandStatus.ToString(), (s, answer) =>
                answer(AllHouseMode != ThermostatViewMode.AllButton));
        }

        public DashboardItemViewModel Thermostat1 { get; } = new DashboardItemViewModel();
        public DashboardItemViewModel Thermostat2 { get; } = new DashboardItemViewModel();
        public DashboardItemViewModel Thermostat3 { get; } = new DashboardItemViewModel();
        public DashboardItemViewModel Thermostat4 { get; } = new DashboardItemViewModel();

        /// <summary>
        /// Builds a new array on each access, holding the same four tile objects in a fixed order.
        /// </summary>
        private DashboardItemViewModel[] Thermostats => new[] { Thermostat1, Thermostat2, Thermostat3, Thermostat4 };

        public ICommand AllHouseManualCommand { get; set; }
        public ICommand AllHouseBoostCommand { get; set; }
        public ICommand AllHouseOffCommand { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public ThermostatViewMode AllHouseMode { get; private set; } = ThermostatViewMode.AllButton;

        public List<TimelineItem> UpcomingEvents
        {
            get => _upcomingEvents;
            set
            {
                _upcomingEvents = value;
                // Listeners hear about new events through MessagingCenter rather than
                // PropertyChanged.
                MessagingCenter.Send<ViewModelBase, string>(this, CommunicationMessage.AllHouseTimelineRefresh.ToString(), string.Empty);
            }
        }

        public decimal ExternalTemperature
        {
            get => _externalTemperature;
            set
            {
                _externalTemperature = value;
                OnPropertyChanged(nameof(ExternalTemperature));
                // ExternalTemperatureDegrees is derived from the same field, so both names are
                // raised.
                OnPropertyChanged(nameof(ExternalTemperatureDegrees));
            }
        }

        /// <summary>
        /// Uses the current culture: 7.26 shows as "7.3°" in en-US and "7,3°" in de-DE.
        /// </summary>
        public string ExternalTemperatureDegrees => _externalTemperature.ToString("f1", CultureInfo.CurrentCulture.NumberFormat) + DegreeSymbol;

        public string ExternalIcon
        {
            get => _externalIcon;
            set => SetProperty(ref _externalIcon, value);
        }

        public string ExternalWeather
        {
            get => _externalWeather;
            set => SetProperty(ref _externalWeather, value);
        }

        public string HomeLocation
        {
            get => _homeLocation;
            set => SetProperty(ref _homeLocation, value);
        }

        public bool AllGwHaveConnectionProblems
        {
            get => _allGwHaveConnectionProblems;
            set => SetProperty(ref _allGwHaveConnectionProblems, value);
        }

        /// <summary>
        /// The current plant's gateways, or an empty list when plant info is missing or no plant
        /// matches PlantID.
        /// </summary>
        private List<GWsInfo> Gateways => cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID)?.Gateways ?? new List<GWsInfo>();

        protected override void OnShowEvent()
        {
            base.OnShowEvent();
            HomeLocation = cAppData.Instance.House_Name;
            // Only the first four gateways get tiles. Every tile is cleared first, so tiles beyond
            // the gateway count stay cleared and aren't made visible here.
            var gateways = Gateways.Take(4).ToList();
            for (int i = 0; i < Thermostats.Length; i++)
            {
                Thermostats[i].ClearData();
                if (i < gateways.Count)
                {
                    Thermostats[i].Gateway = gateways[i];
                    Thermostats[i].Name = gateways[i].Name;
                    Thermostats[i].IsVisible = true;
                    ShowStatus(Thermostats[i]);
                }
            }
            _connectionService.StatusChanged += OnStatusChanged;
            // Only the timers of shown gateways are hooked; a null timer list counts as empty.
            foreach (ConnectionTimer timer in _connectionService.ConnectionTimers?.Where(t => gateways.Any(g => g.ID == t.GatewayId)) ?? Enumerable.Empty<ConnectionTimer>())
            {
                timer.ConnectionProblems += OnConnectionProblemsChanged;
                timer.NoConnectionProblems += OnConnectionProblemsChanged;
                _connectionTimers.Add(timer);
            }
            // Called once directly so the problem flags are right before any timer event fires.
            OnConnectionProblemsChanged(null, EventArgs.Empty);
            ShowAllHouseMode();
        }

        protected override void OnDissapearing()
        {
            base.OnDissapearing();
            // Undoes exactly what OnShowEvent hooked, then forgets the timers so the next show
            // starts with an empty list.
            _connectionService.StatusChanged -= OnStatusChanged;
            foreach (ConnectionTimer timer in _connectionTimers)
            {
                timer.ConnectionProblems -= OnConnectionProblemsChanged;
                timer.NoConnectionProblems -= OnConnectionProblemsChanged;
            }
            _connectionTimers.Clear();
        }

        private void OnStatusChanged(PlantGWsInfo currentPlant, GWsInfo gateway)
        {
            // Status changes for gateways without a tile are ignored.
            var item = Thermostats.FirstOrDefault(t => t.Gateway?.ID == gateway?.ID);
            if (item != null)
            {
                item.Gateway = gateway;
                ShowStatus(item);
                ShowAllHouseMode();
            }
        }

        private void OnConnectionProblemsChanged(object sender, EventArgs args)
        {
            foreach (var item in Thermostats.Where(t => t.Gateway != null))
            {
                // A tile shows problems only when a hooked timer for its gateway reports them; a
                // gateway with no timer shows none.
                item.AreConnectionProblems = _connectionTimers.Any(t => t.GatewayId == item.Gateway.ID && t.AreConnectionProblems);
            }
            // All over no tiles is true, so a plant with no gateways sets this flag.
            AllGwHaveConnectionProblems = Thermostats.Where(t => t.Gateway != null).All(t => t.AreConnectionProblems);
        }

        /// <summary>
        /// A null status gives None. Any mode other than automatic, manual or boost is shown as
        /// off.
        /// </summary>
        private static ThermostatViewMode ModeOf(cThermostatStatus status)
        {
            switch (status?.Mode)
            {
                case null:
                    return ThermostatViewMode.None;
                case Constants.enMode.AUTOMATIC:
                    return ThermostatViewMode.Program;
                case Constants.enMode.MANUAL:
                    return ThermostatViewMode.Manual;
                case Constants.enMode.BOOST:
                    return ThermostatViewMode.BoostMode;
                default:
                    return ThermostatViewMode.ThermostatOff;
            }
        }

        private static void ShowStatus(DashboardItemViewModel item)
        {
            // Gateway must be set. A null status still clears the override flag and sets the mode
            // to None, but leaves the other tile fields as they were.
            var status = item.Gateway.Status;
            // The tile takes its thermostat's new state (a whole-house override keeps a tile's mode
            // only while it lasts); ShowAllHouseMode sets the override again.
            item.IsAllHouseCommandOn = false;
            item.Mode = ModeOf(status);
            if (status != null)
            {
                item.IsHeating = status.Function == Constants.enFunction.HEATING;
                item.ProgramNumber = status.Program_number;
                // Example: an ambient value of 21.46 shows as "21.5°" in en-US.
                item.Temperature = status.Ambient_temperature_value.ToString("f1", CultureInfo.CurrentCulture.NumberFormat) + DegreeSymbol;
                item.ReceivedDataAt = DateTime.Now;
                item.IsProgram = item.Mode == ThermostatViewMode.Program;
                item.AreModalities = !item.IsProgram;
            }
        }

        /// <summary>
        /// The override all the tiles share, with a timeline from its start to its end (the first
        /// thermostat's); none shared shows the whole-house buttons.
        /// </summary>
        private void ShowAllHouseMode()
        {
            var items = Thermostats.Where(t => t.Gateway != null).ToList();
            var modes = items.Select(t => t.Mode).Distinct().ToList();
            // Example: tiles in Manual and Manual give Manual. Manual with Program, or all tiles
            // in Program, give AllButton, and so does a home with no tiles.
            var mode = items.Count > 0 && modes.Count == 1 && (modes[0] == ThermostatViewMode.Manual || modes[0] == ThermostatViewMode.BoostMode || modes[0] == ThermostatViewMode.ThermostatOff)
                ? modes[0] : ThermostatViewMode.AllButton;
            foreach (var item in items)
            {
                item.IsAllHouseCommandOn = mode != ThermostatViewMode.AllButton;
            }
            AllHouseMode = mode;
            var status = items.FirstOrDefault()?.Gateway.Status;
            if (mode == ThermostatViewMode.AllButton || status == null)
            {
                UpcomingEvents = new List<TimelineItem>();
                return;
            }
            // TimelineUtils.Forever is static and set here for the timeline drawing. An override
            // valid until further notice gets no now bar and no end time.
            TimelineUtils.Forever = status.Use_date_and_time_validity == Constants.enValidity.Valid_until_further_notice;
            // An unparsable start leaves DateTime.MinValue. An unparsable end, or a forever
            // override, uses DateTime.MaxValue.
            DateTime.TryParse(status.TSTimedOn, out DateTime start);
            DateTime end = TimelineUtils.Forever || !DateTime.TryParse(status.TSTimedOff, out DateTime until) ? DateTime.MaxValue : until;
            var events = new List<TimelineItem> { new TimelineItem { Background = BelsavoColor.LightGray60, Date = start } };
            if (!TimelineUtils.Forever)
                events.Add(new TimelineItem { Background = BelsavoColor.LightGray, Date = ThermostatTime.Instance.Now, IsNowBar = true });
            // The end marker is labelled with the forever text, or with the end's hour and minute,
            // such as "18:30".
            events.Add(new TimelineItem { Background = BelsavoColor.LightGray60, Date = end, Label = TimelineUtils.Forever ? AppResources.THERMOSTAT_FOREVER : end.ToString("HH:mm") });
            UpcomingEvents = events;
        }

        private void Open(enPageFunctionResult page)
        {
            var view = Navigator.View(this);
            view?.OnFunctionResult(view.lcPagesType, page, null);
        }

        /// <summary>
        /// Opens the whole-house page of the mode on, given its end.
        /// </summary>
        private void Edit()
        {
            // The end is the last timeline item's date, which ShowAllHouseMode sets to the
            // override's end, or now when there is no timeline.
            var end = UpcomingEvents?.LastOrDefault()?.Date ?? ThermostatTime.Instance.Now;
            var message = new AllHouseEditParameterMessage(end, Bootstrapper.InstanceOf<Managers.ProfileManager>().SelectedUserProfileProvider);
            switch (AllHouseMode)
            {
                case ThermostatViewMode.Manual:
                    MessagingCenter.Send(string.Empty, CommunicationMessage.SetAllHouseAwayData.ToString(), message);
                    Open(enPageFunctionResult.AwayModeAllHouse);
                    break;
                case ThermostatViewMode.ThermostatOff:
                    MessagingCenter.Send(string.Empty, CommunicationMessage.SetAllHouseOffData.ToString(), message);
                    Open(enPageFunctionResult.OffModeAllHouse);
                    break;
                // Boost opens its page without a data message. AllButton, or any other mode, does
                // nothing.
                case ThermostatViewMode.BoostMode:
                    Open(enPageFunctionResult.BoostModeAllHouse);
                    break;
            }
        }

        /// <summary>
        /// Sends every thermostat of the home back to its program.
        /// </summary>
        private void Cancel()
        {
            // Without a view nothing is sent. Otherwise the parameters ask for automatic mode with
            // program 0, no date validity and Celsius, and go to the view as a SendSetPointTemp
            // request.
            var view = Navigator.View(this);
            if (view == null)
                return;
            var parameters = AllHouseUtils.GetSetModeParams(new Dictionary<string, string>
            {
                { "temperature_format", "CELSIUS" },
                { "mode", "AUTOMATIC" },
                { "use_date_and_time_validity", "FALSE" },
                { "program_number", "0" }
            });
            view.OnActRequest(view.lcPagesType, enPageRequestType.SendSetPointTemp, parameters);
        }
    }
}
