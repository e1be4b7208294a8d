/*
 * Manual mode works through three steps. SetData or SetDataDefault fills the temperature list, the
 * time and the day. OnShowEvent subscribes to the ConnectionTimer of the selected gateway, taken
 * from IConnectionService, and OnDissapearing unsubscribes. The OK command turns the chosen day
 * and time into an end date and checks it against the thermostat's clock. It then converts the
 * setpoint to Celsius and passes a parameter dictionary to the view's OnActRequest as a
 * ChangedMode request.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.XmlStoreData;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Thermostat.ViewModels
{
    /// <summary>
    /// The manual mode screen: a setpoint held until a day and time (or for ever). OK asks the
    /// page's manager to set the thermostat to MANUAL with that setpoint and validity.
    /// Temperatures are shown in the thermostat's unit and sent in Celsius.
    /// </summary>
    public class ManualModeViewModel : ViewModel.ViewModelBase
    {
        private readonly IConnectionService _connectionService;
        private ConnectionTimer _connectionTimer;
        private decimal _selectedTemperature = 20.0m;
        private ObservableCollection<object> _temperatureItems = new ObservableCollection<object>();
        private TimeSpan _selectedTime;
        private string _selectedDay;
        private string _selectedHour;
        private string _selectedMinute;
        private string _pageErrorText;
        private bool _isTimeEnabled = true;
        private bool _areConnectionProblems;
        /// <summary>
        /// Written only by SetTemperatures and read by OnOkClick to convert the setpoint back;
        /// until SetData or SetDataDefault runs it stays true, so the setpoint would be sent
        /// unconverted.
        /// </summary>
        private bool _isCelsius = true;

        public ManualModeViewModel(INavigator navigator)
        {
            Navigator = navigator;
            // The can-execute check reads IsOperationRunning, which OnOkClick sets at its start
            // and releases through SetToFalseIsOperationRunning.
            OkClick = new Command(async () => await OnOkClick(), () => !IsOperationRunning);
            _connectionService = DependencyService.Get<IConnectionService>();
        }

        public ICommand OkClick { get; set; }

        private int GatewayID { get; set; }

        public decimal SelectedTemperature
        {
            get => _selectedTemperature;
            set => SetProperty(ref _selectedTemperature, value);
        }

        public ObservableCollection<object> TemperatureItems
        {
            get => _temperatureItems;
            set => SetProperty(ref _temperatureItems, value);
        }

        /// <summary>
        /// Read only inside the SelectedTime setter, so it must be set before SelectedTime to
        /// change how the hour is shown.
        /// </summary>
        public bool Midnight { get; set; }

        /// <summary>
        /// Hour 24 (Midnight) is shown for the end of the day.
        /// </summary>
        public TimeSpan SelectedTime
        {
            get => _selectedTime;
            set
            {
                _selectedTime = value;
                // For example, 00:15 with Midnight set and the time enabled gives "24" and "15",
                // and 09:05 gives "09" and "05". IsTimeEnabled is read only here, so a later
                // change of day does not reformat the hour.
                SelectedHour = value.Hours == 0 && Midnight && IsTimeEnabled ? "24" : value.Hours.ToString("#00");
                SelectedMinute = value.Minutes.ToString("#00");
                OnPropertyChanged(nameof(SelectedTime));
            }
        }

        public string SelectedHour
        {
            get => _selectedHour;
            set => SetProperty(ref _selectedHour, value);
        }

        public string SelectedMinute
        {
            get => _selectedMinute;
            set => SetProperty(ref _selectedMinute, value);
        }

        /// <summary>
        /// Today, tomorrow, a date (dd/MM/yyyy) or for ever; for ever has no time.
        /// </summary>
        public string SelectedDay
        {
            get => _selectedDay;
            set
            {
                // Setting the same day again does nothing, IsTimeEnabled included.
                if (_selectedDay == value)
                    return;
                // IsTimeEnabled is updated, and its change notifications sent, before the new day
                // is stored.
                IsTimeEnabled = value != AppResources.THERMOSTAT_FOREVER;
                _selectedDay = value;
                OnPropertyChanged(nameof(SelectedDay));
            }
        }

        public ObservableCollection<string> DayItems
        {
            get
            {
                var days = new ObservableCollection<string> { AppResources.THERMOSTAT_TODAY, AppResources.THERMOSTAT_TOMORROW };
                // Adds the dates from two to nine days after the thermostat's now, which is eight
                // dates, so the list holds eleven entries. Each read builds a new collection.
                for (DateTime day = ThermostatTime.Instance.Now.AddDays(2); day.Date <= ThermostatTime.Instance.Now.AddDays(9); day = day.AddDays(1))
                    days.Add(day.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                days.Add(AppResources.THERMOSTAT_FOREVER);
                return days;
            }
        }

        public bool IsTimeEnabled
        {
            get => _isTimeEnabled;
            set
            {
                _isTimeEnabled = value;
                OnPropertyChanged(nameof(IsTimeEnabled));
                OnPropertyChanged(nameof(IsTimeEnabledAndConnected));
            }
        }

        public bool AreConnectionProblems
        {
            get => _areConnectionProblems;
            set
            {
                _areConnectionProblems = value;
                OnPropertyChanged(nameof(AreConnectionProblems));
                OnPropertyChanged(nameof(IsTimeEnabledAndConnected));
            }
        }

        /// <summary>
        /// Both IsTimeEnabled and AreConnectionProblems raise a change for this property, because
        /// it depends on both.
        /// </summary>
        public bool IsTimeEnabledAndConnected => _isTimeEnabled && !_areConnectionProblems;

        public string PageErrorText
        {
            get => _pageErrorText;
            set => SetProperty(ref _pageErrorText, value);
        }

        /// <summary>
        /// The setpoint (Celsius) until the end given, for the program's provider's unit.
        /// </summary>
        public void SetData(decimal temperature, DateTime end, TimelineItemsDataProvider provider)
        {
            SetTemperatures(temperature, provider?.TemperatureProvider);
            // For example, an end at 18:45 gives 18:45, and for ever gives 00:00.
            SelectedTime = end == DateTime.MaxValue ? new TimeSpan() : end - end.Date;
            var today = ThermostatTime.Instance.Now.Date;
            // Dates are written in the invariant dd/MM/yyyy form, the same form DayItems uses.
            SelectedDay = end == DateTime.MaxValue ? AppResources.THERMOSTAT_FOREVER
                : end.Date == today ? AppResources.THERMOSTAT_TODAY
                : end.Date == today.AddDays(1) ? AppResources.THERMOSTAT_TOMORROW
                : end.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        public void SetDataDefault()
        {
            // The default setpoint is the current setpoint of the selected gateway in the selected
            // plant; if any link in that chain is missing, 20.0 is used.
            SetTemperatures(cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID)?
                .Gateways?.FirstOrDefault(g => g.ID == cAppData.Instance.GatewayID)?.Status?.TempSetpoint ?? 20.0m, null);
            SelectedTime = new TimeSpan(14, 30, 0);
            SelectedDay = AppResources.THERMOSTAT_TODAY;
        }

        /// <summary>
        /// The items run from above the program's protection temperature (for the function in
        /// use) up; without a program, over the whole range.
        /// </summary>
        private void SetTemperatures(decimal celsius, TemperaturePresetProvider presets)
        {
            // The unit comes from the configuration of the current user, plant and gateway, and it
            // is kept so OnOkClick can convert back.
            _isCelsius = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID).IsCelsius;
            // Any function other than COOLING counts as heating, a null function included.
            bool heating = cAppData.Instance.GetSelectedThermostatFunction() != Common.Thermostat.Constants.enFunction.COOLING;
            TemperatureItems = DataCommon.CreateTemperatureCollection(DataCommon.GenerateTemperatureValues(presets, heating, _isCelsius));
            // Fahrenheit is rounded to one decimal.
            SelectedTemperature = _isCelsius ? celsius : Math.Round(DataCommon.CelsiusToFahrenheit(celsius), 1);
        }

        protected override void OnShowEvent()
        {
            base.OnShowEvent();
            PageErrorText = string.Empty;
            GatewayID = cAppData.Instance.GatewayID;
            // Without a timer for this gateway nothing is subscribed, and AreConnectionProblems
            // keeps the false value set when the page last disappeared.
            _connectionTimer = _connectionService.ConnectionTimers?.FirstOrDefault(p => p?.GatewayId == GatewayID);
            if (_connectionTimer != null)
            {
                _connectionTimer.ConnectionProblems += OnConnectionProblems;
                _connectionTimer.NoConnectionProblems += OnNoConnectionProblems;
                // The timer's events report only changes, so the current state is copied when the
                // page is shown.
                AreConnectionProblems = _connectionTimer.AreConnectionProblems;
            }
        }

        protected override void OnDissapearing()
        {
            base.OnDissapearing();
            if (_connectionTimer != null)
            {
                // The handlers are added each time the page is shown, so they must be removed here
                // or they would pile up on the timer.
                _connectionTimer.ConnectionProblems -= OnConnectionProblems;
                _connectionTimer.NoConnectionProblems -= OnNoConnectionProblems;
            }
            AreConnectionProblems = false;
        }

        private async Task OnOkClick()
        {
            IsOperationRunning = true;
            // With no view, nothing is sent and the command is only released at the end.
            var view = Navigator.View<ManualModeViewModel>(this);
            if (view != null)
            {
                try
                {
                    await view.ShowSpinningOperationAsync(AppResources.ResourceManager.GetString("SENDING_MESSAGE"));
                    // The choice is stored before it is validated, so a refused choice is also
                    // kept.
                    DefaultValues.Modality = new SelectedModality { SelectedDay = SelectedDay, SelectedTime = SelectedTime, SelectedTemperature = SelectedTemperature };

                    DateTime now = ThermostatTime.Instance.Now;
                    bool forever = SelectedDay == AppResources.THERMOSTAT_FOREVER;
                    // Today and tomorrow give midnight of that day, and a date written with
                    // slashes or dots gives that date; any other text gives DateTime.MaxValue.
                    DateTime end = SelectedDay == AppResources.THERMOSTAT_TODAY ? now.Date
                        : SelectedDay == AppResources.THERMOSTAT_TOMORROW ? now.Date.AddDays(1)
                        : DateTime.TryParseExact(SelectedDay, new[] { "dd/MM/yyyy", "dd.MM.yyyy" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime day) ? day
                        : DateTime.MaxValue;
                    // For ever skips this step; adding a positive time to MaxValue would throw,
                    // which the catch block below handles by stopping the spinner.
                    if (!forever)
                        end = end.Add(SelectedTime);

                    // The end must come after the thermostat's time and within its ten days.
                    if (!forever && (end <= now || end >= now.Date.AddDays(10)))
                    {
                        // For example, with now on Monday at 10:00, today at 09:00 is refused and
                        // a date nine days ahead at 23:59 is accepted. On refusal the page shows
                        // the error and OK is released after OperationDelay.
                        PageErrorText = AppResources.INSERTVALIDDATE;
                        await view.StopSpinningOperationAsync();
                        SetToFalseIsOperationRunning(OperationDelay);
                        return;
                    }
                    PageErrorText = string.Empty;

                    var function = cAppData.Instance.GetSelectedThermostatFunction();
                    if (function == null)
                    {
                        await view.StopSpinningOperationAsync();
                        // A missing function is reported as a generic error with code 0016, shown
                        // for 3000 ms.
                        view.ShowError(AppResources.GENERIC_ERROR + " (0016)", 3000);
                        SetToFalseIsOperationRunning(OperationDelay);
                        return;
                    }

                    TimelineUtils.Forever = forever;
                    // The format is always sent as CELSIUS, so a Fahrenheit choice is converted
                    // back to Celsius and rounded to one decimal.
                    decimal setpoint = _isCelsius ? SelectedTemperature : Math.Round(DataCommon.FahrenheitToCelsius(SelectedTemperature), 1);
                    // The validity flag is sent as "TRUE" or "FALSE" and edit as "True" or
                    // "False". Times use the sortable yyyy-MM-ddTHH:mm:ss form and are empty for
                    // ever. Edit is true when the thermostat is already in MANUAL.
                    var parameters = new Dictionary<string, object>
                    {
                        { "temperature_format", "CELSIUS" },
                        { "function", function.ToString() },
                        { "mode", "MANUAL" },
                        { "use_date_and_time_validity", (!forever).ToString().ToUpper() },
                        { "setpoint", setpoint.ToString(CultureInfo.InvariantCulture) },
                        { "end_date_and_time_validity", forever ? string.Empty : end.ToString("s") },
                        { "init_date_and_time_validity", forever ? string.Empty : now.ToString("s") },
                        { "GatewayId", GatewayID.ToString() },
                        { "edit", (cAppData.Instance.GetSelectedThermostatMode() == Common.Thermostat.Constants.enMode.MANUAL).ToString() }
                    };
                    // On success the spinner is left running for the page's manager, which handles
                    // the request.
                    view.OnActRequest(view.lcPagesType, enPageRequestType.ChangedMode, parameters);
                }
                catch (Exception)
                {
                    // Any failure only stops the spinner; no message is shown.
                    await view.StopSpinningOperationAsync();
                }
            }
            // Runs after a sent request, a caught failure and a missing view; the two earlier
            // returns release the command themselves.
            SetToFalseIsOperationRunning(OperationDelay);
        }

        private void OnConnectionProblems(object sender, EventArgs args)
        {
            // Ignores a timer for any other gateway, since the handler only has to act for the
            // gateway the page shows.
            if (sender is ConnectionTimer timer && timer.GatewayId == GatewayID)
                AreConnectionProblems = true;
        }

        private void OnNoConnectionProblems(object sender, EventArgs args)
        {
            if (sender is ConnectionTimer timer && timer.GatewayId == GatewayID)
                AreConnectionProblems = false;
        }
    }
}
