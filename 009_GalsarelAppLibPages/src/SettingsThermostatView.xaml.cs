/*
 * Backs the thermostat settings screen for one gateway: it holds the gateway's name, its heating,
 * cooling or auto selection, its connection state and its firmware-update flag, and it turns
 * button presses into navigation, a mode-change message, a rename request or a REST deletion.
 * SetProperties picks the gateway by id, and OnShowEvent then subscribes to connection-service
 * events, whose handlers keep the bound properties current for that id only. Every assignment to
 * IsConnected refills the name and mode from the cached gateway once plant retrieval ends. Most
 * commands raise IsOperationRunning and clear it after a delay, so repeated taps are blocked
 * meanwhile.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Service.Helpers;
using Galsarel.App.LibPages.ViewModel;
using RESTsrv.Client;

namespace Galsarel.App.LibPages
{
    // Settings > Terostat Settings
    public class SettingsThermostatViewModel : ViewModelBase
    {
        /// <summary>
        /// Cached gateway record; SetProperties fills it and ConfigurationChanged replaces it, and
        /// null leaves the name and mode fields untouched.
        /// </summary>
        private GWsInfo _gateway;
        /// <summary>
        /// Id used to filter every connection-service event; it stays 0 until SetProperties runs.
        /// </summary>
        private int _gatewayId;
        /// <summary>
        /// Result of the last REST delete, written by DeletePlant_GTW and read by
        /// OnDeleteDeviceCommand once that call returns.
        /// </summary>
        private cClientREST.enDeleteGateway _myDeleteGateway;
        private readonly CheckConnectivity.cCheckConnectivity _checkConnectivity;
        private readonly IConnectionService _connectionService;
        public ICommand ThermostatDisplayCommand { get; set; }
        public ICommand WiFiSettingsCommand { get; set; }
        public ICommand AdvancedSettingsCommand { get; set; }
        public ICommand DeviceCommand { get; set; }
        public ICommand DeleteDeviceCommand { get; set; }
        public ICommand ChangeThermostatModeCommandAccept { get; set; }
        public ICommand ChangeThermostatModeCommandDecline { get; set; }
        public ICommand EditNameCommand { get; set; }

        private bool _isConnected ;
        private string _thermostatName = string.Empty;
        private bool _isHeating;
        private bool _isCooling;
        private bool _isAuto;
        private bool _isInEditNameMode;
        private string _editButtonImage = "program_edit.png";
        private bool _isUpdateAvailable;

        public SettingsThermostatViewModel(Navigation.INavigator navigator)
        {
            Navigator = navigator;
            _connectionService = DependencyService.Get<IConnectionService>();
            _checkConnectivity = DependencyService.Get<CheckConnectivity.cCheckConnectivity>();

            // Commands that talk to the thermostat also need IsConnected, while Wi-Fi settings and
            // deletion only need the screen to be idle; renaming checks connection but not the
            // busy flag.
            ThermostatDisplayCommand = new Command(OnThermostatDisplayCommand, () => IsConnected && !IsOperationRunning);
            WiFiSettingsCommand = new Command(OnWiFiSettingsCommand, () => !IsOperationRunning);
            AdvancedSettingsCommand = new Command(OnAdvancedSettingsCommand, () => IsConnected && !IsOperationRunning);
            DeviceCommand = new Command(OnDeviceCommandCommand, () => IsConnected && !IsOperationRunning);
            DeleteDeviceCommand = new Command(async () => await OnDeleteDeviceCommand(), () => !IsOperationRunning);
            ChangeThermostatModeCommandAccept = new Command(async () => await OnChangeThermostatModeCommandAccept(),
                () => !IsOperationRunning);
            ChangeThermostatModeCommandDecline = new Command(OnChangeThermostatModeCommandDecline, () => !IsOperationRunning);
            EditNameCommand = new Command(DoEditNameCommand, () => IsConnected);
        }

        /// <summary>
        /// Resets the busy flag and edit mode on every show, then reads the connection state
        /// straight from the service so the screen is right before any event arrives.
        /// </summary>
        protected override async void OnShowEvent()
        {
            base.OnShowEvent();

            IsOperationRunning = false;
            OnPropertyChanged(nameof(ThermostatName));
            // A single page on the stack means this screen is the navigation root; in that case
            // the firmware-update alert is shown before the rest of the setup runs.
            if (Navigator.View<SettingsThermostatViewModel>(this).Navigation.NavigationStack.Count == 1)
            {
                var uploadFailed = new SyncFusionAlert(AppResources.FW_UPDATE_AVAILABLE, AppResources.NEW_FW_VER_TOAST, AppResources.OK, null);
                await uploadFailed.ShowAsync();
            }

            IsInEditNameMode = false;
            EditButtonImage = "program_edit.png";

            // Handlers are added with += on each show, and OnDissapearing removes only the connect
            // and disconnect ones.
            _connectionService.ConnectedGateway += ConnectionServiceOnConnectedGateway;
            _connectionService.DisconnectedGateway += ConnectionServiceOnDisconnectedGateway;
            _connectionService.ConfigurationChanged += ConnectionServiceOnConfigurationChanged;
            _connectionService.FirmwareIsAvailable += OnFirmwareIsAvailable;
            _connectionService.FirmwareIsNotAvailable += OnFirmwareIsNotAvailable;

            // GatewayID is the value SetProperties stored, so SetProperties must run before the
            // page is shown for this lookup to find the right gateway.
            var connection = _connectionService.GetGatewayConnection(cAppData.Instance.GatewayID);
            if (connection?.Gateway != null)
            {
                // Either a local link or an MQTT link counts as connected; assigning here also
                // starts SetThermostatFields through the setter.
                IsConnected = connection.LocalConnection || connection.MQTTConnection;
                IsUpdateAvailable = connection.Gateway.IsUpdateAvailable;
            }
        }

        /// <summary>
        /// Takes the newer gateway object so later mode and name refreshes read current data, but
        /// skips the name while the user is typing one, so the edit field is not overwritten.
        /// </summary>
        private void ConnectionServiceOnConfigurationChanged(GWsInfo gateway, XmlStoreData.ThermostatConfigurationProvider confprovider, PlantGWsInfo plantinfo)
        {
            if (gateway != null && gateway.ID == _gatewayId)
            {
                _gateway = gateway;
                IsUpdateAvailable = _gateway.IsUpdateAvailable;
                if (!IsInEditNameMode) // wi're gonna gonna interrupt
                {
                    ThermostatName = gateway.Name;
                }
            }
        }

        /// <summary>
        /// Only events for this screen's gateway change IsConnected, and each change triggers a
        /// field refresh through the setter.
        /// </summary>
        private void ConnectionServiceOnConnectedGateway(GWsInfo gateway)
        {
            if (gateway.ID == _gatewayId)
            {
                IsConnected = true;
            }
        }

        private void ConnectionServiceOnDisconnectedGateway(GWsInfo gateway)
        {
            if (gateway.ID == _gatewayId)
            {
                IsConnected = false;
            }
        }

        /// <summary>
        /// Detaches the connect and disconnect handlers that OnShowEvent attached.
        /// </summary>
        protected override void OnDissapearing()
        {
            _connectionService.ConnectedGateway -= ConnectionServiceOnConnectedGateway;
            _connectionService.DisconnectedGateway -= ConnectionServiceOnDisconnectedGateway;
            base.OnDissapearing();
        }

        public async Task SetThermostatFields()
        {
            // This polls every 2 s, without blocking the calling thread, until plant retrieval
            // ends. The IsConnected setter calls this method, so any assignment to IsConnected
            // fills the fields after that too.
            while (Constants.RetrievingPlants)
                await Task.Delay(2000);


            // Heating is set before cooling: with a Heating function, IsHeating becomes true and
            // clears the others, and the following IsCooling = false is accepted because heating
            // is now on.
            if (IsConnected && _gateway != null)
            {
                ThermostatName = _gateway.Name;
                IsHeating = _gateway.Status.Function.Equals(Constants.enFunction.Heating);
                IsCooling = _gateway.Status.Function.Equals(Constants.enFunction.Cooling);
            }
        }

        /// <summary>
        /// The setter does not await SetThermostatFields, so it returns at once and the fields fill
        /// in later.
        /// </summary>
        public bool IsConnected
        {
            get => _isConnected;
            set
            {
                _isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
                SetThermostatFields();
            }
        }

        public string ThermostatName
        {
            get => _thermostatName;
            set
            {
                _thermostatName = value;
                OnPropertyChanged(nameof(ThermostatName));
            }
        }


        /// <summary>
        /// IsHeating, IsCooling and IsAuto act as a radio group: setting one true sets the other
        /// two false, and setting one false only sticks while another is true. Example: heating on,
        /// the others off; IsHeating = false leaves the field true but still raises the change, so
        /// a bound switch snaps back to on.
        /// </summary>
        public bool IsHeating
        {
            get => _isHeating;

            set
            {
                if (value == true)
                {
                    _isHeating = value;
                    // The right-hand assignment runs first, so IsCooling is cleared before IsAuto;
                    // both succeed because _isHeating is already true.
                    IsAuto = IsCooling = false;
                }
                else if(IsCooling || IsAuto)
                    _isHeating = value;

                OnPropertyChanged(nameof(IsHeating));
            }
        }

        public bool IsCooling
        {
            get => _isCooling;

            set
            {
                if (value == true)
                {
                    _isCooling = value;
                    IsAuto = IsHeating = false;
                }
                else if(IsHeating || IsAuto)
                    _isCooling = value;

                OnPropertyChanged(nameof(IsCooling));
            }
        }


        /// <summary>
        /// Same rule as IsHeating and IsCooling, with the field written directly as true or false.
        /// </summary>
        public bool IsAuto
        {
            get => _isAuto;

            set
            {
                if (value == true)
                {
                    _isAuto = true;
                    IsCooling = IsHeating = false;
                }
                else if(IsCooling || IsHeating)
                    _isAuto = false;

                OnPropertyChanged(nameof(IsAuto));
            }
        }


        public string EditButtonImage
        {
            get => _editButtonImage;
            set
            {
                _editButtonImage = value;
                OnPropertyChanged(nameof(EditButtonImage));
            }
        }

        public bool IsInEditNameMode
        {
            get => _isInEditNameMode;
            set
            {
                _isInEditNameMode = value;
                OnPropertyChanged(nameof(IsInEditNameMode));
            }
        }

        public bool IsUpdateAvailable
        {
            get => _isUpdateAvailable;
            set
            {
                _isUpdateAvailable = value;
                OnPropertyChanged(nameof(IsUpdateAvailable));
            }
        }

        private void OnThermostatDisplayCommand()
        {
            IsOperationRunning = true;
            var view = Navigator.View<SettingsThermostatViewModel>(this);
            view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.eGotoThermostat, new System.Collections.Generic.Dictionary<string, Object>{ });
            SetToFalseIsOperationRunning(OperationDelay);
        }

        private void OnWiFiSettingsCommand()
        {
            IsOperationRunning = true;
            _connectionService.StopConnection(false, 0);
            MessagingCenter.Send(string.Empty, CommunicationMessage.Commisioning.ToString(), nameof(SettingsThermostatViewModel));

            var view = Navigator.View<SettingsThermostatViewModel>(this);
            DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.ThermostatWifiSettings, "", "");
            view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.eGotoWifiSetting, null);
            SetToFalseIsOperationRunning(OperationDelay);
        }

        private void OnAdvancedSettingsCommand()
        {
            IsOperationRunning = true;
            var view = Navigator.View<SettingsThermostatViewModel>(this);
            view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.eGotoAdvancedSettings, null);
            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// Builds a manual-mode status from the current selection and sends it to the gateway; Auto
        /// is not sent as its own value, because anything other than IsHeating maps to Cooling.
        /// </summary>
        private async Task OnChangeThermostatModeCommandAccept()
        {
            IsOperationRunning = true;
            var view = Navigator.View<SettingsThermostatViewModel>(this);
            await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);

            // The status is cloned so the gateway's stored status stays unchanged until the device
            // confirms. If the gateway or its status is null, nothing is sent, the spinner is
            // stopped and the busy flag is reset.
            var status = _gateway?.Status?.Clone();
            if (status != null)
            {
                // Example: IsAuto selected, so IsHeating is false and the Cooling function is
                // sent.
                status.Function = IsHeating ? Constants.enFunction.Heating : Constants.enFunction.Cooling;
                status.Mode = Constants.enMode.Manual;
                status.Use_date_and_time_validity = Constants.enValidity.Unused;
                // On success the callback only stops the spinner; the bound fields keep the user's
                // choice, and a later ConfigurationChanged brings the gateway's own state.
                await _connectionService.SendMessageToGateway(_gateway.ID, false, "device_state/set",
                    enCommandContent.ServSetCommandLocal, GatewayInteractionStatus.WaitGetResponse,
                    _connectionService.DeviceManager.getParamsForSetModality(status),
                    -1,
                    () =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await view.StopSpinningOperationAsync();
                        });
                    },
                    errorCode =>
                    {
                        // On failure the thermostat is deselected elsewhere and the error code is
                        // turned into text: 0 and 1 have fixed messages, and any other code is
                        // looked up through its NACK description.
                        MessagingCenter.Send(string.Empty, CommunicationMessage.DeselectThermostat.ToString());

                        string errorMessage;
                        switch (errorCode)
                        {
                            case 0:
                                errorMessage = AppResources.DEVICE_NOT_ANSWER;
                                break;
                            case 1:
                                errorMessage = AppResources.NO_DEVICE_CONNECTION;
                                break;
                            default:
                                errorMessage = AppResources.ResourceManager.GetString(Constants.nackDescriFromCode(errorCode).ToString());
                                break;
                        }
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await view.StopSpinningOperationAsync();
                            view.ShowError(errorMessage, 2000);
                            // Puts the radio group back to the function stored in the cached
                            // gateway, undoing the user's unconfirmed choice.
                            SetThermostatFields();
                        });
                    });
            }
            else
            {
                await view.StopSpinningOperationAsync();
            }

            SetToFalseIsOperationRunning(OperationDelay);
        }

        /// <summary>
        /// Declining sends nothing and only puts the selection back to the gateway's stored
        /// function.
        /// </summary>
        private void OnChangeThermostatModeCommandDecline()
        {
            IsOperationRunning = true;
            SetThermostatFields();
            SetToFalseIsOperationRunning(OperationDelay);
        }

        private void OnDeviceCommandCommand()
        {
            IsOperationRunning = true;
            var view = Navigator.View<SettingsThermostatViewModel>(this);

            // The connection to this gateway is stopped before the device command page opens; the
            // Wi-Fi path instead passes 0 as the id.
            _connectionService.StopConnection(false,_gatewayId);
            view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.eGotoDeviceCommand, null);
            SetToFalseIsOperationRunning(OperationDelay);
            
        }

        /// <summary>
        /// Deletes the gateway in three stages: a connectivity check, a null-gateway check, then
        /// the REST call; only a RESTOK_200 result removes the gateway locally and leaves for the
        /// plant page.
        /// </summary>
        private async Task OnDeleteDeviceCommand()
        {
            IsOperationRunning = true;

            var view = Navigator.View<SettingsThermostatViewModel>(this);
            await view.ShowSpinningOperationAsync(AppResources.ResourceManager.GetString("CHECKING_CONNECTION"));
            bool isConnected = await _checkConnectivity.CheckConnection();
            await view.StopSpinningOperationAsync();
            if (!isConnected)
            {
                // On the offline path the shared view instance is enabled again before the error
                // shows, and the busy flag is cleared after 1000 ms instead of OperationDelay.
                Bootstrapper.InstanceOf<SettingsThermostatView>().IsEnabled = true;
                view.ShowError(AppResources.ResourceManager.GetString("LOGIN_KO_ConnectionUnavailable"), 2000);
                SetToFalseIsOperationRunning(1000);
                return;
            }

            if (_gateway == null)
            {
                view.ShowError(AppResources.ResourceManager.GetString("ERROR_ON_DELETING_DEVICE"), 2000);
                SetToFalseIsOperationRunning(1000);
                return;
            }
            await DeletePlant_GTW(_gateway.PlantID, _gateway.ID);

            // Any other result stays on this screen; DeletePlant_GTW has already shown the error
            // message.
            if (_myDeleteGateway == cClientREST.enDeleteGateway.RESTOK_200)
            {
                _connectionService.RemoveGatewayFromConnection(_gatewayId, true);
                DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.DeleteThermostat, "", "");

                view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.eGotoPlantFromSetting, null);
            }


            SetToFalseIsOperationRunning(1000);
        }

        /// <summary>
        /// Runs the REST delete with its own spinner and shows the success or error toast, pausing
        /// 1000 ms after it.
        /// </summary>
        private async Task DeletePlant_GTW(int plantId, int gatewayId)
        {
            cClientREST myClientRest = null;
            var view = Navigator.View<SettingsThermostatViewModel>(this);
            try
            {
                await view.ShowSpinningOperationAsync(AppResources.ResourceManager.GetString("DELETE_GATEWAY"));
                myClientRest = InitClientRest("CRO", cAppData.Instance.Token, cAppData.Instance.CurrentCulture);
                // The field is preset to a non-OK value so that if DeleteGateway throws, the
                // caller still sees a failure and does not remove the gateway or navigate.
                _myDeleteGateway = cClientREST.enDeleteGateway.eInternalError_ws_503;
                _myDeleteGateway = await myClientRest.DeleteGateway(plantId, gatewayId);

                await view.StopSpinningOperationAsync();
                if (_myDeleteGateway == cClientREST.enDeleteGateway.RESTOK_200)
                {
                    view.ShowSuccess(AppResources.ResourceManager.GetString("LOGIN_AFTER_DELETE_DEVICE"), 2000);
                    await Task.Delay(1000);
                }
                else
                {
                    view.ShowError(AppResources.ResourceManager.GetString("ERROR_ON_DELETING_DEVICE"), 2000);
                    await Task.Delay(1000);
                }
            }
            catch (Exception exc)
            {
                await view.StopSpinningOperationAsync();
                TraceIt(nameof(SettingsThermostatViewModel), nameof(DeletePlant_GTW), exc.Message, cLogger.enLoggingType.Error, exc);
                view?.ShowError(AppResources.ResourceManager.GetString("ERROR_ON_DELETING_DEVICE"), 2000);
                await Task.Delay(1000);
            }
            finally
            {
                // Runs on every path, exceptions included, so the client is always released.
                CleanUpClientRest(ref myClientRest);
            }
        }

        /// <summary>
        /// Builds a REST client with only the headers that have values: the token is skipped when
        /// null or empty, the project key and language only when exactly empty.
        /// </summary>
        private static cClientREST InitClientRest(string projectKey, string token, string acceptLanguage)
        {
            var headerParam = new System.Collections.Generic.Dictionary<string, object>();

            if (projectKey != string.Empty)
                headerParam.Add("prj_name", projectKey);
            if (!string.IsNullOrEmpty(token))
                headerParam.Add("auth_token", token);
            if (acceptLanguage != string.Empty)
                headerParam.Add("Accept-Language", acceptLanguage);

            var myClientRest = new cClientREST();
            myClientRest.SetLogging();
            myClientRest.SetHeaderParam(headerParam);
            return myClientRest;
        }

        /// <summary>
        /// Passing by ref lets the caller's variable be set to null after disposal; logging is
        /// switched off first, and any exception is swallowed so the finally block that calls this
        /// cannot throw.
        /// </summary>
        private static void CleanUpClientRest(ref cClientREST clientRest)
        {
            try
            {
                if (clientRest != null)
                {
                    clientRest.Logging = cClientREST.enLogging.No;
                    clientRest.SetLogging();
                    clientRest.Dispose();
                    clientRest = null;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each press toggles edit mode: the first press opens the field and swaps the icon, the
        /// second validates and submits the name.
        /// </summary>
        private void DoEditNameCommand()
        {
            IsInEditNameMode = !IsInEditNameMode;
            if (IsInEditNameMode)
                EditButtonImage = "img_04.png";
            else
            {
                var view = Navigator.View<SettingsThermostatViewModel>(this);
                // A blank or whitespace-only name is refused and the field goes back to the
                // gateway's name, or to null if no gateway is cached.
                if (string.IsNullOrEmpty(ThermostatName) || string.IsNullOrWhiteSpace(ThermostatName))
                {
                    view.ShowError(AppResources.OPERATION_FAILED, 4000);
                    ThermostatName = _gateway?.Name;
                }
                else
                {
                    var param = new System.Collections.Generic.Dictionary<string, Object>
                    {
                        {cGlobalConst.lccDeviceName, ThermostatName},
                        {"GatewayId", _gatewayId}
                    };
                    // Only a request is raised here; the name shown is not confirmed by the
                    // gateway, and a later ConfigurationChanged outside edit mode overwrites it
                    // with the stored name.
                    view.OnActRequest(view.lcPagesType, enPageRequestType.eChangeDeviceName, param);
                }

                EditButtonImage = "program_edit.png";
            }
        }

        /// <summary>
        /// Returning false lets the default back navigation run; at the root, a back press sends
        /// the side menu to the plant page and keeps this page.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (Navigator.View<SettingsThermostatViewModel>(this).Navigation.NavigationStack.Count > 1)
                return false; // navigate backwards - default behaviour

            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.ePlant);
            return true; // stay on page
        }

        private void OnFirmwareIsAvailable(int gatewayId)
        {
            if (gatewayId == _gatewayId)
                IsUpdateAvailable = true;
        }

        private void OnFirmwareIsNotAvailable(int gatewayId)
        {
            if (gatewayId == _gatewayId)
                IsUpdateAvailable = false;
        }

        /// <summary>
        /// Must be called before the screen is shown: it sets the id used by every event filter and
        /// stores it in GatewayID for OnShowEvent's lookup. If the service knows no such gateway,
        /// only the id changes and the name is left as it was.
        /// </summary>
        public void SetProperties(int gatewayId)
        {
            _gatewayId = gatewayId;
            _gateway = _connectionService.GetGatewayConnection(gatewayId)?.Gateway;
            if (_gateway != null)
            {
                ThermostatName = _gateway?.Name;
                cAppData.Instance.GatewayID = _gateway.ID;
            }
        }
    }
}
