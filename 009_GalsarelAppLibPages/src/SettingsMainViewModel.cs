/*
 * Backs a settings screen that lists the current plant's gateways and lets the user rename the
 * plant, open location services or start adding a thermostat. Each time the screen is shown,
 * OnShowEvent starts the connection service for the plant's gateways, waits out any plant
 * retrieval, refills the bound properties and subscribes to firmware events, and OnDissapearing
 * removes those subscriptions. Renaming toggles an edit mode, and leaving it checks connectivity,
 * validates the text and pushes the name to the REST service, logging in first or again when no
 * token exists or the server rejects it. Long actions share the IsOperationRunning flag, so taps
 * made while an operation is running are ignored.
 */
using CheckConnectivity;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using System.Diagnostics;
using Galsarel.App.Common;

using Galsarel.App.Common.Helpers;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.Service;

using RESTsrv.Client;

using Xamarin.Forms;
using Xamarin.Forms.Internals;
namespace Galsarel.App.LibPages
{
    public class SettingsMainViewModel : ViewModel.ViewModelBase
    {
        /// <summary>
        /// Used only by ProceedPlantNameSaved, to repeat a failed plant push.
        /// </summary>
        private readonly IRetryBlock _retryBlock;

        public ICommand LocationServicesCommand { get; set; }
        public ICommand AddThermostatCommand { get; set; }
        public ICommand EditPlantNameCommand { get; set; }

        private string _houseName = string.Empty;
        private string _houseAddress = string.Empty;

        /// <summary>
        /// Bound selection. Setting a non-null value starts a gateway switch through
        /// NewItemSelected, which then resets the selection to null.
        /// </summary>
        private GWsInfo _selectedItem;
        private readonly CheckConnectivity.cCheckConnectivity _checkConnectivity;

        /// <summary>
        /// Rebuilt on every show from the connection service. Entries can be null when a connection
        /// holds no value, so the firmware handlers skip null entries.
        /// </summary>
        private ObservableCollection<GWsInfo> _thermostatList;

        /// <summary>
        /// True while the text box for the new plant name is open. EditPlantNameCommand toggles it.
        /// </summary>
        private bool _isInEditHouseNameMode;

        private readonly IConnectionService _connectionService;
        /// <summary>
        /// Image of the edit button: this one while idle, and a different one while the user is
        /// editing.
        /// </summary>
        private string _editButtonImage = "program_edit.png";
        /// <summary>
        /// Scratch copy of the name being typed. HouseName only changes after the server accepts
        /// the new name.
        /// </summary>
        private string _editHouseName = string.Empty;

        /// <summary>
        /// All three services come from the Xamarin DependencyService, so each must be registered
        /// before this view model is built.
        /// </summary>
        public SettingsMainViewModel(INavigator navigator)
        {
            Navigator = navigator;

            _checkConnectivity = DependencyService.Get<CheckConnectivity.cCheckConnectivity>();

            // The location command can run only while no other operation holds the busy flag. The
            // plant name command ignores its parameter, and the add command takes none.
            LocationServicesCommand = new Command(async () => await OnLocationServicesCommand(),
                                                  () => !IsOperationRunning);
            AddThermostatCommand = new Command(AddThermostatClicked);
            EditPlantNameCommand = new Command(async (object o) => await OnEditPlantNameCommand());

            _retryBlock = DependencyService.Get<IRetryBlock>();
            _connectionService = DependencyService.Get<IConnectionService>();
        }

        protected override async void OnShowEvent()
        {
            try
            {
                // Looks up the current plant by PlantID and hands its gateways to the connection
                // service. If no plant matches, FirstOrDefault returns null, the Gateways access
                // throws, and the empty catch below skips every assignment after it, leaving the
                // previous values bound.
                _connectionService.StartConnection(cAppData.Instance.PlantGatewaysInfo.FirstOrDefault(plant => plant.ID == cAppData.Instance.PlantID).Gateways);
                if (Constants.RetrievingPlants)
                {
                    do
                    {
                        // This waits asynchronously in two-second steps until the plant
                        // retrieval flag clears, so the screen cannot show stale plant data; the
                        // calling thread stays free while it waits.
                        await Task.Delay(2000);
                    } while (Constants.RetrievingPlants);
                }
                HouseName = cAppData.Instance.House_Name;
                // Adds one entry per gateway connection, taken from the connection's Value. A
                // connection whose Value is null contributes a null entry.
                ThermostatList = new ObservableCollection<GWsInfo>(_connectionService.GatewayConnections.Select(p => p.Value?.Gateway));
                // Clears the selection and the edit state so each visit starts in plain view mode
                // with no pending rename.
                SelectedItem = null;
                IsInEditHouseNameMode = false;
                EditButtonImage = "program_edit.png";
                EditHouseName = string.Empty;
            }
            catch
            {
            }

            // Runs whether or not the block above succeeded.
            base.OnShowEvent();

            // Sends EnableSleepMode on every show, with this class name as the sender.
            MessagingCenter.Send(nameof(SettingsMainViewModel),CommunicationMessage.EnableSleepMode.ToString());

            // Handlers are attached on every show and detached on every disappear, so the pairing
            // must stay balanced or each reappearance would add a duplicate subscription and flag
            // updates more than once.
            // Unhooked first: after the wait above, the page may have been left and shown again.
            _connectionService.FirmwareIsAvailable -= OnFirmwareIsAvailable;
            _connectionService.FirmwareIsAvailable += OnFirmwareIsAvailable;
            _connectionService.FirmwareIsNotAvailable -= OnFirmwareIsNotAvailable;
            _connectionService.FirmwareIsNotAvailable += OnFirmwareIsNotAvailable;
        }

