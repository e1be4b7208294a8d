/*
 * Drives a screen that picks a boost duration and sends it as a thermostat group status request.
 * Each tap moves the duration to the next BoostMinutes value, and every change refreshes the label
 * and image bindings. OK builds a parameter dictionary with start and end times taken from
 * thermostat time and hands it to the page view. On show it hooks onto the connection timer for
 * the current gateway to mirror its problem flag, and on disappearing it unhooks and clears it, so
 * show and disappear calls must come in pairs.
 */
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using Xamarin.Forms;

namespace Galsarel.App.LibPages.Thermostat.ViewModels
{
    public class BoostModeViewModel : ViewModelBase
    { 
        private readonly IConnectionService _connectionService;
        /// <summary>
        /// Set in OnShowEvent to the timer whose GatewayId matches; stays null when none matches,
        /// and then no events are subscribed.
        /// </summary>
        private ConnectionTimer _connectionTimer;

        private BoostMinutes _boostTime;

        public ICommand BoostModeClick { get; set; }
        public ICommand OkClick { get; set; }

        public BoostModeViewModel(INavigator navigator)
        {
            Navigator = navigator;
            BoostTime = BoostMinutes.Minutes30;

            // Both can-execute checks return false while IsOperationRunning is set, blocking
            // repeated taps during a send.
            BoostModeClick = new Command(BoostModeClicked, () => { return !IsOperationRunning; });
            OkClick = new Command(async () => { await OnOkClick(); }, () => { return !IsOperationRunning; });

            _connectionService = DependencyService.Get<IConnectionService>();
        }

        protected override void OnShowEvent()
        {
            base.OnShowEvent();

            GatewayID = cAppData.Instance.GatewayID;
            // The null-conditional yields null when ConnectionTimers itself is null, so a missing
            // list is handled like no matching timer.
            _connectionTimer = _connectionService.ConnectionTimers?.FirstOrDefault(p => p?.GatewayId == GatewayID);
            if (_connectionTimer != null)
            {
                _connectionTimer.ConnectionProblems += OnConnectionProblems;
                _connectionTimer.NoConnectionProblems += OnNoConnectionProblems;
                // The events only report changes, so the current state is copied once here to
                // start from the right value.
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
            // Cleared so a stale warning is not shown the next time the screen appears.
            AreConnectionProblems = false;
        }


        private void BoostModeClicked()
        {
            IncreaseBoost();
        }

        private async Task OnOkClick()
        {
            // The flag is reset by SetToFalseIsOperationRunning below after OperationDelay, even
            // when no view is found.
            IsOperationRunning = true;
            var view = Navigator.View<BoostModeViewModel>(this);

            if (view != null)
            {
                try
                {
                    await view.ShowSpinningOperationAsync(AppResources.ResourceManager.GetString("SENDING_MESSAGE"));

                    var function = cAppData.Instance.GetSelectedThermostatFunction();
                    if (function == null)
                    {
                        await view.StopSpinningOperationAsync();
                        // This path returns early and skips the final reset, so it calls
                        // SetToFalseIsOperationRunning itself.
                        view.ShowError(AppResources.GENERIC_ERROR + " (0016)", 3000);
                        SetToFalseIsOperationRunning(OperationDelay);
                        return;
                    }

                    var parameters = new Dictionary<string, object>
                    {
                        {"temperature_format", "CELSIUS"},
                        {"function", function.ToString()},
                        {"mode", "BOOST"},
                        {"use_date_and_time_validity", "TRUE"},
                        {"boostTime", BoostTime.ToString()},
                        { "GatewayId", cAppData.Instance.GatewayID.ToString()}
                    };

                    DateTime dateNow;
                    DateTime dateFinish;

                    // When boost is already the selected mode, "edit" is sent as "True"; from any
                    // other mode it is sent as "False".
                    if (cAppData.Instance.GetSelectedThermostatMode() == Constants.enMode.BOOST)
                    {
                        parameters.Add("edit", "True");
                    }
                    else
                    {
                        parameters.Add("edit", "False");
                    }

                    dateNow = ThermostatTime.Instance.Now;

                    // The enum's integer value is used as a number of minutes; for example, a
                    // value of 60 with a thermostat time of 10:00 gives an end of 11:00.
                    dateFinish = dateNow.AddMinutes((int)BoostTime);

                    // The "s" format gives a sortable local time such as 2000-01-01T11:00:00 with
                    // no zone offset.
                    parameters.Add("end_date_and_time_validity", dateFinish.ToString("s"));
                    parameters.Add("init_date_and_time_validity", dateNow.ToString("s"));
                    // The request is not awaited, and the spinner is not stopped on this path.
                    view.OnActRequest(view.lcPagesType, enPageRequestType.ecSetThermostatGroupStatus, parameters);
                }
                catch (Exception e)
                {
                    // The exception is swallowed after the spinner stops; the operation flag is
                    // still reset after the catch.
                    await view.StopSpinningOperationAsync();
                }
            }
            SetToFalseIsOperationRunning(OperationDelay);
        }

        public BoostMinutes BoostTime
        {
            get { return _boostTime; }
            set 
            { 
                // The equality guard avoids notifications for an unchanged value; otherwise the
                // label and image, which derive from it, are refreshed too.
                if (_boostTime == value) return;
                _boostTime = value;
                OnPropertyChanged(nameof(BoostTime));
                OnPropertyChanged(nameof(BoostTimeString));
                OnPropertyChanged(nameof(DisplayImageSource));
            }
        }

        public string BoostTimeString
        {
            get { return ((int)_boostTime).ToString() + " " + AppResources.BOOST_MINUTES; }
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
                    default:
                        // Any other value falls back to the 90 image.
                        return "img_boost90.png";
                }
            }
        }
        
        /// <summary>
        /// Enum.GetValues returns values sorted by their numeric value. The next value is chosen
        /// and wraps to the first after the last. An undefined current value gives IndexOf -1, so
        /// the index becomes 0 and the first value is selected.
        /// </summary>
        internal BoostMinutes IncreaseBoost()
        {
            var types = Enum.GetValues(typeof(BoostMinutes));
            var index = Array.IndexOf(types, _boostTime) + 1;
            BoostTime = types.Length == index
                                    ? (BoostMinutes)types.GetValue(0)
                                    : (BoostMinutes)types.GetValue(index);
            
            return BoostTime;
        }

        /// <summary>
        /// Read from app data on each show and used to filter connection events to this gateway.
        /// </summary>
        private int GatewayID { get; set; }

        bool _areConnectionProblems;
        public bool AreConnectionProblems
        {
            get => _areConnectionProblems;
            set
            {
                _areConnectionProblems = value;
                OnPropertyChanged(nameof(AreConnectionProblems));
            }
        }

        /// <summary>
        /// Events from a sender that is not a ConnectionTimer, or from another gateway, are
        /// ignored.
        /// </summary>
        private void OnConnectionProblems(object sender, EventArgs args)
        {
            ConnectionTimer timer = sender as ConnectionTimer;
            if (timer != null && timer.GatewayId == GatewayID)
            {
                AreConnectionProblems = true;
            }
        }

        private void OnNoConnectionProblems(object sender, EventArgs args)
        {
            ConnectionTimer timer = sender as ConnectionTimer;
            if (timer != null && timer.GatewayId == GatewayID)
            {
                AreConnectionProblems = false;
            }
        }
    }
}
