/*
 * Fetches the signed-in user's plants, gateways and geolocalized devices from the REST service and
 * rebuilds the local plant list from them. Runtime values the server does not return, such as
 * gateway IP address, last readings and push ids, are carried over from the previous list by
 * matching ids. The method also registers or re-checks this phone as a geolocalized device for
 * each plant, stores the list in _lcAppData, notifies pages through MessagingCenter and passes the
 * selected plant's gateways to the connection service. GetPlantsDevicesGeoloc merges devices from
 * all plants into cAppData.Instance.DeviceData. SendContractVersion passes the contract version to
 * the create-user page and signals _contractResetEvent when it finishes.
 */
using Galsarel.App.Common;
using Galsarel.App.Common.Helpers;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Enums;
using Newtonsoft.Json;
using RESTsrv.Client;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galsarel.App.UserManager
{
    public partial class cUserManager
    {
        /// <summary>
        /// Most failures are caught: they set LoginRequired and ask the app to save its data. The
        /// early returns after a rejected login or missing plant data skip the final cAppData save
        /// at the end of the method. retrieveInBackground only controls whether a change in plant
        /// data sends the GUI to root or refreshes the plant pages.
        /// </summary>
        public async Task GetAllPlantsInfos(bool retrieveInBackground, bool getInvitations = false)
        {
            // Resolved on the first call and kept in the field for later calls.
            _retryBlock ??= DependencyService.Get<IRetryBlock>();

            // Snapshot of the old list, taken before the new list is assigned to PlantGatewaysInfo
            // further down. It is used to copy per-plant and per-gateway values and to decide
            // whether the plant data changed.
            var previousPlants = _lcAppData.PlantGatewaysInfo;

            try
            {
                // With no token, a login with the stored credentials is attempted first. Expired
                // or unauthorized clears both stored passwords and forces a new login. Any other
                // result falls through, and the token is checked again before the fetch.
                if (String.IsNullOrEmpty(_lcAppData.Token))
                {
                    TraceIt("GetAllPlantsInfos", "Token is empty, trying to login");
                    // The false argument is passed unchanged to TryLogin.
                    var result = await TryLogin(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, false);
                    if (result.Equals(cLoginResult.enResultCode._432_Expired) ||
                        result.Equals(cLoginResult.enResultCode._401_Unauthorized))
                    {
                        cAppDataLogin.Instance.Password = string.Empty;
                        cAppDataLogin.Instance.LastValidPassword = string.Empty;
                        cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                        _lcAppData.LoginRequired = true;
                        return;
                    }
                }

                // Invitations are handled before the plant fetch starts.
                if (getInvitations)
                    await RetrieveAndPresentInvitations();

                // Created after the possible login so the client carries the token that login
                // produced.
                var myClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);

                if (!String.IsNullOrEmpty(_lcAppData.Token))
                {
                    // Up to three attempts through the retry block.
                    cGetPlantsGatewaysResult mJsonResult =
                        await _retryBlock.TryMultipleTimesAsync(3,
                            () => myClientRest.GetUserPlantsGateways(), null, 200);

                    var plantGatewaysList = new List<PlantGWsInfo>();

                    // A null result or null plant data gets one re-login and one more fetch. If
                    // the login is rejected, the stored passwords are cleared and the method
                    // returns at once.
                    if (mJsonResult == null || mJsonResult.PlantsGatewaysData == null)
                    {
                        TraceIt("GetAllPlantsInfos", "Plants data for user is null, try re login", cLogger.enLoggingType.Error);
                        //try re-login
                        var result = await TryLogin(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, false);
                        if (result.Equals(cLoginResult.enResultCode._432_Expired) ||
                            result.Equals(cLoginResult.enResultCode._401_Unauthorized))
                        {
                            cAppDataLogin.Instance.Password = string.Empty;
                            cAppDataLogin.Instance.LastValidPassword = string.Empty;
                            cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                            return;
                        }
                        // Rebuilt so the second fetch uses the token from the re-login.
                        myClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                        mJsonResult = await _retryBlock.TryMultipleTimesAsync(3,
                            () => myClientRest.GetUserPlantsGateways(), null, 200);
                        plantGatewaysList = new List<PlantGWsInfo>();
                    }
                    // If the data is still null after the retry, the else branch below flags a
                    // required login and returns.
                    if (mJsonResult?.PlantsGatewaysData != null)
                    {
                        // Only plants whose Enabled value converts to true are kept. A value
                        // Convert.ToBoolean cannot convert throws, and the outer catch then aborts
                        // the whole refresh.
                        cGetPlantsGateways[] gatewaysList = mJsonResult.PlantsGatewaysData.Where(plant => Convert.ToBoolean(plant.Enabled)).ToArray();
                        foreach (var plant in gatewaysList)
                        {
                            TraceIt("GetAllPlantsInfos", $"Found plant ID: {plant.PlantId}");

                            // Only the first PlantInfo entry is used. Lat and Lng are parsed with
                            // the invariant culture, so "45.5" reads the same on a device whose
                            // locale uses a decimal comma. Threshold is parsed with the current
                            // culture. An empty PlantInfo, or a value that does not parse, ends up
                            // in the outer catch.
                            var plantInfo = plant.PlantInfo.FirstOrDefault();
                            var plantInfoLocal = new PlantGWsInfo(plant.PlantId, plant.PlantName,
                                plantInfo.Address, plantInfo.City, plantInfo.CAP, plantInfo.Country,
                                double.Parse(plantInfo.Lat, CultureInfo.InvariantCulture),
                                double.Parse(plantInfo.Lng, CultureInfo.InvariantCulture), plant.Enabled,
                                int.Parse(plantInfo.Threshold), plantInfo.GeolocEnable,0);

                            // Notification listener is bound to pushNotifyId; 
                            // This has to be preserved across account retrivals from the server.
                            var plantInfoLocalExisting = previousPlants?.Find(p => p.PlantId.Equals(plantInfoLocal.PlantId));
                            // PushNotifyId and LastDistance come only from the local copy, matched
                            // by PlantId.
                            if (plantInfoLocalExisting != null)
                            {
                                plantInfoLocal.PushNotifyId = plantInfoLocalExisting.PushNotifyId;
                                plantInfoLocal.LastDistance = plantInfoLocalExisting.LastDistance;
                            }

                            //now the GWs info for the plant     
                            cGatewayInfos[] gatewayInfos = plantInfo.gatewayList;
                            // With no gateway list, the plant gets no gateways from the server.
                            if (gatewayInfos != null)
                            {
                                foreach (var gW in gatewayInfos)
                                {
                                    TraceIt("GetAllPlantsInfos", $"Found GW ID: { gW.GatewayID }");
                                    // Missing gateway details leave MAC address, password and name
                                    // null. GatewayID must be numeric, or int.Parse throws into
                                    // the outer catch. Token always starts empty.
                                    var gwInfoNew = gW.GatewayInfo.FirstOrDefault();

                                    var gwInfo = new GWsInfo()
                                    {
                                        ID = int.Parse(gW.GatewayID),
                                        PlantID = plant.PlantId,
                                        MACAddress = gwInfoNew?.MacAddress,
                                        PwOPEN = gwInfoNew?.PswOpen,
                                        Token = "",
                                        Name = gwInfoNew?.Description
                                    };

                                    // The previous gateway is looked up by plant ID and then by
                                    // gateway ID. Its connection and last-state values are copied
                                    // because the server does not send them. A failed lookup is
                                    // only logged, so the gateway is still added.
                                    try
                                    {
                                        var previousPlant = previousPlants?.Find(p => p.ID == gwInfo.PlantID);
                                        var previousGW = previousPlant?.Gateways?.Find(gw => gw.ID == gwInfo?.ID);
                                        if (previousGW != null)
                                        {
                                            gwInfo.IPAddress = previousGW.IPAddress;
                                            gwInfo.UTCOffset = previousGW.UTCOffset;
                                            gwInfo.LastAmbTemp = previousGW.LastAmbTemp;
                                            gwInfo.LastAmbHum = previousGW.LastAmbHum;
                                            gwInfo.LastMode = previousGW.LastMode;
                                            gwInfo.Status = previousGW.Status;
                                            gwInfo.Program_number = previousGW.Program_number;
                                            gwInfo.FwVer = previousGW.FwVer;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        TraceIt("GetAllPlantsInfos", $"Can't find GW with ID: {gwInfo.ID} in the saved appData", e: ex);
                                    }

                                    plantInfoLocal.Gateways.Add(gwInfo);
                                }
                            }
                            //also sort GWs
                            plantInfoLocal.Gateways.Sort((gw1, gw2) => gw1.ID.CompareTo(gw2.ID));

                            //now the Geolocalized devices
                            var resultDevice = await _retryBlock.TryMultipleTimesAsync(3,
                                 () => myClientRest.GetDevicesGeolocalizedData(plant.PlantId), null, 200);
                            // Becomes true when the server already lists a device named
                            // NotManagedFields.DeviceName for this plant. That choice decides
                            // between registering and re-checking below.
                            var deviceAdded = false;
                            // A null result or a non-OK code skips the server devices and leaves
                            // deviceAdded false, so this phone is registered below.
                            if (resultDevice is
                            { ResultCode: cGetDevicesGeolcalizedDataResult.enResultCode._200_OK })
                            {
                                foreach (cGetDevices device in resultDevice.DevicesData)
                                {
                                    try
                                    {
                                        // A device without a description shows its name instead.
                                        if (device.DeviceDescription == null)
                                        {
                                            device.DeviceDescription = device.DeviceName;
                                        }

                                        TraceIt("GetAllPlantsInfos", $"Found DEVICE DESCRIPTION: {device.DeviceDescription}");
                                        var devInfo = new DEVsInfo()
                                        {
                                            DeviceName = device.DeviceName,
                                            DeviceDescription = device.DeviceDescription,
                                            RegistrationId = device.RegistrationId,
                                            Enable = device.Enable,
                                            InOut = device.InOut,
                                            Provider = device.Provider,
                                            UserName = device.UserName
                                        };

                                        // This phone's entry. Its local registration id is
                                        // replaced with the current push token when the two
                                        // differ.
                                        if (device.DeviceName == NotManagedFields.DeviceName)
                                        {
                                            deviceAdded = true;
                                            if (device.RegistrationId != cAppData.Instance.CurrentPushToken)
                                            {
                                                devInfo.RegistrationId = cAppData.Instance.CurrentPushToken;
                                            }
                                        }

                                        // An exception for one device is only logged, and the
                                        // remaining devices are still processed.
                                        plantInfoLocal.Devices.Add(devInfo);
                                    }
                                    catch (Exception ex)
                                    {
                                        TraceIt("GetAllPlantsInfos", $"Exception while retrieving devices data for user! Message: {ex.Message}",
                                            cLogger.enLoggingType.Error, ex);
                                    }

                                }
                            }

                            //add geolocalized device (only if there is no device with the same regId)
                            if (!deviceAdded)
                            {
                                // Device.OnPlatform returns APN on iOS and FCM on Android.
                                var geoDevProvider = Device.OnPlatform(cClientREST.enProvider.APN, cClientREST.enProvider.FCM, cClientREST.enProvider.FCM);

                                // Without a push token the phone cannot be registered, and the
                                // plant is stored without a device entry for it.
                                if (cAppData.Instance.CurrentPushToken == null)
                                {
                                    TraceIt("GetAllPlantsInfos",
                                        "Can't add the device to the geolocalization devices list because the pushToken is null!",
                                        cLogger.enLoggingType.Error);
                                }
                                else if (await SaveUserGeolocalizedRest(plant.PlantId,
                                    NotManagedFields.DeviceName, NotManagedFields.DeviceDescri,
                                    cAppData.Instance.CurrentPushToken,
                                    false, false, 0))
                                {
                                    // Added locally only after the server accepts the
                                    // registration. Enable and InOut are "0", matching the false,
                                    // false and 0 sent.
                                    plantInfoLocal.Devices.Add(new DEVsInfo()
                                    {
                                        DeviceName = NotManagedFields.DeviceName,
                                        DeviceDescription = NotManagedFields.DeviceDescri,
                                        RegistrationId = cAppData.Instance.CurrentPushToken,
                                        Enable = "0",
                                        InOut = "0",
                                        Provider = geoDevProvider.ToString()
                                    });
                                }
                                else
                                {
                                    TraceIt("GetAllPlantsInfos",
                                        "Can't add the device to the geolocalization devices list!",
                                        cLogger.enLoggingType.Error);
                                }
                            }
                            else //if the device registered with SaveUserGeolocalizedRest, check the current device data on the server
                            {
                                // Always found here, because deviceAdded is set only after an
                                // entry with this name was built and added.
                                DEVsInfo localDev = plantInfoLocal.Devices.Find(dev => dev.DeviceName == NotManagedFields.DeviceName);
                                // InOut must be a number: "1" gives true and "0" gives false. Any
                                // other text throws into the outer catch. Enable is parsed the
                                // same way below.
                                bool devInOut = Convert.ToBoolean(int.Parse(localDev.InOut));
                                // check on the server the current dev data via SaveUserGeolocalizedRest
                                if (!await SaveUserGeolocalizedRest(plant.PlantId, NotManagedFields.DeviceName, localDev.DeviceDescription,
                                    cAppData.Instance.CurrentPushToken,
                                    devInOut, true, int.Parse(localDev.Enable)))
                                {
                                    // if we can't update on the server the dev data reset the dev regId
                                    localDev.RegistrationId = "0";
                                }
                                else
                                {
                                    TraceIt("GetAllPlantsInfos", "Current dev regId updated correctly!");
                                }
                                localDev = null;
                            }
                            plantGatewaysList.Add(plantInfoLocal);
                            plantInfoLocal = null;
                        }
                    }
                    else
                    {
                        // Both login flags are set and app data is saved through the notification.
                        // The return skips the rest, including the final save below.
                        TraceIt("GetAllPlantsInfos", "Plants data for user is null", cLogger.enLoggingType.Error);

                        _lcAppData.LoginRequired = true;
                        _lcAppData.LoginNotBkRequired = true;
                        Dictionary<string, object> jsonPars = null;
                        OnNotifyApp(enNotifyApp.SaveAppData, ref jsonPars);
                        return;
                    }

                    // Plants are kept in ascending ID order, like the gateways.
                    plantGatewaysList.Sort((x, y) => x.ID.CompareTo(y.ID));
                    // The settings file is deleted before the save notification and before the new
                    // list is assigned.
                    var settingsPath = DependencyService.Get<ISaveAndLoad>().GetSettingsPath();
                    DependencyService.Get<ISaveAndLoad>().DeleteSettings(settingsPath);
                    var jsonPars1 = new Dictionary<string, object>();
                    OnNotifyApp(enNotifyApp.SaveAppData, ref jsonPars1);
                    // The flag is true while the list is assigned and the page push is queued. The
                    // push itself runs later on the main thread, so it can run after the flag is
                    // cleared.
                    Common.Thermostat.Constants.RetrievingPlants = true;
                    _lcAppData.PlantGatewaysInfo = plantGatewaysList;
                    Device.BeginInvokeOnMainThread(() => MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.PushPage.ToString(),
                        enPagesType.Plants));
                    Common.Thermostat.Constants.RetrievingPlants = false;
                    TraceIt("GetAllPlantsInfos", $"Retrieved plants data for the user.");

                    // True only when at least one enabled plant was retrieved.
                    Common.Thermostat.Constants.RetrievedPlants = false;
                    if (plantGatewaysList?.Count > 0)
                    {
                        Common.Thermostat.Constants.RetrievedPlants = true;
                    }

                    _lcAppData.LoginRequired = false;
                    _lcAppData.LoginNotBkRequired = false;
                    // The non-short-circuit & still evaluates IsEqualPlantGws every time. The GUI
                    // is changed only for a background retrieval with a token and changed data. An
                    // empty list clears gateway and plant data and goes to root; otherwise the
                    // plant pages are told to refresh.
                    if (!IsEqualPlantGws(previousPlants, plantGatewaysList) & retrieveInBackground
                        && !string.IsNullOrEmpty(cAppData.Instance.Token))
                    {
                        TraceIt("cUserManagerGetAllPlantsInfos", "Plant Data changed,GUI will need to be reloaded");
                        //Go back to main screen if necessary
                        // restart to the main screen
                        if (plantGatewaysList.Count == 0)
                        {
                            _lcAppData.CleanGatewayAndPlantData();
                            Dictionary<string, object> jsonParsp = null;
                            OnNotifyApp(enNotifyApp.GoRoot, ref jsonParsp);
                        }
                        else
                        {
                            MessagingCenter.Send(string.Empty, CommunicationMessage.RefreshPlants.ToString());
                        }
                    }
                    //retry SetPhoneDisabledForGeoloc in case of previous failed attempts   
                    if (cAppData.Instance.SetPhoneDisabledForGeoloc && SetPhoneDisabledForGeoloc())
                        cAppData.Instance.SetPhoneDisabledForGeoloc = false;

                    cAppData.SaveAppData(cAppData.Instance);

                    // Null when the selected plant is no longer in the new list. That null is
                    // still passed on to UpdateGateways.
                    var currentPlantGws = _lcAppData.PlantGatewaysInfo?.FirstOrDefault(plant => plant.ID == cAppData.Instance.PlantID)?.Gateways;
                    _connectionService.UpdateGateways(currentPlantGws, false);

                    plantGatewaysList = null;
                }
                else
                {
                    // Reached when the login attempt at the top left the token empty.
                    TraceIt("GetAllPlantsInfos", $"Exception while retrieving plants data for user! Token is empty",
                        cLogger.enLoggingType.Error);
                    _lcAppData.LoginRequired = true;
                    Dictionary<string, object> jsonPars = null;
                    OnNotifyApp(enNotifyApp.SaveAppData, ref jsonPars);
                }
                myClientRest = null;
            }
            catch (Exception ex)
            {
                // Any exception from the steps above ends here. It forces a login and asks the app
                // to save its data.
                TraceIt("GetAllPlantsInfos", $"Exception while retrieving plants data for user! Message: {ex.Message}",
                    cLogger.enLoggingType.Error, ex);
                _lcAppData.LoginRequired = true;
                Dictionary<string, object> jsonPars = null;
                OnNotifyApp(enNotifyApp.SaveAppData, ref jsonPars);
            }
            // Runs after both normal completion and the catch, but not after the early returns.
            cAppData.SaveAppData(cAppData.Instance);
        }

        /// <summary>
        /// Merges geolocalized devices from every plant of the user into
        /// cAppData.Instance.DeviceData. A server device is skipped when its name or its
        /// registration id matches any stored entry, including entries added earlier in the same
        /// loop. Matching entries are never updated. The method returns the server's result code.
        /// </summary>
        private async Task<cGetPlantsDevicesGeolcalizedDataResult.enResultCode> GetPlantsDevicesGeoloc()
        {
            //geolocalized devices are taken for every GW of the plant,we need one unique list composed by all devices
            cClientREST LclientREST = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
            var resultDevice = await _retryBlock.TryMultipleTimesAsync(3,
                () => LclientREST.GetPlantsDevicesGeolocalizedData(), null, 200);

            if (resultDevice.ResultCode == cGetPlantsDevicesGeolcalizedDataResult.enResultCode._200_OK)
            {
                foreach (cGetDevices device in resultDevice.DevicesData)
                {
                    //add different devices
                    bool add = true;
                    // The scan runs over the whole list even after a match. Only the final flag
                    // value matters.
                    foreach (DEVsInfo dev in cAppData.Instance.DeviceData)
                    {
                        if (device.DeviceName == dev.DeviceName ||
                            device.RegistrationId == dev.RegistrationId)
                        {
                            add = false;
                        }
                    }
                    if (add)
                    {
                        cAppData.Instance.DeviceData.Add(new DEVsInfo()
                        {
                            DeviceName = device.DeviceName,
                            DeviceDescription = device.DeviceDescription,
                            RegistrationId = device.RegistrationId,
                            Enable = device.Enable,
                            InOut = device.InOut,
                            Provider = device.Provider,
                            UserName = device.UserName
                        });
                    }
                }
            }
            CleanUpClientRest(ref LclientREST);

            return resultDevice.ResultCode;
        }

        /// <summary>
        /// Gets the contract version from the server. When lastContract is true, the version is
        /// also stored in _lastContractV. Only a current page of type cCreateUserStep2 receives the
        /// version, and it gets 0 when the call does not return OK. An exception is logged and
        /// leaves the page unchanged. The finally block cleans up the client and sets
        /// _contractResetEvent whatever the outcome, so code waiting on that event is released.
        /// </summary>
        private async Task SendContractVersion(bool lastContract)
        {
            cClientREST pClientREST = null;
            try
            {
                pClientREST = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                cGetContractVersionResult result = await pClientREST.GetContractVersion();
                cCreateUserStep2 mypage = _lcCurrentPage as cCreateUserStep2;
                if (result?.ResultCode == cGetContractVersionResult.enResultCode._200_OK)
                {
                    if (lastContract)
                        _lastContractV = result.ContractVerion;
                    mypage?.SetContractVersion(result.ContractVerion);
                }
                else
                {
                    mypage?.SetContractVersion(0);
                }
            }
            catch (Exception ex)
            {
                TraceIt("cUserManager.MyPage_ActRequest", "Exception raised!", cLogger.enLoggingType.Error, ex);
            }
            finally
            {
                CleanUpClientRest(ref pClientREST);
                _contractResetEvent?.Set();
            }
        }
    }
}