        protected override void OnDissapearing()
        {
            base.OnDissapearing();

            // Mirrors the subscriptions made in OnShowEvent, so a hidden page receives no firmware
            // updates.
            _connectionService.FirmwareIsAvailable -= OnFirmwareIsAvailable;
            _connectionService.FirmwareIsNotAvailable -= OnFirmwareIsNotAvailable;
        }

        /// <summary>
        /// Each property setter below stores the value and raises PropertyChanged every time, even
        /// when the value is unchanged.
        /// </summary>
        public string HouseName
        {
            get { return _houseName; }
            set
            {
                _houseName = value;
                OnPropertyChanged("HouseName");
            }
        }
        public string HouseAddress
        {
            get { return _houseAddress; }
            set
            {
                _houseAddress = value;
                OnPropertyChanged("HouseAddress");
            }
        }

        public GWsInfo SelectedItem
        {
            get => _selectedItem;
            set
            {
                _selectedItem = value;
                OnPropertyChanged("SelectedItem");
                // Null is skipped so that clearing the selection inside NewItemSelected does not
                // start another switch. Assigning null there re-enters this setter, which then
                // only raises the notification.
                if(value != null)
                {
                    NewItemSelected(_selectedItem);
                }
            }
        }

        public ObservableCollection<GWsInfo> ThermostatList
        {
            get => _thermostatList;
            set
            {
                _thermostatList = value;
                OnPropertyChanged(nameof(ThermostatList));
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

        public bool IsInEditHouseNameMode
        {
            get => _isInEditHouseNameMode;

            set
            {
                _isInEditHouseNameMode = value;
                OnPropertyChanged(nameof(IsInEditHouseNameMode));
            }
        }

        public string EditHouseName
        {
            get => _editHouseName;
            set
            {
                _editHouseName = value;
                OnPropertyChanged(nameof(EditHouseName));
            }
        }

        private async Task OnLocationServicesCommand()
        {
            // Sets the busy flag before the connectivity check so further taps are refused while
            // it runs. Navigation to P0033 happens only when the check passes, and
            // SetToFalseIsOperationRunning is called in both cases.
            IsOperationRunning = true;
            if (await CheckInternetConnection())
            {
                Navigator.View(this).OnActRequest(enPagesType.P0033_LocationService,
                                                    enPageRequestType.Transfer,
                                                    null);
            }

            SetToFalseIsOperationRunning(1000);
        }

        /// <summary>
        /// Switches the active gateway. While no operation is running, it shows a connecting
        /// spinner, stores the gateway ID in cAppData and reports SelectedGatewayChanged to the
        /// page, which carries out the switch.
        /// </summary>
        public void NewItemSelected(GWsInfo selectedItem)
        {
            try
            {
                if (!IsOperationRunning)
                {
                    IsOperationRunning = true;

                    cPageMasterTypeContent currentPageContent = Navigator.View(this);
                    currentPageContent.ShowSpinningOperation(AppResources.ResourceManager.GetString("CONNECTING_TO_DEVICE"));

                    cAppData.Instance.GatewayID = selectedItem.ID;

                    // The page receives the ID both through cAppData and through this dictionary.
                    // For example, picking gateway 7 yields one entry with key "GatewayId" and
                    // value 7.
                    var args = new Dictionary<string, object> { { "GatewayId", selectedItem.ID } };

                    currentPageContent.OnFunctionResult(enPagesType.P0033_LocationService, enPageFunctionResult.SelectedGatewayChanged, args);

                    // Clearing the selection lets the same row be tapped again later. The setter
                    // sees null and does not call back into this method.
                    SelectedItem = null;
                }
            }
            catch
            {
                // Any exception during the switch is shown to the user instead of escaping from
                // the SelectedItem setter.
                Navigator.View(this).ShowError(AppResources.ResourceManager.GetString("UNABLE_TO_CONNECT_TO_DEVICE"), 3000);
            }
            SetToFalseIsOperationRunning(OperationDelay);

        }


        /// <summary>
        /// Logs in again with the stored user name, password and push token, and returns the
        /// outcome. The result starts as Connection_Unavailable, so callers see that code when an
        /// exception is thrown before the server answers. On success the new token is stored and
        /// saved with LoginRequired cleared. Other outcomes show an error or alert and return the
        /// server's code.
        /// </summary>
        private async Task<cLoginResult> TryLogin()
        {
                cPageMasterTypeContent currentPageContent = Navigator.View(this);

                cLoginResult loginRes = new cLoginResult
                {
                    ResultCode = cLoginResult.enResultCode.Connection_Unavailable
                };

                try
                {
                    // The login client carries only the project key "CRO" and the culture. Because
                    // the token is empty, InitClientRest adds no auth_token header.
                    cClientREST restClient = InitClientRest("CRO",
                                                            string.Empty,
                                                            Galsarel.App.Common.cAppData.Instance.CurrentCulture);

                    currentPageContent.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);
                    loginRes = await restClient.LoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, cAppData.Instance.CurrentPushToken);

                    // The spinner is stopped before any branch, so the errors and the alert below
                    // appear without it.
                    currentPageContent.StopSpinningOperation();

                    if (loginRes.ResultCode.Equals(cLoginResult.enResultCode.Login_Succeeded))
                    {
                        Galsarel.App.Common.cAppData.Instance.LoginRequired = false;
                        Galsarel.App.Common.cAppData.Instance.Token = loginRes.Token;
                        Galsarel.App.Common.cAppData.SaveAppData(Galsarel.App.Common.cAppData.Instance);
                        return loginRes;
                    }
                    else if (loginRes.ResultCode.Equals(cLoginResult.enResultCode.Connection_Unavailable))
                    {
                        currentPageContent.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 2000);
                    }
                    else if (loginRes.ResultCode.Equals(cLoginResult.enResultCode.Wrong_Credentials) || loginRes.ResultCode.Equals(cLoginResult.enResultCode.PasswordExpiredError))
                    {
                        // Wrong credentials or an expired password clear both stored passwords and
                        // save the change, so the next login cannot reuse them.
                        cAppDataLogin.Instance.Password = string.Empty;
                        cAppDataLogin.Instance.LastValidPassword = string.Empty;
                        cAppDataLogin.SaveAppData(cAppDataLogin.Instance);

                        // One alert serves both cases. The message is the unauthorized text for
                        // Wrong_Credentials and the password-changed text for
                        // PasswordExpiredError.
                        var alert = new SyncFusionAlert(string.Empty,
                            loginRes.ResultCode.Equals(cLoginResult.enResultCode.Wrong_Credentials) ? AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED : AppResources.PWD_CHANGED,
                                                        AppResources.OK);

                        await alert.ShowAsync();
                        // Sent only after the alert's task completes, and it names the login page
                        // P0009 as the target.
                        MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.ForcedLogout.ToString(), enPagesType.P0009_Login);
                    }
                    else
                    {
                        currentPageContent.ShowError(AppResources.OPERATION_FAILED, 2000);
                    }
                    return loginRes;
                }
                catch (Exception e)
                {
                    // The exception is logged, and the Connection_Unavailable default is returned
                    // below.
                    currentPageContent.StopSpinningOperation();
                    TraceIt(nameof(SettingsMainViewModel), "TryLogin",
                     e.Message, Galsarel.App.Common.cLogger.enLoggingType.Exception, e);
                }

