/*
 * Runs the device-discovery stage of thermostat commissioning. StartDiscovery starts a brute-force
 * IP scan and polls it once a second until an address is found, lcAbort is set or the tick limit
 * is hit. StartFindingDevice runs a one-second timer that compares the connected SSID with the
 * selected one, then looks the device MAC up over mDNS or falls back to MAC-based discovery. The
 * event handlers report server-connection and login failures, abort the flow, and pass the scan's
 * IP to ConnectToServer. The shared fields lcAbort, events, lcTick and retryNumb link these paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;

using Galsarel.App.Common;
using Galsarel.App.Common.Helpers;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.DeviceManager;
using Galsarel.App.DeviceManager.Thermostat;
using Plugin.Geolocator;
using RESTsrv.Client;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Net.NetworkInformation;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using BrutalForceDriver;
using cUri = System.Uri;

namespace Galsarel.App.Commissioning
{
    public partial class cCommissioning
    {

        /// <summary>
        /// Because the method is async void, callers cannot await it or see its exceptions; any
        /// exception is caught at the end and only reported through LogIt.
        /// </summary>
        public async void StartDiscovery(Action<cLogger.enLoggingType, string> LogIt)
        {
            try
            {
                StatusNotification("MESG_THERMOSTAT_FIND", 0.5);

                // Clearing lcAbort here means an abort from an earlier run does not end the new
                // loop on its first check.
                retryNumb = 0;
                lcAbort = false;

                // The loop polls this static counter, so it is zeroed before the scan starts;
                // otherwise a count left by an earlier scan would end the loop at once.
                cBrutalForceDriver.numberOfIpFound = 0;
                // The device password is used when the chosen Wi-Fi password is the default OTA
                // one or the Wi-Fi is being changed; otherwise the password still to be applied is
                // used.
                DependencyService.Get<cBrutalForceDriver>().BrutalForceFindAllDevicesAsync((lcPwdWiFi == lccDefaultOtaPAssword || isWiFiChange) ? Dev_Password : Dev_ToBeApplyPassword);
                while (cBrutalForceDriver.numberOfIpFound == 0 && !lcAbort)
                {

                    if (BF_test_mode != 0)
                    {
                        // Math.Max runs on every pass but only raises the counter once; after that
                        // the counter is already 8 or more.
                        lcTickBFUdp = Math.Max(lcTickBFUdp, 8);
                    }
                    else
                    {
                        object test_uri = null;
                        // The test URI comes from the page parameters; the cast is inside the try,
                        // so a value that is not a Uri only logs a warning.
                        Params.TryGetValue(Galsarel.App.LibPages.cCommissioningStart.PagePropUdpTestUri, out test_uri);
                        if (test_uri != null)
                        {
                            lcTickBFUdp = Math.Max(lcTickBFUdp, 8);
                            try
                            {
                                lcDeviceManagerThermostat.SetBfTest((cUri)test_uri);
                            }
                            catch (Exception e)
                            {
                                LogIt(cLogger.enLoggingType.Warn, "Exception in StartDiscovery()!! SetBfTest Message: " + e.Message);
                            }
                        }
                    }

                    TraceIt("StartDiscovery", string.Format("New discovery step (lcTickBFUdp = {0})", lcTickBFUdp), cLogger.enLoggingType.Debug, null);
                    // Progress is shown as the current tick out of 30.
                    OnNotifyApp(enNotifyApp.SHOW_KEEP_PATIENCE, lcTickBFUdp, 30, this);

                    // The loop runs about once a second, so after roughly 30 ticks the scan is
                    // cancelled and the page navigates back. In test mode or with a test URI the
                    // counter starts at 8 at least, which leaves about 22 ticks.
                    if (++lcTickBFUdp > 30)
                    {
                        TraceIt("StartDiscovery", "Discovery Canceled after step", cLogger.enLoggingType.Info, null);
                        DependencyService.Get<cBrutalForceDriver>().CancellBrutalForceAsync();
                        DependencyService.Get<cBrutalForceDriver>().AbortIt();
                        CancelInUpdate();
                        StopSpinningOperation();
                        await _page.NavigateBack(false);
                        return;
                    }
                    else if (lcTickBFUdp == 15)
                    {
                        // The counter is incremented before this check, so the halfway point is
                        // the fifteenth pass. Exact equality means the phone is pointed back at
                        // the selected network only once. On success, WaitTimeInMs is extended to
                        // 30000.
                        IWifiMan iwm = DependencyService.Get<IWifiMan>();
                        if (iwm != null && iwm.SetNetworkSsid(lcWiFiDataSelcted.SSID, lcPwdWiFiSelected))
                        {
                            WaitTimeInMs = 30000;
                            TraceIt("StartDiscovery", "Wifi has been set to original configuration. Set the WaitTimeInMs", cLogger.enLoggingType.Info, null);

                        }
                        else
                        {
                            TraceIt("StartDiscovery", "Impossible to re-set Wifi to its original configuration !!", cLogger.enLoggingType.Info, null);
                        }
                    }
                    await Task.Delay(1000);
                }

                // Reached when an IP was found or lcAbort was set; the spinner stops in both
                // cases.
                StopSpinningOperation();

                TraceIt("StartDiscovery", "EXIT", cLogger.enLoggingType.Info, null);
            }
            catch (Exception e)
            {
                LogIt(cLogger.enLoggingType.Warn, "Exception in StartDiscovery()!! Message: " + e.Message);
            }
        }

        /// <summary>
        /// Each one-second tick returns true to keep the timer running. The timer stops after ten
        /// disconnected ticks, after one mDNS attempt, or once lcAbort is set.
        /// </summary>
        private void StartFindingDevice(cCommissioningConfiguring commissioningConfiguringPage)
        {
            string mySSIDFound = null;
            int connectionTick = 0;

            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // This only posts the read to the main thread, so the SSID checked below is the
                // one stored by an earlier tick. On the first tick it is usually still null.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Dictionary<string, object> wifiInfo = new Dictionary<string, object>();
                    OnNotifyApp(enNotifyApp.GET_WIFI_INFO, ref wifiInfo);
                    if (wifiInfo.ContainsKey("WiFiSSID"))
                    {
                        mySSIDFound = (string)wifiInfo["WiFiSSID"];
                    }
                });

                if (!_checkConnectivity.isWifiConnected())
                {
                    // connectionTick counts every disconnected tick and is never reset when Wi-Fi
                    // returns. The == check fires once, at the tenth such tick.
                    if (++connectionTick == 10)
                    {
                        commissioningConfiguringPage.SetFunctionResult(enPageFunctionResult.WIFI_NOT_CONNECTED, null);
                        commissioningConfiguringPage.StopSpinningOperation();
                        return false;
                    }
                }

                string ssidFound = mySSIDFound;
                if (!string.IsNullOrEmpty(ssidFound))
                {
                    // Case, quotes and outer spaces are ignored, so "\"home\"" becomes " HOME "
                    // and then "HOME", which matches a selected "Home".
                    ssidFound = ssidFound.ToUpper().Replace('"', ' ');
                    ssidFound = ssidFound.Trim();
                    string ssidSelected = lcSSIDSelected.ToUpper().Replace('"', ' ');
                    ssidSelected = ssidSelected.Trim();
                    bool isSameSsid = ssidFound == ssidSelected;

                    if (isSameSsid && _checkConnectivity.Is24GHzNetwork())
                    {
                        // The lookup runs off the main thread, where the timer ticks.
                        Task.Run(async () =>
                        {
                        try
                        {
                            // The scan is started without awaiting it; only the fixed delay below
                            // separates it from the read.
                            Task.Run(() => DependencyService.Get<cBrutalForceDriver>().FindMDNSAsync());
                            // Waits 5 s so the background mDNS scan can fill its table before
                            // GetMDNS is read.
                            await Task.Delay(5000);
                            Dictionary<string, string> mdnsDevices = DependencyService.Get<cBrutalForceDriver>().GetMDNS();
                            // Keys are looked up by the upper-cased MAC, matching the form passed
                            // to OnBrutalForceEnd.
                            if (mdnsDevices != null && mdnsDevices.ContainsKey(lcMAC2Find.ToUpper()))
                            {
                                string ipFound = "";
                                mdnsDevices.TryGetValue(lcMAC2Find.ToUpper(), out ipFound);
                                TraceIt("cCommissioning.StartDiscovery", "MAC found via MDNS: " + ipFound, cLogger.enLoggingType.Info, null);
                                // An mDNS hit is reported through OnBrutalForceEnd with success
                                // set to true, so the brute-force end path handles it.
                                lcDeviceManagerThermostat.OnBrutalForceEnd(true, ipFound, lcMAC2Find.ToUpper());
                                return;
                            }

                            // On an mDNS miss, progress notifications are re-enabled and MAC
                            // discovery starts on the main thread with a reset retry count. It
                            // uses the device password when the Wi-Fi is being changed and the
                            // SoftAP remote password otherwise.
                            skipProgressNotifications = false;
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                retryNumb = 0;
                                lcDeviceManagerThermostat.StartDiscoverybyMAC(lcMAC2Find.ToUpper(), isWiFiChange ? cAppData.Instance.Dev_Password : lccSoftAP_RemotePwd);
                            });
                        }
                        catch (Exception e)
                        {
                            TraceIt("StartFindingDevice", e.Message, cLogger.enLoggingType.Warn, e);
                        }
                        });
                        // Returns false whether the lookup succeeds, falls back or throws, so the
                        // timer always stops after one mDNS attempt.
                        return false;
                    }

                    // Reached when the SSID differs or the network is not 2.4 GHz; the selected
                    // network is re-applied on every such tick.
                    Task.Factory.StartNew(() =>
                    {
                        DependencyService.Get<IWifiMan>().SetNetworkSsid(lcWiFiDataSelcted.SSID, lcPwdWiFiSelected);
                    });

                    // lcTick is a shared field not reset here. Once it passes 10, the error label
                    // is rewritten on every later tick while the timer keeps running.
                    lcTick++;
                    if (lcTick > 10)
                    {
                        try
                        {
                            commissioningConfiguringPage.StopSpinningOperation();
                            // When the SSID matches here, only the 2.4 GHz check failed, so the
                            // frequency message is shown; otherwise the wrong-network message is
                            // shown.
                            commissioningConfiguringPage.SetlblOpe(isSameSsid ? FrequencyErrorMessage : WrongWifiErrorMessage, Colon + ssidSelected);
                        }
                        catch (Exception e)
                        {
                            TraceIt("StartFindingDevice", e.Message, cLogger.enLoggingType.Warn, e);
                        }
                    }
                }
                // An empty SSID skips all checks, so the timer keeps polling until abort.
                return !lcAbort;
            });
        }

        /// <summary>
        /// The CONNECT_TO_SERVER result is set even when the current page is not the configuring
        /// page; the error display is only updated on that page.
        /// </summary>
        private void LcDeviceManagerThermostat_ConnectToserver()
        {
            SetFunctionResult(enPageFunctionResult.CONNECT_TO_SERVER, null);

            cCommissioningConfiguring commissioningConfiguringPage = lcCurrentPage as cCommissioningConfiguring;
            if (commissioningConfiguringPage == null)
            {
                return;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    commissioningConfiguringPage.StopWait();
                    TraceIt("LcDeviceManagerThermostat_ConnectToserver", string.Format("Fail setting Wifi"), cLogger.enLoggingType.Info, null);
                    // The " (0002)" suffix is appended to the no-server message shown to the user.
                    commissioningConfiguringPage.SetlblOpe("COMMISSIONING_NO_SERVER", " (0002)");
                    commissioningConfiguringPage.SetActionInError();
                }
                catch (Exception e)
                {
                    LogIt(cLogger.enLoggingType.Warn, "Exception in LcDeviceManagerThermostat_ConnectToServer()!! Message: " + e.Message);
                }
            });
        }

        /// <summary>
        /// Only an Unauthorized result shows the portal message; any other result code shows
        /// PWD_CHANGED.
        /// </summary>
        private void ShowLoginError(cLoginResult loginRes)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                _page?.StopSpinningOperation();
                await new SyncFusionAlert(string.Empty, loginRes.ResultCode.Equals(cLoginResult.enResultCode.Unauthorized) ? AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED : AppResources.PWD_CHANGED, AppResources.OK, null).ShowAsync();
            });
        }

        /// <summary>
        /// The abort work runs on a thread-pool thread, so the caller returns at once.
        /// </summary>
        public void AbortIt()
        {
            ThreadPool.QueueUserWorkItem((object x) =>
            {
                // The whole abort is skipped while lcAbort is already set.
                if (lcAbort)
                {//Commissioning abort is already running. Discard it midiatly
                    return;
                }


                TraceIt("cCommissioning.AbortIt", "Abort an ongoing requested !!", cLogger.enLoggingType.Debug, null);

                enPagesType pageTypeToGo = enPagesType.ThermostatDiscovery;
                Dictionary<string, object> pairs = new Dictionary<string, object>() { { cPageProperty.PageFunctionKey, enPageFunctionResult.EXIT_WITHOUT_SAVING_DATA } };

                if (WaitPageNavBack != null)
                {
                    try
                    {
                        WaitPageNavBack.StopWait();
                    }
                    catch (Exception e)
                    {
                        LogIt(cLogger.enLoggingType.Warn, "Exception in AbortIt() (stop wait page)!! Message: " + e.Message);
                    }
                    // The reference is cleared even if StopWait threw, so a later abort does not
                    // try to stop the same wait page again.
                    WaitPageNavBack = null;
                }

                try
                {
                    DependencyService.Get<cBrutalForceDriver>().AbortIt();
                    // The ThermostatDiscovery page is requested with EXIT_WITHOUT_SAVING_DATA as
                    // its function result.
                    SetFunctionResult(pageTypeToGo, pairs);
                }
                catch (Exception e)
                {
                    LogIt(cLogger.enLoggingType.Warn, "Exception in AbortIt()!! Message: " + e.Message);
                }
            });

        }

        /// <summary>
        /// The scan-end event is handled on a thread-pool thread. The events flags let only one
        /// accepted end event reach ConnectToServer.
        /// </summary>
        public void LcDeviceManagerThermostat_BrutalForceEnded(object sender, cDeviceManagerEventsArgs.cBrutalForceStop arg)
        {
            ThreadPool.QueueUserWorkItem((object x) =>
            {
                // With the EnPassword bit masked out, the event is dropped when EnBrutalEnded is
                // the only flag left. This stops a second end event from connecting again.
                if ((events & ~EnPassword) == EnBrutalEnded)
                {
                    return;
                }

                TraceIt("cCommissioning.LcDeviceManagerThermostat_BrutalForceEnded", "event", cLogger.enLoggingType.Debug, null);

                string IP2Use;

                if (!arg.m_IsTestMode)
                {//Normal process
                    IP2Use = arg.m_IP;
                    // The flag is set before connecting, so an end event arriving later is dropped
                    // by the check above.
                    events |= EnBrutalEnded;
                }
                else
                {//Test mode for thermostat URL
                    cTUri.enTestUriType uriType = cTestUri.Instance.GetUriType();
                    switch (uriType)
                    {
                        case cTUri.enTestUriType.limit_AC_BF:
                        case cTUri.enTestUriType.limit_IPv4:
                            TraceIt("cCommissioning.LcDeviceManagerThermostat_BrutalForceEnded", String.Format("brutalForceEnd IP: {0}", arg.m_IP), cLogger.enLoggingType.Debug, null);
                            IP2Use = arg.m_IP;
                            events |= EnBrutalEnded;
                            break;
                        case cTUri.enTestUriType.limit_IPv4_OnlyOne:
                            bool _isGoodIP = cUtilities.checkAcAdapterIpCompliancy(arg.m_IP);
                            TraceIt("cCommissioning.LcDeviceManagerThermostat_BrutalForceEnded", String.Format("brutalForceEnd IP: {0} isGoodIP: {1}", arg.m_IP, _isGoodIP.ToString()), cLogger.enLoggingType.Debug, null);

                            if (!_isGoodIP)
                            {
                                // Rejected IPs return without setting EnBrutalEnded, so a later
                                // end event with a compliant IP is still accepted.
                                return;
                            }
                            else
                            {
                                IP2Use = arg.m_IP;
                                events |= EnBrutalEnded;
                            }
                            break;
                        // Other test URI types do not come from discovery, so the event is dropped
                        // and the flag stays clear.
                        default:
                            TraceIt("cCommissioning.LcDeviceManagerThermostat_BrutalForceEnded", string.Format("brutalForceEnd not dot from discovery, current test type: {0}!", uriType.ToString()), cLogger.enLoggingType.Debug, null);
                            return;
                    }
                }
                TraceIt("cCommissioning.LcDeviceManagerThermostat_BrutalForceEnded", String.Format("try to connect to : {0}... arg.m_mac {1}", IP2Use, arg.m_mac), cLogger.enLoggingType.Debug, null);
                // The connection is attempted before BF_END is reported as the function result.
                ConnectToServer(IP2Use, arg.m_mac);
                SetFunctionResult(enPageFunctionResult.BF_END, null);

            });

        }


    }
}
