/*
 * Links a newly found thermostat to the user's cloud portal account and then starts the local
 * connection that completes commissioning. PortalAssociation_ runs a fixed chain of REST calls:
 * login, user info, plant creation or reuse, geolocation registration, gateway creation for the
 * MAC, and push-notification enabling. Each step runs only if the one before it succeeded, and
 * each ends with a retry loop. The plant id, gateway id and temporary token it collects are saved
 * into the local plant/gateway list. They are then handed to a background task that connects to
 * the device, or turned into an error label on the configuring page. The other members build and
 * dispose REST clients, route their logging, and perform a login before reading plant data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using Xamarin.Forms;
using RESTsrv.Client;
using BrutalForceDriver;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;

using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.DeviceManager;
using Galsarel.App.Common.Helpers;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Service;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager.Thermostat;

using Galsarel.App.LibPages.Commons.Controls.PopUps;

using Localization = Galsarel.App.LibPages.Localization;

namespace Galsarel.App.Commissioning
{
    public partial class cCommissioning
    {
        /// <summary>
        /// Callers can await only the portal part; the device connection at the end runs on a
        /// background task that outlives this call. A non-zero plantIdToSet reuses that plant
        /// instead of creating one.
        /// </summary>
        public async Task PortalAssociation_(string MAC, string IP, int plantIdToSet = 0)
        {
            // The association goes ahead only if all three of these end up set: myPlantId and
            // GatewayId non-zero and mySEC_TOCKEN non-empty.
            int myPlantId = 0;
            string myIP = IP;
            int GatewayId = 0;
            string mySEC_TOCKEN = string.Empty;
            // Bounds each REST retry loop below: user info, plant creation, gateway creation and
            // push enabling each get at most three attempts.
            int Retry = 3;
            bool checkInternetConnection = false;

            // Stays empty unless login fails. When it is empty at the end, a generic error key
            // plus a numeric code is chosen instead.
            string errorMessageKey = string.Empty;
            cClientREST myClientREST = new cClientREST();

            // The method does nothing at all when the current page is not a
            // cPageMasterTypeContent.
            cPageMasterTypeContent currentPage = lcCurrentPage as cPageMasterTypeContent;

            if (currentPage != null)
            {
                currentPage.ShowSpinningOperation(Localization.AppResources.LOGIN_PORTAL);

                try
                {
                    cLoginResult myLoginResult = new cLoginResult();

                    TraceIt("PortalAssociation", string.Format("Send REST LOGIN"), cLogger.enLoggingType.Info);

                    checkInternetConnection = false;
                    var tryCheckConn = 0;

                    // Checks connectivity up to three times back to back. For example, a failure
                    // followed by a success exits with tryCheckConn at 2. Three failures throw a
                    // bare exception; the outer catch logs it, and checkInternetConnection stays
                    // false so the connection-unavailable message is shown at the end.
                    do
                    {
                        checkInternetConnection = await CheckConnectivity();
                        tryCheckConn++;
                    }
                    while (!checkInternetConnection && tryCheckConn < 3);

                    if (!checkInternetConnection)
                        throw new Exception();

                    myLoginResult.ResultCode = cLoginResult.enResultCode.PortalUnavailable;

                    myClientREST = InitClientRest("CRO", lcAppData.Token, lcAppData.CurrentCulture);

                    // With a missing user or password no REST login is attempted; the
                    // empty-credentials result goes straight to the error branch.
                    if (string.IsNullOrEmpty(cAppDataLogin.Instance.User) || string.IsNullOrEmpty(cAppDataLogin.Instance.Password))
                    {
                        myLoginResult.ResultCode = cLoginResult.enResultCode.EmptyUserOrPassword;
                    }
                    else
                    {
                        myLoginResult = myClientREST.LoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password,
                            cAppData.Instance.CurrentPushToken).Result;
                    }

                    if (myLoginResult.ResultCode == cLoginResult.enResultCode.Success)
                    {
                        lcAppData.LoginRequired = false;
                        lcAppData.Token = myLoginResult.Token;

                        // The client is rebuilt so later calls carry the new auth token.
                        // InitClientRest skips empty values, while the block below adds all three
                        // headers unconditionally.
                        myClientREST = InitClientRest("CRO", lcAppData.Token, lcAppData.CurrentCulture);

                        {
                            Dictionary<string, object> myHeaderParam = new Dictionary<string, object>();

                            myHeaderParam.Add("prj_name", "CRO");
                            myHeaderParam.Add("auth_token", lcAppData.Token);
                            myHeaderParam.Add("Accept-Language", lcAppData.CurrentCulture);

                            myClientREST.SetHeaderParam(myHeaderParam);
                        }

                        cGetUserInfoResult myGetUserInfoResult = new cGetUserInfoResult();

                        currentPage.ShowSpinningOperation(Localization.AppResources.SCAN_USER_INFO);

                        // Up to three GetUserInfo attempts with no pause between them, each
                        // preceded by the same connectivity check. After three failures plant
                        // creation is skipped and the plant id stays 0.
                        for (int R = 1; R <= Retry; R++)
                        {
                            checkInternetConnection = false;
                            tryCheckConn = 0;

                            do
                            {
                                checkInternetConnection = await CheckConnectivity();
                                tryCheckConn++;
                            }
                            while (!checkInternetConnection && tryCheckConn < 3);

                            if (!checkInternetConnection)
                                throw new Exception();

                            TraceIt("PortalAssociation", string.Format("Send REST GETUSERINFO"), cLogger.enLoggingType.Info);

                            myGetUserInfoResult.ResultCode = cGetUserInfoResult.enResultCode.PortalUnavailable;

                            myGetUserInfoResult = await myClientREST.GetUserInfo();

                            if (myGetUserInfoResult.ResultCode == cGetUserInfoResult.enResultCode.Success)
                            {
                                break;
                            }
                        }

                        currentPage.ShowSpinningOperation(Localization.AppResources.CREATION_PLANT);


                        cPlantCreationResult myPlantCreationResult = new cPlantCreationResult();

                        if (myGetUserInfoResult.ResultCode == cGetUserInfoResult.enResultCode.Success)
                        {
                            // Create plant
                            for (int R = 1; R <= Retry; R++)
                            {
                                // Every exception in this block is caught per attempt, including
                                // the connectivity exception below, so a failed connectivity check
                                // here only uses up one of the three attempts instead of aborting
                                // the method.
                                try
                                {
                                    cPlantCreationData myPlantData = new cPlantCreationData();

                                    myPlantData.Address = _plantAddress;
                                    myPlantData.CAP = myGetUserInfoResult.UserData.CAP;
                                    myPlantData.City = myGetUserInfoResult.UserData.City;
                                    myPlantData.Country = myGetUserInfoResult.UserData.Country;
                                    // Coordinates default to 0,0 and are replaced only when a
                                    // position was obtained earlier, for example by GetPlantInfo.
                                    myPlantData.Lat = 0;
                                    myPlantData.Lng = 0;
                                    myPlantData.Threshold = _locationThreshold;
                                    myPlantData.GeolocEnable = Convert.ToInt32(_locationEnabled);

                                    if (this._position != null)
                                    {
                                        myPlantData.Lat = this._position.Latitude;
                                        myPlantData.Lng = this._position.Longitude;
                                    }

                                    myPlantData.Province = myGetUserInfoResult.UserData.Province;
                                    myPlantData.PlantName = this._newPlantName;

                                    myPlantCreationResult.ResultCode = cPlantCreationResult.enResultCode.PortalUnavailable;

                                    checkInternetConnection = false;
                                    tryCheckConn = 0;

                                    do
                                    {
                                        checkInternetConnection = await CheckConnectivity();
                                        tryCheckConn++;
                                    }
                                    while (!checkInternetConnection && tryCheckConn < 3);

                                    if (!checkInternetConnection)
                                        throw new Exception();

                                    // Reusing an existing plant skips both the PlantCreation call
                                    // and the geolocation registration below.
                                    if (plantIdToSet != 0)
                                    {
                                        myPlantId = plantIdToSet;
                                        TraceIt("PortalAssociation", string.Format("PLANT Already created PlantId:{0}", myPlantId), cLogger.enLoggingType.Info);
                                        myPlantCreationResult.ResultCode = cPlantCreationResult.enResultCode.Success; // simulo Success
                                        // quindi proseguo col creation gateway
                                        break;
                                    }
                                    else
                                    {
                                        TraceIt("PortalAssociation", string.Format("Send REST PLANTCREATION"), cLogger.enLoggingType.Info);

                                        myPlantCreationResult = await myClientREST.PlantCreation(myPlantData);

                                        if (myPlantCreationResult.ResultCode == cPlantCreationResult.enResultCode.Success)
                                        {
                                            myPlantId = Convert.ToInt32(myPlantCreationResult.PlantId);
                                            TraceIt("PortalAssociation", string.Format("PLANT Created PlantId:{0}", myPlantId), cLogger.enLoggingType.Info);
                                        }

                                        // This registration runs after every PlantCreation call,
                                        // whatever its result code, using myPlantId as it stands
                                        // at that point.
                                        var _devEnabledForGeoloc = Convert.ToInt32(_locationEnabled);

                                        for (int LoopRetry = 1; LoopRetry <= Retry; LoopRetry++)
                                        {
                                            // The stored push token is filled from the current one
                                            // only once. If both are missing, each of the three
                                            // loop passes logs the error and registers nothing.
                                            if (cAppData.Instance.StorePushToken == null)
                                            {
                                                if (cAppData.Instance.CurrentPushToken == null || cAppData.Instance.CurrentPushToken == "")
                                                    TraceIt("PortalAssociation", $"Can't add the device to the geolocalization devices list because the pushToken is null!", cLogger.enLoggingType.Error);
                                                else
                                                    cAppData.Instance.StorePushToken = cAppData.Instance.CurrentPushToken;
                                            }

                                            if (cAppData.Instance.StorePushToken != null)
                                            {
                                                // The retry helper is resolved lazily from the
                                                // dependency service and kept for later calls.
                                                if(_retryBlock == null)
                                                    _retryBlock = DependencyService.Get<IRetryBlock>(DependencyFetchTarget.GlobalInstance);

                                                // Each outer pass lets the retry block make its own
                                                // attempts, so up to three passes of those attempts
                                                // run until one returns true.
                                                var res = _retryBlock.TryMultipleTimesAsync<bool>(3,
                                                    async () => await myClientREST.SaveUserGeolocalized(myPlantId, NotManagedFields.DeviceName, NotManagedFields.DeviceDescri,
                                                        cAppData.Instance.StorePushToken, false, false, _devEnabledForGeoloc),
                                                    null,
                                                    200).Result;

                                                if (res)
                                                {
                                                    TraceIt("PortalAssociation", $"Device added correctly to the geolocalization devices list!", cLogger.enLoggingType.Info);

                                                    break;
                                                }

                                                TraceIt("PortalAssociation", "Can't add the device to the geolocalization devices list!", cLogger.enLoggingType.Error);
                                            }
                                        }
                                    }

                                    if (myPlantCreationResult.ResultCode == cPlantCreationResult.enResultCode.Success)
                                    {
                                        break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    TraceIt("PortalAssociation", string.Format("Error creating plant ID:{0}", e.Message), cLogger.enLoggingType.Error);
                                }
                            }
                        }


                        currentPage.ShowSpinningOperation(Localization.AppResources.CREATION_GATEWAY);

                        cCreateGatewayResult myCreateGatewayResult =
                            new cCreateGatewayResult { ResultCode = cCreateGatewayResult.enResultCode.PortalUnavailable };

                        // A single connectivity check here, outside any per-attempt catch, so
                        // losing the connection now aborts to the outer catch.
                        if (!await CheckConnectivity())
                        {
                            checkInternetConnection = false;
                            throw new Exception();
                        }
                        else
                            checkInternetConnection = true;


                        if (myPlantCreationResult.ResultCode == cPlantCreationResult.enResultCode.Success)
                        {
                            // Up to three CreateGateway calls. A failed result updates the spinner
                            // with the attempt number and blocks for 5 seconds before the next
                            // one; for example, attempt 1 failing shows the retry text with "1",
                            // then waits. An exception skips the wait and goes straight to the
                            // next attempt.
                            for (int R = 1; R <= Retry; R++)
                            {
                                try
                                {
                                    TraceIt("PortalAssociation", string.Format("Send REST CREATEGATEWAY for PlantId:{0} MAC:{1}", myPlantId, MAC), cLogger.enLoggingType.Info);
                                    myCreateGatewayResult = myClientREST.CreateGateway(myPlantId, MAC).Result;

                                    if (myCreateGatewayResult.ResultCode == cCreateGatewayResult.enResultCode.Success)
                                    {
                                        GatewayId = myCreateGatewayResult.GatewayId;
                                        // The temporary token becomes the gateway's PwOPEN locally
                                        // and lcSEC_TOCKEN for the device association.
                                        mySEC_TOCKEN = myCreateGatewayResult.TemporaryToken;
                                        TraceIt("PortalAssociation", string.Format("GATEWAY Created GatewayId:{0}", GatewayId), cLogger.enLoggingType.Info);
                                        cAppData.SaveAppData(lcAppData);
                                        break;
                                    }

                                    currentPage.ShowSpinningOperation(Localization.AppResources.CREATION_GATEWAY + " " + Localization.AppResources.RETRY + " " + R.ToString() + " ...");
                                    Task.Delay(5000).Wait();
                                }
                                catch (Exception e)
                                {
                                    TraceIt("PortalAssociation", string.Format("Error creating gateway ID:{0}", e.Message), cLogger.enLoggingType.Error);
                                }
                            }
                        }

                        if (myCreateGatewayResult.ResultCode == cCreateGatewayResult.enResultCode.Success)
                        {
                            {
                                // SAVE ON LOCAL DATABASE
                                GWsInfo newGw = new GWsInfo
                                {
                                    ID = GatewayId,
                                    PlantID = myPlantId,
                                    IPAddress = IP,
                                    MACAddress = MAC,
                                    Name = "Thermostat",
                                    PwOPEN = mySEC_TOCKEN
                                };

                                PlantGWsInfo newPlant = new PlantGWsInfo()
                                {
                                    ID = myPlantId,
                                    Name = _newPlantName,
                                };

                                // Updates the in-memory plant list and persists it before push
                                // enabling, so the gateway is recorded even if the push steps
                                // fail.
                                AddNewGatewayToDb(newGw, newPlant);
                            }

                            for (int R = 1; R <= Retry; R++)
                            {
                                bool exitFor = false;
                                cEnabledPushNotifyResult myEnPushResult = new cEnabledPushNotifyResult();

                                TraceIt("PortalAssociation", string.Format("Send REST ENABLEDPUSHNOTIFY for PlantId:{0} MAC:{1}", myPlantId, MAC), cLogger.enLoggingType.Info);

                                // Device.OnPlatform picks by iOS, Android, WinPhone order: iOS
                                // gets WAIOS_Android and the other two get GCM_Android.
                                cClientREST.enProvider myProvider = Device.OnPlatform(cClientREST.enProvider.WAIOS_Android,
                                    cClientREST.enProvider.GCM_Android,
                                    cClientREST.enProvider.GCM_Android);

                                myEnPushResult = await myClientREST.EnabledPushNotify(myPlantId, myProvider,
                                    lcAppData.CurrentPushToken, GatewayId.ToString(), false);


                                // An already-registered id counts as success; both store the
                                // resource id and stop. Any other code retries immediately, up to
                                // three times, and is then given up silently.
                                switch (myEnPushResult.ResultCode)
                                {
                                    case cEnabledPushNotifyResult.enResultCode.Success:
                                    case cEnabledPushNotifyResult.enResultCode.RegistrationIdAlreadyPresent:
                                        lcPushNotifId = myEnPushResult.ResourceId;
                                        exitFor = true;
                                        break;
                                }

                                if (exitFor)
                                    break;
                            }
                        }
                    }
                    else
                    {
                        // Reached only when login did not succeed. The result code is mapped to a
                        // localization key; any code not listed, such as wrong credentials, falls
                        // to the unauthorized key.
                        currentPage.StopSpinningOperation();

                        if (!checkInternetConnection) // #100268 OVERRIDE IMPORT
                            myLoginResult.ResultCode = cLoginResult.enResultCode.ConnectionUnavailable;

                        switch (myLoginResult.ResultCode)
                        {
                            case cLoginResult.enResultCode.PortalUnavailable:
                                errorMessageKey = "COMMISSIONING_ERROR_PORTAL_UNAVAILABLE";
                                break;
                            case cLoginResult.enResultCode.ConnectionUnavailable:
                                errorMessageKey = "COMMISSIONING_ERROR_CONNECTION_UNAVAILABLE";
                                break;
                            case cLoginResult.enResultCode.EmptyUserOrPassword:
                                errorMessageKey = "COMISSIONING_ERROR_EMPTY_USERORPASSWORD"; // re-take of error for empty user
                                break;
                            default:
                                errorMessageKey = "COMISSIONING_ERROR_PORTAL_UNAUTHORIZED";
                                break;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from any step end the portal chain here. Whatever ids were
                    // gathered so far still decide the outcome below.
                    TraceIt("PortalAssociation", e.Message, cLogger.enLoggingType.Error, e);
                }
                finally
                {
                    // Runs on every path, so the client is always unsubscribed and disposed before
                    // the device step starts.
                    CleanUpClientRest(ref myClientREST);
                }

                // The device step and any error display happen only on the configuring page; on
                // other pages the method ends silently.
                cCommissioningConfiguring commissioningConfiguring = lcCurrentPage as cCommissioningConfiguring;

                if (commissioningConfiguring != null)
                {
                    // The values are copied into shared fields because the background task and the
                    // device-manager callbacks read them rather than these locals.
                    if (myPlantId != 0 && GatewayId != 0 && !string.IsNullOrEmpty(mySEC_TOCKEN))
                    {
                        currentPage.ShowSpinningOperation(Localization.AppResources.ASSOCIATION);

                        lcGatewayId = GatewayId;
                        lcPlantID = myPlantId;
                        lcSEC_TOCKEN = mySEC_TOCKEN;
                        lcIP = myIP;
                        RetryAssGTW = 0;

                        lcConnectionDratarelStatus = false;

                        Task.Run(new Action((() =>
                        {
                            // Three connection attempts, each waiting up to lccTimeOutAnswer. The
                            // event is reset before Connect, so a leftover signal from an earlier
                            // attempt can't end the wait early.
                            for (int R = 1; R <= 3; R++)
                            {
                                lcConnectionDratarelStatus = false;

                                lcTimeoutObject.Reset();
                                lcStatusCommissioning = enStatusCommissioning.SetPortalAss;

                                // A Wi-Fi change connects with the stored device password;
                                // otherwise the soft-AP remote password is used.
                                lcDeviceManagerThermostat.Connect(IP, isWiFiChange ? cAppData.Instance.Dev_Password : lccSoftAP_RemotePwd,
                                    lccSoftAP_RemotePort, false);

                                // Waits for the signal or the timeout. Success is then read from
                                // lcConnectionDratarelStatus.
                                lcTimeoutObject.WaitOne(lccTimeOutAnswer);

                                if (lcConnectionDratarelStatus)
                                    break;

                                // On timeout or failure the state is moved back and the device
                                // disconnected before the next attempt.
                                lcStatusCommissioning = enStatusCommissioning.RetSetWiFi;
                                lcConnectionDratarelStatus = false;
                                lcDeviceManagerThermostat.Disconnect();

                                // After the third failure the error is shown on the UI thread with
                                // code 0005 and the task ends. UI exceptions there are swallowed
                                // so they don't escape the background task.
                                if ((R >= 3))
                                {
                                    // FAILED
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        try
                                        {
                                            currentPage.StopSpinningOperation();

                                            TraceIt("PortalAssociation", string.Format("Impossible to find Device IP:{0}", IP), cLogger.enLoggingType.Info);

                                            commissioningConfiguring.SetlblOpe("COMMISSIONING_ERROR", " (0005)");
                                            commissioningConfiguring.SetActionInError();
                                        }
                                        catch
                                        {
                                            ;
                                        }
                                    });

                                    return;
                                }
                            }
                        })));
                    }
                    else
                    {
                        // Reached when any of the three values is missing, whether login failed, a
                        // later step failed, or an exception was thrown.
                        currentPage.StopSpinningOperation();

                        // Lost connectivity overrides any login-derived key, including the case
                        // where a connectivity check threw.
                        if (!checkInternetConnection)
                            errorMessageKey = "COMMISSIONING_ERROR_CONNECTION_UNAVAILABLE";

                        string errCode = string.Empty;

                        // Only when no key is set yet, the code points at the first missing value
                        // in order. For example, plant 57 created but gateway creation failed
                        // gives GatewayId 0 and " (0007)".
                        if (errorMessageKey.Equals(string.Empty))
                        {
                            errorMessageKey = "COMMISSIONING_ERROR";

                            if (myPlantId == 0)
                                errCode = " (0006)";
                            else if (GatewayId == 0)
                                errCode = " (0007)";
                            else if (string.IsNullOrEmpty(mySEC_TOCKEN))
                                errCode = " (0008)";
                        }

                        // Two separate posts to the main thread, queued in order, so the label is
                        // set before the page enters its error state.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            commissioningConfiguring.SetlblOpe(errorMessageKey, errCode);
                        });

                        Device.BeginInvokeOnMainThread(() =>
                        {
                            commissioningConfiguring.SetActionInError();
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Subscribed in InitClientRest and removed in CleanUpClientRest. The REST client's error
        /// level maps to Error, and every other level maps to Info.
        /// </summary>
        private void MyClientREST_LoggingActivity(cClientREST.enLogging LoggingType, string Message)
        {
            OnLogIt(LoggingType == cClientREST.enLogging.ErrorLogging ? cLogger.enLoggingType.Error : cLogger.enLoggingType.Info, Message);
        }

        /// <summary>
        /// Inserts the new gateway under its plant in lcAppData. Any existing entry for the device
        /// being commissioned is moved away first, and then the list is persisted.
        /// </summary>
        private void AddNewGatewayToDb(GWsInfo GwInfo, PlantGWsInfo PlInfo)
        {
            try
            {
                // A fresh copy is stored, so the caller's object is not placed in the list.
                GWsInfo newGwInfo = new GWsInfo()
                {
                    IPAddress = GwInfo.IPAddress,
                    MACAddress = GwInfo.MACAddress,
                    Name = GwInfo.Name,
                    ID = GwInfo.ID,
                    PlantID = GwInfo.PlantID,
                    PwOPEN = GwInfo.PwOPEN
                };


                // The plant entry is added only if its id is absent. Coordinates and address are
                // filled only when a position is known.
                if (!lcAppData.PlantGatewaysInfo.Exists(plant => plant.ID == PlInfo.ID))
                {
                    var newPlantGwInfo = new PlantGWsInfo()
                    {
                        ID = PlInfo.ID,
                        Name = PlInfo.Name,
                        Enabled = 1
                    };

                    if (_position != null)
                    {
                        newPlantGwInfo.Lat = _position.Latitude;
                        newPlantGwInfo.Lng = _position.Longitude;
                        newPlantGwInfo.Address = _plantAddress;
                    }

                    lcAppData.PlantGatewaysInfo.Add(newPlantGwInfo);
                }

                try
                {
                    GWsInfo[] CommissioningGW = new GWsInfo[1];
                    PlantGWsInfo[] FoundPl = new PlantGWsInfo[1];

                    // Matches on lcMAC2Find, not on the new gateway's MAC. If several plants hold
                    // that MAC, the last one scanned wins.
                    foreach (PlantGWsInfo Plntgws in lcAppData.PlantGatewaysInfo)
                    {
                        foreach (GWsInfo Gtw in Plntgws.Gateways)
                        {
                            if (Gtw.MACAddress == lcMAC2Find)
                            {
                                CommissioningGW[0] = Gtw;
                                FoundPl[0] = Plntgws;
                            }
                        }
                    }

                    if (CommissioningGW[0] != null)
                    {
                        // For example, a matching gateway sitting alone in plant 12 while the
                        // target is plant 40 leaves plant 12 empty, so plant 12 is removed from
                        // the list.
                        PlantGWsInfo OtherPlnt = lcAppData.PlantGatewaysInfo.Find(plant => plant.ID == FoundPl[0].ID);

                        // A plant left with no gateways is dropped, unless it is the target plant,
                        // which keeps its entry so the new gateway can be added below.
                        OtherPlnt.Gateways.Remove(CommissioningGW[0]);

                        if (OtherPlnt.Gateways.Count() == 0 && OtherPlnt.ID != PlInfo.ID)
                        {
                            lcAppData.PlantGatewaysInfo.Remove(FoundPl[0]);
                        }
                    }
                }
                catch (Exception e)
                {
                    TraceIt("AddNewGatewayToDb", string.Format("{0}", e.Message), cLogger.enLoggingType.Error);
                }

                // The target plant is normally present because it was added above. Either way the
                // list is saved.
                PlantGWsInfo Pl = lcAppData.PlantGatewaysInfo.Find(plant => plant.ID == PlInfo.ID);
                if (Pl != null)
                {
                    Pl.Enabled = 1;
                    Pl.Gateways.Add(newGwInfo);

                    IConnectionService myConnService = DependencyService.Get<IConnectionService>(DependencyFetchTarget.GlobalInstance);
                    // Disconnects from the thermostat before saving and raising the change
                    // notification.
                    lcDeviceManagerThermostat.Disconnect();
                    //Save modification  
                    cAppData.SaveAppData(lcAppData);
                    cAppData.Instance.PlantGatewaysInfoChanged(this.lcAppData, null);
                }
                else
                {
                    cAppData.SaveAppData(lcAppData);
                }
            }
            catch (Exception e)
            {
                TraceIt("AddNewGatewayToDb", string.Format("{0}", e.Message), cLogger.enLoggingType.Error);
            }
        }

        /// <summary>
        /// async void, so callers can't await it or see its errors; failures appear only in the
        /// trace log. The call's result is not used.
        /// </summary>
        public async void DeletePlant_GTW(int PlantId, int GatewayID)
        {
            cClientREST myClientREST = null;

            try
            {
                myClientREST = InitClientRest("CRO", lcAppData.Token, lcAppData.CurrentCulture);

                var res = await myClientREST.DeleteGateway(PlantId, GatewayID);
            }
            catch (Exception e)
            {
                TraceIt("DeletePlant_GTW", e.Message, cLogger.enLoggingType.Error, e);
            }
            finally
            {
                CleanUpClientRest(ref myClientREST);
            }
        }

        /// <summary>
        /// Builds a client carrying only the non-empty headers. Before login, for example, an empty
        /// token leaves just prj_name and Accept-Language. Each client built here must later go
        /// through CleanUpClientRest to drop the logging subscription.
        /// </summary>
        private cClientREST InitClientRest(string ProjectKey, string Token, string AcceptLanguage)
        {
            cClientREST myClientREST = null;
            Dictionary<string, object> myHeaderParam = new Dictionary<string, object>();

            if (!string.IsNullOrEmpty(ProjectKey))
            {
                myHeaderParam.Add("prj_name", ProjectKey);
            }

            if (!string.IsNullOrEmpty(Token))
            {
                myHeaderParam.Add("auth_token", Token);
            }

            if (!string.IsNullOrEmpty(AcceptLanguage))
            {
                myHeaderParam.Add("Accept-Language", AcceptLanguage);
            }

            myClientREST = new cClientREST();

            myClientREST.LoggingActivity += MyClientREST_LoggingActivity;

            // A trace level at or beyond Error in the enum order limits the client to error
            // logging; lower levels get info logging.
            myClientREST.Logging = this.LoggingLevel >= cLogger.enLoggingType.Error ? cClientREST.enLogging.ErrorLogging : cClientREST.enLogging.InfoLogging;
            myClientREST.SetLogging();

            myClientREST.SetHeaderParam(myHeaderParam);

            return myClientREST;
        }

        /// <summary>
        /// Returns true even when the client is null; returns false only when SetHeaderParam
        /// throws. The reference is never reassigned.
        /// </summary>
        private bool ClintRestSetHeaderParam(ref cClientREST ClientREST, Dictionary<string, object> myHeaderParam)
        {
            try
            {
                if (ClientREST != null)
                {
                    ClientREST.SetHeaderParam(myHeaderParam);
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Through ref, the caller's variable is set to null after disposal. If any step throws,
        /// false is returned and the variable may still hold the client. A null input returns true.
        /// </summary>
        private bool CleanUpClientRest(ref cClientREST ClientREST)
        {
            try
            {
                if (ClientREST != null)
                {
                    ClientREST.LoggingActivity -= MyClientREST_LoggingActivity;

                    ClientREST.Logging = cClientREST.enLogging.DisableLogging;
                    ClientREST.SetLogging();

                    ClientREST.Dispose();
                    ClientREST = null;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Every entry is tagged with the sender prefixed by "cCommissioning." and stamped with
        /// Utils.GetCurrentTime. Debug is the default level.
        /// </summary>
        public void TraceIt(string Sender, string Message, cLogger.enLoggingType LoggingType = cLogger.enLoggingType.Debug, Exception e = null)
        {
            cLogger.TraceIt(string.Format("cCommissioning.{0}", Sender), Message, LoggingType, Utils.GetCurrentTime(), e);
        }

        /// <summary>
        /// Logs in first and, on success, loads the plant's coordinates into _position for later
        /// plant creation and database entries. Returns true also when plantId is not a number or
        /// no data comes back, leaving _position unchanged.
        /// </summary>
        internal bool GetPlantInfo(string plantId)
        {
            // PREEMPTIVE LOGIN
            cLoginResult loginRes;
            // Cleared on entry so that only this call's credential failure can leave it set.
            _forcedLogout = false;

            try
            {
                // This first client carries only the project key; it is replaced after login by
                // one carrying the token headers.
                var myClientREST = new cClientREST(lcAppData.ProjectKey);

                TraceIt("GetPlantInfo", "Executing login", cLogger.enLoggingType.Info);

                loginRes = myClientREST.LoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password,
                    cAppData.Instance.CurrentPushToken).Result;

                // Preemptive login succeded
                if (loginRes.ResultCode == cLoginResult.enResultCode.Success)
                {
                    lcAppData.LoginRequired = false;
                    lcAppData.Token = loginRes.Token;

                    myClientREST = InitClientRest(lcAppData.ProjectKey, lcAppData.Token, lcAppData.CurrentCulture);

                    if (int.TryParse(plantId, out int plantKey))
                    {
                        var plantDataResult = myClientREST.GetPlantData(plantKey).Result;

                        if (plantDataResult != null)
                        {
                            // _position is replaced only when the plant data call returns a
                            // non-null result.
                            _position = new Position
                            {
                                Latitude = plantDataResult.PlantData.Lat,
                                Longitude = plantDataResult.PlantData.Lng
                            };
                        }
                    }
                }
                else
                {
                    // LOGIN NOT SUCCEDED FOR SOME REASON                    
                    // FORCED RE-LOGIN OR RECOVERY FROM ERROR
                    if (loginRes.ResultCode.Equals(cLoginResult.enResultCode.WrongEmailOrPassword) ||
                        loginRes.ResultCode.Equals(cLoginResult.enResultCode.AccountDisabled))
                    {
                        // Forzo logout
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            (lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();

                            // The alert is only queued on the main thread, so GotoLogin is sent
                            // without waiting for the user to dismiss it. Wrong credentials get
                            // the unauthorized text; a disabled account gets the password-changed
                            // text.
                            await new SyncFusionAlert(string.Empty,
                                loginRes.ResultCode.Equals(cLoginResult.enResultCode.WrongEmailOrPassword) ?
                                    Localization.AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED
                                : Localization.AppResources.PWD_CHANGED,
                                Localization.AppResources.OK).ShowAsync();
                        });

                        MessagingCenter.Send<object, enPagesType>(this,
                            CommunicationMessage.GotoLogin.ToString(), enPagesType.Login);

                        _forcedLogout = true;
                        return false;
                    }
                    else
                    {
                        TraceIt("GetPlantInfo", "Login failed! Can't retrieve plants", cLogger.enLoggingType.Error);

                        (lcCurrentPage as cPageMasterTypeContent)?.ShowError(Localization.AppResources.GETUSERPLANTS_LOGINERROR, 2000);

                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                TraceIt("GetPlantInfo", "Exception while retrieving plants!", cLogger.enLoggingType.Error, e);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Appends enabled plants to the caller's list without clearing it. It returns true after a
        /// successful login even when no plant is enabled, and uses the same login and
        /// forced-logout handling as GetPlantInfo.
        /// </summary>
        private bool GetUserPlants(ref List<cUserPlant> plants)
        {
            // PREEMPTIVE LOGIN

            cLoginResult loginRes;
            _forcedLogout = false;

            try
            {
                var myClientREST = new cClientREST(lcAppData.ProjectKey);

                TraceIt("GetUserPlants", "Executing login", cLogger.enLoggingType.Info);

                loginRes = myClientREST.LoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password,
                    cAppData.Instance.CurrentPushToken).Result;

                // Preemptive login succeded
                if (loginRes.ResultCode == cLoginResult.enResultCode.Success)
                {
                    lcAppData.LoginRequired = false;
                    lcAppData.Token = loginRes.Token;

                    myClientREST = InitClientRest(lcAppData.ProjectKey, lcAppData.Token, lcAppData.CurrentCulture);

                    var reslogin = myClientREST.GetUserPlants().Result;

                    // Only plants whose Enabled flag is exactly 1 are kept; any other value is
                    // skipped.
                    foreach (var plant in reslogin.PlantData)
                    {
                        if (plant.Enabled == 1)
                        {
                            plants.Add(plant);
                        }
                    }
                }
                else
                {
                    // LOGIN NOT SUCCEDED FOR SOME REASON

                    // FORCED RE-LOGIN OR RECOVERY FROM ERROR
                    if (loginRes.ResultCode.Equals(cLoginResult.enResultCode.WrongEmailOrPassword) ||
                        loginRes.ResultCode.Equals(cLoginResult.enResultCode.AccountDisabled)
                        )
                    {
                        // Forzo logout
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            (lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();

                            await new SyncFusionAlert(string.Empty,
                                loginRes.ResultCode.Equals(cLoginResult.enResultCode.WrongEmailOrPassword) ?
                                    Localization.AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED
                                : Localization.AppResources.PWD_CHANGED,
                                Localization.AppResources.OK).ShowAsync();
                        });

                        MessagingCenter.Send<object, enPagesType>(this,
                            CommunicationMessage.GotoLogin.ToString(), enPagesType.Login);

                        // Marks that this call forced a return to the login page, as opposed to an
                        // ordinary failure.
                        _forcedLogout = true;
                        return false;
                    }
                    else
                    {
                        TraceIt("GetUserPlants", "Login failed! Can't retrieve plants", cLogger.enLoggingType.Error);

                        (lcCurrentPage as cPageMasterTypeContent)?.ShowError(Localization.AppResources.GETUSERPLANTS_LOGINERROR);

                        return false;
                    }

                }
            }
            catch (Exception e)
            {
                TraceIt("GetUserPlants", "Exception while retrieving plants!", cLogger.enLoggingType.Error, e);
                return false;
            }

            return true;
        }
    }
}
