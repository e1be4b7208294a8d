/*
 * Backs the page that switches the whole house to protection mode until a chosen end, or forever,
 * and sends that command. The user picks a day from DayItems and a time. SelectedDay and
 * SelectedTime keep each other consistent, and SelectedTime also feeds the two-digit hour and
 * minute strings the view shows. On show the model asks over MessagingCenter whether an all-house
 * command is already on, fills defaults if it is not, and follows the gateways' connection timers;
 * on disappearing it detaches again. An end date sent with SetAllHouseOffData is loaded through
 * SetData, and ConfirmCommand turns the selection into the command.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Service.Helpers;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Galsarel.App.LibPages.AllHouse.ViewModels
{
    /// <inheritdoc />
    public class OffModeViewModel : ViewModelBase
    {
        private string _remainigTime = string.Empty;
        private TimeSpan _selectedTime;
        private string _pageErrorText;
        /// <summary>
        /// Holds the day chosen before the current one, so the SelectedDay setter can tell when the
        /// user leaves the forever entry.
        /// </summary>
        private string _oldSelectedDay = string.Empty;
        private string _selectedDay;
        private DateTime _selectedDate;
        private DateTime _startDate;
        /// <summary>
        /// Stops a second confirm from running while one is still in progress.
        /// </summary>
        private bool _isAlreadySending;
        /// <summary>
        /// Set by the AllHouseCommandStatus reply; when true, defaults are not applied on show and
        /// the command's edit parameter is "True".
        /// </summary>
        private bool _allHouseCommandOn;
        private readonly IConnectionService _connectionService;
        /// <summary>
        /// Maps a gateway ID to true while that gateway's timer reports connection problems. It is
        /// filled on show and cleared on disappearing, so the next show can Add the same IDs again.
        /// </summary>
        private readonly Dictionary<int, bool> _connectedGatewaysStatus;
        private string _selectedMinute;
        private string _selectedHour;
        private bool _allGwHaveConnectionProblems;
        private bool _isTimeEnabled = true;
        private bool _isTimeEnabledAndConnected = false;

        public OffModeViewModel(INavigator navigator)
        {
            Navigator = navigator;
            ConfirmCommand = new Command(async () => { await OnConfirmCommand(); });

            // The message carries an existing end date that SetData turns into a day and a time.
            MessagingCenter.Subscribe<string, AllHouseEditParameterMessage>(string.Empty, CommunicationMessage.SetAllHouseOffData.ToString(), (param1, param2) =>
            {
                SetData(param2.Date);
            });
            _connectionService = DependencyService.Get<IConnectionService>();
            _connectedGatewaysStatus = new Dictionary<int, bool>();
        }

        public ICommand ConfirmCommand { get; set; }

        public TimeSpan SelectedTime
        {
            get => _selectedTime;
            set
            {
                _selectedTime = value;

                // With Midnight set and the time enabled, a zero hour is shown as "24", so an end
                // at 00:00 reads 24:00. Otherwise the hour is zero-padded, so 7 becomes "07".
                if (_selectedTime.Hours.ToString("#00").Equals("00") && Midnight && IsTimeEnabled)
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

        public string SelectedMinute
        {
            get => _selectedMinute;
            set
            {
                _selectedMinute = value;
                OnPropertyChanged();
            }
        }

        public string SelectedHour
        {
            get => _selectedHour;
            set
            {
                _selectedHour = value;
                OnPropertyChanged();
            }
        }

        public bool Midnight { get; set; }

        public bool IsTimeEnabled
        {
            get => _isTimeEnabled;
            set
            {
                _isTimeEnabled = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsTimeEnabledAndConnected));
            }
        }

        public string PageErrorText
        {
            get { return _pageErrorText; }
            set
            {
                if (_pageErrorText == value)
                    return;
                _pageErrorText = value;
                OnPropertyChanged();
            }
        }

        public string SelectedDay
        {
            get => _selectedDay;
            set
            {
                if (_selectedDay == value)
                {
                    return;
                }

                // This must run before SelectedTime is assigned below, because the SelectedTime
                // setter reads IsTimeEnabled to decide on the "24" hour.
                IsTimeEnabled = value != AppResources.THERMOSTAT_FOREVER;

                // Choosing forever disables the time and parks it at 00:00:01.
                if (!IsTimeEnabled && TimeSpan.TryParse("00:00:01", out var timespan))
                {
                    SelectedTime = timespan;
                }
                else if (_oldSelectedDay == AppResources.THERMOSTAT_FOREVER && TimeSpan.TryParse("01:00:00", out var timespan2))
                {
                    SelectedTime = timespan2;
                }

                _oldSelectedDay = value;
                _selectedDay = value;
                OnPropertyChanged();
            }
        }

        public DateTime SelectedDate
        {
            get { return _selectedDate; }
            set
            {
                if (_selectedDate == value) return;
                _selectedDate = value;
                OnPropertyChanged();
            }
        }

        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                if (_startDate == value) return;
                _startDate = value;
                OnPropertyChanged();
            }
        }

        public string RemainigTime
        {
            get { return _remainigTime; }
            set
            {
                if (_remainigTime == value) return;
                _remainigTime = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Built anew on each read: today, tomorrow, then the eight dates from two to nine days
        /// ahead in dd/MM/yyyy, then forever, for 11 entries in all.
        /// </summary>
        public ObservableCollection<string> DayItems 
        {
            get
            {
                var collection = new ObservableCollection<string>
                {
                    AppResources.THERMOSTAT_TODAY,
                    AppResources.THERMOSTAT_TOMORROW
                };
                var dt = ThermostatTime.Instance.Now.AddDays(2);
                while (dt.Date <= ThermostatTime.Instance.Now.AddDays(9))
                {
                    collection.Add(dt.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture));
                    dt = dt.AddDays(1);
                }
                collection.Add(AppResources.THERMOSTAT_FOREVER);
                return collection;
            }
        }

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
        
        public bool IsTimeEnabledAndConnected
        {
            // Recomputed on every read, so the change notifications raised from IsTimeEnabled and
            // AllGwHaveConnectionProblems always deliver the current value.
            get => _isTimeEnabledAndConnected = _isTimeEnabled && !_allGwHaveConnectionProblems;
        }
        
        protected override void OnShowEvent()
        {
            base.OnShowEvent();

            // A selected day equal to this dated string is replaced by today at 19:30.
            if (SelectedDay != null && SelectedDay.Equals("08/01/0001"))
            {
                SelectedDay = AppResources.THERMOSTAT_TODAY;
                SelectedTime = new TimeSpan(19, 30, 0);
            }
                
            PageErrorText = string.Empty;
            // The check below reads whatever value the reply callback left in _allHouseCommandOn.
            // If no subscriber answers, the previous value stays.
            MessagingCenter.Send<string, Action<bool>>(string.Empty, CommunicationMessage.AllHouseCommandStatus.ToString(), response =>
            {
                _allHouseCommandOn = response;
            });
            
            if (!_allHouseCommandOn)
            {
                SetDataDefault();
            }

            // Each gateway connection is matched to its ConnectionTimer by gateway ID. The timer's
            // current problem state is recorded, and both of its events are hooked.
            _connectionService?.GatewayConnections?.Values?.ForEach(gc =>
            {
                var gatewayConnection = _connectionService
                    .ConnectionTimers?.FirstOrDefault(p => p?.GatewayId == gc.Gateway?.ID);
                if (gatewayConnection != null && _connectedGatewaysStatus != null)
                {
                    _connectedGatewaysStatus.Add(gc.Gateway.ID, gatewayConnection.AreConnectionProblems);
                    gatewayConnection.ConnectionProblems += OnConnectionProblems;
                    gatewayConnection.NoConnectionProblems += OnNoConnectionProblems;
                }
            });

            // The flag is cleared as soon as one gateway is connected. It only becomes true
            // through OnConnectionProblems.
            if (_connectedGatewaysStatus != null && _connectedGatewaysStatus.ContainsValue(false))
            {
                AllGwHaveConnectionProblems = false;
            }
        }

        /// <summary>
        /// Undoes OnShowEvent: it empties the status map, unhooks both handlers from every timer
        /// and resets the flag.
        /// </summary>
        protected override void OnDissapearing()
        {
            base.OnDissapearing();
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

        /// <summary>
        /// The default end is one hour from now, rounded to the nearest quarter hour. The day
        /// becomes tomorrow when that rounding crosses midnight. For example, 22:53 plus one hour
        /// is 23:53, which rounds to 00:00 of tomorrow.
        /// </summary>
        private void SetDataDefault()
        {
            var currentTime = ThermostatTime.Instance.GetFirstThermostatTime().Now;
            SelectedDay = GetClosestMinuteStep(currentTime.AddHours(1)).Date == currentTime.Date ? AppResources.THERMOSTAT_TODAY : AppResources.THERMOSTAT_TOMORROW;
            // From 23:01 to 23:07 the rounded end falls on midnight, and the time is set to
            // 00:00:01 instead of 00:00.
            if (currentTime.TimeOfDay.Hours == 23 &&
                currentTime.TimeOfDay.Minutes > 0 && currentTime.TimeOfDay.Minutes < 8)
            {
                SelectedTime = TimeSpan.Parse("00:00:01");
            }
            else
            {
                SelectedTime = GetClosestMinuteStep(currentTime.AddHours(1)).TimeOfDay;
            }
            
        }

        /// <summary>
        /// DateTime.MaxValue stands for forever and clears the time. Any other date keeps only its
        /// time of day, so an end at 18:30 gives 18:30.
        /// </summary>
        internal void SetData(DateTime selectedDateValue)
        {
            SetSelectedDay(selectedDateValue);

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
            var timeDiff = date - ThermostatTime.Instance.Now;
            var dateDiff = date.Date - ThermostatTime.Instance.Now.Date;
            // A date at 00:00 that lies less than 24 hours away is shown as tomorrow; for example,
            // at 20:00 the coming midnight is 4 hours off. This pairs with the "24" hour display.
            if (date.Hour == 0 && date.Minute == 0 && (24 * timeDiff.Days + timeDiff.Hours < 24))
                SelectedDay = AppResources.THERMOSTAT_TOMORROW;
            else if (dateDiff.Days == 0)
                SelectedDay = AppResources.THERMOSTAT_TODAY;
            else if (dateDiff.Days == 1)
                SelectedDay = AppResources.THERMOSTAT_TOMORROW;
            else if (date == DateTime.MaxValue)
                SelectedDay = AppResources.THERMOSTAT_FOREVER;
            else
            {
                // Dates beyond tomorrow use the same dd/MM/yyyy text as DayItems, so the picker
                // can match the entry.
                SelectedDay = date.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
            }
        }

        private async Task OnConfirmCommand()
        {
            var page = Navigator.View(this);
            // Runs only when the view is resolved and no send is in progress.
            if (!_isAlreadySending && page != null)
            {
                _isAlreadySending = true;
                try
                {
                    await page.ShowSpinningOperationAsync(AppResources.ResourceManager.GetString("SENDING_MESSAGE"));

                    var currentDate = ThermostatTime.Instance.GetFirstThermostatTime();
                    StartDate = currentDate.Now;

                    // The picked entry is mapped to a date: today, tomorrow, DateTime.MaxValue for
                    // forever, or a parsed dd/MM/yyyy or dd.MM.yyyy date.
                    if (SelectedDay == AppResources.THERMOSTAT_TODAY)
                        SelectedDate = currentDate.Now.Date;

                    else if (SelectedDay == AppResources.THERMOSTAT_TOMORROW)
                        SelectedDate = currentDate.Now.Date.AddDays(1);

                    else if (SelectedDay == AppResources.THERMOSTAT_FOREVER)
                        SelectedDate = DateTime.MaxValue;

                    else if (DateTime.TryParseExact(SelectedDay, "dd/MM/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out var dateTime1))
                        SelectedDate = dateTime1;

                    else if (DateTime.TryParseExact(SelectedDay, "dd.MM.yyyy", CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out var dateTime2))
                        SelectedDate = dateTime2;

                    var isForever = SelectedDate == DateTime.MaxValue;

                    // The time is not added to DateTime.MaxValue, because adding to it would
                    // overflow the DateTime range.
                    if (!isForever)
                        SelectedDate = SelectedDate.Add(SelectedTime);

                    // The end must lie after StartDate and must not equal midnight ten days ahead.
                    // Otherwise the error text is shown and the spinner is stopped.
                    if (SelectedDate <= StartDate ||
                        SelectedDate == ThermostatTime.Instance.Now.AddDays(10).Date)
                    {
                        PageErrorText = AppResources.INSERTVALIDDATE;
                        _isAlreadySending = false;
                        page.StopSpinningOperation();
                        return;
                    }
                    
                    PageErrorText = string.Empty;
                    
                    // This is shared static state that the timeline code reads.
                    TimelineUtils.Forever = isForever;
                    var date = new DateTime(SelectedDate.Year, SelectedDate.Month, SelectedDate.Day, SelectedTime.Hours, SelectedTime.Minutes, SelectedTime.Seconds);
                    // The "s" format gives yyyy-MM-ddTHH:mm:ss in invariant form, and this is used
                    // as the end of validity.
                    var dateString = date.ToString("s");

                    // The command sets protection mode at 7.0 °C. The decimal keeps its scale, so
                    // the setpoint text is "7.0". The validity flag becomes "TRUE" or "FALSE", and
                    // the edit flag "True" or "False".
                    var parameters = AllHouseUtils.GetSetModeParams(new Dictionary<string, string>
                    {
                        { "temperature_format", "CELSIUS" },
                        { "mode", "PROTECTION" },
                        { "use_date_and_time_validity", (!isForever).ToString().ToUpper() },
                        { "setpoint", 7.0m.ToString(CultureInfo.InvariantCulture) },
                        { "end_date_and_time_validity", isForever ? String.Empty: dateString },
                        { "init_date_and_time_validity", String.Empty },
                        { "command_number", "" },
                        { "edit", _allHouseCommandOn.ToString() }
                    });

                    // The request is handed to the page, which forwards it as an AllhouseOffMode
                    // request.
                    page.OnActRequest(page.lcPagesType, enPageRequestType.AllhouseOffMode, parameters);

                    _isAlreadySending = false;
                }
                catch(Exception)
                {
                    // A failure stops the spinner and re-enables confirming. The exception goes no
                    // further.
                    await page.StopSpinningOperationAsync();
                    _isAlreadySending = false;
                }
            }
        }

        /// <summary>
        /// Rounds to the nearest quarter hour and drops the seconds. At 10:07 the remainder 7/15
        /// rounds to 0, giving 10:00. At 22:53 it gives 60, which rolls over to 23:00; a 23:53
        /// start rolls over into the next day.
        /// </summary>
        private static DateTime GetClosestMinuteStep(DateTime currentTime)
        {
            DateTime dateTime;
            int i = (currentTime.Minute / 15 + (int)Math.Round(currentTime.Minute % 15.0 / 15.0)) * 15;
            if (i == 60)
            {
                dateTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, 0, 0).AddHours(1.0);
            }
            else
            {
                dateTime = new DateTime(currentTime.Year, currentTime.Month, currentTime.Day, currentTime.Hour, i, 0);
            }
            return dateTime;
        }
        
        private void OnConnectionProblems(object sender, EventArgs e)
        {
            // Marks the gateway as having problems; the indexer also adds gateways that were not
            // recorded on show. The flag turns true only when no gateway is left without problems.
            // For example, with gateways 1 and 2, a problem on 1 alone keeps the flag false.
            if (sender is ConnectionTimer connectionTimer 
                && _connectedGatewaysStatus != null)
            {
                _connectedGatewaysStatus[connectionTimer.GatewayId] = true;
                AllGwHaveConnectionProblems = !_connectedGatewaysStatus.ContainsValue(false);
            }
        }

        private void OnNoConnectionProblems(object sender, EventArgs e)
        {
            // Any single gateway recovering is enough to clear the flag.
            if (sender is ConnectionTimer connectionTimer 
                && _connectedGatewaysStatus != null)
            {
                _connectedGatewaysStatus[connectionTimer.GatewayId] = false;
                AllGwHaveConnectionProblems = false;
            }
        }
    }
}
