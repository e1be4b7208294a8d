/*
 * Routes the results raised by the commissioning pages to the next step of the flow.
 * MyPage_FunctionResult switches first on the page that raised the result and then on the result
 * value. Depending on the case, it pushes a page onto Detail's navigation stack, replaces
 * Application.Current.MainPage, or starts background work that connects to the thermostat, sends
 * Wi-Fi settings, runs discovery or associates a device with the portal. The steps share instance
 * state: lcCurrentPage, which MyPage_PageAppearing keeps up to date, the WPS mode flag,
 * lcStatusCommissioning, lcConnectionDratarelStatus and the lcTimeoutObject wait handle.
 * CheckUserAddress resolves a typed plant address into coordinates off the UI thread, and
 * PushOnMainThread is the shared helper for pushing a page from any thread.
 */
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Xamarin.Forms;
using static Galsarel.App.Common.cLogger;

namespace Galsarel.App.Commissioning
{
    public partial class cCommissioning
    {
        /// <summary>
        /// PagesType names the page that raised the result, FunctionResultValue the action or
        /// outcome, and Params carries optional extra data under string keys. Any pair of page and
        /// result not matched by a case does nothing. Navigation calls return tasks that are never
        /// awaited, so this method returns before the new page is shown.
        /// </summary>
        void MyPage_FunctionResult(enPagesType PagesType, enPageFunctionResult FunctionResultValue, Dictionary<string, object> Params)
        {
            // Only exceptions thrown synchronously reach the catch at the end; work started with
            // Task.Run, Task.Factory.StartNew or BeginInvokeOnMainThread fails on its own thread
            // and is not seen here.
            try
            {
                switch (PagesType)
                {
                    // Only OnDisAgree acts here; it sends the user to MainPageChoiceModify, and
                    // every other result from the legal pop-up is ignored.
                    case enPagesType.LegalContentPopUp:
                        if (FunctionResultValue == enPageFunctionResult.OnDisAgree)
                        {
                            Page myPage = null;
                            // GetPage fills myPage through ref and returns whether a page is
                            // available; on false nothing is pushed and the user stays where they
                            // are.
                            if (GetPage(enPagesType.MainPageChoiceModify, ref myPage))
                            {
                                Detail.Navigation.PushAsync(myPage);
                            }
                        }
                        break;

                    // Next starts the non-WPS path at SelectHouse, and WPSSelectedAsKind starts
                    // the WPS path at the WPS configuration page; each sets the mode flag to
                    // match.
                    case enPagesType.BeforeStartedCommissioning:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.Next:
                                Page myPageNext = null;
                                if (GetPage(enPagesType.SelectHouse, ref myPageNext))
                                {
                                    // The flag is set only after the page has been obtained, so if
                                    // GetPage fails the previous mode is left unchanged.
                                    lcIsCommissioningWPS = false;
                                    Detail.Navigation.PushAsync(myPageNext);
                                }
                                break;
                            case enPageFunctionResult.WPSSelectedAsKind:
                                Page myPageWPS = null;
                                if (GetPage(enPagesType.CommissioningWPSConfiguration, ref myPageWPS))
                                {
                                    lcIsCommissioningWPS = true;
                                    Detail.Navigation.PushAsync(myPageWPS);
                                }
                                break;
                        }
                        break;

                    // These three page types share the same handling, so a result from any of them
                    // routes the same way.
                    case enPagesType.SelectHouse:
                    case enPagesType.CreateHouse:
                    case enPagesType.cLocationServices:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.OnDisAgree:
                                Page myPageSChoice = null;
                                if (GetPage(enPagesType.SelectChoice, ref myPageSChoice))
                                {
                                    lcIsCommissioningWPS = false;
                                    Detail.Navigation.PushAsync(myPageSChoice);
                                }
                                break;
                            // CreateHouse is itself one of the three types handled here, so the
                            // results it raises after being pushed come back to this same switch.
                            case enPageFunctionResult.AddPlant:
                                Page myPageCrH = null;
                                if (GetPage(enPagesType.CreateHouse, ref myPageCrH))
                                {
                                    lcIsCommissioningWPS = false;
                                    Detail.Navigation.PushAsync(myPageCrH);
                                }
                                break;
                            // These two results go through PushOnMainThread, which posts the push
                            // to the UI thread, so they work even when raised from a background
                            // thread.
                            case enPageFunctionResult.PopulateGeolocalizationItems:
                                PushOnMainThread(enPagesType.CommissioningLocationRequest);
                                break;
                            case enPageFunctionResult.NewPage:
                                PushOnMainThread(enPagesType.CommissioningSelectMode);
                                break;
                        }
                        break;

                    // The chosen mode is stored before the carousel is pushed, so every later step
                    // reads the user's choice between manual and WPS commissioning.
                    case enPagesType.cSelectMode:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.To_Manual:
                                lcIsCommissioningWPS = false;
                                PushOnMainThread(enPagesType.CommissioningWiFiCarousel);
                                break;
                            case enPageFunctionResult.To_WPS:
                                lcIsCommissioningWPS = true;
                                PushOnMainThread(enPagesType.WPSCarousel);
                                break;
                        }
                        break;

