/*
 * Handles every request the commissioning pages raise, in one async method that switches first on
 * the page type and then on the request type. Branches answer the current page through its
 * SetFunctionResult, and the closing requests of the pages report to the app with
 * PostprocessDeviceAdded through OnNotifyApp. Device work goes through lcDeviceManagerThermostat:
 * Connect is called, the thread waits on lcTimeoutObject, and the lcConnectionDratarelStatus flag
 * read after the wait decides the outcome; the manual and manual-IP paths reset both before their
 * attempt. Selections such as the Wi-Fi network and password, the plant id, the location settings
 * and the GPS position are kept in fields of the class and carry over from one request to the
 * next. Long work runs on started tasks that are not awaited, and page updates from those tasks
 * are posted to the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Syncfusion.XForms.PopupLayout;
using Galsarel.App.LibPages.Localization;
using System.Threading;
using RESTsrv.Client;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Galsarel.App.DeviceManager;
using Localization = Galsarel.App.LibPages.Localization;
using cOperationResult = RESTsrv.Client.cLoginResult;

namespace Galsarel.App.Commissioning
{
    public partial class cCommissioning
    {
        #region + MyPage_ActRequest
        /// <summary>
        /// Single entry point for every request raised by the commissioning pages, dispatched first
        /// on the page type and then on the request type. A combination with no matching case does
        /// nothing. Because this is async void, any exception is caught by the outer try and
        /// reported through NotifyApp; it is not returned to the caller.
        /// </summary>
        public async void MyPage_ActRequest(enPagesType PagesType, enPageRequestType RequestType, Dictionary<string, object> Params)
        {
            // This try covers the synchronous code and the awaits of this method only. Work handed
            // to Task.Run, Task.Factory.StartNew, ContinueWith or BeginInvokeOnMainThread runs
            // after this method has moved on, so an exception thrown there is held by its task or
            // raised on the main thread and never reaches the catch at the end.
            try
            {
                // One dictionary per call. In the Connection case the local function captures it,
                // so it lives on after this call has returned and is cleared and refilled there
                // before it is handed to the page.
                Dictionary<string, object> myParams;

                #region + Extracting from parameters
                // Starts empty on every call. Each branch that raises PostprocessDeviceAdded
                // passes this dictionary, so the app receives only the keys a branch copies into
                // it, not the caller's Params.
                myParams = new Dictionary<string, object>();
                #endregion

                #region ###+ Switch PagesType and RequestType
                // Outer dispatch on the page type. A page type with no case below leaves the
                // switch at once: no page result, no trace and no notification to the app.
                switch (PagesType)
                {
                    // The start page checks that the phone can take part in commissioning before
                    // the wizard moves on: GPS and location permission first where the platform
                    // needs them, then data connectivity, then a Wi-Fi connection, then the band
                    // of that Wi-Fi.
                    case enPagesType.cStartCommissioning:
                        {
                            // Any request from the start page clears the change-Wi-Fi mode. A
                            // later cVersionPick request can set it again through
                            // "DeviceWifiChange".
                            isWiFiChange = false;
                            // Only NewPage is handled for the start page. Any other request type
                            // from it does nothing beyond clearing isWiFiChange above.
                            switch (RequestType)
                            {
                                case enPageRequestType.NewPage:
                                    {
                                        // The cast yields null when the current page is not the
                                        // start page, and then the whole request is skipped,
                                        // including the spinner stop, so the page that raised it
                                        // is left as it was.
                                        var myPage = lcCurrentPage as cStartCommissioning;
                                        if (myPage != null)
                                        {
                                            // Any plant chosen earlier is forgotten here, so
                                            // lcSelectedPlantId reads empty until a later
                                            // RetrieveCoordinates request with a plant id stores
                                            // one again.
                                            this._selectedPlantId = string.Empty;
                                            // On Android API 27 and above, GPS must be on and
                                            // location permission granted before Wi-Fi state is
                                            // checked. Each failed check stops the spinner and
                                            // ends the request.
                                            if ((Device.RuntimePlatform == Device.Android && OSVersionHelper.AndroidOSVersion >= 27))
                                            {
                                                if (!_checkConnectivity.isGpsEnabled())
                                                {
                                                    // With GPS off, the spinner stops and the
                                                    // GPS-disabled message is shown; the permission and
                                                    // connectivity checks are not reached.
                                                    myPage.StopSpinningOperation();
                                                    myPage.ShowError(Localization.AppResources.GPS_DISABLED);
                                                }
                                                else if (AreLocationPermissionsNeeded())
                                                {
                                                    // When permissions are still needed, only the
                                                    // spinner is stopped and nothing is shown or
                                                    // navigated here.
                                                    myPage.StopSpinningOperation();
                                                }
                                                else
                                                {
                                                    // The spinner stops only after the connectivity
                                                    // check has finished, whatever its result.
                                                    var checkConnectivityResult = await CheckConnectivity();
                                                    myPage.StopSpinningOperation();
                                                    // A false result shows the no-connection message at
                                                    // the end of this block. Only a true result goes on
                                                    // to the Wi-Fi and band checks.
                                                    if (checkConnectivityResult)
                                                    {
                                                        // A connection found by CheckConnectivity is not
                                                        // enough on its own: without a Wi-Fi connection the
                                                        // Wi-Fi-unavailable message is shown and the flow
                                                        // stays on this page.
                                                        if (_checkConnectivity.isWifiConnected())
                                                        {
                                                            // Only a 2.4 GHz Wi-Fi network lets the flow go on.
                                                            // Any other band shows the 5 GHz warning and keeps
                                                            // the user on this page.
                                                            if (_checkConnectivity.Is24GHzNetwork())
                                                            {
                                                                // Navigation is posted to the main thread because
                                                                // execution may resume off the UI thread after the
                                                                // await.
                                                                Device.BeginInvokeOnMainThread(() =>
                                                                {
                                                                    // The one successful outcome of NewPage on the start
                                                                    // page: the wizard moves to its next page only after
                                                                    // connectivity, Wi-Fi and 2.4 GHz have all passed.
                                                                    myPage.NavigateForward();
                                                                });
                                                            }
                                                            else
                                                            {
                                                                myPage.ShowError(Localization.AppResources.WARNING_5GHZ);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            myPage.ShowError(Localization.AppResources.LOGIN_KO_WifiConnectionUnavailable);
                                                        }
                                                    }
                                                    else
                                                        myPage.ShowError(Localization.AppResources.LOGIN_KO_ConnectionUnavailable_no3g);
                                                }
                                            }
                                            else if (Device.RuntimePlatform != Device.iOS || !AreLocationPermissionsNeeded())
                                            {
                                                // Reached on platforms other than Android, and on
                                                // Android below API 27. On iOS it runs only when no
                                                // location permission is needed; an iOS device that
                                                // still needs permission falls through with no
                                                // action.
                                                var checkConnectivityResult = await CheckConnectivity();
                                                myPage.StopSpinningOperation();
                                                // Same checks, messages and order as the Android
                                                // branch above: connectivity first, then the Wi-Fi
                                                // connection, then the band.
                                                if (checkConnectivityResult)
                                                {
                                                    if (_checkConnectivity.isWifiConnected())
                                                    {
                                                        if (_checkConnectivity.Is24GHzNetwork())
                                                        {
                                                            Device.BeginInvokeOnMainThread(() =>
                                                            {
                                                                myPage.NavigateForward();
                                                            });
                                                        }
                                                        else
                                                        {
                                                            myPage.ShowError(Localization.AppResources.WARNING_5GHZ);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        myPage.ShowError(Localization.AppResources.LOGIN_KO_WifiConnectionUnavailable);
                                                    }
                                                }
                                                else
                                                    myPage.ShowError(Localization.AppResources.LOGIN_KO_ConnectionUnavailable_no3g);
                                            }
                                        }
                                        break;
                                    }
                            }
                            break;
                        }
                    // The mode page turns the user's choice of manual or WPS setup into a page
                    // result. When the current page is not a cSelectMode, or the request is
                    // neither FromManual nor FromWPS, nothing happens.
                    case enPagesType.cSelectMode:
                        {
                            var myPage = lcCurrentPage as cSelectMode;

                            if (myPage != null)
                            {
                                switch (RequestType)
                                {
                                    case enPageRequestType.FromManual:
                                        {
                                            myPage.SetFunctionResult(enPageFunctionResult.To_Manual);
                                            break;
                                        }
                                    case enPageRequestType.FromWPS:
                                        {
                                            myPage.SetFunctionResult(enPageFunctionResult.To_WPS);
                                            break;
                                        }
                                }
                            }

                            break;
                        }
                    // For the first WPS carousel only NewPage is handled. It answers PushSetup at
                    // once, without touching the device manager or any stored state.
                    case enPagesType.cWPSCarousel:
                        {
                            switch (RequestType)
                            {
                                case enPageRequestType.NewPage:
                                    {

                                        var myPage = lcCurrentPage as cWPSCarousel;
                                        if (myPage != null)
                                            myPage.SetFunctionResult(enPageFunctionResult.PushSetup);
                                        break;
                                    }
                            }
                            break;
                        }
                    // The second WPS carousel hands abort and Imsenable straight back to the page
                    // as results; no connection, discovery or app state changes here.
                    case enPagesType.cWPSCarouselB:
                        {
                            switch (RequestType)
                            {
                                // An abort from this page only returns AbortApp to the page. It
                                // does not disconnect, stop discovery or notify the app as the
                                // EndApp cases do.
                                case enPageRequestType.AbortCommissioning:
                                    {

                                        var myPage = lcCurrentPage as cWPSCarouselB;
                                        if (myPage != null)
                                            myPage.SetFunctionResult(enPageFunctionResult.AbortApp);
                                        break;
                                    }
                                case enPageRequestType.Imsenable:
                                    {
                                        var myPage = lcCurrentPage as cWPSCarouselB;
                                        if (myPage != null)
                                            myPage.SetFunctionResult(enPageFunctionResult.Imsenable);
                                        break;
                                    }
                            }
                            break;
                        }

                    // Both version-pick page types share this case, but NewPage below starts the
                    // device search only when the current page is a cVersionPick.
                    case enPagesType.cVersionPick:
                    case enPagesType.cVersionPickB:
                        {
                            // A null Params is accepted here; isWiFiChange then keeps the value it
                            // had, which after any start-page request is false.
                            if (Params != null)
                            {
                                if (Params.ContainsKey("DeviceWifiChange"))
                                {
                                    // The flag changes only when the value is a bool. A missing or
                                    // non-bool value leaves isWiFiChange as it was.
                                    object z = Params["DeviceWifiChange"];
                                    if (z is bool)
                                    {
                                        bool x = (bool)z;
                                        isWiFiChange = x;
                                    }
                                }
                            }

                            // The flag above is read before this switch, so even a request other
                            // than NewPage from these pages can change isWiFiChange.
                            switch (RequestType)
                            {
                                case enPageRequestType.NewPage:
                                    {

                                        var carouselPage = lcCurrentPage as cVersionPick;
                                        if (carouselPage != null)
                                        {
                                            // Awaited so the spinner is on screen before the
                                            // search starts. executeSearching then runs on a
                                            // separate task and is not awaited, so this handler
                                            // returns while the search is still going on.
                                            await carouselPage.ShowSpinningOperationAsync(Localization.AppResources.SEARCHING_THERMOSTAT + "\n" + Localization.AppResources.OPERATION_WAIT);

#pragma warning disable CS4014 // Since this call is not awaited, execution of the current method continues before the call is completed
                                            // The caller's Params goes to
                                            // MyPage_AutoSoftAPRequested as it is,
                                            // DeviceWifiChange included. An exception inside the
                                            // started task is held by that task, so it never
                                            // reaches the catch of this method.
                                            Task.Factory.StartNew(() => MyPage_AutoSoftAPRequested(carouselPage, Params));
#pragma warning restore CS4014 // Since this call is not awaited, execution of the current method continues before the call is completed
                                        }
                                        else {
                                            // Fallback for when the current page is not a
                                            // cVersionPick. The search is not started; a
                                            // cManualCarousel page is told there was a connection
                                            // exception.
                                            if (lcCurrentPage is cManualCarousel)
                                                (lcCurrentPage as cManualCarousel)?.SetFunctionResult(enPageFunctionResult.ConnectionException);
                                        }
                                        break;
                                    }

                            }
                            break;
                        }
                    // The manual carousel drills down to Wi-Fi selection, runs the location
                    // permission check, or ends the session and reports to the app.
                    case enPagesType.cManualCarousel:
                        {
                            switch (RequestType)
                            {
                                // Drill-down returns Push_SelectionWifi to the page and changes
                                // nothing else; a page of another type gets nothing.
                                case enPageRequestType.drillDown:
                                    {
                                        var myPage = lcCurrentPage as cManualCarousel;
                                        if (myPage != null)
                                            myPage.SetFunctionResult(enPageFunctionResult.Push_SelectionWifi);
                                        break;
                                    }
                                case enPageRequestType.ShowScreenPlant:
                                    {
                                        // The location permission check is posted to the main
                                        // thread rather than run inline.
                                        Device.BeginInvokeOnMainThread(new Action(CheckedPermissionLocationAsync));
                                        // CheckedPermissionLocationAsync calls
                                        // AreLocationPermissionsNeeded and drops its result, so
                                        // this request does not show or navigate anything by
                                        // itself.
                                        break;
                                    }
                                case enPageRequestType.EndApp:
                                    {
                                        // EndCommissioning decides only which trace is written and
                                        // whether the key is forwarded. PostprocessDeviceAdded is
                                        // raised in both cases.
                                        if ((Params != null) && Params.ContainsKey("EndCommissioning"))
                                        {
                                            // The value is copied as it is, whatever its type;
                                            // only the presence of the key is tested here.
                                            myParams.Add("EndCommissioning", Params["EndCommissioning"]);
                                            TraceIt("MyPage_ActRequest", string.Format("Commissioning OK, sending first configuration"), cLogger.enLoggingType.Info);
                                        }
                                        else
                                        {
                                            TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Info);
                                        }
                                        // This case leaves the device connection and any discovery
                                        // as they are before the app is notified.
                                        OnNotifyApp(enNotifyApp.PostprocessDeviceAdded, ref myParams);
                                        break;
                                    }
                            }
                            break;
                        }
                    // The end page of the version-pick path always closes the connection and
                    // reports to the app, whatever it carries.
                    case enPagesType.cVersionPickEnd:
                        {
                            switch (RequestType)
                            {
                                case enPageRequestType.EndApp:
                                    {
                                        // The status flag is cleared before disconnecting, so
                                        // later code does not see a connection from this session
                                        // as live. Here Params must not be null, because
                                        // ContainsKey is called without a null check.
                                        lcConnectionDratarelStatus = false;
                                        // Disconnect is called without a null check, so the device
                                        // manager must already exist when this page ends.
                                        lcDeviceManagerThermostat.Disconnect();

                                        if (Params.ContainsKey("EndCommissioning"))
                                        {
                                            myParams.Add("EndCommissioning", Params["EndCommissioning"]);
                                        }

                                        // The failed trace is written every time here, whether or
                                        // not EndCommissioning is present.
                                        TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Info);
                                        OnNotifyApp(enNotifyApp.PostprocessDeviceAdded, ref myParams);
                                        break;
                                    }
                            }
                            break;
                        }
                    // The manual Wi-Fi list fills its list, ends the session, or connects to the
                    // device to read the networks it can see.
                    case enPagesType.cManualWiFiList:
                        {
                            switch (RequestType)
                            {
                                // This forwards the caller's Params unchanged, not myParams, so
                                // the page receives whatever list the request itself carried.
                                case enPageRequestType.PopulateWifiList:
                                    {
                                        var myPage = lcCurrentPage as cManualWiFiList;
                                        if (myPage != null)
                                            myPage.SetFunctionResult(enPageFunctionResult.PopulateWifiDevices, Params);
                                        break;
                                    }
                                case enPageRequestType.EndApp:
                                    {
                                        // Params must not be null here, since ContainsKey is
                                        // called on it directly; a null reaches the outer catch
                                        // and is reported as ExceptionRaised.
                                        if (Params.ContainsKey("EndCommissioning"))
                                        {
                                            myParams.Add("EndCommissioning", Params["EndCommissioning"]);
                                        }

                                        TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Info);
                                        OnNotifyApp(enNotifyApp.PostprocessDeviceAdded, ref myParams);
                                        break;
                                    }
                                case enPageRequestType.Connection:
                                    {
                                        // When another page is current nothing happens, and the
                                        // local function below is never run.
                                        var manualWifiListPage = lcCurrentPage as cManualWiFiList;
                                        if (manualWifiListPage != null)
                                        {
                                            // The spinner appears before the connection status is
                                            // checked, so it shows even when the manager already
                                            // reports a connection and no new attempt starts.
                                            manualWifiListPage.ShowSpinningOperation(Localization.AppResources.CONNECTING_TO_DEVICE);
                                            // An attempt starts only when the manager is not
                                            // already connected. It runs on the thread pool
                                            // because it blocks while waiting for the device.
                                            if (!lcDeviceManagerThermostat.StatusConnection)
                                                Task.Run(() => { deviceAsync(); });
                                        }

                                        break;

                                        #region + Nested Functions

                                        // Local async void function. Any exception thrown after
                                        // its first await is not caught by the outer try of
                                        // MyPage_ActRequest.
                                        async void deviceAsync()
                                        {
                                            isWiFiChange = false;

                                            // Device setup runs before Connect. isWiFiChange is
                                            // cleared first, so later discovery in this session
                                            // uses the soft-AP password and not the stored device
                                            // password.
                                            await lcDeviceManagerThermostat.DeviceSetupAsync(Constants.DEVICE_SETUP_GUID);

                                            // The flag is cleared and the event reset before
                                            // Connect, so a signal or success left over from an
                                            // earlier attempt cannot satisfy this wait.
                                            lcConnectionDratarelStatus = false;
                                            lcTimeoutObject.Reset();
                                            // lcIP must already hold the device address at this
                                            // point; ConnectToServer is one member that stores it.
                                            // The soft-AP password and port are used here whatever
                                            // mode was set before.
                                            lcDeviceManagerThermostat.Connect(lcIP, lccSoftAP_RemotePwd, lccSoftAP_RemotePort);
                                            // The wait ends on the timeout or when lcTimeoutObject
                                            // is signalled. Only lcConnectionDratarelStatus decides
                                            // whether the connection counts as successful.
                                            lcTimeoutObject.WaitOne(lccSoftAP_RemoteTimeout);
                                            if (!lcConnectionDratarelStatus)
                                            {
                                                lcConnectionDratarelStatus = false;
                                                lcDeviceManagerThermostat.Disconnect();
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    manualWifiListPage.StopSpinningOperation();
                                                    manualWifiListPage.ShowError(Localization.AppResources.FAILED_DEVICE_CONNECTION);
                                                    return;
                                                });
                                            }
                                            else
                                            {
                                                // The configuration is read first, and the service
                                                // code is then taken from FCodeDst; the two
                                                // service-code fields and servcode all get that same
                                                // value.
                                                lcDeviceManagerThermostat.GetConfiguration();
                                                lcServiceCodeAutoIP = lcDeviceManagerThermostat.FCodeDst;
                                                lcServiceCodeAutoSoftAP = lcDeviceManagerThermostat.FCodeDst;

                                                string servcode = lcDeviceManagerThermostat.FCodeDst;

                                                // A device reporting this service code is rejected.
                                                // The connection is dropped and the user sees the
                                                // wrong-service-code error.
                                                if (servcode == Constants.XCLOUD_NA_SERVICE_CODE)
                                                {
                                                    lcConnectionDratarelStatus = false;
                                                    lcDeviceManagerThermostat.Disconnect();
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        manualWifiListPage.StopSpinningOperation();
                                                        manualWifiListPage.ShowError(Localization.AppResources.WRONG_SERVICE_CODE_CONNECTION);
                                                    });

                                                    return;
                                                }


                                                // The outer myParams is reused by this closure, so
                                                // it is cleared first. The list key is added even
                                                // when the list is null; the checks below decide
                                                // what the page receives.
                                                myParams.Clear();
                                                myParams.Add("DeviceWifiList", lcDeviceManagerThermostat.ListWiFiAvailable);

                                                if (lcDeviceManagerThermostat.ListWiFiAvailable != null)
                                                {
                                                    if (lcDeviceManagerThermostat.ListWiFiAvailable.Count > 0)
                                                    {
                                                        // Device identity is read only when at least one
                                                        // network was found. Both the empty-list and the
                                                        // null-list cases disconnect instead.
                                                        lcDeviceManagerThermostat.GetMACAddress();

                                                        // The list reaches the page under the DeviceWifiList
                                                        // key as part of the PopulateWifiDevices result, and
                                                        // the spinner stops in the same main-thread call.
                                                        Device.BeginInvokeOnMainThread(() =>
                                                        {
                                                            manualWifiListPage.StopSpinningOperation();
                                                            manualWifiListPage.SetFunctionResult(enPageFunctionResult.PopulateWifiDevices, myParams);


                                                        });
                                                    }
                                                    else
                                                    {
                                                        // An empty list drops the connection just as a
                                                        // failed connect does, and the message here is a
                                                        // fixed text rather than a resource string.
                                                        lcConnectionDratarelStatus = false;
                                                        lcDeviceManagerThermostat.Disconnect();
                                                        Device.BeginInvokeOnMainThread(() =>
                                                        {
                                                            manualWifiListPage.ShowError("No Wifi Detected");
                                                            manualWifiListPage.StopSpinningOperation();
                                                        });
                                                    }
                                                }
                                                else
                                                {
                                                    lcConnectionDratarelStatus = false;
                                                    lcDeviceManagerThermostat.Disconnect();
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        manualWifiListPage.StopSpinningOperation();
                                                        manualWifiListPage.ShowError(Localization.AppResources.WIFI_NOT_AVAILABLE);
                                                    });
                                                }
                                            }



                                        }
                                        #endregion

                                    }
                            }
                            break;

                        }
                    // The password page stores the chosen network and password in fields the later
                    // steps read, and can end the session.
                    case enPagesType.cManualWiFiPwd:
                        {
                            switch (RequestType)
                            {
                                case enPageRequestType.Selection:
                                    {
                                        // Each value replaces the stored one only when present and
                                        // of the right type. Otherwise the selection or password
                                        // from an earlier request stays.
                                        if (Params.ContainsKey("WiFiSelected"))
                                        {
                                            cWiFiData tmpWifiData = Params["WiFiSelected"] as cWiFiData;
                                            if (tmpWifiData != null)
                                            {
                                                this.lcWiFiDataSelcted = tmpWifiData;
                                            }

                                        }

                                        if (Params.ContainsKey("WiFiPwd"))
                                        {
                                            string lccPwdWiFiConnection = Params["WiFiPwd"] as string;
                                            if (lccPwdWiFiConnection != null)
                                            {
                                                this.lcPwdWiFiSelected = lccPwdWiFiConnection;
                                            }

                                        }

                                        // The SSID is taken from whatever selection is stored,
                                        // which may be one from an earlier request. There must be
                                        // a selection by this point, or this line throws and the
                                        // outer catch reports it.
                                        this.lcSSIDSelected = this.lcWiFiDataSelcted.SSID;

                                        // The page gets PopulateGlobalVar with no parameters; the
                                        // selection reaches later steps only through
                                        // lcWiFiDataSelcted, lcPwdWiFiSelected and lcSSIDSelected.
                                        var myPage = lcCurrentPage as cManualWiFiPwd;
                                        if (myPage != null)
                                            myPage.SetFunctionResult(enPageFunctionResult.PopulateGlobalVar);
                                        break;
                                    }
                                case enPageRequestType.EndApp:
                                    {
                                        // Params must be non-null here as well, because
                                        // ContainsKey is called without a null check.
                                        if (Params.ContainsKey("EndCommissioning"))
                                        {
                                            myParams.Add("EndCommissioning", Params["EndCommissioning"]);
                                        }

                                        TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Info);
                                        OnNotifyApp(enNotifyApp.PostprocessDeviceAdded, ref myParams);
                                        break;
                                    }
                            }
                            break;
                        }
                    // CommissioningAssistant requests land here too, but drill-down acts only when
                    // the current page is a cCommissioningConfiguring.
                    case enPagesType.CommissioningAssistant:
                    case enPagesType.cCommissioningConfiguring:
                        {
                            switch (RequestType)
                            {
                                case enPageRequestType.drillDown:
                                    {
                                        var myPage = lcCurrentPage as cCommissioningConfiguring;
                                        if (myPage != null)
                                            myPage.SetFunctionResult(enPageFunctionResult.Push_SelectionWifi);
                                        break;
                                    }
                                case enPageRequestType.EndApp:
                                    {
                                        // Both the connection and discovery are stopped, and
                                        // lcAbort is set, before the app is notified, so work
                                        // still running can see the abort.
                                        lcDeviceManagerThermostat.Disconnect();
                                        lcDeviceManagerThermostat.StopDiscovery();

                                        lcAbort = true;

                                        // Here the failed trace is written only when
                                        // EndCommissioning is present, while cVersionPickEnd
                                        // writes it every time.
                                        if (Params.ContainsKey("EndCommissioning"))
                                        {
                                            TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Info);
                                            myParams.Add("EndCommissioning", Params["EndCommissioning"]);
                                        }


                                        OnNotifyApp(enNotifyApp.PostprocessDeviceAdded, ref myParams);
                                        break;
                                    }
                                case enPageRequestType.FinaliseDeviceConfig:
                                    {
                                        // Any discovery still running is stopped before a new one
                                        // starts. WPS finds the device by UDN prefix. Manual setup
                                        // finds it by upper-case MAC, using the stored device
                                        // password in change-Wi-Fi mode and the soft-AP password
                                        // otherwise.
                                        lcDeviceManagerThermostat.StopDiscovery();

                                        // lcMAC2Find must be non-null in the manual path, since
                                        // ToUpper is called on it. A MAC stored as
                                        // "a4:cf:12:00:00:01" is searched for as
                                        // "A4:CF:12:00:00:01".
                                        if (lcIsCommissioningWPS)
                                            lcDeviceManagerThermostat.StartDiscoverybyPrefixUDN(PrefixUDNDevice);
                                        else

                                            lcDeviceManagerThermostat.StartDiscoverybyMAC(lcMAC2Find.ToUpper(), isWiFiChange ? cAppData.Instance.Dev_Password : lccSoftAP_RemotePwd);
                                        break;
                                    }
                            }
                            break;
                        }

                    // The WPS configuring page restarts discovery, hands back the chosen device,
                    // or aborts the session.
                    case enPagesType.cCommissioningConfiguringWPS:
                        {
                            switch (RequestType)
                            {
                                case enPageRequestType.RunCommissiong:
                                    {
                                        // Progress notifications are switched back on before
                                        // discovery restarts. Discovery follows the same
                                        // WPS-or-MAC rule as FinaliseDeviceConfig.
                                        this.skipProgressNotifications = false;
                                        lcDeviceManagerThermostat.StopDiscovery();
                                        if (lcIsCommissioningWPS)
                                            lcDeviceManagerThermostat.StartDiscoverybyPrefixUDN(PrefixUDNDevice);
                                        else
                                            lcDeviceManagerThermostat.StartDiscoverybyMAC(lcMAC2Find.ToUpper(), isWiFiChange ? cAppData.Instance.Dev_Password : lccSoftAP_RemotePwd);
                                        break;
                                    }
                                case enPageRequestType.RetrieveUPNPDevicesFound:
                                    {
                                        // Without DeviceWPSSelected the page still gets
                                        // CommissioningCompleted, with an empty myParams.
                                        if (Params.ContainsKey("DeviceWPSSelected"))
                                        {
                                            // This is a direct cast, so a value of another type
                                            // throws and is reported by the outer catch. The local
                                            // named Device hides Xamarin.Forms.Device inside this
                                            // block.
                                            cUPNPDevice Device = (cUPNPDevice)Params["DeviceWPSSelected"];
                                            // MAC and IP go out under DeviceWPSMAC and
                                            // DeviceWPSIP, the same keys the manual-IP path below
                                            // uses, so both paths hand the page their device under
                                            // the same names.
                                            myParams.Add("DeviceWPSMAC", Device.MAC);
                                            myParams.Add("DeviceWPSIP", Device.IP);
                                        }

                                        var myPage = lcCurrentPage as cCommissioningConfiguringWPS;
                                        if (myPage != null)
                                            myPage.SetFunctionResult(enPageFunctionResult.CommissioningCompleted, myParams);
                                        break;
                                    }
                                case enPageRequestType.EndApp:
                                    {
                                        // Same abort order as the configuring page: disconnect,
                                        // stop discovery, set lcAbort, then notify. This case,
                                        // unlike that one, tests Params for null first.
                                        lcDeviceManagerThermostat.Disconnect();
                                        lcDeviceManagerThermostat.StopDiscovery();

                                        lcAbort = true;

                                        if ((Params != null) && Params.ContainsKey("EndCommissioning"))
                                        {
                                            TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Info);
                                            myParams.Add("EndCommissioning", Params["EndCommissioning"]);
                                        }

                                        OnNotifyApp(enNotifyApp.PostprocessDeviceAdded, ref myParams);
                                        break;
                                    }
                            }
                            break;
                        }
                    // The end page saves the new device into the app data, renames its gateway in
                    // the cloud, starts device setup, and reports the new device to the app.
                    case enPagesType.cCommissioningEnd:
                        {
                            switch (RequestType)
                            {
                                case enPageRequestType.EndApp:
                                    {
                                        // Three outcomes: no EndCommissioning key notifies the app
                                        // with an empty myParams; a bool saves the device and
                                        // notifies with its details; any other value writes only
                                        // the failed trace and sends nothing.
                                        if (Params.ContainsKey("EndCommissioning"))
                                        {
                                            object o = Params["EndCommissioning"];
                                            if (o is bool)
                                            {
                                                // Any bool value, true or false, takes the path
                                                // below. Only a non-bool value goes to the failed
                                                // trace.
                                                bool mumble = (bool)o;                                                
                                                
                                                // The identifiers are logged before any of them is
                                                // saved into the app data.
                                                TraceIt("MyPage_ActRequest", String.Format("Commissioning SUCCESS New Device PlantID:{0} GatewayId:{1} MAC:{2} IP:{3}",
                                                                                             this.lcPlantID, this.lcGatewayId, this.lcMAC2Find, 
                                                                                             this.lcIP), cLogger.enLoggingType.Info);                                                
                                                
                                                // The automatic log request after commissioning is
                                                // sent only in Store compile mode.
                                                if (Constants.enCompileModeType == Constants.enCompileMode.Store)
                                                {
                                                    ((lcCurrentPage as cCommissioningEnd) as Galsarel.App.Common.cPageMasterTypeContent)?.OnActRequest(enPagesType.cCommissioningEnd, enPageRequestType.AutoLog,
                                                    new Dictionary<string, object> { { "StringMessage", "AutoLog after commissioning, autoSoftAp result: " + this.newAutosoftApCheck.ToString() } });
                                                }
                                                
                                                // App data is written before the notification
                                                // parameters are built, so the device name added
                                                // below is the value just stored. Dev_Name is null
                                                // when "DeviceName" is missing or is not a string; a
                                                // missing key throws instead.
                                                lcAppData.PlantID = this.lcPlantID;
                                                
                                                // Global copy of the plant id as a string, for code
                                                // that reads Constants.
                                                Constants.current_plant_id = this.lcPlantID.ToString();
                                                // These writes carry the values collected during
                                                // commissioning into lcAppData, in the order the
                                                // notification below reads them back.
                                                lcAppData.GatewayID = this.lcGatewayId;
                                                lcAppData.Dev_MAC = this.lcMAC2Find;
                                                lcAppData.Dev_IP = this.lcIP;
                                                // The device password saved is the security token,
                                                // the same value Dev_ToBeApplyPassword reads.
                                                lcAppData.Dev_Password = this.lcSEC_TOCKEN;
                                                lcAppData.Dev_Name = Params["DeviceName"] as string;
                                                // The new gateway was saved as "Thermostat" (.4): it takes the name given.
                                                lcAppData.PlantGatewaysInfo.SelectMany(p => p.Gateways).Where(g => g.ID == this.lcGatewayId).ToList().ForEach(g => g.Name = lcAppData.Dev_Name);

                                                // The keys below hand the new device to the app.
                                                // EndCommissioning is always sent as true from here,
                                                // whichever bool the page passed.
                                                myParams.Add("CommissioningNewDev_PlantID", this.lcPlantID);
                                                myParams.Add("CommissioningNewDev_GatewayId", this.lcGatewayId);
                                                myParams.Add("CommissioningNewDev_MAC", this.lcMAC2Find);
                                                myParams.Add("CommissioningNewDev_IP", this.lcIP);
                                                myParams.Add("CommissioningNewDev_SEC_TOCKEN", this.lcSEC_TOCKEN);
                                                myParams.Add("CommissioningNewDev_PushNotifId", this.lcPushNotifId);
                                                myParams.Add("DeviceName", lcAppData.Dev_Name);
                                                myParams.Add("EndCommissioning", true);
                                                // The rename is awaited inside the outer try, so if
                                                // it throws, GatewayId, device setup and the final
                                                // notification are all skipped and the outer catch
                                                // reports ExceptionRaised instead.
                                                await InitClientRest(lcAppData.ProjectKey, lcAppData.Token, lcAppData.CurrentCulture).ModifyGatewayName(new cGatewayNameUpd { Description = lcAppData.Dev_Name }, this.lcPlantID.ToString(), this.lcGatewayId.ToString());

                                                if (Params.ContainsKey("GatewayId"))
                                                {
                                                    // The value is unboxed, so it must be a boxed int
                                                    // exactly; a long or a string throws.
                                                    var gatewayId = (int)Params["GatewayId"];
                                                    myParams.Add("GatewayId", gatewayId);
                                                }

                                                // When not connected, the app first connects to the
                                                // stored IP with the stored password and waits up to
                                                // the soft-AP timeout. Device setup then runs
                                                // whether or not that connection came up.
                                                if (!lcDeviceManagerThermostat.StatusConnection)
                                                {
                                                    // Started and not awaited: the connection attempt
                                                    // and device setup go on in the background while the
                                                    // notification below is raised.
                                                    Task.Factory.StartNew(async () =>
                                                    {
                                                        TraceIt("MyPage_SavePersistanceData", "ConnectionDratarel Attempt", cLogger.enLoggingType.Debug);
                                                        TraceIt("MyPage_ActRequest", "Connect()", cLogger.enLoggingType.Debug);

                                                        lcDeviceManagerThermostat.Connect(lcAppData.Dev_IP, lcAppData.Dev_Password, lccSoftAP_RemotePort, false);
                                                        lcTimeoutObject.WaitOne(lccSoftAP_RemoteTimeout);

                                                        // The CA consumer project runs device setup without
                                                        // the GUID; every other project passes
                                                        // DEVICE_SETUP_GUID.
                                                        if (Constants.BaseProjectID == Constants.EVVITO_CONSUMER_CA_ID)
                                                            await lcDeviceManagerThermostat.DeviceSetupAsync();
                                                        else
                                                            await lcDeviceManagerThermostat.DeviceSetupAsync(Constants.DEVICE_SETUP_GUID);

                                                    });
                                                }

                                                else
                                                {
                                                    // Already connected: only device setup runs, on the
                                                    // thread pool, with the same project rule as the
                                                    // branch above.
                                                    Task.Run(new Action(async () =>
                                                    {
                                                        if (Constants.BaseProjectID == Constants.EVVITO_CONSUMER_CA_ID)
                                                            await lcDeviceManagerThermostat.DeviceSetupAsync();
                                                        else
                                                            await lcDeviceManagerThermostat.DeviceSetupAsync(Constants.DEVICE_SETUP_GUID);

                                                    }));
                                                }

                                                // Raised right after the background work starts, so
                                                // the app can receive the new device before the
                                                // connection or device setup has finished.
                                                OnNotifyApp(enNotifyApp.PostprocessDeviceAdded, ref myParams);
                                           }
                                            else
                                            {
                                                TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Info);
                                            }

                                        }
                                        else
                                            OnNotifyApp(enNotifyApp.PostprocessDeviceAdded, ref myParams);
                                        break;
                                    }
                                case enPageRequestType.LogRequest:
                                    {
                                        // A new id is made for each log request. It is added to
                                        // the caller's own dictionary, and Add throws if
                                        // "DeviceLogGuid" is already there.
                                        var guid = Guid.NewGuid().ToString();

                                        Params.Add("DeviceLogGuid", guid);
                                        // The caller's own dictionary, now holding the new log id,
                                        // is what the app receives with
                                        // RequestDeviceTransferProcess.
                                        OnNotifyApp(enNotifyApp.RequestDeviceTransferProcess,
                                                                  ref Params);
                                        break;
                                    }
                            }
                            break;
                        }
                    // The manual-IP page connects once to the device it names to read its MAC, or
                    // ends the session.
                    case enPagesType.cManualIP:
                        {
                            switch (RequestType)
                            {
                                case enPageRequestType.ManualIPConnect:
                                    {
                                        // Without a selected device, or with a value that is not a
                                        // cUPNPDevice, no connection is tried and the page gets
                                        // CommissioningCompleted with an empty myParams.
                                        if (Params.ContainsKey("DeviceWPSSelected"))
                                        {
                                            var upnpDevice = Params["DeviceWPSSelected"] as cUPNPDevice;
                                            if (upnpDevice != null)
                                            {
                                                // The IP is forwarded even if the connection below
                                                // fails, but on failure the page never receives
                                                // myParams.
                                                myParams.Add("DeviceWPSIP", upnpDevice.IP);
                                                lcConnectionDratarelStatus = false;
                                                // As in the manual path, the flag and event are
                                                // reset before Connect. The wait here is a fixed
                                                // 5000 ms on the calling thread.
                                                lcTimeoutObject.Reset();
                                                // Uses the stored device password in change-Wi-Fi
                                                // mode and the soft-AP password otherwise, the same
                                                // choice the discovery calls make.
                                                lcDeviceManagerThermostat.Connect(upnpDevice.IP, isWiFiChange ? cAppData.Instance.Dev_Password : lccSoftAP_RemotePwd, lccSoftAP_RemotePort, true);
                                                // Nothing has been awaited in this case, so this
                                                // wait holds the thread that raised the request for
                                                // up to 5000 ms.
                                                lcTimeoutObject.WaitOne(5000);
                                                if (!lcConnectionDratarelStatus)
                                                {
                                                    lcConnectionDratarelStatus = false;
                                                    lcDeviceManagerThermostat.Disconnect();
                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        (lcCurrentPage as cManualIP)?.ShowError(Localization.AppResources.FAILED_DEVICE_CONNECTION);
                                                    });
                                                    // Leaves the case without SetFunctionResult, so on
                                                    // failure the page shows only the error.
                                                    break;
                                                }

                                                // The connection is opened only to read the device
                                                // MAC, and is closed again at once.
                                                myParams.Add("DeviceWPSMAC", lcDeviceManagerThermostat.MACSrc);
                                                lcConnectionDratarelStatus = false;
                                                lcDeviceManagerThermostat.Disconnect();
                                            }
                                        }

                                        // Reached with both IP and MAC after a good connection, or
                                        // with nothing when no device was selected.
                                        var myPage = lcCurrentPage as cManualIP;
                                        if (myPage != null)
                                            myPage.SetFunctionResult(enPageFunctionResult.CommissioningCompleted, myParams);
                                        break;
                                    }
                                case enPageRequestType.EndApp:
                                    {
                                        // Only lcAbort is set here; this case does not disconnect
                                        // or stop discovery before notifying, unlike the
                                        // configuring pages.
                                        lcAbort = true;

                                        if ((Params != null) && Params.ContainsKey("EndCommissioning"))
                                        {
                                            TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Info);
                                            myParams.Add("EndCommissioning", Params["EndCommissioning"]);
                                        }

                                        OnNotifyApp(enNotifyApp.PostprocessDeviceAdded, ref myParams);
                                        break;
                                    }
                            }
                            break;
                        }
                    // The house page loads geolocation items, checks a typed address, reloads the
                    // address from GPS, or resolves the plant choice.
                    case enPagesType.cCommissioningSelectHouse:
                        {
                            switch (RequestType)
                            {
                                case enPageRequestType.NewPage:
                                    {
                                        // This inner try catches only errors raised while starting
                                        // the tasks; failures inside them are held by those tasks
                                        // and reach neither this catch nor the outer one.
                                        try
                                        {
                                            // When another page is current nothing starts, and the
                                            // spinner is not shown.
                                            var _page = lcCurrentPage as cCommissioningSelectHouse;
                                            if (_page != null)
                                            {
                                                // Nothing in this case stops the spinner; it stays
                                                // on until other code on the page stops it.
                                                _page.ShowSpinningOperation(Localization.AppResources.OPERATION_IN_PROGRESS);

#pragma warning disable CS4014 // Since this call is not awaited, execution of the current method continues before the call is completed
                                                // Params is read on the task, later than the request
                                                // itself, so it is the dictionary's content at that
                                                // time that decides whether the token and service
                                                // code are cleared.
                                                Task.Factory.StartNew(() =>
                                                {
                                                    if (Params.ContainsKey("DeviceWPSMAC"))
                                                    {
                                                        // When a MAC comes from WPS or manual IP, the
                                                        // security token and service code are cleared so
                                                        // that values from an earlier device are not reused.
                                                        lcSEC_TOCKEN = null;
                                                        lcServiceCodeDevice = null;
                                                    }

                                                    Device.BeginInvokeOnMainThread(() =>
                                                    {
                                                        // Both flags are reset on the main thread before the
                                                        // geolocation fetch starts, so the page waits for
                                                        // fresh results.
                                                        _page.PositionMapDone = false;
                                                        _page.ProposedAddressRetrieved = false;

                                                        // callInitThread runs after the outer task ends, not
                                                        // after fetchGeoLocationItems, which is started on a
                                                        // task of its own.
                                                        Task.Factory.StartNew(() => _page.fetchGeoLocationItems(this.lcPlantID));
                                                    });
                                                }
                                                ).ContinueWith((x) =>
                                                { _page.callInitThread(this); }
                                                );
#pragma warning restore CS4014 // Since this call is not awaited, execution of the current method continues before the call is completed
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            TraceIt("MyPage_ActRequest", "Exception raised in cCommissioning ", cLogger.enLoggingType.Error, ex);
                                        }
                                        break;
                                    }
                                // A missing key or a value that is not a string leaves the address
                                // unchecked, and no result is sent to the page.
                                case enPageRequestType.CheckUserAddress:
                                    {
                                        if (Params.ContainsKey("CommissioningNewDev_PlantAddress"))
                                        {
                                            var userAddress = Params["CommissioningNewDev_PlantAddress"] as string;
                                            if (userAddress != null)
                                            {
                                                this.CheckUserAddress(userAddress);
                                            }
                                        }
                                        break;
                                    }
                                case enPageRequestType.ReloadCoordinates:
                                    {
                                        // Does nothing until a GPS position has been stored by
                                        // EnableLocationByPosition.
                                        if (this._position == null) { break; }

                                        try
                                        {
                                            // The event is logged before the lookup, so it is
                                            // recorded even when the lookup fails.
                                            DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.SHOW_MAPS, Localization.AppResources.FirebaseConstants.COMMISSIONING, string.Empty);                                            
                                            // Blocks until the address lookup ends. Line breaks
                                            // become separators, so "Main St 1\nTown" becomes
                                            // "Main St 1, Town". An empty address leaves the page
                                            // unchanged.
                                            this._plantAddress = cUtils.GetAddressForPositionHttp(this._position.Latitude, this._position.Longitude, cAppData.Instance.CurrentCulture).Result.Replace("\n", ", ");
                                            // The page is taken after the lookup ends, so the
                                            // address goes to whatever house page is current at
                                            // that moment; any other page is left alone.
                                            var _page = lcCurrentPage as cCommissioningSelectHouse;
                                            if (_page != null)
                                            {
                                                if (!String.IsNullOrEmpty(this._plantAddress))
                                                {
                                                    // FillFromProvidedAddress takes no argument; the
                                                    // address is left in _plantAddress for it.
                                                    Device.BeginInvokeOnMainThread(() => _page.FillFromProvidedAddress());
                                                }                                                
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failed lookup is logged at Info level and the page
                                            // is left as it was; the request then ends normally.
                                            TraceIt("MyPage_ActRequest", "Unable to get GPS position and convert to address.", cLogger.enLoggingType.Info, ex);
                                        }
                                        break;
                                    }

                                case enPageRequestType.RetrieveCoordinates:
                                    {
                                        // Everything below needs the house page; without it the
                                        // request ends at once, before any login or coordinate
                                        // lookup.
                                        cCommissioningSelectHouse _page = lcCurrentPage as cCommissioningSelectHouse;
                                        if (_page == null) { break; }
                                        bool success = false;

                                        if (Params.ContainsKey("CommissioningNewDev_PlantID"))
                                        {
                                            // The event is set on the main thread once
                                            // GetCoordinatesForPlant finishes. The wait gives up
                                            // after 10000 ms, and success is then false.
                                            ManualResetEvent mreGetCoordinatesForPlant = new ManualResetEvent(false);
                                            mreGetCoordinatesForPlant.Reset();

                                            // The id is stored as text through ToString whatever
                                            // type the caller passed, so a plant id of 42 becomes
                                            // "42"; a null value throws into the outer catch.
                                            this._selectedPlantId = Params["CommissioningNewDev_PlantID"].ToString();
                                            _page?.ShowSpinningOperation(Localization.AppResources.OPERATION_IN_PROGRESS);

                                            // ContinueWith runs on any completion, including a
                                            // failed one, so the event is set as soon as
                                            // GetCoordinatesForPlant ends, however it ended.
                                            Task.Factory.StartNew(() => _page.GetCoordinatesForPlant(this._selectedPlantId))
                                                .ContinueWith(delegate
                                                {
                                                    Device.BeginInvokeOnMainThread(() => { mreGetCoordinatesForPlant.Set(); });
                                                });

                                            // On a timeout the spinner still stops, and the error
                                            // is shown below for 2000 ms.
                                            success = mreGetCoordinatesForPlant.WaitOne(10000);

                                            _page?.StopSpinningOperation();

                                        }
                                        else
                                        {
                                            // With no existing plant chosen, a login is done to
                                            // check the credentials are still valid. Any result
                                            // other than failed authentication or a required
                                            // password change counts as success.
                                            var client = new cClientREST(lcAppData.ProjectKey);

                                            TraceIt("MyPage_ActRequest", "Executing login", cLogger.enLoggingType.Info);
                                            // Result blocks this thread until the login ends; an
                                            // error from it reaches the outer catch and is
                                            // reported as ExceptionRaised.
                                            var loginRes = client.LoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, cAppData.Instance.CurrentPushToken).Result;
                                            if (loginRes.ResultCode == cOperationResult.enResultCode.HTTPAuthenticationFailed ||
                                                loginRes.ResultCode == cOperationResult.enResultCode.ChangePasswordRequired)
                                            {
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    _page.ShowError(Localization.AppResources.CONFIGURATION_AUTHENTIFICATION);
                                                });
                                                // Nothing in this method clears the flag, so once it
                                                // is set every later RetrieveCoordinates request
                                                // stops at the check below.
                                                this._forcedLogout = true;
                                            }
                                            // The plant id is cleared even after an authentication
                                            // failure; the forced logout then stops the request
                                            // below.
                                            this._selectedPlantId = String.Empty;
                                            success = true;
                                        }

                                        if (Params.ContainsKey("CommissioningNewDev_PlantName"))
                                        {
                                            // Stored in both branches, so a new plant name is kept
                                            // even when no plant id was passed.
                                            this._newPlantName = Params["CommissioningNewDev_PlantName"].ToString();
                                        }

                                        if (this._forcedLogout)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            // In the login branch success is true even when
                                            // authentication failed; such a case has already left
                                            // at the forced-logout check above.
                                            if (success)
                                            {                                                
                                                // An existing plant, or a page with no location,
                                                // goes to the geolocation items. Otherwise the page
                                                // opens as a new page.
                                                if (Params.ContainsKey("CommissioningNewDev_PlantID") || !_page.HasLocation)
                                                {
                                                    // Params goes to the page as the caller sent it,
                                                    // with the plant id and name when present.
                                                    _page.SetFunctionResult(enPageFunctionResult.PopulateGeolocalizationItems, Params);
                                                }
                                                else
                                                {
                                                    _page.SetFunctionResult(enPageFunctionResult.NewPage, Params);
                                                }
                                            }
                                            else
                                            {
                                                _page.ShowError(Localization.AppResources.PLANT_INFORMATION_ERROR,2000);
                                            }
                                            break;
                                        }

                                    }
                            }
                            break;
                        }
                    // The location page stores its settings, asks for location to be enabled, or
                    // takes one GPS position and goes back.
                    case enPagesType.cLocationServices:
                        {
                            switch (RequestType)
                            {
                                case enPageRequestType.InitializeVariables:
                                    {
                                        #region + Retrieve parameters
                                        // Direct cast, so any page that is not a
                                        // cPageMasterTypeContent throws into the outer catch.
                                        var _cCurrentPage = (cPageMasterTypeContent)lcCurrentPage;

                                        // The enabled flag changes only when a bool is given; a
                                        // missing key or another type keeps the value from an
                                        // earlier request.
                                        if (Params.ContainsKey(cGlobalConst.lccLocationServiceEnabled))
                                        {
                                            object o = Params[cGlobalConst.lccLocationServiceEnabled];
                                            if (o is bool)
                                            {
                                                bool _locationEnabled = (bool)o;
                                                this._locationEnabled = _locationEnabled;
                                            }
                                        }

                                        if (Params.ContainsKey(cGlobalConst.lccLocationServiceThreshold))
                                        {
                                            // Unboxed as int, so any other boxed type throws.
                                            this._locationThreshold = (int)Params[cGlobalConst.lccLocationServiceThreshold];
                                        }
                                        #endregion

                                        // The page always gets NewPage once the values are read,
                                        // whether or not either key was present.
                                        _cCurrentPage.SetFunctionResult(enPageFunctionResult.NewPage);

                                        break;
                                    }
                                case enPageRequestType.ActivateLocationService:
                                    {
                                        // Without a cLocationServices page neither the spinner nor
                                        // the geolocation request is started.
                                        var page = lcCurrentPage as cLocationServices;
                                        if (page != null)
                                        {
                                            page.ShowSpinningOperation(Localization.AppResources.OPERATION_IN_PROGRESS);
                                            // The returned task is discarded, so this handler does
                                            // not wait for the geolocation request and returns at
                                            // once.
                                            _ = MyPage_GeolocalizationRequest(page);
                                        }
                                        break;
                                    }
                                case enPageRequestType.EnableLocationByPosition:
                                    {
                                        #region + Extracting from parameters
                                           var page = lcCurrentPage as cLocationServices;
                                        #endregion

                                        if (page != null)
                                        {
                                            page.ShowSpinningOperation(Localization.AppResources.OPERATION_IN_PROGRESS);

#pragma warning disable CS4014 // Since this call is not awaited, execution of the current method continues before the call is completed
                                            // The async lambda is started and not awaited, so this
                                            // handler returns while the position is still being
                                            // fetched.
                                            Task.Factory.StartNew(async () =>
                                            {
                                                #region + Setup parameters

                                                // The stored threshold and high accuracy are used
                                                // for the single position request.
                                                var newParams = new Dictionary<string, object>
                                                {
                                                    { cLocationServices.EnableLocationParameters.ServiceEnabled, true },
                                                    { cLocationServices.EnableLocationParameters.MinimumTravelDistance, this._locationThreshold},
                                                    { cLocationServices.EnableLocationParameters.Accuracy, Accuracy.High }
                                                };
                                                #endregion

                                                // One attempt only. GetGPSPosition also attaches
                                                // PositionChanged, which keeps _position updated
                                                // from later position events while it stays
                                                // attached.
                                                var position = await GetGPSPosition(newParams, 1);

                                                // With no position, the PositionChanged handler is
                                                // detached and listening stopped. StopListeningAsync
                                                // is not awaited. Any earlier _position is kept.
                                                if (position == null)
                                                {
                                                    ((IGeolocator)Plugin.Geolocator.CrossGeolocator.Current).PositionChanged -= this.PositionChanged;
                                                    ((IGeolocator)Plugin.Geolocator.CrossGeolocator.Current).StopListeningAsync();
                                                    TraceIt("MyPage_EnableLocationByPosition", "Unable to retrieve current position.", cLogger.enLoggingType.Error);
                                                }
                                                else
                                                {
                                                    this._position = position;
                                                }

                                                page.StopSpinningOperation();

                                                #region + Navigate back
                                                // Navigates back whether or not a position was
                                                // found.
                                                Device.BeginInvokeOnMainThread(() => { page.cmdGoBack(true); });                                                
                                                #endregion
                                            });
#pragma warning restore CS4014 // Since this call is not awaited, execution of the current method continues before the call is completed

                                        }

                                        break;
                                    }
                            }
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                // The exception is traced first, so the trace holds it even if the notification
                // that follows fails.
                TraceIt("MyPage_ActRequest", ex.Message, cLogger.enLoggingType.Error, ex);

                // Params is replaced so the app receives only the exception, under
                // "Exception_Parameter".
                Params = new Dictionary<string, object>(){ {"Exception_Parameter", ex} };

                // The app receives ExceptionRaised; nothing is shown on the current page from
                // here, and any spinner the request started is left as it is.
                NotifyApp.Invoke(enNotifyApp.ExceptionRaised, ref Params);
            }
            #endregion

        }
        #endregion

    }
}
