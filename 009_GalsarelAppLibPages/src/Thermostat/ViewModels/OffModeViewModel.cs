/*
 * Lets the user put a thermostat into protection mode at a fixed 7.0 setpoint, either until a
 * chosen day and time or with no end. The user picks a day from DayItems (today, tomorrow, eight
 * dated days, or forever) and a time, and the SelectedDay setter adjusts SelectedTime and
 * IsTimeEnabled as the choice moves between these. OnShowEvent hooks the connection timer of the
 * current gateway and OnDissapearing unhooks it, and its events drive AreConnectionProblems, which
 * combines with IsTimeEnabled into IsTimeEnabledAndConnected. OkClick turns the day text into an
 * end DateTime, checks it, builds a string dictionary and passes it to the page through
 * OnActRequest. SetData and SetSelectedDay load an existing end DateTime back into the pickers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Thermostat.ViewModels
{
    public class OffModeViewModel : ViewModel.ViewModelBase
    {
        #region enum

        #endregion

        #region members
        /// <summary>
        /// Time of day picked by the user; its setter also fills the SelectedHour and
        /// SelectedMinute strings.
        /// </summary>
        private TimeSpan _selectedTime;
        private string _pageErrorText;
        private string _selectedDay;
        private DateTime _selectedDate;
        private DateTime _startDate;
        bool _isAlreadySending = false;
        private readonly IConnectionService _connectionService;
        private ConnectionTimer _connectionTimer;
        /// <summary>
        /// The day text from the previous SelectedDay set, so the setter can tell a move away from
        /// forever or into today.
        /// </summary>
        private string oldSelectedDay = string.Empty;
        private string _remainigTime = string.Empty;
        private string _selectedMinute;
        private string _selectedHour;
        private bool _isTimeEnabled = true;
        private bool _areConnectionProblems = false;
        /// <summary>
        /// Written by the IsTimeEnabledAndConnected getter on each read.
        /// </summary>
        private bool _isTimeEnabledAndConnected = false;
        #endregion

        #region ctor
        /// <summary>
        /// Initializes a new instance of the <see cref="OffModeViewModel"/> class.
        /// </summary>
        /// <param name="navigator">The navigator.</param>
        public OffModeViewModel(INavigator navigator)
        {
            Navigator = navigator;
            // The command can run only while IsOperationRunning is false; OnOkClick sets it to
            // true at the start and clears it through SetToFalseIsOperationRunning.
            OkClick = new Command(async p => await OnOkClick(), obj => !IsOperationRunning);

            // Resolved once here and used in OnShowEvent to find the connection timer for the
            // current gateway.
            _connectionService = DependencyService.Get<IConnectionService>();
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the accept button command.
        /// </summary>
        /// <value>
        /// The accept button command.
        /// </value>
        public ICommand OkClick { get; set; }

        /// <summary>
        /// Gets the open picker command.
        /// </summary>
        /// <value>
        /// The open picker command.
        /// </value>
        public ICommand OpenPickerCommand { get; set; }

        /// <summary>
        /// Gets the selected time.
        /// </summary>
        /// <value>
        /// The selected time.
        /// </value>
        public TimeSpan SelectedTime
        {
            get
            {
                return _selectedTime;
            }
            set
            {
                _selectedTime = value;

                // Hour 0 is shown as "24" only when both Midnight and IsTimeEnabled are true, so
                // 00:00 reads as the end of the day, "24":"00"; otherwise the two-digit hour is
                // shown.
                if(string.Equals(_selectedTime.Hours.ToString("#00"), "00")
                   && Midnight
                   && IsTimeEnabled)
                {
                    SelectedHour = "24";
                }
                else
                {
                    SelectedHour = _selectedTime.Hours.ToString("#00");
                }
                SelectedMinute = _selectedTime.Minutes.ToString("#00");
                OnPropertyChanged(nameof(SelectedTime));
            }
        }

        public string SelectedMinute
        {
            get { return _selectedMinute; }
            set
            {
                _selectedMinute = value;
                OnPropertyChanged(nameof(SelectedMinute));
            }
        }

        public string SelectedHour
        {
            get { return _selectedHour; }
            set
            {
                _selectedHour = value;
                OnPropertyChanged(nameof(SelectedHour));
            }
        }

        /// <summary>
        /// Plain property with no change notification; it affects the hour text only if it is set
        /// before SelectedTime.
        /// </summary>
        public bool Midnight { get; set; }

        public bool IsTimeEnabled
        {
            get { return _isTimeEnabled; }
            set
            {
                _isTimeEnabled = value;
                OnPropertyChanged(nameof(IsTimeEnabled));
                // IsTimeEnabledAndConnected depends on this value, so it is notified as well.
                OnPropertyChanged(nameof(IsTimeEnabledAndConnected));
            }
        }

        /// <summary>
        /// Gets the page error text.
        /// </summary>
        /// <value>
        /// The page error text.
        /// </value>
        public string PageErrorText
        {
            get
            {
                return _pageErrorText;
            }
            set
            {
                if (_pageErrorText != value)
                {
                    _pageErrorText = value;
                    OnPropertyChanged(nameof(PageErrorText));
                }
            }
        }

        /// <summary>
        /// Gets the selected day.
        /// </summary>
        /// <value>
        /// The selected day.
        /// </value>
        public string SelectedDay
        {
            get
            {
                return _selectedDay;
            }
            set
            {
                // Setting the same day again returns here, so the time the user picked is not
                // reset.
                if (_selectedDay == value)
                    return;

                // Choosing forever turns off the time pickers; any other day turns them on.
                IsTimeEnabled = value != AppResources.THERMOSTAT_FOREVER;

                
                if (IsTimeEnabled == false)
                {
                    // With no end, the time becomes 00:00:01, and because IsTimeEnabled is already
                    // false the hour shows as "00".
                    if (TimeSpan.TryParse("00:00:01", out TimeSpan width))
                        SelectedTime = width;
                }
                else
                {
                    // When leaving forever, the time moves to one second past the next full hour,
                    // e.g. at 14:20 "15:00:01" gives 15:00:01; if the parse fails the time is left
                    // as it was.
                    if (oldSelectedDay == AppResources.THERMOSTAT_FOREVER
                        && TimeSpan.TryParse((ThermostatTime.Instance.Now.Hour + 1).ToString() + ":00:01", out TimeSpan width))
                    {
                        SelectedTime = width;
                    }
                    else if (value == AppResources.THERMOSTAT_TODAY
                        && oldSelectedDay != AppResources.THERMOSTAT_TODAY)
                    {
                        TimeSpan nowTime;
                        if (TimeSpan.TryParse(ThermostatTime.Instance.Now.TimeOfDay.ToString(), out nowTime) &&
                            SelectedTime <= nowTime)
                        {
                            if (TimeSpan.TryParse((ThermostatTime.Instance.Now.Hour + 1).ToString() + ":00:01", out width))
                                SelectedTime = width;
                        }
                    }
                }
                // The old day is stored before notifying, so the next set compares against this
                // value.
                oldSelectedDay = value;
                _selectedDay = value;
                OnPropertyChanged(nameof(SelectedDay));

            }
        }


        /// <summary>
        /// Gets the selected date.
        /// </summary>
        /// <value>
        /// The selected date.
        /// </value>
        public DateTime SelectedDate
        {
            get
            {
                return _selectedDate;
            }
            set
            {
                if (_selectedDate != value)
                {
                    _selectedDate = value;
                    OnPropertyChanged(nameof(SelectedDate));
                }
            }
        }

        /// <summary>
        /// Gets the start date.
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        public DateTime StartDate
        {
            get
            {
                return _startDate;
            }
            set
            {
                if (_startDate != value)
                {
                    _startDate = value;
                    OnPropertyChanged(nameof(StartDate));
                }
            }
        }

        public string RemainigTime
        {
            get
            {
                return _remainigTime;
            }
            set
            {
                if (_remainigTime != value)
                {
                    _remainigTime = value;
                    OnPropertyChanged(nameof(RemainigTime));
                }
            }
        }


        /// <summary>
        /// A new list is built on each read from the current clock: today, tomorrow, the dates two
        /// to nine days ahead in invariant "dd/MM/yyyy" form, then forever. OnOkClick parses that
        /// same format back.
        /// </summary>
        public ObservableCollection<string> DayItems
        {
            get
            {
                ObservableCollection<string> days = new ObservableCollection<string> { AppResources.THERMOSTAT_TODAY, AppResources.THERMOSTAT_TOMORROW };

                for (DateTime i = ThermostatTime.Instance.Now.AddDays(2); i.Date <= ThermostatTime.Instance.Now.AddDays(9); i = i.AddDays(1))
                    days.Add(i.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture));

                days.Add(AppResources.THERMOSTAT_FOREVER);

                return days;
            }
        }

        /// <summary>
        /// Taken from cAppData on show and used to ignore connection events from other gateways.
        /// </summary>
        private int GatewayID { get; set; }

        public bool AreConnectionProblems
        {
            get { return _areConnectionProblems; }
            set
            {
                _areConnectionProblems = value;
                OnPropertyChanged(nameof(AreConnectionProblems));
                OnPropertyChanged(nameof(IsTimeEnabledAndConnected));
            }
        }
        #endregion

        #region Public business methods

        public bool IsTimeEnabledAndConnected
        {
            // Recomputed on each read rather than kept in sync by the setters.
            get { return _isTimeEnabledAndConnected = _isTimeEnabled && !_areConnectionProblems; }
        }
        #endregion

        #region Override
        /// <summary>
        /// Called when on show event.
        /// </summary>
        protected override void OnShowEvent()
        {
            base.OnShowEvent();
            // The day text "08/01/0001" is reset to today at 19:30. The day is set first, so the
            // day setter's own time change is then replaced by 19:30.
            if (SelectedDay != null && SelectedDay.Equals("08/01/0001"))
            {
                SelectedDay = AppResources.THERMOSTAT_TODAY;
                SelectedTime = new TimeSpan(19, 30, 0);
            }

            PageErrorText = string.Empty;

            // The gateway is read again on each show, so the timer found below matches the gateway
            // selected at that moment.
            GatewayID = cAppData.Instance.GatewayID;

            // The null-conditional operators cover a null timer list and null entries; with no
            // match, no events are hooked.
            _connectionTimer = _connectionService.ConnectionTimers?.FirstOrDefault(p => p?.GatewayId == GatewayID);

            if (_connectionTimer != null)
            {
                // These handlers are removed again in OnDissapearing.
                _connectionTimer.ConnectionProblems += OnConnectionProblems;
                _connectionTimer.NoConnectionProblems += OnNoConnectionProblems;

                // The current state is copied in, because the events report only later changes.
                AreConnectionProblems = _connectionTimer.AreConnectionProblems;
            }
        }

        protected override void OnDissapearing()
        {
            base.OnDissapearing();
            if (_connectionTimer != null)
            {
                _connectionTimer.ConnectionProblems -= OnConnectionProblems;
                _connectionTimer.NoConnectionProblems -= OnNoConnectionProblems;
            }
            // Cleared on disappear, so the page does not open with an old warning before
            // OnShowEvent reads the timer again.
            AreConnectionProblems = false;
        }

        /// <summary>
        /// The time is set before the day, so if the previous day was not today and 14:30 has
        /// passed, the day setter moves the time to the next hour, e.g. at 16:10 it becomes
        /// 17:00:01. If the day was already today, the setter returns early and 14:30 stays.
        /// </summary>
        public void SetDataDefault()
        {
            SelectedTime = new TimeSpan(14, 30, 0);
            SelectedDay = AppResources.THERMOSTAT_TODAY;
        }

        #endregion

        /// <summary>
        /// Maps a DateTime to a day label. ts is the exact gap from now, and dts is the gap in
        /// whole calendar days.
        /// </summary>
        internal void SetSelectedDay(DateTime date)
        {
            TimeSpan ts = date - ThermostatTime.Instance.Now;
            TimeSpan dts = date.Date - ThermostatTime.Instance.Now.Date;

            // A midnight value less than 24 hours away counts as tomorrow, e.g. now 21:00 on the
            // 5th and 00:00 on the 6th gives 0*24+3 = 3. A midnight in the past also matches,
            // because the sum is negative.
            if (date.Hour == 0 && date.Minute == 0 && ((24 * ts.Days) + ts.Hours) < 24)
            {
                SelectedDay = AppResources.THERMOSTAT_TOMORROW;
                return;
            }

            if (dts.Days == 0)
            {
                SelectedDay = AppResources.THERMOSTAT_TODAY;
                return;
            }
            
            if (dts.Days == 1)
            {
                SelectedDay = AppResources.THERMOSTAT_TOMORROW;
                return;
            }

            // DateTime.MaxValue is many days away, so it always reaches this check and maps to
            // forever.
            if(date==DateTime.MaxValue)
            {
                SelectedDay = AppResources.THERMOSTAT_FOREVER;
                return;
            }

            // Any other date becomes "dd/MM/yyyy" text, which matches a DayItems entry only when
            // it is two to nine days ahead.
            SelectedDay = date.Date.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Loads an end DateTime into the pickers: its time of day goes to SelectedTime (14:30 on
        /// any date gives 14:30), or zero for MaxValue. The day is then set, and the day setter may
        /// change the time again.
        /// </summary>
        internal void SetData(DateTime selectedDateValue)
        {
            if (selectedDateValue == DateTime.MaxValue)
            {
                SelectedTime = new TimeSpan();
            }
            else
            {
                SelectedTime = selectedDateValue - selectedDateValue.Date;
            }

            SetSelectedDay(selectedDateValue);
        }

        #region Private methods

        /// <summary>
        /// Called when on accept click.
        /// </summary>
        private async Task OnOkClick()
        {
            IsOperationRunning = true;

            // Gets the page bound to this view model; the spinner, errors and the final request
            // all go through it.
            var pages = Navigator.View<OffModeViewModel>(this);
            if (pages != null)
            {
                try
                {
                    await pages.ShowSpinningOperationAsync(AppResources.ResourceManager.GetString("SENDING_MESSAGE"));

                    // The chosen day and time are saved to DefaultValues.Modality before any
                    // checks, so they are kept even if the date is rejected.
                    DefaultValues.Modality = new SelectedModality { SelectedDay = SelectedDay, SelectedTime = SelectedTime };

                    StartDate = ThermostatTime.Instance.Now;

                    if (SelectedDay == AppResources.THERMOSTAT_TODAY)
                    {
                        SelectedDate = ThermostatTime.Instance.Now.Date;
                    }
                    else if (SelectedDay == AppResources.THERMOSTAT_TOMORROW)
                    {
                        SelectedDate = ThermostatTime.Instance.Now.Date.AddDays(1);
                    }
                    else if (SelectedDay == AppResources.THERMOSTAT_FOREVER)
                    {
                        SelectedDate = DateTime.MaxValue;
                    }
                    else
                    {
                        // The loop runs once and is used only to break out early. It tries
                        // "dd/MM/yyyy" then "dd.MM.yyyy", and if both fail SelectedDate keeps its
                        // earlier value.
                        while (true)
                        {
                            if (DateTime.TryParseExact(SelectedDay, "dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out DateTime result))
                            {
                                SelectedDate = result;
                                break;
                            }

                            if (DateTime.TryParseExact(SelectedDay, "dd.MM.yyyy", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.NoCurrentDateDefault, out DateTime result2))
                            {
                                SelectedDate = result2;
                                break;
                            }

                            break;
                        }
                    }

                    // SelectedTime is not added to MaxValue, which would overflow.
                    bool forever = SelectedDate == DateTime.MaxValue;

                    if (forever == false)
                        SelectedDate = SelectedDate.Add(SelectedTime);

                    // The end must be later than StartDate and must not fall exactly at midnight
                    // ten days ahead. For example, today at 10:00 when it is 14:20 is rejected
                    // with INSERTVALIDDATE.
                    if (SelectedDate <= StartDate || SelectedDate == ThermostatTime.Instance.Now.AddDays(10).Date)
                    {
                        PageErrorText = AppResources.INSERTVALIDDATE;

                        await pages.StopSpinningOperationAsync();

                        // Clears IsOperationRunning after OperationDelay, so the button becomes
                        // usable again.
                        this.SetToFalseIsOperationRunning(OperationDelay);

                        return;
                    }

                    PageErrorText = string.Empty;

                    var function = cAppData.Instance.GetSelectedThermostatFunction();

                    // Without a selected thermostat function no request can be built, so error
                    // 0016 is shown with the value 3000.
                    if (function == null)
                    {
                        await pages.StopSpinningOperationAsync();
                        pages.ShowError(AppResources.GENERIC_ERROR + " (0016)", 3000);

                        this.SetToFalseIsOperationRunning(OperationDelay);

                        return;
                    }

                    // Stores the forever choice in the shared TimelineUtils flag.
                    TimelineUtils.Forever = forever;

                    Dictionary<string, object> message = new Dictionary<string, object>
                    {
                        { "temperature_format", "CELSIUS" },
                        { "function", function.ToString() },
                        { "mode", "PROTECTION" },
                    };

                    // Sent as "TRUE" when there is an end date and "FALSE" for forever.
                    message.Add("use_date_and_time_validity", (!forever).ToString().ToUpper());

                    // This decimal has the value 70 with scale 1, which is 7.0, sent as text
                    // with a decimal point, as the device reads it.
                    message.Add("setpoint", new decimal(70, 0, 0, false, 1).ToString(System.Globalization.CultureInfo.InvariantCulture));
                    message.Add("GatewayId", cAppData.Instance.GatewayID.ToString());

                    // msg refers to the same dictionary as message, so the entries below go into
                    // it.
                    var msg = message;

                    if (forever == false)
                    {
                        var sd = ThermostatTime.Instance.Now;
                        // The end is rebuilt from SelectedDate's calendar day and SelectedTime and
                        // formatted with "s" (yyyy-MM-ddTHH:mm:ss), so 15:00:01 on the 6th is sent
                        // with seconds 01. The start is the current time.
                        msg.Add("end_date_and_time_validity", new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, SelectedTime.Hours, SelectedTime.Minutes, SelectedTime.Seconds).ToString("s"));
                        msg.Add("init_date_and_time_validity", sd.ToString("s"));
                    }
                    else
                    {
                        // With no end, both validity fields are sent as empty strings.
                        msg.Add("end_date_and_time_validity", "");
                        msg.Add("init_date_and_time_validity", "");
                    }

                    // "edit" is "True" only when the thermostat is already in Modality mode.
                    if (cAppData.Instance.GetSelectedThermostatMode() == Constants.enMode.Modality)
                    {
                        msg.Add("edit", "True");
                    }
                    else
                    {
                        msg.Add("edit", "False");
                    }

                    // Hands the finished dictionary to the page as a termostatSetUsingSchedule
                    // request.
                    pages?.OnActRequest(pages.lcPagesType, enPageRequestType.termostatSetUsingSchedule, msg);
                }
                catch (Exception ex)
                {
                    // Any exception while building or sending is written to debug output and the
                    // spinner is stopped; the flag is still cleared below.
                    Debug.WriteLine(ex.ToString());
                    await pages.StopSpinningOperationAsync();
                }

                // Runs after both success and a caught exception; the early returns above clear
                // the flag themselves.
                this.SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        private void OnConnectionProblems(object sender, EventArgs args)
        {
            // Only a ConnectionTimer for the gateway shown on this page changes the warning; other
            // senders are ignored.
            if (sender is ConnectionTimer connection)
            {
                if (connection.GatewayId == GatewayID)
                {
                    AreConnectionProblems = true;
                }
            }
        }

        private void OnNoConnectionProblems(object sender, EventArgs args)
        {
            // Same filter as OnConnectionProblems, clearing the warning when this gateway's
            // connection recovers.
            if (sender is ConnectionTimer connection)
            {
                if (connection.GatewayId == GatewayID)
                {
                    AreConnectionProblems = false;
                }
            }
        }
        #endregion
    }

    #region public classes

    /// <summary>
    /// Class SubscriberChangeThermostatMode.
    /// </summary>
    public class SubscriberChangeThermostatMode
    {
        /// <summary>
        /// Gets or sets the mode.
        /// </summary>
        /// <value>
        /// The mode.
        /// </value>
        public Enums.ThermostatViewMode Mode { get; set; }

        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        /// <value>
        /// The start.
        /// </value>
        public DateTime Start { get; set; }

        /// <summary>
        /// Gets or sets the end.
        /// </summary>
        /// <value>
        /// The end.
        /// </value>
        public DateTime End { get; set; }

        /// <summary>
        /// Gets or sets the selected time.
        /// </summary>
        /// <value>
        /// The selected time.
        /// </value>
        public TimeSpan SelectedTime { get; set; }

        /// <summary>
        /// The day choice is stored as text, not as a DateTime, unlike Start and End.
        /// </summary>
        public string SelectedDay { get; set; }
    }

    #endregion
}