                    // PushSetup moves from the first WPS carousel to the second one, whose Cancel
                    // result is handled together with CommissioningWPSConfigurationAp further
                    // down.
                    case enPagesType.cWPSCarousel:
                        if (FunctionResultValue == enPageFunctionResult.PushSetup)
                        {
                            PushOnMainThread(enPagesType.WPSCarouselB);
                        }
                        break;

                    case enPagesType.cManualCarousel:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.Push_SelectionWifi:
                                PushOnMainThread(enPagesType.CommissioningVersionPick);
                                break;
                        }
                        break;

                    // The alert's ShowAsync task is discarded, so the handler returns at once
                    // without waiting for the user to close the alert.
                    case enPagesType.cVersionPick:
                        // The phone could not join the thermostat's network: the user is asked to join it.
                        if (FunctionResultValue == enPageFunctionResult.ShowAlertDone)
                            _ = new SyncFusionAlert(string.Empty, AppResources.CHECK_SOFTAP + " " + AppResources.MANUAL_CONNECTION_PAGE2_INFO1, AppResources.OK, null).ShowAsync();
                        break;

                    // GotoHome hands control back to the app, while AddRoom opens the Wi-Fi list
                    // inside the Detail navigation stack, filling it with any list passed in.
                    case enPagesType.SelectChoice:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.GotoHome:
                                // The null dictionary exists only to satisfy the ref parameter;
                                // its value after the call is not used.
                                Dictionary<string, object> myParam = null;
                                OnNotifyApp(enNotifyApp.GotoHome, ref myParam);
                                break;
                            case enPageFunctionResult.AddRoom:
                                Page myPageAS = null;
                                if (GetPage(enPagesType.ManualWiFiList, ref myPageAS))
                                {
                                    Detail.Navigation.PushAsync(myPageAS);
                                    // The list is set after the push has started; when the key is
                                    // missing, the page keeps whatever list it already had.
                                    if (Params.ContainsKey("WifiRetList"))
                                    {
                                        (myPageAS as cManualWiFiList).SetListWiFi(Params["WifiRetList"] as ObservableCollection<cWiFiData>);
                                    }
                                }
                                break;
                        }
                        break;
                    // Unlike SelectChoice, this case replaces the whole MainPage with a new
                    // NavigationPage rooted at the Wi-Fi list, leaving the Detail stack behind.
                    // Later pushes from the list therefore go through
                    // Application.Current.MainPage.Navigation.
                    case enPagesType.SelectNetwork:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.AddRoom:
                                Page myPageManual = null;
                                if (GetPage(enPagesType.ManualWiFiList, ref myPageManual))
                                {
                                    Page current2 = new NavigationPage(myPageManual);
                                    Application.Current.MainPage = current2;
                                    if (Params.ContainsKey("WifiRetList"))
                                    {
                                        var myWifirecvList = Params["WifiRetList"] as ObservableCollection<cWiFiData>;
                                        // A value of the wrong type, or a page that is not a
                                        // cManualWiFiList, makes the `as` casts yield null, and
                                        // the list is then skipped without error.
                                        if (myWifirecvList != null)
                                        {
                                            var wifiList = myPageManual as cManualWiFiList;
                                            if (wifiList != null) wifiList.SetListWiFi(myWifirecvList);
                                        }
                                    }
                                }
                                break;
                        }

                        break;
                    // AddWiFi opens the password page for the network the user chose, and
                    // ReLoadWiFiList refreshes the list already on screen.
                    case enPagesType.ManualWiFiList:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.AddWiFi:
                                Page myPagePwd = null;
                                if (GetPage(enPagesType.ManualWiFiPwd, ref myPagePwd))
                                {
                                    // The push goes through MainPage's navigation, which after the
                                    // SelectNetwork case is the NavigationPage created there.
                                    Application.Current.MainPage.Navigation.PushAsync(myPagePwd);
                                    if (Params.ContainsKey("WiFiSelected"))
                                    {
                                        cWiFiData myWiFi = Params["WiFiSelected"] as cWiFiData;
                                        if (myWiFi != null)
                                        {
                                            var wifiPwd = myPagePwd as cManualWiFiPwd;
                                            if (wifiPwd != null)
                                            {
                                                // Only the presence of the "IsOpenWifi" key counts,
                                                // not its value. For example, Params holding
                                                // "WiFiSelected" with a network and "IsOpenWifi" set
                                                // to false still calls SetData with true as the
                                                // third argument.
                                                if (Params.ContainsKey("IsOpenWifi"))
                                                {
                                                    wifiPwd.SetData(myWiFi, isWiFiChange, true);
                                                }
                                                else
                                                {
                                                    wifiPwd.SetData(myWiFi, isWiFiChange, false);
                                                }
                                            }
                                        }
                                    }
                                }
                                break;
                            // The refresh targets lcCurrentPage rather than a page from GetPage,
                            // so it takes effect only when the Wi-Fi list was the last page to
                            // appear.
                            case enPageFunctionResult.ReLoadWiFiList:
                                    if (Params.ContainsKey("WifiRetList"))
                                    {
                                        var myWifirecvList = Params["WifiRetList"] as ObservableCollection<cWiFiData>;
                                        if (myWifirecvList != null)
                                        {
                                            var wifiList = lcCurrentPage as cManualWiFiList;
                                            if (wifiList != null) wifiList.SetListWiFi(myWifirecvList);
                                        }
                                    }
                                break;
                        }
                        break;
                    // WiFiCheckStatus switches to the configuring screen and then branches on the
                    // thermostat connection. When the phone is not connected, it connects with up
                    // to three attempts. When it is connected, it sends the selected SSID and
                    // password with one retry.
                    case enPagesType.ManualWiFiPwd:
                        if (FunctionResultValue == enPageFunctionResult.WiFiCheckStatus)
                        {
                            Page myPageCommissioning = null;
                            if (GetPage(enPagesType.CommissioningConfiguring, ref myPageCommissioning))
                            {
                                // The error handling below finds this screen through lcCurrentPage
                                // as a cCommissioningConfiguring, which works only once this
                                // page's appearing event has stored it there.
                                Xamarin.Forms.Application.Current.MainPage = myPageCommissioning;
                            }

                            if (!lcDeviceManagerThermostat.StatusConnection)
                            {
                                // The attempts run on a pool thread so that the blocking waits
                                // never freeze the UI. After the loop, whether it ended in success
                                // or failure, the current page's spinner is stopped from that same
                                // pool thread.
                                Task.Run(() =>
                                {
                                    // Attempts run for i = 1, 2, 3. Success breaks out of the
                                    // loop, a failed first or second attempt waits 500 ms before
                                    // the next one, and a failed third attempt reports the error.
                                    // In the worst case this takes about three times
                                    // lccTimeOutAnswer plus one second.
                                    for (int i = 1; i <= 3; i++)
                                    {
                                        // The flag and the wait handle are cleared before each
                                        // attempt, so a result or signal left over from the
                                        // previous attempt cannot count as success for this one.
                                        lcConnectionDratarelStatus = false;
                                        lcTimeoutObject.Reset();

                                            // When isWiFiChange is set, the device password stored
                                            // in cAppData is used; otherwise the fixed soft-AP
                                            // password lccSoftAP_RemotePwd is sent.
                                            lcDeviceManagerThermostat.Connect(lccSoftAP_RemoteHost, isWiFiChange ? cAppData.Instance.Dev_Password : lccSoftAP_RemotePwd, lccSoftAP_RemotePort, false);

                                        // The connection result arrives through
                                        // lcConnectionDratarelStatus, set elsewhere, which then
                                        // signals lcTimeoutObject. If nothing signals, the wait
                                        // simply ends after lccTimeOutAnswer and the flag stays
                                        // false.
                                        lcTimeoutObject.WaitOne(lccTimeOutAnswer);

                                        if (lcConnectionDratarelStatus)
                                        {
                                            break;
                                        }
                                        else
                                        {
                                            // A failed attempt records RetWiFiList and drops the
                                            // connection, so the next attempt starts from a
                                            // disconnected state.
                                            lcStatusCommissioning = enStatusCommissioning.RetWiFiList;
                                            lcConnectionDratarelStatus = false;
                                            lcDeviceManagerThermostat.Disconnect();
                                            if (i >= 3)
                                            {
                                                // The label and error state belong to the UI, so
                                                // they are updated on the main thread; the empty
                                                // catch keeps a failure there from being raised on
                                                // that thread.
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    try
                                                    {
                                                        TraceIt("MyPage_ActRequest", string.Format("Impossible to find Device IP:{0}", lccSoftAP_RemoteHost), enLoggingType.Debug);

                                                        var myCommConf = lcCurrentPage as cCommissioningConfiguring;

                                                        if (myCommConf != null)
                                                        {
                                                            // The first argument is a resource key passed as a
                                                            // string, with an empty second value.
                                                            myCommConf.SetlblOpe("COMMISSIONING_NO_SERVER", string.Empty);
                                                            myCommConf.SetActionInError();
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                });
                                            }
                                            else
                                            {
                                                // The blocking delay is acceptable here because the
                                                // loop runs on a pool thread, not the UI thread.
                                                Task.Delay(500).Wait();
                                            }
                                        }
                                    }

                                    (lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();
                                });
                            }
                            else
                            {
                                // The handle is reset before the work starts, so an earlier signal
                                // cannot end the first wait early.
                                lcTimeoutObject.Reset();
                                Task.Run(() =>
                                {
                                    // Success is judged by whether lcStatusCommissioning has moved
                                    // away from SetWiFi by the end of the wait.
                                    lcStatusCommissioning = enStatusCommissioning.SetWiFi;
                                    lcDeviceManagerThermostat.SetWiFiList(lcWiFiDataSelcted.SSID, lcPwdWiFiSelected);
                                    lcTimeoutObject.WaitOne(lccTimeOutAnswer);

                                    // The settings are sent once more after the first timeout, and
                                    // the code then waits again before giving up.
                                    if (lcStatusCommissioning == enStatusCommissioning.SetWiFi)
                                    {
                                        TraceIt("MyPage_ActRequest", string.Format("Fail setting Wifi, retry.."), enLoggingType.Debug);
                                        lcDeviceManagerThermostat.SetWiFiList(lcWiFiDataSelcted.SSID, lcPwdWiFiSelected);
                                        lcTimeoutObject.Reset();

                                        lcTimeoutObject.WaitOne(lccTimeOutAnswer);
                                    }

                                    // If the status is still SetWiFi after both waits, the step
                                    // fails: the status goes back to RetWiFiList, the connection
                                    // is dropped and the error is shown on the UI thread.
                                    if (lcStatusCommissioning == enStatusCommissioning.SetWiFi)
                                    {
                                        lcStatusCommissioning = enStatusCommissioning.RetWiFiList;
                                        lcConnectionDratarelStatus = false;
                                        lcDeviceManagerThermostat.Disconnect();
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            try
                                            {
                                                TraceIt("MyPage_ActRequest", string.Format("Fail setting Wifi"), enLoggingType.Debug);

                                                var myCommConf = lcCurrentPage as cCommissioningConfiguring;

                                                if (myCommConf != null)
                                                {
                                                    myCommConf.SetlblOpe("COMMISSIONING_NO_SERVER", string.Empty);
                                                    myCommConf.SetActionInError();
                                                }
                                            }
                                            catch
                                            {
                                            }
                                        });
                                    }
                                    else
                                    {
                                        // On success the connection is closed and the connection
                                        // flag is cleared, but no page change happens here.
                                        lcConnectionDratarelStatus = false;
                                        lcDeviceManagerThermostat.Disconnect();
                                    }

                                    (lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();
                                });
                            }
                        }
                        break;
                    case enPagesType.CommissioningConfiguring:
                        switch (FunctionResultValue)
                        {
                            // The spinner shows while StartFindingDevice runs on its own task, so
                            // the UI stays responsive; the task is not awaited and its exceptions
                            // do not reach this method's catch.
                            case enPageFunctionResult.StartFindingDevice:
                                TraceIt("StartFindingDevice", "Start procedure", enLoggingType.Debug);

                                (lcCurrentPage as cPageMasterTypeContent)?.ShowSpinningOperation(AppResources.ResourceManager.GetString("COMMISSIONING_FINDING_WIFI"));
                                
                                Task.Factory.StartNew(() =>
                                {
                                    StartFindingDevice();
                                });

                                break;
                            // The end page always replaces MainPage, but the spinner is stopped
                            // and the result filled in only when the "EndCommissioning" key is
                            // present; the key's value is never read.
                            case enPageFunctionResult.Commissioning_End:
                                Page myPagePEnd = null;
                                if (GetPage(enPagesType.Commissioning_End, ref myPagePEnd))
                                {
                                    Application.Current.MainPage = myPagePEnd;
                                    if (Params.ContainsKey("EndCommissioning"))
                                    {
                                        var endComm = myPagePEnd as cCommissioningEnd;
                                        if (endComm != null)
                                        {
                                            endComm.StopSpinningOperation();
                                            endComm.SetResultComm();
                                        }
                                    }
                                }
                                break;
                            // This case calls NotifyApp, while the SelectChoice case calls
                            // OnNotifyApp; each passes a null parameter dictionary by ref.
                            case enPageFunctionResult.GotoHome:
                                Dictionary<string, object> paramIn = null;
                                NotifyApp(enNotifyApp.GotoHome, ref paramIn);
                                break;
                            // BackToPage makes the manual IP data page the new root instead of
                            // pushing it, so no back navigation to the configuring page remains.
                            case enPageFunctionResult.BackToPage:
                                Page myPageIP = null;
                                if (GetPage(enPagesType.CommissioningManualIPData, ref myPageIP))
                                {
                                    Application.Current.MainPage = myPageIP;
                                }
                                break;
                            // The connection is dropped and discovery stopped even when GetPage
                            // fails, so leaving always tears down device activity.
                            case enPageFunctionResult.Back:
                                Page myPageBack = null;
                                if (GetPage(enPagesType.Main, ref myPageBack))
                                {
                                    Application.Current.MainPage = myPageBack;
                                }
                                lcDeviceManagerThermostat.Disconnect();
                                lcDeviceManagerThermostat.StopDiscovery();

                                break;
                        }
                        break;
                    // Results from the WPS configuring page and the manual IP page are handled the
                    // same way.
                    case enPagesType.CommissioningConfiguringWPS:
                    case enPagesType.cManualIP:
                        switch (FunctionResultValue)
                        {
                            // OnAgree shows the configuring page with its Wi-Fi settings disabled,
                            // stops the connection and discovery, and then either changes the
                            // Wi-Fi or associates the device with the portal.
                            case enPageFunctionResult.OnAgree:
                                Page myPageNext = null;
                                if (GetPage(enPagesType.CommissioningConfiguring, ref myPageNext))
                                {
                                    Application.Current.MainPage = myPageNext;
                                    (myPageNext as cCommissioningConfiguring)?.EnabledWiFISettings(false);
                                }
                                lcDeviceManagerThermostat.Disconnect();
                                lcDeviceManagerThermostat.StopDiscovery();

                                // A Wi-Fi change takes precedence. Otherwise both the MAC and IP
                                // keys are needed; if either is missing, nothing more happens
                                // after the teardown.
                                if (isWiFiChange)
                                {
                                    ChangeWifi();
                                }
                                else if (Params.ContainsKey("DeviceWPSMAC") && Params.ContainsKey("DeviceWPSIP"))
                                {
                                    lcMAC2Find = Params["DeviceWPSMAC"] as string;
                                    lcIP = Params["DeviceWPSIP"] as string;

                                    // A plant id that does not parse as an integer, including null
                                    // or empty, is sent as 0. For example, "42" gives 42 and ""
                                    // gives 0.
                                    if (Int32.TryParse(_selectedPlantId, out int selID))
                                    {
                                        PortalAssociation(lcMAC2Find, lcIP, selID);
                                    }
                                    else
                                    {
                                        PortalAssociation(lcMAC2Find, lcIP, 0);
                                    }
                                }
                                break;
                            case enPageFunctionResult.Back:
                                Page myPage = null;
                                if (GetPage(enPagesType.Main, ref myPage))
                                {
                                    Application.Current.MainPage = myPage;
                                }
                                lcDeviceManagerThermostat.Disconnect();
                                lcDeviceManagerThermostat.StopDiscovery();
                                break;
                        }
                        break;
                    // Declining on the WPS configuration page moves on to the access-point variant
                    // and keeps the WPS mode on.
                    case enPagesType.CommissioningWPSConfiguration:
                        if (FunctionResultValue == enPageFunctionResult.OnDisAgree)
                        {
                            Page myPageWPSC = null;
                            if (GetPage(enPagesType.CommissioningWPSConfigurationAp, ref myPageWPSC))
                            {
                                lcIsCommissioningWPS = true;
                                Detail.Navigation.PushAsync(myPageWPSC);
                            }
                        }
                        break;
                    // Cancel from the second WPS carousel or the access-point page moves on to
                    // searching the network for devices.
                    case enPagesType.cWPSCarouselB:
                    case enPagesType.CommissioningWPSConfigurationAp:
                        if (FunctionResultValue == enPageFunctionResult.Cancel)
                        {
                            Page myPage = null;
                            if (GetPage(enPagesType.CommissioningConfiguringWPS, ref myPage))
                            {
                                Application.Current.MainPage = myPage;
                                // A fresh empty collection is created and handed to the page each
                                // time, so devices found by an earlier search are not shown again.
                                lcUPNPDeviceList = new ObservableCollection<cUPNPDevice>();
                                var myMasterP = myPage as cCommissioningConfiguringWPS;
                                if (myMasterP != null)
                                {
                                    myMasterP.ShowProgress(AppResources.COMMISSIONING_FINDING_DEVICE);
                                    myMasterP.SetUPNPDevice(lcUPNPDeviceList);
                                    myMasterP.EnabledRefreshUPNP(true);
                                    // Discovery starts only when the page really is a
                                    // cCommissioningConfiguringWPS. The retry counter is reset to
                                    // zero before the search begins, and only devices whose UDN
                                    // starts with PrefixUDNDevice are looked for.
                                    retryNumb = 0;
                                    lcDeviceManagerThermostat.StartDiscoverybyPrefixUDN(PrefixUDNDevice);
                                }
                            }
                        }
                        break;
                    // OnAgree from Main follows the same route as the manual IP case, with three
                    // differences: the page switch is posted to the UI thread, there is no
                    // Disconnect or StopDiscovery, and the spinner is stopped before the
                    // association.
                    case enPagesType.Main:
                        if (FunctionResultValue == enPageFunctionResult.OnAgree)
                        {
                            Page myPage = null;
                            if (GetPage(enPagesType.CommissioningConfiguring, ref myPage))
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Application.Current.MainPage = myPage;
                                    (myPage as cCommissioningConfiguring)?.EnabledWiFISettings(false);
                                });
                            }

                            if (isWiFiChange)
                            {
                                ChangeWifi();
                            }
                            else if (Params.ContainsKey("DeviceWPSMAC") && Params.ContainsKey("DeviceWPSIP"))
                            {
                                lcMAC2Find = Params["DeviceWPSMAC"] as string;
                                lcIP = Params["DeviceWPSIP"] as string;
                                ((cCommissioningConfiguring)myPage)?.StopSpinningOperation();

                                if (Int32.TryParse(_selectedPlantId, out int plantID))
                                {
                                    PortalAssociation(lcMAC2Find, lcIP, plantID);
                                }
                                else
                                {
                                    PortalAssociation(lcMAC2Find, lcIP, 0);
                                }
                            }
                        }
                        break;
                    // Next continues to SelectHouse in non-WPS mode, and WifiComissioning opens
                    // the page for choosing a connection method.
                    case enPagesType.MainPageChoiceModify:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.Next:
                                Page myPageHouse = null;
                                if (GetPage(enPagesType.SelectHouse, ref myPageHouse))
                                {
                                    lcIsCommissioningWPS = false;
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Detail.Navigation.PushAsync(myPageHouse);
                                    });
                                }
                                break;
                            case enPageFunctionResult.WifiComissioning:
                                Page myPageMethod = null;
                                if (GetPage(enPagesType.ChooseConnectionMethod, ref myPageMethod))
                                {
                                    // A page already on the UI thread pushes directly; otherwise
                                    // the push is posted there. Both paths end with the same page
                                    // on the Detail stack.
                                    if (ThreadHelper.IsOnMainThread)
                                    {
                                        Detail.Navigation.PushAsync(myPageMethod);
                                    }
                                    else
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Detail.Navigation.PushAsync(myPageMethod);
                                        });
                                    }
                                }
                                break;
                        }
                        break;
                    // Next leads to SelectHouse in non-WPS mode, the same as Next from
                    // MainPageChoiceModify.
                    case enPagesType.ChooseConnectionMethod:
                        if (FunctionResultValue == enPageFunctionResult.Next)
                        {
                            Page myPage = null;
                            if (GetPage(enPagesType.SelectHouse, ref myPage))
                            {
                                lcIsCommissioningWPS = false;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Detail.Navigation.PushAsync(myPage);
                                });
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and the method returns normally, so the page that raised
                // the result sees no error.
                TraceIt("MyPage_FunctionResult", ex.Message, enLoggingType.Error, ex);
            }
        }

        /// <summary>
        /// Resolves a typed plant address into coordinates and an address as formatted by the
        /// lookup service, then fills them into the select-house page. Nothing happens unless the
        /// current page is a cCommissioningSelectHouse. The lookup runs on a background task while
        /// a spinner is shown.
        /// </summary>
        void CheckUserAddress(string userAddress)
        {
            try
            {
                var currentPage = lcCurrentPage as cCommissioningSelectHouse;

                if (currentPage != null)
                {
                    currentPage.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);

                    // The continuation stops the spinner when the task ends, whether the task
                    // finished normally or threw.
                    Task.Factory.StartNew(() =>
                    {
                        // A null or empty address makes no network call: the coordinates become 0
                        // and 0, and the stored address takes the empty input.
                        if (string.IsNullOrEmpty(userAddress))
                        {
                            TraceIt("CheckUserAddress", "User inserted an empty address: remove GPS information", enLoggingType.Debug);
                            _position.Latitude = 0;
                            _position.Longitude = 0;
                            _plantAddress = userAddress;
                        }
                        else
                        {
                            try
                            {
                                TraceIt("CheckUserAddress", "User manually inserted an address: " + userAddress + ". Trying to retrieve coordinates...", enLoggingType.Debug);

                                // get coordinates
                                try
                                {
                                    Dictionary<string, object> paramsOut = new Dictionary<string, object>();

                                    // An analytics event is logged through the ICustomApp
                                    // dependency service before each lookup.
                                    DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.AskForOSM_GPS, "", "");

                                    // Reading .Result blocks this pool thread until the HTTP
                                    // lookup finishes; a faulted task throws here and is caught
                                    // below.
                                    paramsOut = cUtils.GetPositionsForAddressHttp(userAddress, cAppData.Instance.CurrentCulture).Result;

                                    // An empty result means no match was found. The error is shown
                                    // for 2000 units as ShowError counts them, the continuation
                                    // stops the spinner, and the stored address and position stay
                                    // as they were.
                                    if (paramsOut.Count == 0)
                                    {
                                        currentPage.ShowError(AppResources.GPS_ADDRESS_RESOLUTION_ERROR + " " + AppResources.TRY_AGAIN, 2000);
                                    }
                                    else
                                    {
                                        _position = new Position { Latitude = 200, Longitude = 200 };

                                        // Line breaks in the returned address become spaces, so
                                        // "A\nB" is stored as "A B".
                                        if (paramsOut.ContainsKey(Constants.Address))
                                        {
                                            var retAddress = ((string)paramsOut[Constants.Address]).Replace('\n', ' ');
                                            _plantAddress = retAddress;
                                        }

                                        // The two UI updates are posted separately and run in the
                                        // order posted: first the address field is filled, then
                                        // the Next button is shown.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            currentPage.SetPlantAddress(_plantAddress);
                                        });

                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            currentPage.SetNextVisible(true, true);
                                        });


                                        // Each coordinate becomes 0 when its key is missing; a
                                        // value that is not a boxed double throws
                                        // InvalidCastException, which the catch below handles.
                                        _position = new Position
                                        {
                                            Latitude = paramsOut.ContainsKey(Constants.Latitude) ? (double)paramsOut[Constants.Latitude] : 0,
                                            Longitude = paramsOut.ContainsKey(Constants.Longitude) ? (double)paramsOut[Constants.Longitude] : 0
                                        };

                                        if (_position.Latitude != 200 && _position.Longitude != 200)
                                        {
                                            TraceIt("CheckUserAddress", string.Format("Coordinates retrieved for address " + (string)paramsOut[Constants.Address] + ": lat={0}, long={1}",
                                                (double)paramsOut[Constants.Latitude], (double)paramsOut[Constants.Longitude]), enLoggingType.Debug);
                                        }
                                    }
                                }
                                catch (Exception innerExc)
                                {
                                    TraceIt("CheckUserAddress", innerExc.Message, enLoggingType.Error, innerExc);
                                    // The inner catch logs the exception and rethrows it, so the
                                    // outer catch logs it again with the address and shows the
                                    // generic resolution error.
                                    throw;
                                }
                            }
                            catch (Exception exc)
                            {
                                TraceIt("CheckUserAddress", "Exception occurred while trying to validate user address \"" + userAddress + "\"!", enLoggingType.Error, exc);
                                currentPage.ShowError(AppResources.GPS_ADDRESS_RESOLUTION_ERROR, 2000);
                            }
                        }
                    }).ContinueWith(task => { currentPage.StopSpinningOperation(); });
                }
            }
            catch (Exception exc)
            {
                // This catch covers only the synchronous part: the page cast, showing the spinner
                // and starting the task.
                TraceIt("CheckUserAddress", "Exception while managing plant address!", enLoggingType.Error, exc);
            }
        }
        /// <summary>
        /// The page is fetched with GetPage on the calling thread and only the push is posted to
        /// the UI thread. When GetPage returns false nothing happens, and the push's task is not
        /// awaited.
        /// </summary>
        void PushOnMainThread(enPagesType pagesType)
        {
            Page myPage = null;
            if (GetPage(pagesType, ref myPage))
            {
                Device.BeginInvokeOnMainThread(() => Detail.Navigation.PushAsync(myPage));
            }
        }

        /// <summary>
        /// Every page that appears is stored in lcCurrentPage, which the handlers and background
        /// tasks above use to reach the screen currently shown; PagesType is not used.
        /// </summary>
        void MyPage_PageAppearing(enPagesType PagesType, Page CurrentPage)
        {
            lcCurrentPage = CurrentPage;
        }
    }
}
