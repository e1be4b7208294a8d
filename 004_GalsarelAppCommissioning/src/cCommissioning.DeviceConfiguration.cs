/*
 * Drives the device-side part of commissioning a thermostat. It connects to the thermostat at its
 * soft access point, pushes the chosen Wi-Fi credentials, sends the configuration XML, renames the
 * plant or gateway over REST, saves app data and starts the connection service for the plant's
 * gateways. Each device step issues a request through lcDeviceManagerThermostat, blocks on
 * lcTimeoutObject for up to lccTimeOutAnswer, and then reads lcStatusCommissioning or
 * lcConnectionDratarelStatus, which answer handlers elsewhere in the class change before releasing
 * the handle. Page updates are posted with Device.BeginInvokeOnMainThread so the blocking waits
 * can sit on a worker. Failures are logged with TraceIt and shown as an error state on the current
 * page rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Geolocator.Abstractions;
using BrutalForceDriver;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.DeviceManager;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.XmlStoreData;


using RESTsrv.Client;

using Galsarel.App.LibPages.Localization;

namespace Galsarel.App.Commissioning
{
    public partial class cCommissioning
    {
        /// <summary>
        /// Loads confXml into thConf, overwrites the time zone, daylight-saving offset, UTC offset,
        /// geolocation and automatic-daylight fields, fills latitude and longitude from _position,
        /// and returns the regenerated XML. If anything throws, the exception message goes into
        /// errorMessage and the input XML comes back unchanged, so callers must test errorMessage
        /// to know whether the result was rebuilt. thConf is passed by ref and remains loaded after
        /// the call, so OnMyPage_ActRequest_DeviceName can set more fields on the same provider and
        /// call GetXml again.
        /// </summary>
        private string SetConfXml(string confXml, ref ThermostatConfigurationProvider thConf, ref string errorMessage)
        {
            try
            {
                thConf.LoadFromString(confXml);
                var timeZoneManager = new TimeZoneManager();
                thConf.Time_zone_identifier = Constants.LocalTimeZone;
                thConf.Daylight_saving_offset = timeZoneManager.UTC_Offset_DaylightSaving;
                thConf.Utc_offset = timeZoneManager.UTC_Offset;

                /// geolocation
                thConf.Geolocation_enable = Constants.enGeolocationState.enable_location;
                thConf.Automatic_daylight = Constants.enDaylightState.enable_automatic_daylight;
                if (_position != null)
                {
                    // ToString follows the current culture, so in a culture with a decimal comma a
                    // latitude of -3.7 prints as "-3,7"; replacing ',' with '.' stores "-3.7"
                    // either way.
                    thConf.Latitude = _position.Latitude.ToString().Replace(',', '.');
                    thConf.Longitude = _position.Longitude.ToString().Replace(',', '.');
                }
                else
                {
                    // With no known position the coordinates fall back to "0.0", while geolocation
                    // is still marked enabled above.
                    thConf.Latitude = "0.0";
                    thConf.Longitude = "0.0";
                }

                return thConf.GetXml();
            }
            catch (Exception e)
            {
                // This is the only place errorMessage is written; both callers pass it in empty.
                errorMessage = e.Message;
                return confXml;
            }
        }

        /// <summary>
        /// Returns true when location permission is missing and, in that case, schedules a
        /// platform-specific prompt on the main thread. Returns false when permission is present.
        /// On iOS only Always or WhenInUse counts as granted. On Android one granted entry in the
        /// dictionary is enough. On any other platform isToAsk stays true, so the method returns
        /// true, but the posted lambda does nothing there. The method returns before the alert
        /// appears, so true means the user is being asked, not that they have answered.
        /// </summary>
        private bool AreLocationPermissionsNeeded()
        {
            var _customApp = DependencyService.Get<ICustomApp>();
            // Starts at true, so any state that isn't recognised below is handled as permission
            // still needed.
            bool isToAsk = true;
            // IOS
            if (Device.RuntimePlatform == Device.iOS)
            {
                // WhenInUse o Always
                var locationAuth = DependencyService.Get<ICustomApp>().GetLocationPermission();
                if (locationAuth == Galsarel.App.Common.LocationAuthType.Always || locationAuth == Galsarel.App.Common.LocationAuthType.WhenInUse)
                {
                    isToAsk = false;
                }
            }
            else if (Device.RuntimePlatform == Device.Android)
            {
                //ACCESS_COARSE_LOCATION i ACCESS_FINE_LOCATION
                Dictionary<string, bool> permissions = DependencyService.Get<ICustomApp>().AreLocationPermissionsGranted();
                // A null dictionary leaves isToAsk true and is treated like no permission granted.
                if (permissions != null)
                {
                    // The loop never breaks early, and one true value is enough. For example,
                    // coarse granted and fine denied gives false, meaning no prompt.
                    foreach (KeyValuePair<string, bool> kv in permissions)
                    {
                        // Algun permiso concedido
                        if (kv.Value)
                        {
                            isToAsk = false;
                        }
                    }
                }
            }

            if (isToAsk)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // Stop spinning operation on Start commissioning page
                        (lcCurrentPage as cStartCommissioning)?.StopSpinningOperation();
                        // After stopping the start page's spinner, the alert is delayed by one
                        // second through a one-shot timer; returning false stops it from
                        // repeating. On iOS the alert only tells the user to change the setting,
                        // and nothing here requests the permission.
                        Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                        {
                            new Galsarel.App.LibPages.Commons.Controls.PopUps.SyncFusionAlert(AppResources.PHONE_PERMISSION_TITLE, AppResources.PHONE_LOCATION_PERMISSION_SETTINGS_NEW, AppResources.OK).Show(false);
                            return false;
                        });
                    }
                    else if (Device.RuntimePlatform == Device.Android)
                    {
                        string msg = AppResources.PHONE_LOCATION_PERMISSION_NEW;
                        // When this is true, the alert text points to the settings and OK opens
                        // the permission settings. Otherwise the plain message is shown and OK
                        // triggers the runtime permission request.
                        bool shouldShowRequestPermissionRationale = _customApp.ShouldShowRequestPermissionRationale(enPhonePermissionTypes.Location);
                        if (shouldShowRequestPermissionRationale)
                        {
                            msg = AppResources.PHONE_LOCATION_PERMISSION_SETTINGS_NEW;
                        }
                        new SyncFusionAlert(AppResources.PHONE_PERMISSION_TITLE, msg, AppResources.OK).Show(() =>
                        {
                            if (shouldShowRequestPermissionRationale)
                            {
                                _customApp.OpenPermissionSettings();
                            }
                            else
                            {
                                _customApp.RequestLocationPermission();
                            }
                        });
                    }
                });
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Tries up to three times to connect to the thermostat over its own access point. Success
        /// is signalled from elsewhere by setting lcConnectionDratarelStatus and releasing
        /// lcTimeoutObject. Worst case is about three answer timeouts plus the 500 ms pauses
        /// between tries.
        /// </summary>
        private void _3_TryConnectDratarelDeviceIP()
        {
            // Each attempt clears the success flag and resets the wait handle before connecting,
            // so a result or signal left from the previous attempt is not read as this one's.
            for (int i = 1; i <= 3; i++)
            {
                lcConnectionDratarelStatus = false;
                lcTimeoutObject.Reset();
                // isWiFiChange only changes the password, which then comes from
                // cAppData.Instance.Dev_Password instead of lccSoftAP_RemotePwd; host and port are
                // the same.
                if(isWiFiChange)
                {
                    lcDeviceManagerThermostat.Connect(lccSoftAP_RemoteHost, cAppData.Instance.Dev_Password, lccSoftAP_RemotePort, false);
                }
                else
                {
                    lcDeviceManagerThermostat.Connect(lccSoftAP_RemoteHost, lccSoftAP_RemotePwd, lccSoftAP_RemotePort, false);
                }
                // The return value of WaitOne is not used; the outcome is read only from
                // lcConnectionDratarelStatus.
                lcTimeoutObject.WaitOne(lccTimeOutAnswer);
                if (lcConnectionDratarelStatus)
                {
                    break;
                }
                else
                {
                    // After a failed attempt the status goes back to RetWiFiList and the
                    // connection is dropped, so the next attempt starts from a disconnected
                    // manager.
                    lcStatusCommissioning = enStatusCommissioning.RetWiFiList;
                    lcConnectionDratarelStatus = false;
                    lcDeviceManagerThermostat.Disconnect();

                    // On the third failure the error is shown only if the current page is
                    // cCommissioningConfiguring. Exceptions from the page calls are swallowed, and
                    // the loop ends.
                    if (i >= 3)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                TraceIt("MyPage_ActRequest", $"Impossible to find Device IP:{lccSoftAP_RemoteHost}");

                                var p = lcCurrentPage as cCommissioningConfiguring;
                                if (p != null)
                                {
                                    p.SetlblOpe("COMMISSIONING_NO_SERVER", string.Empty);
                                    p.SetActionInError();
                                }

                            }
                            catch {}
                        });
                        break;
                    }
                }
                // This pause only runs after the first or second failed attempt, because both
                // success and the third failure break out first.
                Task.Delay(500).Wait();
            }

            // Stop spinning operation on Configuring page
            (lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();
        }

        /// <summary>
        /// Sends the selected SSID and password and waits. Success is detected by the answer
        /// handler moving lcStatusCommissioning away from SetWiFi. If the status is still SetWiFi
        /// after the first wait, the request is sent once more with a reset handle. Both outcomes
        /// end by dropping the connection and stopping the spinner on the configuring page.
        /// </summary>
        private void _4_SetWIFIandPwd()
        {
            lcStatusCommissioning = enStatusCommissioning.SetWiFi;
            lcDeviceManagerThermostat.SetWiFiList(lcWiFiDataSelcted.SSID, lcPwdWiFiSelected);                
            lcTimeoutObject.WaitOne(lccTimeOutAnswer);
            if (lcStatusCommissioning == enStatusCommissioning.SetWiFi)
            {
                TraceIt("MyPage_ActRequest", $"Fail setting Wifi, retry..");
                lcDeviceManagerThermostat.SetWiFiList(lcWiFiDataSelcted.SSID, lcPwdWiFiSelected);
                lcTimeoutObject.Reset();
                lcTimeoutObject.WaitOne(lccTimeOutAnswer);
            }
            // A status still at SetWiFi after both waits means no accepted answer. The status
            // returns to RetWiFiList, the connection is dropped, and the configuring page shows
            // the error.
            if (lcStatusCommissioning == enStatusCommissioning.SetWiFi)
            {
                //Fail setting the WIFI
                //Back
                lcStatusCommissioning = enStatusCommissioning.RetWiFiList;
                lcConnectionDratarelStatus = false;
                lcDeviceManagerThermostat.Disconnect();

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        TraceIt("MyPage_ActRequest", $"Fail setting Wifi");

                        var p = lcCurrentPage as cCommissioningConfiguring;
                        if (p != null)
                        {
                            p.SetlblOpe("COMMISSIONING_NO_SERVER", string.Empty);
                            p.SetActionInError();
                        }
                    }
                    catch {}
                });
            }
            else
            {
                // On success the connection opened in _3_TryConnectDratarelDeviceIP is closed as
                // well, and the flag is cleared so later connection checks start from false.
                lcConnectionDratarelStatus = false;
                lcDeviceManagerThermostat.Disconnect();
            }

            // Stop spinning operation on Configuring page
            (lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();
        }
        /// <summary>
        /// Forwards to StartFindingDevice. OnActRequest_StartConfig calls it both through
        /// Device.InvokeOnMainThreadAsync and through Task.Run.
        /// </summary>
        private void FindDevice()
        {
            StartFindingDevice();
        }

        /// <summary>
        /// Replaces the application's root page instead of pushing onto Detail's stack. When the
        /// page is a cCommissioningConfiguring, its Wi-Fi settings are disabled. The result is
        /// always true.
        /// </summary>
        private async Task<bool> PrepararNavegacionLogin(Page myPage)
        {
            Application.Current.MainPage = myPage;
            (myPage as cCommissioningConfiguring)?.EnabledWiFISettings(false); 
            return true;
        }
        /// <summary>
        /// These three helpers push onto Detail's navigation stack. Being async void, they cannot
        /// be awaited, and an exception from PushAsync does not reach the caller.
        /// </summary>
        private async void PrepararNavegacionHouseName(Page myPage)
        {
            await Detail.Navigation.PushAsync(myPage);
        }
        private async void PrepararNavegacionWIFI(Page myPage)
        {
            await Detail.Navigation.PushAsync(myPage);
        }
        private async void PrepararNavegacionPopWIFI(Page myPage)
        {
            await Detail.Navigation.PushAsync(myPage);
        }    

        /// <summary>
        /// Notifies the app first. Then, if a "WiFiSSID" entry exists and the current page is
        /// cManualCarouselB, it checks that the phone is on the thermostat's network and not on
        /// roaming data, showing a two-second error and returning false otherwise. Next it makes
        /// the manual-request-data page the root page and starts device search. In every other case
        /// it returns true, including when no page is found.
        /// </summary>
        private  async Task<bool> OnActRequest_StartConfig(Dictionary<string, object> myParams)
        {                  
            OnNotifyApp(enNotifyApp.Pop_up_go_next_ok_activity, ref myParams);
            if (myParams.ContainsKey("WiFiSSID"))
            {

                string wifiSSID = (string)myParams["WiFiSSID"];
                // Quotes become spaces and are then trimmed away, so "\"ABC\"" becomes " ABC " and
                // then "ABC" before the soft AP check.
                wifiSSID = wifiSSID.Replace('"', ' ');
                wifiSSID = wifiSSID.Trim();
                cManualCarouselB nextPage = lcCurrentPage as cManualCarouselB;
                // The SSID checks only run when the carousel page is current; otherwise the flow
                // goes straight to navigation.
                if (nextPage != null)
                {
                    if (!_checkConnectivity.IsSoftAPNetwork(wifiSSID))
                    {                            
                        nextPage.ShowError(AppResources.THERMOSTAT_NET_ERROR, 2000);
                        return false;
                    }
                    // Roaming is checked only after the SSID passed, so a wrong network always
                    // shows THERMOSTAT_NET_ERROR first.
                    if (_checkConnectivity.isRoamingConnected())
                    {
                        nextPage.ShowError(AppResources.CHECK_MOBILE_DATA_NO_SOFTAP, 2000);
                        return false;
                    }
                }
            }
            Page myPage = null;
            // If GetPage fails or returns some other page type, no navigation or search happens,
            // and the method still returns true.
            if(GetPage(enPagesType.manualRequestData, ref myPage))
            {
                cManaualRequestData pageData = myPage as cManaualRequestData;

                if (pageData != null)
                {                      
                    System.Diagnostics.Debug.WriteLine("WAIT Wifi...");
                    Application.Current.MainPage = myPage;

                    // Stopping first and then showing the spinner sets its text to
                    // CONNECTING_TO_DEVICE even when a spinner was already running.
                    pageData.StopSpinningOperation();
                    pageData.ShowSpinningOperation(AppResources.CONNECTING_TO_DEVICE);
                    // When not yet connected, a background task checks the phone's current Wi-Fi
                    // every two seconds, up to 20 times (about 40 seconds), for a match with the
                    // selected SSID. On a match it runs FindDevice on the main thread. With no
                    // match the task ends with nothing shown.
                    if (!lcDeviceManagerThermostat.StatusConnection)
                    {
                        // Start auto search
                        Task.Run(() =>
                        {
                            // Days, hours, minutes, seconds: a two-second interval between checks.
                            TimeSpan timeout = new TimeSpan(0, 0, 0, 2);
                            for (int i = 0; i < 20; i++)
                            {
                                if (_customApp.GetCurrentWiFI() == lcWiFiDataSelcted.SSID)
                                {
                                    Device.InvokeOnMainThreadAsync(() => FindDevice());
                                    break;
                                }
                                Thread.Sleep(timeout);
                            }
                        });
                    }
                    else
                    {
                        // Already connected: the handle is reset so an earlier signal doesn't end
                        // the search's first wait, and the search runs on a worker.
                        lcTimeoutObject.Reset();
                        Task.Run(() => FindDevice());
                    }                       
                }
            }            
            return true;
        }

        /// <summary>
        /// Acts only when Params holds "Planta" equal to CommissioningReady and the current page is
        /// cCommissioningEnd. It sends lcConfigFind to the thermostat as a file and waits for the
        /// answer. It then renames the plant over REST with the house name. Finally, on the main
        /// thread, it disconnects, saves app data, starts connections for the plant's gateways and
        /// moves to the next page. It returns true on every path, errors included.
        /// </summary>
        private async Task<bool> OnMyPage_ActRequest(Dictionary<string, object> Params, Dictionary<string, object> myParams)
        {
            try
            {
                object lcPlantaPrem;
                if (Params.TryGetValue("Planta", out lcPlantaPrem))
                {
                    // A value that isn't an enPlantStatus makes this cast throw; the outer catch
                    // logs it and the method returns true.
                    Galsarel.App.Common.enPlantStatus plantStatus = (enPlantStatus)lcPlantaPrem;
                    if (plantStatus == enPlantStatus.CommissioningReady)
                    {

                        Page currentPage = lcCurrentPage;
                        cCommissioningEnd commissioningEndPage = currentPage as cCommissioningEnd;

                        if (commissioningEndPage != null)
                        {
                            commissioningEndPage.ShowSpinningOperation(AppResources.SENDING_CONF);
                            Dictionary<string, string> parameters = new Dictionary<string, string>();

                            lcStatusCommissioning = enStatusCommissioning.SetFirstConfiguration;                            
                            // lcConfigFind is sent as it is; unlike
                            // OnMyPage_ActRequest_DeviceName, it is not passed through SetConfXml
                            // here.
                            parameters.Add("thermostat_file_content", lcConfigFind);
                            lcDeviceManagerThermostat.SetFile(parameters);
                            lcTimeoutObject.WaitOne(lccTimeOutAnswer);

                            // Device didn't answer ok
                            if (lcStatusCommissioning == enStatusCommissioning.SetFirstConfiguration)
                            {
                                // The status was not changed by an OK answer. It is reset to
                                // Unknown, the device is dropped, and the page shows
                                // COMMISSIONING_NO_SERVER with code (0001).
                                lcStatusCommissioning = enStatusCommissioning.Unknown;
                                lcConnectionDratarelStatus = false;
                                lcDeviceManagerThermostat.Disconnect();

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        commissioningEndPage.StopSpinningOperation();
                                        TraceIt("MyPage_ActRequest", $"Fail sending configuration");
                                        commissioningEndPage.SetlblOpe("COMMISSIONING_NO_SERVER", " (0001)", false);
                                        commissioningEndPage.SetActionInError();
                                    }
                                    catch(Exception ex)
                                    {
                                        TraceIt("MyPage_ActRequest", $"{ex.Message}", cLogger.enLoggingType.Error);
                                    }
                                });
                                return true;
                            }

                            // Change plant name ( I don't need to send timezone.)
                            commissioningEndPage.ShowSpinningOperation(AppResources.SENDING_CONF_PORTAL);
                            cClientREST client = null;
                            try
                            {
                                client = InitClientRest("CRO", lcAppData.Token, lcAppData.CurrentCulture);
                                // .Result blocks until the rename finishes. Any failure, including
                                // one wrapped by .Result, is only logged, and commissioning still
                                // goes on to the final step.
                                var resultPlantName = client.ChangePlantName(lcPlantID, lcAppData.House_Name).Result;
                            }
                            catch (Exception e)
                            {
                                TraceIt("ChangePlantName", e.Message, cLogger.enLoggingType.Error, e);
                            }
                            finally
                            { 
                                // Runs even when InitClientRest threw, in which case the client
                                // passed by ref is still null.
                                CleanUpClientRest(ref client);
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    commissioningEndPage.StopSpinningOperation();
                                    lcConnectionDratarelStatus = false;
                                    lcDeviceManagerThermostat.Disconnect();
                                    
                                    // Find returns null when the plant ID or gateway ID is not in
                                    // the lists. A missing plant makes planta.Gateways throw, and
                                    // the catch below logs it, which skips saving, starting the
                                    // connection and navigation.
                                    PlantGWsInfo planta = lcAppData.PlantGatewaysInfo.Find(plant => plant.ID == lcPlantID);
                                    GWsInfo gwInfo = planta.Gateways.Find(gateway => gateway.ID == lcGatewayId);

                                    cAppData.SaveAppData(lcAppData);

                                    // Runs after the app data is saved, so the connection service
                                    // starts from the stored state.
                                    _connectionService.StartConnection(planta.Gateways, false);

                                    OnNotifyApp(enNotifyApp.KO_go_next_page, ref myParams);
                                }
                                catch (Exception e)
                                {
                                    TraceIt("MyPage_ActRequest", $"{e.Message}", cLogger.enLoggingType.Error);
                                }
                            });
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                TraceIt("async Task<bool> MyPage_ActRequest", $"{e.Message}");
            }
            return true;
        }


        /// <summary>
        /// Under the same guard as OnMyPage_ActRequest, it logs in again with the stored
        /// credentials to refresh the token, then renames the gateway to Params["DeviceName"]. It
        /// reconnects to the thermostat at lcIP up to three times and rebuilds the configuration
        /// with SetConfXml, the current plant id and the new friendly name. It sends that
        /// configuration and, on an OK answer, finishes as OnMyPage_ActRequest does. REST failures
        /// and exceptions in the inner block return false. Device failures are shown on the page
        /// and still return true.
        /// </summary>
        private async Task<bool> OnMyPage_ActRequest_DeviceName(Dictionary<string, object> Params, Dictionary<string, object> myParams)
        {
            try
            {

                object lcPlantaPrem;
                if (Params.TryGetValue("Planta", out lcPlantaPrem))
                {
                    enPlantStatus plantStatus = (enPlantStatus)lcPlantaPrem;
                    if (plantStatus == enPlantStatus.CommissioningReady)
                    {

                        Page currentPage = lcCurrentPage;
                        cCommissioningEnd commissioningEndPage = currentPage as cCommissioningEnd;

                        if (commissioningEndPage != null)
                        {
                            commissioningEndPage.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);

                            // Change the gateway name            
                            try
                            {
                                cClientREST client = InitClientRest(cAppData.Instance.ProjectKey, cAppData.Instance.Token, cAppData.Instance.CurrentCulture);
                                // The ServiceUnavailable default is replaced at once by the result
                                // of LoginUser.
                                cLoginResult loginResult = new cLoginResult { ResultCode = cLoginResult.enResultCode.ServiceUnavailable };
                                loginResult = client.LoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, cAppData.Instance.CurrentPushToken).Result;
                                if (!loginResult.ResultCode.Equals(cLoginResult.enResultCode.Ok))
                                {
                                    TraceIt("MyPage_ActRequest", $"Fail sending rest for update the gateway name");
                                    commissioningEndPage.StopSpinningOperation();
                                    commissioningEndPage.SetActionInError();
                                    return false;
                                }
                                // The new token is stored in the shared cAppData.Instance, so
                                // client2 built next sends it with the rename.
                                cAppData.Instance.Token = loginResult.Token;

                                cClientREST client2 = InitClientRest(cAppData.Instance.ProjectKey, cAppData.Instance.Token, cAppData.Instance.CurrentCulture);
                                // Params must contain "DeviceName"; otherwise the
                                // KeyNotFoundException is caught below and shown as an error.
                                var updateResult = await client2.ModifyGatewayName(new cGatewayNameUpd() { Description = (string)Params["DeviceName"] }, cAppData.Instance.PlantID.ToString(), cAppData.Instance.GatewayID.ToString());
                                if (!updateResult.Equals(cClientREST.enUpdateDataUserResult.Ok))
                                {
                                    TraceIt("MyPage_ActRequest", $"Fail sending rest for update the gateway name");
                                    commissioningEndPage.StopSpinningOperation();
                                    commissioningEndPage.SetActionInError();
                                    return false;
                                }

                                commissioningEndPage.ShowSpinningOperation(AppResources.CONNECTING_TO_DEVICE);


                                for (int i = 1; i <= 3; i++)
                                {
                                    lcConnectionDratarelStatus = false;
                                    // CommFinish is set before connecting, while
                                    // lcConnectionDratarelStatus alone decides whether the attempt
                                    // succeeded.
                                    lcStatusCommissioning = enStatusCommissioning.CommFinish;
                                    lcTimeoutObject.Reset();
                                    lcDeviceManagerThermostat.Connect(lcIP, lcSEC_TOCKEN, lccSoftAP_RemotePort, false);
                                    lcTimeoutObject.WaitOne(lccTimeOutAnswer);

                                    if (!lcConnectionDratarelStatus)
                                    {
                                        lcStatusCommissioning = enStatusCommissioning.Unknown;
                                        lcConnectionDratarelStatus = false;
                                        lcDeviceManagerThermostat.Disconnect();

                                        // After three failed connections the page shows
                                        // COMMISSIONING_NO_SERVER with code (2).
                                        if (i >= 3)
                                        {
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                commissioningEndPage.StopSpinningOperation();
                                                TraceIt("MyPage_ActRequest", $"Fail connecting with the thermostat: {lcIP}", cLogger.enLoggingType.Error);
                                                commissioningEndPage.SetlblOpe(AppResources.COMMISSIONING_NO_SERVER, " (2)", false);
                                                commissioningEndPage.SetActionInError();
                                            });
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        // Moves the counter past 3, so the loop finishes after
                                        // this pass.
                                        i = 3 + 1;
                                        Dictionary<string, string> parameters = new Dictionary<string, string>();

                                        lcStatusCommissioning = enStatusCommissioning.SetFirstConfiguration;
                                        
                                        // A new provider is built for the current user, plant and
                                        // gateway; SetConfXml loads lcConfigFind into it and
                                        // applies time zone and location.
                                        var thConf = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, lcAppData.PlantID, lcAppData.GatewayID);
                                        var errorMessage = string.Empty;
                                        // errorMessage is checked only after the plant id and
                                        // friendly name are applied and lcConfigFind is
                                        // regenerated. On error nothing is sent and code (3) is
                                        // shown.
                                        lcConfigFind = SetConfXml(lcConfigFind, ref thConf, ref errorMessage);
                                        // The plant id written to the thermostat comes from
                                        // Thermostat.Constants.current_plant_id, not from
                                        // lcAppData.PlantID.
                                        thConf.Plant_id = Galsarel.App.Common.Thermostat.Constants.current_plant_id;
                                        thConf.Friendly_name = (string)Params["DeviceName"];
                                        lcConfigFind = thConf.GetXml();

                                        if (!string.IsNullOrEmpty(errorMessage))
                                        {
                                            lcStatusCommissioning = enStatusCommissioning.Unknown;
                                            lcConnectionDratarelStatus = false;
                                            lcDeviceManagerThermostat.Disconnect();

                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                try
                                                {
                                                    commissioningEndPage.StopSpinningOperation();
                                                    TraceIt("MyPage_ActRequest", $"Fail sending configuration");
                                                    commissioningEndPage.SetlblOpe(AppResources.COMMISSIONING_NO_SERVER, " (3)", false);
                                                    commissioningEndPage.SetActionInError();
                                                }
                                                catch(Exception ex)
                                                {
                                                    TraceIt("MyPage_ActRequest", $"fail sending configuration : " + ex.Message);
                                                }
                                            });
                                            break;
                                        }

                                        commissioningEndPage.ShowSpinningOperation(AppResources.SENDING_CONF);
                                        lcStatusCommissioning = enStatusCommissioning.SetFirstConfiguration;
                                        // Uses the same "thermostat_file_content" key that
                                        // OnMyPage_ActRequest sends.
                                        parameters.Add("thermostat_file_content", lcConfigFind);
                                        lcDeviceManagerThermostat.SetFile(parameters);
                                        lcTimeoutObject.Reset();
                                        lcTimeoutObject.WaitOne(lccTimeOutAnswer);

                                        // Device didn't answer ok
                                        if (lcStatusCommissioning == enStatusCommissioning.SetFirstConfiguration)
                                        {
                                            // No OK answer to the file, so the connection is
                                            // dropped and code (4) is shown.
                                            lcStatusCommissioning = enStatusCommissioning.Unknown;
                                            lcConnectionDratarelStatus = false;
                                            lcDeviceManagerThermostat.Disconnect();

                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                commissioningEndPage.StopSpinningOperation();
                                                TraceIt("MyPage_ActRequest", $"Fail sending configuration");
                                                commissioningEndPage.SetlblOpe(AppResources.COMMISSIONING_NO_SERVER, " (4)", false);
                                                commissioningEndPage.SetActionInError();
                                            });
                                            break;
                                        }

                                        // The success path matches OnMyPage_ActRequest:
                                        // disconnect, save app data, start the plant's gateway
                                        // connections and go to the next page.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            try
                                            {
                                                commissioningEndPage.StopSpinningOperation();
                                                lcConnectionDratarelStatus = false;
                                                lcDeviceManagerThermostat.Disconnect();

                                                PlantGWsInfo planta = lcAppData.PlantGatewaysInfo.Find(plant => plant.ID == lcPlantID);
                                                GWsInfo gwInfo = planta.Gateways.Find(gateway => gateway.ID == lcGatewayId);

                                                cAppData.SaveAppData(lcAppData);

                                                _connectionService.StartConnection(planta.Gateways, false);

                                                OnNotifyApp(enNotifyApp.KO_go_next_page, ref myParams);
                                            }
                                            catch (Exception e)
                                            {
                                                TraceIt("MyPage_ActRequest", $"{e.Message}");
                                            }
                                        });
                                        break;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                // Any exception from the login, the rename or the device loop ends
                                // here. The spinner stops, the page shows an error, and the method
                                // returns false.
                                TraceIt("MyPage_ActRequest", $"{e.Message}");
                                commissioningEndPage.StopSpinningOperation();
                                commissioningEndPage.SetActionInError();
                                return false;
                            }
                        }
                    }
                }
                return true;
            }
            catch (Exception e)
            {
                // Reached for failures outside the inner block, such as the "Planta" cast; it is
                // logged and the method returns true.
                TraceIt("async Task<bool> MyPage_ActRequest", $"{e.Message}");
            }
            return true;
        }

        /// <summary>
        /// Ignores result and Params, and tells the start page, if it is current, to run
        /// commissioning with null parameters.
        /// </summary>
        private async void MyPage_ResultFunction(enPageFunctionResult result, Dictionary<string, object> Params)
        {
            (lcCurrentPage as cStartCommissioning)?.SetFunctionResult(enPageFunctionResult.ExecuteCommissioning, null);
        }
    }
}
