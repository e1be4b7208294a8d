/*
 * Runs the steps of a thermostat commissioning wizard, each taking the shared event-parameter
 * dictionary by ref and either opening a page or driving requests to the device's soft access
 * point. The device steps share one pattern: set lcStatusCommissioning to the state of the pending
 * request, send it through lcDeviceManagerThermostat, block on lcTimeoutObject for up to
 * lccTimeOutAnswer, and treat a status still equal to that state as an unanswered request.
 * Connecting takes up to three attempts, and success is read from lcConnectionDratarelStatus after
 * each wait. Failures are posted to the main thread, where the current page stops its spinner,
 * shows a localized message or code and is put in error. The last step reads the thermostat
 * configuration, renames the matching gateway, saves app data, restarts the gateway connections
 * and notifies the app.
 */
using System;
using System.Collections.Generic;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.XmlStoreData;
using Xamarin.Forms;

namespace Galsarel.App.Commissioning
{
    public partial class cCommissioning
    {
        // FUNCTION RESULT
        const int lccFRES_END_CONFIGURATION_PAGE = 50; // Called when valid Gateway association frame received
        const int lccFRES_WIFI_SELECTED = 49;

        /// <summary>
        /// Clears the connection flag before opening the start page; CommissioningConnId reports an
        /// error when it receives a frame while this flag is still false.
        /// </summary>
        public void Start(ref Dictionary<string, Object> eventParams)
        {
            lcConnectionDratarelStatus = false;
            this.GotoPage(enPageList.frmStartCommissioning, eventParams);
        }

        /// <summary>
        /// Same reset as Start, but opens frmStartCommissioningSetup instead.
        /// </summary>
        public void StartFromSetting(ref Dictionary<string, Object> eventParams)
        {
            lcConnectionDratarelStatus = false;
            this.GotoPage(enPageList.frmStartCommissioningSetup, eventParams);
        }

