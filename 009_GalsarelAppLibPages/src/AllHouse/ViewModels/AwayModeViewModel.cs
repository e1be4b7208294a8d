/*
 * Drives the away-mode screen, where the user picks an end day and time for a house-wide manual
 * mode, or picks no end at all. The day (today, tomorrow, a dd/MM/yyyy date or forever) and the
 * time are edited separately: the day setter turns the time on or off and can reset it, and the
 * time setter splits it into the hour and minute strings the page binds to. On show, the class
 * asks over MessagingCenter whether an all-house command is active and fills defaults if not,
 * while a SetAllHouseAwayData message loads an existing end date instead. It also tracks each
 * gateway's connection timer, so IsTimeEnabledAndConnected follows connectivity. OnOkClicked
 * builds an end instant from the day and time, checks it, and passes a parameter dictionary to the
 * view to send.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Galsarel.App.LibPages.AllHouse.ViewModels
{
    /// <summary>
    /// Away mode view model.
    /// </summary>
    public class AwayModeViewModel : ViewModelBase
    {
        #region Private Props
        private TimeSpan _selectedTime;

        private string _pageErrorText;
        private string _selectedDay;
        private DateTime _selectedDate;
        private DateTime _startDate;
        /// <summary>
        /// Guards OnOkClicked against re-entry while a send is in progress, and is cleared on every
        /// exit path.
        /// </summary>
        private bool _isAlreadySending;
        private TimelineItemsDataProvider _itemsProvider;
        /// <summary>
        /// Filled by the AllHouseCommandStatus callback in OnShowEvent, and sent as the "edit"
        /// parameter.
        /// </summary>
        private bool _allHouseCommandOn;
        private readonly IConnectionService _connectionService;
        /// <summary>
        /// Maps gateway ID to whether its connection timer reports problems (true) or a working
        /// connection (false).
        /// </summary>
        private readonly Dictionary<int, bool> _connectedGatewaysStatus;

        private string _selectedMinute;
        private string _selectedHour;
        private string _remainigTime = string.Empty;
        private bool _allGwHaveConnectionProblems;
        private bool _isTimeEnabled = true;
        private bool _isTimeEnabledAndConnected;
        /// <summary>
        /// Holds the day that was selected before, so the SelectedDay setter can tell when the user
        /// leaves forever.
        /// </summary>
        private string oldSelectedDay = string.Empty;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AwayModeViewModel"/> class.
        /// </summary>
        public AwayModeViewModel(INavigator navigator)
        {
            Navigator = navigator;
            OkClick = new Command(async () => await OnOkClicked());
            // Loads an existing end date sent by another page; SetData sets the day first and then
            // the time.
            MessagingCenter.Subscribe<string, AllHouseEditParameterMessage>(string.Empty, CommunicationMessage.SetAllHouseAwayData.ToString(), (param1, param2) =>
            {
                SetData(param2.Date, param2.DataProvider);
            });
            _connectionService = DependencyService.Get<IConnectionService>();
            _connectedGatewaysStatus = new Dictionary<int, bool>();
        }

        #endregion

        #region Public Props

        /// <summary>
        /// Gets or sets the ok click.
        /// </summary>
        /// <value>
        /// The ok click.
        /// </value>
        public ICommand OkClick { get; set; }

        /// <summary>
        /// Gets or sets the selected time.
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

                // Hour 0 shows as "24" only when Midnight is set and a time can be entered, so
                // 00:00 can read as 24:00 at the end of a day.
                if (string.Equals(_selectedTime.Hours.ToString("#00"), "00") && Midnight && IsTimeEnabled)
                {
                    SelectedHour = "24";
                }
                else
                {
                    SelectedHour = _selectedTime.Hours.ToString("#00");
                }

                SelectedMinute = _selectedTime.Minutes.ToString("#00");

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected minute.
        /// </summary>
        /// <value>
        /// The selected minute.
        /// </value>
        public string SelectedMinute
        {
            get => _selectedMinute;
            set
            {
                _selectedMinute = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected hour.
        /// </summary>
        /// <value>
        /// The selected hour.
        /// </value>
        public string SelectedHour
        {
            get => _selectedHour;
            set
            {
                _selectedHour = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="AwayModeViewModel"/> is midnight.
        /// </summary>
        /// <value>
        ///   <c>true</c> if midnight; otherwise, <c>false</c>.
        /// </value>
        public bool Midnight { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is time enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is time enabled; otherwise, <c>false</c>.
        /// </value>
        public bool IsTimeEnabled
        {
            get { return _isTimeEnabled; }
            set
            {
                _isTimeEnabled = value;
                OnPropertyChanged();
                // The combined flag depends on this value, so its change is raised too.
                OnPropertyChanged(nameof(IsTimeEnabledAndConnected));
            }
        }
        /// <summary>
        /// Gets or sets the page error text.
        /// </summary>
        /// <value>
        /// The page error text.
        /// </value>
        public string PageErrorText
        {
            get { return _pageErrorText; }
            set
            {
                if (_pageErrorText == value)
                {
                    return;
                }

                _pageErrorText = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected day.
        /// </summary>
        /// <value>
        /// The selected day.
        /// </value>
        public string SelectedDay
        {
            get { return _selectedDay; }
            set
            {
                if (_selectedDay == value)
                {
                    return;
                }
                // Picking forever turns time entry off. The time is then set after this flag, so
                // the "24" rule in SelectedTime sees the new state.
                IsTimeEnabled = value != AppResources.THERMOSTAT_FOREVER;
                // A forever choice always carries a zero time.
                if (!IsTimeEnabled) SelectedTime = TimeSpan.Parse("00:00:00");
                // Leaving forever gives a default time of 01:00 in place of the zero time it left
                // behind; oldSelectedDay is read before it is updated.
                if (oldSelectedDay == AppResources.THERMOSTAT_FOREVER && IsTimeEnabled) SelectedTime = TimeSpan.Parse("01:00:00");
                oldSelectedDay = value;

                _selectedDay = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the selected date.
        /// </summary>
        /// <value>
        /// The selected date.
        /// </value>
        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                if (_selectedDate == value)
                {
                    return;
                }

                _selectedDate = value;

                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Gets or sets the start date.
        /// </summary>
        /// <value>
        /// The start date.
        /// </value>
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (_startDate == value)
                {
                    return;
                }

                _startDate = value;

                OnPropertyChanged();
            }
        }

        public string RemainigTime
        {
            get => _remainigTime;
            set
            {
                if (_remainigTime == value)
                {
                    return;
                }
                _remainigTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built again on every read: today, tomorrow, then eight dated entries for now+2 through
        /// now+9 days, then forever, which makes 11 items. The dates use the same dd/MM/yyyy
        /// invariant format that SetSelectedDay and OnOkClicked use.
        /// </summary>
        public ObservableCollection<string> DayItems
        {
            get
            {
                var ret = new ObservableCollection<string>
                {
                    AppResources.THERMOSTAT_TODAY,
                    AppResources.THERMOSTAT_TOMORROW
                };

                DateTime dayAfterTomorrow = ThermostatTime.Instance.Now.AddDays(2);
                while (dayAfterTomorrow.Date <= ThermostatTime.Instance.Now.AddDays(9).Date)
                {
                    ret.Add(dayAfterTomorrow.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                    dayAfterTomorrow = dayAfterTomorrow.AddDays(1);
                }

                ret.Add(AppResources.THERMOSTAT_FOREVER);

                return ret;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether all gw have connection problems.
        /// </summary>
        /// <value>
        /// <c>true</c> if all gw have connection problems; otherwise, <c>false</c>.
        /// </value>
        public bool AllGwHaveConnectionProblems
        {
            get => _allGwHaveConnectionProblems;
            set
            {
                _allGwHaveConnectionProblems = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsTimeEnabledAndConnected));
            }
        }

        /// <summary>
        /// Recomputed on every read, and also stored in the backing field; the IsTimeEnabled and
        /// AllGwHaveConnectionProblems setters raise its change.
        /// </summary>
        public bool IsTimeEnabledAndConnected => _isTimeEnabledAndConnected = _isTimeEnabled && !_allGwHaveConnectionProblems;

        #endregion

        #region Protected Methods

        protected override void OnShowEvent()
        {
            base.OnShowEvent();
            PageErrorText = string.Empty;

            // The subscriber to AllHouseCommandStatus answers through this callback. The check
            // below reads whatever value the callback left, and if no subscriber calls it, the
            // earlier value stays.
            Action<bool> message = response =>
           {
               _allHouseCommandOn = response;
           };
            MessagingCenter.Send(string.Empty, CommunicationMessage.AllHouseCommandStatus.ToString(), message);

            // Defaults are set only when no all-house command is active; otherwise the values
            // loaded by SetData stay.
            if (!_allHouseCommandOn)
            {
                SetDataDefault();
            }

            // For each gateway that has a matching connection timer, this records the timer's
            // current state and subscribes to its changes. Dictionary.Add needs the keys to be
            // new, which the Clear in OnDissapearing provides between shows.
            _connectionService.GatewayConnections?.Values?.ForEach(gc =>
            {
                var connectionTimer = _connectionService.ConnectionTimers?.FirstOrDefault(p => p?.GatewayId == gc.Gateway?.ID);
                if (connectionTimer != null && _connectedGatewaysStatus != null)
                {
                    _connectedGatewaysStatus.Add(gc.Gateway.ID, connectionTimer.AreConnectionProblems);
                    connectionTimer.ConnectionProblems += OnConnectionProblems;
                    connectionTimer.NoConnectionProblems += OnNoConnectionProblems;
                }
            });

            // One gateway without problems is enough to mark the house as connected.
            if (_connectedGatewaysStatus != null && _connectedGatewaysStatus.ContainsValue(false))
            {
                AllGwHaveConnectionProblems = false;
            }
        }

        protected override void OnDissapearing()
        {
            base.OnDissapearing();
            // Undoes OnShowEvent: the status map is emptied, both handlers are removed from every
            // timer, and the flag is reset.
            _connectedGatewaysStatus?.Clear();
            _connectionService.ConnectionTimers?.ForEach(cn =>
            {
                if (cn != null)
                {
                    cn.ConnectionProblems -= OnConnectionProblems;
                }
            });
            _connectionService.ConnectionTimers?.ForEach(cn =>
            {
                if (cn != null)
                {
                    cn.NoConnectionProblems -= OnNoConnectionProblems;
                }
            });
            AllGwHaveConnectionProblems = false;
        }

        #endregion

        #region Public Methods

        public void SetDataDefault()
        {
            ThermostatTimeItem first = ThermostatTime.Instance.GetFirstThermostatTime();
            var now = first.Now;
            // Today is kept only if the default time, now plus one hour rounded to a quarter hour,
            // falls on the same date. Example: at 22:53 it rounds to 00:00 the next day, so the
            // day is tomorrow.
            SelectedDay = first.Now.Hour < 23 && GetClosestMinuteStep(first.Now.AddHours(1)).Date == first.Now.Date ? AppResources.THERMOSTAT_TODAY : AppResources.THERMOSTAT_TOMORROW;

            // Between 23:01 and 23:07 the time is set to 00:00:01. Because the hour is 23, the day
            // set above is tomorrow.
            if (now.TimeOfDay.Hours == 23 && now.TimeOfDay.Minutes > 0 && now.TimeOfDay.Minutes < 8)
            {
                SelectedTime = TimeSpan.Parse("00:00:01");
            }
            else
            {
                // Otherwise one hour ahead, rounded to the nearest quarter hour. Example: at 14:07
                // this gives 15:07, and then 15:00.
                now = first.Now.AddHours(1);
                var minutes = GetClosestMinuteStep(now);
                SelectedTime = minutes.TimeOfDay;
            }
        }

        internal void SetData(DateTime selectedDateValue, TimelineItemsDataProvider provider)
        {
            _itemsProvider = provider;
            SetSelectedDay(selectedDateValue);

            // The day is set first: its setter may move the time, and the loaded time then wins.
            // DateTime.MaxValue marks forever; its time is left as zero.
            if (selectedDateValue == DateTime.MaxValue)
            {
                SelectedTime = new TimeSpan();
            }
            else
            {
                SelectedTime = selectedDateValue - selectedDateValue.Date;
            }
        }

        internal void SetSelectedDay(DateTime date)
        {
            var remainingTimeToDate = date - ThermostatTime.Instance.Now;
            TimeSpan diff = date.Date - ThermostatTime.Instance.Now.Date;
            // An end at exactly midnight less than 24 hours away counts as tomorrow. Example: now
            // 18:30, date the next day at 00:00, so remaining is 5h30 and 0*24+5 = 5 < 24.
            if (date.Hour == 0 && date.Minute == 0 && (24 * remainingTimeToDate.Days + remainingTimeToDate.Hours < 24))
            {
                SelectedDay = AppResources.THERMOSTAT_TOMORROW;
                return;
            }

            if (diff.Days == 0)
            {
                SelectedDay = AppResources.THERMOSTAT_TODAY;
                return;
            }
            if (diff.Days == 1)
            {
                SelectedDay = AppResources.THERMOSTAT_TOMORROW;
                return;
            }

            // DateTime.MaxValue has hour 23 and a day difference far above 1, so it only reaches
            // this check.
            if (date == DateTime.MaxValue)
            {
                SelectedDay = AppResources.THERMOSTAT_FOREVER;
                return;
            }

            // Uses the same format as DayItems, so the string matches a picker entry when the date
            // is 2 to 9 days away.
            SelectedDay = date.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        #endregion

        #region Private Methods

        private async Task OnOkClicked()
        {
            var view = Navigator.View<AwayModeViewModel>(this);

            // Runs only when the view is found and no send is already in progress.
            if (!_isAlreadySending && view != null)
            {
                _isAlreadySending = true;

                try
                {
                    await view.ShowSpinningOperationAsync(AppResources.ResourceManager.GetString("SENDING_MESSAGE"));

                    ThermostatTimeItem first = ThermostatTime.Instance.GetFirstThermostatTime();

                    // The current thermostat time is the lower bound the chosen end must be later
                    // than.
                    StartDate = first.Now;

                    if (SelectedDay == AppResources.THERMOSTAT_TODAY)
                    {
                        SelectedDate = first.Now.Date;
                    }
                    else if (SelectedDay == AppResources.THERMOSTAT_TOMORROW)
                    {
                        SelectedDate = first.Now.Date.AddDays(1);
                    }
                    else if (SelectedDay == AppResources.THERMOSTAT_FOREVER)
                    {
                        SelectedDate = DateTime.MaxValue;
                    }
                    else
                    {
                        // Any other day string must be a dd/MM/yyyy date, as DayItems and
                        // SetSelectedDay produce; ParseExact throws otherwise, which the catch
                        // below handles.
                        SelectedDate = DateTime.ParseExact(SelectedDay, "dd/MM/yyyy", CultureInfo.InvariantCulture);
                    }

                    var forever = SelectedDate == DateTime.MaxValue;
                    // Forever stays DateTime.MaxValue, because adding a time to it would overflow.
                    if (!forever)
                    {
                        SelectedDate = SelectedDate.Add(SelectedTime);
                    }

                    // The end must be after the start, and may not be exactly midnight ten days
                    // from ThermostatTime.Instance.Now. Forever passes, because MaxValue is later
                    // than any start.
                    if (SelectedDate <= StartDate || (SelectedDate == ThermostatTime.Instance.Now.AddDays(10).Date))
                    {
                        PageErrorText = AppResources.INSERTVALIDDATE;
                        _isAlreadySending = false;
                        await view.StopSpinningOperationAsync();
                        return;
                    }
                    else
                    {
                        PageErrorText = string.Empty;
                    }

                    TimelineUtils.Forever = forever;
                    // Rebuilds the end from its date and the SelectedTime parts, with "s"
                    // formatting as yyyy-MM-ddTHH:mm:ss. For forever it is built but not used.
                    string date = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, SelectedTime.Hours, SelectedTime.Minutes, SelectedTime.Seconds).ToString("s");

                    // use_date_and_time_validity becomes "TRUE" or "FALSE"; edit uses
                    // bool.ToString, so it is "True" or "False".
                    Dictionary<string, object> modeParams = AllHouseUtils.GetSetModeParams(new Dictionary<string, string>
                    {
                        { "temperature_format", "CELSIUS" },
                        { "mode", "MANUAL" },
                        { "use_date_and_time_validity", (!forever).ToString().ToUpper() },
                        { "end_date_and_time_validity", forever ? string.Empty : date },
                        { "init_date_and_time_validity", string.Empty  },
                        { "command_number", "" },
                        { "edit", _allHouseCommandOn.ToString() }
                    });

                    // Sending is handed to the view after a gateway check; on this path the
                    // spinner is not stopped here.
                    view.OnActRequest(view.lcPagesType, enPageRequestType.gcPageRequestGwCheckToSend, modeParams);
                    _isAlreadySending = false;
                }
                catch (Exception)
                {
                    // Any failure, including a date parse error, stops the spinner and lets OK be
                    // pressed again.
                    view.StopSpinningOperation();
                    _isAlreadySending = false;
                }
            }
        }

        private static DateTime GetClosestMinuteStep(DateTime currentTime)
        {
            DateTime time;
            // Rounds to the nearest quarter hour and drops seconds; a remainder of 7 rounds down
            // and 8 rounds up. Example: 10:52 gives 3*15+0 = 45, so 10:45; 10:53 gives (3+1)*15 =
            // 60.
            var minute = (currentTime.Minute / 15 + (int)Math.Round((currentTime.Minute % 15) / 15D, MidpointRounding.AwayFromZero)) * 15;
            // 60 rolls over to the next hour, which can cross midnight: 23:53 becomes 00:00 the
            // next day.
            if (minute == 60)
            {
                time = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, 0, 0);
                time = time.AddHours(1);
            }
            else
            {
                time = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, minute, 0);
            }

            return time;
        }

        private void OnConnectionProblems(object sender, EventArgs e)
        {
            if (sender is ConnectionTimer timer && _connectedGatewaysStatus != null)
            {
                _connectedGatewaysStatus[timer.GatewayId] = true;
                // Set true only when no recorded gateway is connected. Example: {1:false, 2:false}
                // and gateway 1 fails gives {1:true, 2:false}, so the flag stays false; when
                // gateway 2 also fails, the flag becomes true.
                AllGwHaveConnectionProblems = !_connectedGatewaysStatus.ContainsValue(false);
            }
        }

        private void OnNoConnectionProblems(object sender, EventArgs e)
        {
            if (sender is ConnectionTimer timer && _connectedGatewaysStatus != null)
            {
                _connectedGatewaysStatus[timer.GatewayId] = false;
                // One gateway connecting again is enough to clear the flag.
                AllGwHaveConnectionProblems = false;
            }
        }
        #endregion
    }
}
