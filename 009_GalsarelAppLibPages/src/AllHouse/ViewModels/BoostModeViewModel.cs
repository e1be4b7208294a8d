/*
 * Drives the boost screen, where the user cycles a boost length and sends a house-wide boost that
 * ends that many minutes from the current thermostat time. BoostTime is the single selection; its
 * setter also raises changes for the label and image that are derived from it. Gateway connection
 * tracking works like the away-mode screen: OnShowEvent records each gateway timer's state and
 * subscribes to it, the two handlers keep AllGwHaveConnectionProblems current, and OnDissapearing
 * unsubscribes and clears the map. OnOkClick builds the mode parameters and hands them to the view
 * to send.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Galsarel.App.LibPages.AllHouse.ViewModels
{
    /// <summary>
    /// Boost mode view model.
    /// </summary>
    public class BoostModeViewModel : ViewModelBase
    {
        #region Private Props
        private BoostMinutes _boostTime;
        /// <summary>
        /// Guards OnOkClick against re-entry, and is cleared on both the success path and the
        /// failure path.
        /// </summary>
        private bool _isAlreadySending;
        private readonly IConnectionService _connectionService;
        /// <summary>
        /// Maps gateway ID to whether its connection timer reports problems (true) or a working
        /// connection (false).
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, bool> _connectedGatewaysStatus;
        private bool _allGwHaveConnectionProblems;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BoostModeViewModel"/> class.
        /// </summary>
        public BoostModeViewModel(INavigator navigator)
        {
            Navigator = navigator;
            // Starts at the 30-minute option. If that equals the field's default, the setter
            // returns early and raises no change events.
            BoostTime = BoostMinutes.Minutes30;
            BoostModeClick = new Command(BoostModeClicked);
            OkClick = new Command(async () => await OnOkClick());
            _connectionService = DependencyService.Get<IConnectionService>();
            _connectedGatewaysStatus = new System.Collections.Generic.Dictionary<int, bool>();
        }
        #endregion

        #region Public Props
        /// <summary>
        /// Gets or sets the boost mode click.
        /// </summary>
        /// <value>
        /// The boost mode click.
        /// </value>
        public ICommand BoostModeClick { get; set; }

        /// <summary>
        /// Gets or sets the ok click.
        /// </summary>
        /// <value>
        /// The ok click.
        /// </value>
        public ICommand OkClick { get; set; }

        /// <summary>
        /// Gets or sets the boost time.
        /// </summary>
        /// <value>
        /// The boost time.
        /// </value>
        public BoostMinutes BoostTime
        {
            get => _boostTime;
            set
            {
                if (_boostTime == value)
                {
                    return;
                }

                _boostTime = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(BoostTimeString));
                OnPropertyChanged(nameof(DisplayImageSource));
            }
        }

        public string BoostTimeString
        {
            // The enum's numeric value is used as the minute count, followed by the localized unit
            // text; OnOkClick adds the same number of minutes.
            get => ((int)_boostTime) + " " + AppResources.BOOST_MINUTES;
        }

        public string DisplayImageSource
        {
            get 
            {
                switch (_boostTime)
                {
                    case BoostMinutes.Minutes30:
                        return "img_boost30.png";
                    case BoostMinutes.Minutes60:
                        return "img_boost60.png";
                    case BoostMinutes.Minutes90:
                        return "img_boost90.png";
                }
                // Any value outside the three cases falls back to the 90-minute image.
                return "img_boost90.png";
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
            }
        }

        #endregion

        #region Protected Methods
        protected override void OnShowEvent()
        {
            base.OnShowEvent();

            // Dictionary.Add needs each gateway ID to be new; the Clear in OnDissapearing removes
            // the previous show's entries.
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

            // One connected gateway is enough to clear the flag.
            if (_connectedGatewaysStatus != null && _connectedGatewaysStatus.ContainsValue(false))
            {
                AllGwHaveConnectionProblems = false;
            }
        }

        protected override void OnDissapearing()
        {
            base.OnDissapearing();
            // Undoes OnShowEvent in the opposite direction: the status map is emptied and both
            // handlers are removed from every timer.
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

        #region Private Methods
        private void BoostModeClicked()
        {
            IncreaseBoost();
        }

        private async Task OnOkClick()
        {
            var view = Navigator.View<BoostModeViewModel>(this);

            if (!_isAlreadySending && view != null)
            {
                _isAlreadySending = true;

                try
                {
                    await view.ShowSpinningOperationAsync(AppResources.SENDING_MESSAGE);
                    ThermostatTimeItem first = ThermostatTime.Instance.GetFirstThermostatTime();

                    // The end is the first thermostat time plus the boost's numeric value in
                    // minutes, while the start comes from ThermostatTime.Instance.Now.
                    var now = first.Now.AddMinutes((int)BoostTime);

                    // A boost always has an end, so validity is "TRUE", and it is never sent as an
                    // edit.
                    Dictionary<string, object> modeParams = AllHouseUtils.GetSetModeParams(new Dictionary<string, string>
                    {
                        { "temperature_format", "CELSIUS" },
                        { "mode", "BOOST" },
                        { "use_date_and_time_validity", "TRUE" },
                        { "end_date_and_time_validity", now.ToString("s") },
                        { "init_date_and_time_validity", ThermostatTime.Instance.Now.ToString("s") },
                        { "boostTime", BoostTime.ToString() },
                        { "command_number", "" },
                        { "edit", "False" }
                    });

                    view.OnActRequest(view.lcPagesType, enPageRequestType.gcPageRequestGwCheckToSend, modeParams);
                    _isAlreadySending = false;
                }
                catch (Exception)
                {
                    // On failure the spinner is stopped and OK can be pressed again.
                    await view.StopSpinningOperationAsync();
                    _isAlreadySending = false;
                }
            }
        }
        #endregion

        #region Internal Methods
        internal BoostMinutes IncreaseBoost()
        {
            // Enum.GetValues returns the values sorted by their numeric value, so each press moves
            // to the next longer option.
            var boostArray = Enum.GetValues(typeof(BoostMinutes));
            int nextBoostIndex = Array.IndexOf(boostArray, _boostTime) + 1;
            // Past the last value it wraps to the first. A value not in the list gives IndexOf -1,
            // so the next index is 0 and the first value is chosen.
            BoostTime = boostArray.Length == nextBoostIndex ? (BoostMinutes)boostArray.GetValue(0) : (BoostMinutes)boostArray.GetValue(nextBoostIndex);
            return BoostTime;
        }
        #endregion

        #region Event Handlers
        private void OnConnectionProblems(object sender, EventArgs e)
        {
            if (sender is ConnectionTimer timer && _connectedGatewaysStatus != null)
            {
                _connectedGatewaysStatus[timer.GatewayId] = true;
                // Set true only when no recorded gateway is still connected; one failure among
                // several connected gateways leaves the flag false.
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