        /// <summary>
        /// Reconnects to the soft access point, then asks the device for its MAC address, reporting
        /// progress and errors on the cManaualRequestData page.
        /// </summary>
        public void CommissioningConnId(ref Dictionary<string, Object> eventParams)
        {
            // A null FRAME only opens the page, while a non-null one runs the device checks
            // against the page already shown. The FRAME key must exist, since a Dictionary indexer
            // throws KeyNotFoundException for a missing key.
            if (eventParams["FRAME"] == null)
            {
                this.GotoPage(enPageList.frmCommissioningConnId, eventParams);
                return;
            }

            // The as cast yields null when another page is current; the posted callbacks then
            // throw, which most of them catch.
            cManaualRequestData manualRequestDataPage = lcCurrentPage as cManaualRequestData;

            try
            {
                // The flag must already be true on entry; if it is false the step shows the
                // communication error and stops without trying to connect.
                if (!lcConnectionDratarelStatus)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            manualRequestDataPage.SetlblOpe(AppResources.ERR_Dev_TM_COMM, AppResources.ERR_Dev_TM_COMM_MG);
                            manualRequestDataPage.SetActionInError();
                        }
                        catch { }
                    });
                    return;
                }

                // Start looking for IP address
                for (int nRetry = 1; nRetry <= 3; nRetry++)
                {
                    // Each attempt starts from a cleared flag, the WaitingDHCP state and a reset
                    // wait handle, so a leftover signal is cleared before the wait.
                    lcConnectionDratarelStatus = false;
                    lcStatusCommissioning = enStatusCommissioning.WaitingDHCP;
                    lcTimeoutObject.Reset();

                    // Uses the stored device password when isWiFiChange is set, otherwise the soft
                    // access point password constant.
                    lcDeviceManagerThermostat.Connect(lccSoftAP_RemoteHost, isWiFiChange ? cAppData.Instance.Dev_Password : lccSoftAP_RemotePwd, lccSoftAP_RemotePort, false);
                    lcTimeoutObject.WaitOne(lccTimeOutAnswer);
                    // WaitOne ends on a signal or after lccTimeOutAnswer; its return value is
                    // ignored and only the flag decides success.
                    if (lcConnectionDratarelStatus == true)
                        break;

                    lcStatusCommissioning = enStatusCommissioning.Unknown;
                    lcConnectionDratarelStatus = false;
                    this.lcDeviceManagerThermostat.Disconnect();
                    // Example: attempts 1 and 2 disconnect and loop again; attempt 3 also
                    // disconnects, then reports no server and returns.
                    if (nRetry >= 3)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            try
                            {
                                manualRequestDataPage.StopSpinningOperation();
                                TraceIt("MyPage_ActRequest", string.Format("Impossible to find Device IP:{0}", lccSoftAP_RemoteHost), cLogger.enLoggingType.Error);
                                manualRequestDataPage.SetlblOpe(AppResources.COMMISSIONING_NO_SERVER, "");
                                manualRequestDataPage.SetActionInError();
                            }
                            catch (Exception ex)
                            {
                                TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Fatal, ex);
                            }
                        });
                        return;
                    }
                }

                // Check MAC address
                Device.BeginInvokeOnMainThread(() => {
                    manualRequestDataPage.ShowSpinningOperation(AppResources.CHECKING_DEVICE);
                });
                // GetMac marks the pending request: if the state is still GetMac after the wait,
                // the request is treated as unanswered and the step fails.
                this.lcStatusCommissioning = enStatusCommissioning.GetMac;
                this.lcDeviceManagerThermostat.GetMACAddress();
                this.lcTimeoutObject.WaitOne(lccTimeOutAnswer);
                // On success this method neither disconnects nor opens another page.
                if (this.lcStatusCommissioning == enStatusCommissioning.GetMac)
                {
                    this.lcStatusCommissioning = enStatusCommissioning.Unknown;
                    this.lcConnectionDratarelStatus = false;
                    this.lcDeviceManagerThermostat.Disconnect();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            manualRequestDataPage.StopSpinningOperation();
                            TraceIt("MyPage_ActRequest", string.Format("Fail request GetMac"), cLogger.enLoggingType.Error);
                            manualRequestDataPage.SetlblOpe(AppResources.COMMISSIONING_NO_SERVER, string.Empty);
                            manualRequestDataPage.SetActionInError();
                        }
                        catch (Exception ex)
                        {
                            TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Fatal, ex);
                        }
                    });
                    return;
                }
            }
            catch (Exception ex)
            {
                // Exceptions outside the posted callbacks are only logged, and the page gets no
                // error state.
                TraceIt("MyPage_ActRequest", string.Format("Commissioning FAILED"), cLogger.enLoggingType.Fatal, ex);
            }
        }

        /// <summary>
        /// Reconnects and asks the device to scan for WiFi networks, reporting on the
        /// cManualWiFiList page; this method does not read the scan result itself.
        /// </summary>
        public void CommissioningGetWifiList(ref Dictionary<string, Object> eventParams)
        {
            if (eventParams["FRAME"] == null)
            {
                this.GotoPage(enPageList.frmCommissionigGetWifiList, eventParams);
                return;
            }

            cManualWiFiList manualWifiListPage = lcCurrentPage as cManualWiFiList;
            try
            {
                // Start looking for IP address
                for (int nRetry = 1; nRetry <= 3; nRetry++)
                {
                    lcConnectionDratarelStatus = false;
                    // Unlike the other connect loops, attempts here start in the Unknown state
                    // rather than WaitingDHCP.
                    lcStatusCommissioning = enStatusCommissioning.Unknown;
					lcTimeoutObject.Reset();

                    lcDeviceManagerThermostat.Connect(lccSoftAP_RemoteHost, isWiFiChange ? cAppData.Instance.Dev_Password : lccSoftAP_RemotePwd, lccSoftAP_RemotePort, false);
                    lcTimeoutObject.WaitOne(lccTimeOutAnswer);
                    if (lcConnectionDratarelStatus == true)
                        break;

                    lcStatusCommissioning = enStatusCommissioning.Unknown;
                    lcConnectionDratarelStatus = false;
                    lcDeviceManagerThermostat.Disconnect();
                    if (nRetry >= 3)
                    {
                        Device.BeginInvokeOnMainThread(() => {
                            try
                            {
                                manualWifiListPage.StopSpinningOperation();
                                TraceIt("MyPage_ActRequest", string.Format("Impossible to find Device IP:{0}", lccSoftAP_RemoteHost), cLogger.enLoggingType.Error);
                                manualWifiListPage.SetlblOpe(AppResources.COMMISSIONING_NO_SERVER, string.Empty);
                            }
                            catch { }
                        });
                        // Breaks instead of returning, so control reaches the flag check below,
                        // which stops the step before any scan request.
                        break;
                    }
                }

                if (lcConnectionDratarelStatus == false)
                {
                    Device.BeginInvokeOnMainThread(() => {
                        try
                        {
                            manualWifiListPage.StopSpinningOperation();
                            TraceIt("MyPage_ActRequest", string.Format("Impossible to find Device IP:{0}", lccSoftAP_RemoteHost), cLogger.enLoggingType.Error);
                            manualWifiListPage.SetlblOpe(AppResources.COMMISSIONING_NO_SERVER, string.Empty);
                        }
                        catch { }
                    });
                    return;
                }

                // The state is set first, then the handle is signaled and reset, so the handle is
                // unsignaled when the scan request goes out and the wait begins.
                this.lcStatusCommissioning = enStatusCommissioning.GetWiFiList;
                //reset it
                this.lcTimeoutObject.Set();
                this.lcTimeoutObject.Reset();

                //make a spin
                manualWifiListPage.ShowSpinningOperation(AppResources.SCAN_WIFI_LIST);
                //ask for scan
                this.lcDeviceManagerThermostat.GetWiFiList();

                this.lcTimeoutObject.WaitOne(lccTimeOutAnswer);
                // A state still equal to GetWiFiList after the wait counts as an unanswered scan,
                // and the page shows no server.
                if (this.lcStatusCommissioning == enStatusCommissioning.GetWiFiList)
                {
                    this.lcStatusCommissioning = enStatusCommissioning.Unknown;
                    this.lcConnectionDratarelStatus = false;
                    this.lcDeviceManagerThermostat.Disconnect();
                    Device.BeginInvokeOnMainThread(() => {
                        try
                        {
                            manualWifiListPage.StopSpinningOperation();
                            TraceIt("MyPage_ActRequest", string.Format("Fail request GetWiFiList"), cLogger.enLoggingType.Error);
                            manualWifiListPage.SetlblOpe(AppResources.COMMISSIONING_NO_SERVER, string.Empty);
                        }
                        catch { }
                    });
                    return;
                }
                else
                {
                    // On success the connection is closed too; unlike the failure path, the state
                    // is left as it is.
                    this.lcConnectionDratarelStatus = false;
                    this.lcDeviceManagerThermostat.Disconnect();
                }
            }
            catch (Exception ex)
            {
                // Failures here are logged as errors, not fatal, and leave the page unchanged.
                TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format(ex.Message), cLogger.enLoggingType.Error);
            }
        }

        /// <summary>
        /// Stores the entered WiFi password for CommissioningConfiguring and clears the current
        /// page before navigating. The cast throws if WiFiPWD holds a non-string value, and a null
        /// value is stored as null.
        /// </summary>
        public void CommissioningAskWifiPwd(ref Dictionary<string, Object> eventParams)
        {
            this.lcPwdWiFiSelected = (string)eventParams["WiFiPWD"];
            lcCurrentPage = null;
            this.GotoPage(enPageList.frmCommissioningList, eventParams);
        }

        /// <summary>
        /// Has no FRAME check: it connects, sends the selected SSID and password, requests the
        /// configuration, then posts the gateway association request to the main thread.
        /// </summary>
        public void CommissioningConfiguring(ref Dictionary<string, Object> eventParams)
        {
            cCommissioningConfiguring commissioningConfPage = lcCurrentPage as cCommissioningConfiguring;

            // Captured by the WiFi failure callback, which shows whatever value it holds when the
            // callback runs.
            string errorMessage = "";

            // Start looking for IP address
            for (int nRetry = 1; nRetry <= 3; nRetry++)
            {
                lcConnectionDratarelStatus = false;
                lcStatusCommissioning = enStatusCommissioning.WaitingDHCP;
                lcTimeoutObject.Reset();

                lcDeviceManagerThermostat.Connect(lccSoftAP_RemoteHost, isWiFiChange ? cAppData.Instance.Dev_Password : lccSoftAP_RemotePwd, lccSoftAP_RemotePort, false);
                lcTimeoutObject.WaitOne(lccTimeOutAnswer);
                if (lcConnectionDratarelStatus == true)
                    break;

                lcStatusCommissioning = enStatusCommissioning.Unknown;
                lcConnectionDratarelStatus = false;
                lcDeviceManagerThermostat.Disconnect();
            }

            // The loop shows nothing per attempt, so this single error covers all three failed
            // attempts.
            if (lcConnectionDratarelStatus == false)
            {
                Device.BeginInvokeOnMainThread(() => {
                    try
                    {
                        commissioningConfPage.StopSpinningOperation();
                        commissioningConfPage.SetlblOpe(AppResources.COMMISSIONING_ERROR, " (0003)");
                        commissioningConfPage.SetActionInError();
                    }
                    catch { }
                });
                return;
            }

            // Second, set the WIFI box
            errorMessage = " (0004)";
            // Only the spinner is posted; the SetWiFi request below runs on the calling thread
            // without waiting for it.
            Device.BeginInvokeOnMainThread(() => {
                commissioningConfPage.ShowSpinningOperation(AppResources.WIFI_CHANGE);
            });
            {
                // The braces only scope this stage; the state set here is what the checks after
                // each wait compare against.
                this.lcStatusCommissioning = enStatusCommissioning.SetWiFi;
                this.lcDeviceManagerThermostat.SetWiFiList(this.lcWiFiDataSelcted.SSID, this.lcPwdWiFiSelected);

                this.lcTimeoutObject.WaitOne(lccTimeOutAnswer);
                // One resend is made when the first wait ends with the state unchanged; the handle
                // is reset after the resend and just before the second wait.
                if (this.lcStatusCommissioning == enStatusCommissioning.SetWiFi)
                {
                    TraceIt("LcDeviceManagerThermostat_ConnectToserver", string.Format("Fail setting Wifi, retry.."), cLogger.enLoggingType.Error);
                    this.lcDeviceManagerThermostat.SetWiFiList(this.lcWiFiDataSelcted.SSID, this.lcPwdWiFiSelected);
                    this.lcTimeoutObject.Reset();
                    this.lcTimeoutObject.WaitOne(lccTimeOutAnswer);
                }
                

                if (this.lcStatusCommissioning == enStatusCommissioning.SetWiFi)
                {
                    // On failure the state moves to RetWiFiList, not Unknown, and the captured
                    // errorMessage becomes the main label with an empty detail.
                    this.lcStatusCommissioning = enStatusCommissioning.RetWiFiList;
                    this.lcConnectionDratarelStatus = false;
                    this.lcDeviceManagerThermostat.Disconnect();
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            commissioningConfPage.StopSpinningOperation();
                            TraceIt("MyPage_ActRequest", string.Format("Fail setting Wifi"), cLogger.enLoggingType.Error);
                            commissioningConfPage.SetlblOpe(errorMessage, "");
                            commissioningConfPage.SetActionInError();
                        }
                        catch (Exception ex)
                        {
                            TraceIt("MyPage_ActRequest", string.Format(ex.Message), cLogger.enLoggingType.Error);
                        }
                    });
                    return;
                }
                else
                {
                    // On success the connection is closed before the configuration request below
                    // is sent.
                    this.lcConnectionDratarelStatus = false;
                    this.lcDeviceManagerThermostat.Disconnect();
                }
            }

            // Check configuration
            Device.BeginInvokeOnMainThread(() => {
                try
                {
                    commissioningConfPage.ShowSpinningOperation(AppResources.CHECKING_CONF);
                }
                catch (Exception ex)
                {
                    TraceIt("MyPage_ActRequest", string.Format(ex.Message), cLogger.enLoggingType.Error);
                }
            });
            // The configuration request is sent without reconnecting, and it fails if the state is
            // still GetConfiguration after the wait.
            this.lcStatusCommissioning = enStatusCommissioning.GetConfiguration;
            this.lcDeviceManagerThermostat.GetConfiguration();

            this.lcTimeoutObject.WaitOne(lccTimeOutAnswer);
            if (this.lcStatusCommissioning == enStatusCommissioning.GetConfiguration)
            {
                this.lcStatusCommissioning = enStatusCommissioning.Unknown;
                this.lcConnectionDratarelStatus = false;
                this.lcDeviceManagerThermostat.Disconnect();
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("Fail request Configuration"), cLogger.enLoggingType.Error);
                        commissioningConfPage.StopSpinningOperation();
                        commissioningConfPage.SetlblOpe(AppResources.COMMISSIONING_NO_SERVER, string.Empty);
                        commissioningConfPage.SetActionInError();
                    }
                    catch
                    {
                    }
                });
                return;
            }

            // Associate to gateway
            RetryAssGTW = 0;
            // The whole association stage, including the request, the blocking wait and the
            // timeout handling, is posted to the main thread instead of running on the caller.
            Device.BeginInvokeOnMainThread(() => {
                // RetryAssGTW was just set to 0, so the first label is the retry text followed by
                // " 0 ...".
                commissioningConfPage.ShowSpinningOperation(AppResources.ASSOCIATION_RETRY + " " + RetryAssGTW.ToString() + " ...");

                this.lcStatusCommissioning = enStatusCommissioning.ReqSetPortalAss;
                this.lcDeviceManagerThermostat.GatewayPortalAss(this.lcMAC2Find, this.lcSEC_TOCKEN, this.lcGatewayId);

                this.lcTimeoutObject.WaitOne(lccTimeOutAnswer);
                // On timeout the state becomes SetPortalAss and the connection is closed.
                if (this.lcStatusCommissioning == enStatusCommissioning.ReqSetPortalAss)
                {
                    this.lcStatusCommissioning = enStatusCommissioning.SetPortalAss;
                    this.lcConnectionDratarelStatus = false;
                    this.lcDeviceManagerThermostat.Disconnect();
                    Device.BeginInvokeOnMainThread(() => {
                        try
                        {
                            // The current page is looked up again instead of the captured one, and
                            // the null check skips the update when another page is current.
                            cCommissioningConfiguring page = lcCurrentPage as cCommissioningConfiguring;
                            if (page != null)
                            {
                                page.StopSpinningOperation();
                                page.SetlblOpe(AppResources.COMMISSIONING_ERROR, " (0004)");
                                page.SetActionInError();
                            }
                        }
                        catch { }
                    });
                }
            });
            // WAIT until I receice IND_CFG_SET_REQ (see LcDeviceManagerThermostat_ReceivedData)
        }

        public void CommissioningXXXXX(ref Dictionary<string, Object> eventParam)
        {
        }

        /// <summary>
        /// Acts only when the current page is a cManualIP; any other page, or an exception, leaves
        /// the UI unchanged.
        /// </summary>
        public void CommissioningEnd(ref Dictionary<string, Object> eventParams)
        {
            try
            {
                cManualIP manualIp = (lcCurrentPage as cManualIP);
                if (manualIp != null)
                {
                    manualIp.StopSpinningOperation();
                    manualIp.SetlblOpe(AppResources.COMMISSIONING_NO_SERVER, "");
                    manualIp.SetActionInError();
                }
            }
            catch { }
        }

        /// <summary>
        /// Handles the configuration result: a null FRAME opens the end page, a null ACK shows an
        /// error, and otherwise the thermostat's WiFi state is checked before the gateway name is
        /// saved.
        /// </summary>
        public void SendConfiguration_onEnter(ref Dictionary<string, Object> eventParams)
        {
            RetryAssGTW = 0;
            string eventParam;

            // The current page is cast to cPageMasterTypeContent with no null check, so it must be
            // of that type here.
            if (eventParams["FRAME"] == null)
            {
                (this.lcCurrentPage as cPageMasterTypeContent).StopSpinningOperation();
                TraceIt("LCSendConf", string.Format("Data is null "), cLogger.enLoggingType.Info);
                this.GotoPage(enPageList.frmCommissioningEnd, eventParams);
                return;
            }

            // A ref parameter cannot be used inside a lambda, so the dictionary is copied to a
            // local that the main-thread callback passes by ref to OnNotifyApp.
            Dictionary<string, Object> myParams = eventParams;
            cCommissioningEnd commissioningEndPage = lcCurrentPage as cCommissioningEnd;

            eventParam = "ACK";
            // The ACK key must be present; a null value is reported as a send failure with "
            // (0001)", and the connection is left open.
            if (eventParams[eventParam] == null)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        TraceIt("MyPage_ActRequest", string.Format("Fail sending configuration"), cLogger.enLoggingType.Error);
                        commissioningEndPage.StopSpinningOperation();
                        commissioningEndPage.SetlblOpe(AppResources.COMMISSIONING_NO_SERVER, " (0001)", false);
                        commissioningEndPage.SetActionInError();
                    }
                    catch (Exception ex)
                    {
                        TraceIt("MyPage_ActRequest", string.Format(ex.Message), cLogger.enLoggingType.Fatal);
                    }
                });
            }
            else
            {
                (this.lcCurrentPage as cPageMasterTypeContent).StopSpinningOperation();
                this.lcConnectionDratarelStatus = false;
                this.lcDeviceManagerThermostat.Disconnect();

                // Update the gateway name received in a previous frame IND_CFG_GET
                cThermostatServicesProvider service = new cThermostatServicesProvider();
                // This configuration supplies both the WiFi check below and the friendly name
                // saved for the gateway.
                var thConf = service.GetThermostatConfiguration();
                string errorMessage = "";
                // Any WiFi mode other than Joined fails the step; the code shown only separates
                // static IP mode from every other IP mode.
                if (thConf.WiFi_Mode != Get_WiFi_Status.Joined)
                {
                    if(thConf.IPMode == IPMode.Static)
                        errorMessage = " (0011)";
                    else
                        errorMessage = " (0010)";

                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            TraceIt("MyPage_ActRequest", string.Format("Fail setting up configuration"), cLogger.enLoggingType.Error);
                            commissioningEndPage.StopSpinningOperation();

                            // The direct cast throws if another page became current before the
                            // callback runs, and that exception is logged as fatal.
                            var currentEndPage = (cCommissioningEnd)lcCurrentPage;
                            currentEndPage.SetlblOpe(String.Empty, errorMessage, false);
                            currentEndPage.SetActionInError();
                        }
                        catch (Exception ex)
                        {
                            TraceIt("MyPage_ActRequest", string.Format(ex.Message), cLogger.enLoggingType.Fatal);
                        }
                    });
                    return;
                }

                Device.BeginInvokeOnMainThread(() =>
                {
                    try
                    {
                        commissioningEndPage.StopSpinningOperation();
                        this.lcConnectionDratarelStatus = false;
                        this.lcDeviceManagerThermostat.Disconnect();

                        // List.Find returns null when no plant or gateway matches, so the next
                        // access throws; the catch logs it and nothing is saved.
                        var plantGWs = lcAppData.PlantGatewaysInfo.Find(plant => plant.ID == lcPlantID);
                        var gws = plantGWs.Gateways.Find(gateway => gateway.ID == lcGatewayId);
                        gws.Name = thConf.Friendly_name;

                        // Save plant info
                        cAppData.SaveAppData(lcAppData);
                        // The renamed gateway is saved before the connection is restarted for all
                        // gateways of this plant.
                        _connectionService.StartConnection(plantGWs.Gateways, false);
                    }
                    catch (Exception ex)
                    {
                        TraceIt("MyPage_ActRequest", string.Format(ex.Message), cLogger.enLoggingType.Fatal);
                    }

                    // Outside the try, so the app is told the thermostat is commissioned even when
                    // the lookup or save failed.
                    this.OnNotifyApp(enNotifyApp.ThermostatCommissioned, ref myParams);
                });
            }
        }

        public void CommissioningMoreInfo(ref Dictionary<string, Object> eventParams)
        {
        }
    }
}