            return loginRes;
        }

        /// <summary>
        /// Builds a REST client whose header parameters include only the non-empty values, under
        /// the keys prj_name, auth_token and Accept-Language. For example, ("CRO", "", "it-IT")
        /// yields two headers: prj_name=CRO and Accept-Language=it-IT. If building the client
        /// throws, the error is logged and null is returned.
        /// </summary>
        private cClientREST InitClientRest(string projectKey, string token, string acceptLanguage)
        {
            try
            {
                Dictionary<string, object> parameters = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(projectKey))
                {
                    parameters.Add("prj_name", projectKey);
                }
                if (!string.IsNullOrEmpty(token))
                {
                    parameters.Add("auth_token", token);
                }
                if (!string.IsNullOrEmpty(acceptLanguage))
                {
                    parameters.Add("Accept-Language", acceptLanguage);
                }


                cClientREST result = new cClientREST();
                result.SetLogging();
                result.SetHeaderParam(parameters);

                return result;
            }
            catch (Exception e)
            {
                TraceIt(nameof(SettingsMainViewModel), "SetClientRest",
                                                                e.Message, Galsarel.App.Common.cLogger.enLoggingType.Exception, e);
                return null;
            }
        }

        private void AddThermostatClicked()
        {
            // Announces commissioning with this class name as the argument. It then stops the
            // gateway connections with false and asks the current page to handle lcCommisioning
            // for its own page type.
            MessagingCenter.Send<string, string>(string.Empty, CommunicationMessage.Commisioning.ToString(), nameof(SettingsMainViewModel));
            cPageMasterTypeContent currentPage = Navigator.View(this);
            _connectionService.StopConnection(false);

            currentPage.OnFunctionResult(currentPage.lcPagesType, enPageFunctionResult.lcCommisioning);

        }


        #region Edit plant name

        private async Task OnEditPlantNameCommand()
        {
            // The same command both opens and confirms the edit. The flag is flipped first, so
            // true means the editor was just opened and false means the user is confirming.
            IsInEditHouseNameMode = !IsInEditHouseNameMode;
            if (IsInEditHouseNameMode)
            {
                // The editor starts from the current name, and the button image changes to mark
                // the confirm action.
                EditHouseName = HouseName;
                EditButtonImage = "img_04.png";
            }
            else
            {
               
                // If another operation is busy, the confirm tap is ignored and nothing is saved.
                if (!IsOperationRunning)
                {
                    IsOperationRunning = true;
                    cPageMasterTypeContent currentPage = Navigator.View(this);

                    // Without connectivity the edit ends with the button reset, and EditHouseName
                    // keeps the typed text.
                    if (!await CheckInternetConnection())
                    {
                        EditButtonImage = "program_edit.png";
                        SetToFalseIsOperationRunning(1000);
                        return;
                    }

                    // IsNullOrWhiteSpace already covers the empty case. A name such as "   " is
                    // rejected here without any server call.
                    if (string.IsNullOrEmpty(EditHouseName) ||
                        string.IsNullOrWhiteSpace(EditHouseName))
                    {
                        currentPage.ShowError(AppResources.EMPTY_PLANT_NAME_ERROR, 4000);
                    }
                    else
                    {
                        await currentPage.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);

                        // PlantGatewaysInfo may be null, so the lookup is null-conditional. A null
                        // plant then makes ProceedPlantNameSaved throw inside its own try block
                        // and return false.
                        var currentPlant = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(arg => arg.ID == cAppData.Instance.PlantID);
                        var result = await ProceedPlantNameSaved(EditHouseName, currentPlant);

                        await currentPage.StopSpinningOperationAsync();

                        // Only after the server accepts does the new name reach HouseName, the
                        // cached plant entry and cAppData. Other screens are then told through a
                        // HomeNameUpdate message addressed to P0071.
                        if (result)
                        {
                            HouseName = EditHouseName;
                            if (currentPlant != null)
                            {
                                currentPlant.Name = EditHouseName;
                            }
                            cAppData.Instance.House_Name = HouseName;

                            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.HomeNameUpdate.ToString(), enPagesType.P0071);

                            EditHouseName = string.Empty;
                        }
                        else
                        {
                            // On failure HouseName stays unchanged, and EditHouseName keeps the
                            // rejected text.
                            currentPage.ShowError(AppResources.OPERATION_FAILED, 2000);
                        }
                    }

                    // Reached after both the validation error and the save attempt, so the button
                    // returns to its idle image here in either case.
                    EditButtonImage = "program_edit.png";

                    SetToFalseIsOperationRunning(1000);
                }
            }
        }


        /// <summary>
        /// Sends the new plant name together with the plant's existing latitude, longitude and
        /// address, and returns true only for Result_OK. A missing token triggers a login first. If
        /// the first push fails with UnAuthorized, one more login runs before the push is retried
        /// through the retry block. Any exception, including one caused by a null plant, returns
        /// false.
        /// </summary>
        private async Task<bool> ProceedPlantNameSaved(string editHouseName, PlantGWsInfo currentPlant)
        {
            try
            {
                if (string.IsNullOrEmpty(Galsarel.App.Common.cAppData.Instance.Token))
                {
                    var tryLogin = await TryLogin();
                    if (tryLogin.ResultCode != cLoginResult.enResultCode.Login_Succeeded)
                    {
                        return false;
                    }
                }
                // Unlike the login client, this one carries the token, and its project key comes
                // from cAppData.
                cClientREST restClient = InitClientRest(Galsarel.App.Common.cAppData.Instance.ProjectKey,
                    Galsarel.App.Common.cAppData.Instance.Token,
                    Galsarel.App.Common.cAppData.Instance.CurrentCulture);

                cPushPlant pushPlant = new cPushPlant
                {
                    PlantName = editHouseName,
                    Lat = currentPlant.Lat,
                    Lng = currentPlant.Lng,
                    Address = currentPlant.Address
                };

                var resultPlantDataPush = await restClient.PushPlantData(Galsarel.App.Common.cAppData.Instance.PlantID, pushPlant);

                if (!resultPlantDataPush.Equals(cClientREST.enPushPlantResult.Result_OK))
                {
                    if (resultPlantDataPush.Equals(cClientREST.enPushPlantResult.UnAuthorized))
                    {
                        TraceIt(nameof(SettingsMainViewModel), "ProceedPlantNameSaved",
                                                                    "Token expired, renewing...", cLogger.enLoggingType.Trace);
                        var tryLogin = await TryLogin();
                        if (tryLogin.ResultCode != cLoginResult.enResultCode.Login_Succeeded)
                        {
                            TraceIt(nameof(SettingsMainViewModel), "ProceedPlantNameSaved",
                                                                    "Login result ko: " + tryLogin.ToString(), cLogger.enLoggingType.Trace);
                            return false;
                        }
                        // The client is rebuilt because its headers were set at creation and still
                        // hold the rejected token.
                        restClient = InitClientRest(Galsarel.App.Common.cAppData.Instance.ProjectKey,
                                   Galsarel.App.Common.cAppData.Instance.Token,
                                   Galsarel.App.Common.cAppData.Instance.CurrentCulture);
                    }

                    // The local function reads restClient when it runs, so the retry uses the
                    // rebuilt client after a re-login. For any other failure code it repeats the
                    // push with the same client.
                    async Task<cClientREST.enPushPlantResult> Action()
                    {
                        var pushRes= await restClient.PushPlantData(Galsarel.App.Common.cAppData.Instance.PlantID, pushPlant);
                        return pushRes;
                    }

                    // The retry block receives the count 2 and the push action. Its final result
                    // replaces the first one and decides the return value below.
                    resultPlantDataPush = await _retryBlock.TryMultipleTimesAsync(2, Action);

                    TraceIt(nameof(SettingsMainViewModel), "ProceedPlantNameSaved",
                        "Result for plant data push: " + resultPlantDataPush.ToString()
                        , cLogger.enLoggingType.Trace);
                }
                
                return resultPlantDataPush.Equals(cClientREST.enPushPlantResult.Result_OK);

            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion Edit plant name

        protected override bool OnBackButtonPressed()
        {
            // Back is redirected: a SideMenuNavigate message asks for page P0020, and returning
            // true reports the press as handled.
            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.P0020);
            return true;
        }

        /// <summary>
        /// Returns true only when a page is shown and the connectivity check succeeds, and the
        /// spinner covers just the check. With no page the result is false and no check is made. A
        /// failed check shows the connection error before returning false.
        /// </summary>
        private async Task<bool> CheckInternetConnection()
        {
            cPageMasterTypeContent currentPageContent = Navigator.View(this);

            if(currentPageContent != null)
            {
                await currentPageContent.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);

                var connection = await _checkConnectivity.CheckConnection();

                await currentPageContent.StopSpinningOperationAsync();

                if (!connection)
                {
                    currentPageContent.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 3000);
                    return false;
                }
                return connection;
            }
            return false;
        }

        private void OnFirmwareIsAvailable(int gatewayId)
        {
            // ForEach here is the IEnumerable extension from Xamarin.Forms.Internals. Every
            // non-null entry whose ID matches the event's gateway is marked as having an update,
            // including any duplicates.
            ThermostatList?.ForEach(tl =>
            {
                if(tl != null && tl.ID == gatewayId)
                    tl.IsUpdateAvailable = true;
            });
        }

        private void OnFirmwareIsNotAvailable(int gatewayId)
        {
            // Opposite of OnFirmwareIsAvailable: clears the update flag on each matching non-null
            // entry.
            ThermostatList?.ForEach(tl =>
            {
                if(tl != null && tl.ID == gatewayId)
                    tl.IsUpdateAvailable = false;
            });
        }

    }
}
