/*
 * Handles the thermostat device manager's event callbacks during commissioning and drives a state
 * machine kept in lcStatusCommissioning. On each connection to the device, the connect handler
 * starts the step that the current state selects: the MAC request, the network write, or the
 * portal association with retries. Replies arrive in the received-data handler, which checks that
 * the reply matches the state, advances the state and signals lcTimeoutObject so that the
 * background task waiting on it stops waiting. A wait that ends with the state unchanged counts as
 * no answer: the device is disconnected and the current page shows an error. Discovery callbacks
 * report progress and, once the gateway is found, start either portal association or a Wi-Fi
 * change. UI work is posted to the main thread, while device requests and waits run on the thread
 * pool.
 */
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using CheckConnectivity;
using RESTsrv.Client;
using Syncfusion.XForms.PopupLayout;
using Xamarin.Forms.Xaml;
using System.IO;
using cScanWifi = Galsarel.App.Common.cWiFiData;

namespace Galsarel.App.Commissioning
{
    public partial class cCommissioning
    {
        #region EVENTS_REGISTRED
        /// <summary>
        /// Called for each message the device manager receives. TypeMessage selects the branch, and
        /// lcStatusCommissioning decides whether the message is expected, so a reply that arrives
        /// in another state is dropped without effect. Params carries the payload keys (ACK, NACK,
        /// MAC, IP, WifiRetList, thermostat_file_content). Exceptions thrown on this thread are
        /// traced and swallowed. Work posted to the main thread or to Task.Run runs outside this
        /// try block and has its own handling.
        /// </summary>
        private void LcDeviceManagerThermostat_ReceivedData(Guid ID_Marker, enCommandContent TypeMessage, Dictionary<string, object> Params)
        {
            try
            {
                TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("RX DRATAREL Message:{0} StatusCommissioning:{1}", TypeMessage.ToString(), lcStatusCommissioning.ToString()), cLogger.enLoggingType.Trace);
                switch (TypeMessage)
                {
                    case enCommandContent.RetGetMAC:
                        // A MAC reply is accepted only while the GetMac step is awaited, and only
                        // when it carries ACK.
                        if (lcStatusCommissioning == enStatusCommissioning.GetMac && Params.ContainsKey("ACK"))
                        {
                            TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("RX DRATAREL RETMAC:{0}", Params["ACK"].ToString()), cLogger.enLoggingType.Trace);

                            // MAC is optional. Without it, lcMAC2Find keeps its earlier value,
                            // which is later used for rediscovery by MAC and for portal
                            // association.
                            if (Params.ContainsKey("MAC"))
                            {
                                lcMAC2Find = Params["MAC"].ToString();
                            }

                            // The state advances before the signal so the GetMac waiter in the
                            // connect handler wakes, finds the state is no longer GetMac and skips
                            // its failure path. Calling Set and then Reset at once releases that
                            // waiter and re-arms the handle, so the GetWiFiList wait below blocks
                            // until its own reply arrives.
                            lcStatusCommissioning = enStatusCommissioning.GetWiFiList;
                            lcTimeoutObject.Set();
                            lcTimeoutObject.Reset();

                            (lcCurrentPage as cPageMasterTypeContent).ShowSpinningOperation(AppResources.ResourceManager.GetString("SCAN_WIFI_LIST"));
                            // The Wi-Fi list request and its wait run on the thread pool, so this
                            // handler returns and the reply can be delivered while the task
                            // blocks.
                            Task.Run(() =>
                            {
                                //Send to DRATAREL Data
                                lcDeviceManagerThermostat.GetWiFiList();

                                //Wait Answer
                                lcTimeoutObject.WaitOne(lccTimeOutAnswer /*Timeout*/);

                                // If the state is still GetWiFiList after the wait, no Wi-Fi list
                                // reply was accepted within lccTimeOutAnswer. Falling back to
                                // Unknown makes the next connection start again from the MAC
                                // request.
                                if (lcStatusCommissioning == enStatusCommissioning.GetWiFiList)
                                {
                                    lcStatusCommissioning = enStatusCommissioning.Unknown;
                                    lcConnectionDratarelStatus = false;
                                    lcDeviceManagerThermostat.Disconnect();
                                    // The failure display is posted to the main thread, and
                                    // exceptions raised there are logged, because the outer try no
                                    // longer covers them.
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        try
                                        {

                                            TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("Fail request GetWiFiList"), cLogger.enLoggingType.Trace);
                                            // The error is shown only when the current page is
                                            // cManaualRequestData; on any other page the failure
                                            // is only traced.
                                            var CommissioningConfPage = lcCurrentPage as cManaualRequestData;
                                            if (CommissioningConfPage != null)
                                            {                                                
                                                CommissioningConfPage.StopSpinningOperation();
                                                CommissioningConfPage.SetlblOpe("COMMISSIONING_NO_SERVER", string.Empty);
                                                CommissioningConfPage.SetActionInError();
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            LogIt(cLogger.enLoggingType.Error, "Exception in LcDeviceManagerThermostat_ReceivedData()!! Message: " + ex.Message);
                                        }
                                    });
                                }
                            });
                        }
                        break;

                    // A Wi-Fi list reply is accepted only in the GetWiFiList state with ACK. It is
                    // handled only when the current page's type is exactly cManaualRequestData or
                    // cManualWiFiList, because the GetType comparison does not match derived
                    // types.
                    case enCommandContent.RetGetWifiList:
                        if (lcStatusCommissioning == enStatusCommissioning.GetWiFiList && Params.ContainsKey("ACK"))
                        {
                            if (lcCurrentPage.GetType().Equals(typeof(cManaualRequestData)))
                            {
                                cManaualRequestData manualRequestDataPage = lcCurrentPage as cManaualRequestData;
                                if (manualRequestDataPage != null)
                                {
                                    manualRequestDataPage.StopSpinningOperation();
                                    TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("RX DRATAREL RetWiFiList"), cLogger.enLoggingType.Trace);
                                    // Moving to RetWiFiList and signalling ends the GetWiFiList
                                    // wait without an error. RetWiFiList is also the state in
                                    // which the next connection to the device writes the selected
                                    // network.
                                    lcStatusCommissioning = enStatusCommissioning.RetWiFiList;
                                    lcTimeoutObject.Set();

                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        // The payload is parsed on the main thread, and the result
                                        // replaces the shared
                                        // cApplicationParameters.Instance.WifiList that the page
                                        // then receives.
                                        if (Params.ContainsKey("WifiRetList"))
                                        {
                                            TraceIt("NetScan_WiFiList", "WiFiList Params ACCESSPOINTS", cLogger.enLoggingType.Trace);
                                            cScanWifi_FefeniCommunication_Localization loc4WifiList = new cScanWifi_FefeniCommunication_Localization();

                                            cApplicationParameters.Instance.WifiList = loc4WifiList.GetList(Params["WifiRetList"]);

                                            foreach (var item in cApplicationParameters.Instance.WifiList)
                                            {
                                                TraceIt("NetScan_WiFiList", item.ToString(), cLogger.enLoggingType.Trace);
                                            }

                                            // SetLists hands the new list to the page before
                                            // CheckState runs, so the check sees the fresh
                                            // entries.
                                            manualRequestDataPage.SetLists(cApplicationParameters.Instance.WifiList);
                                            manualRequestDataPage.CheckState();


                                        }
                                        else
                                        {
                                            TraceIt("NetScan_WiFiList", "WiFiList Params null", cLogger.enLoggingType.Trace);
                                            // Without a WifiRetList key, the shared list is
                                            // replaced by an empty collection rather than keeping
                                            // the entries of an earlier scan.
                                            cApplicationParameters.Instance.WifiList = new ObservableCollection<cScanWifi>();
                                            manualRequestDataPage.CheckState();
                                        }
                                    });

                                }
                            }
                            else if (lcCurrentPage.GetType().Equals(typeof(cManualWiFiList)))
                            {
                                // The manual Wi-Fi list page gets the same handling, but it
                                // receives the list through SetListWiFi.
                                cManualWiFiList cManualWiFiListPage = lcCurrentPage as cManualWiFiList;

                                if (cManualWiFiListPage != null)
                                {
                                    cManualWiFiListPage.StopSpinningOperation();
                                    TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("RX DRATAREL RetWiFiList"), cLogger.enLoggingType.Trace);
                                    lcStatusCommissioning = enStatusCommissioning.RetWiFiList;
                                    lcTimeoutObject.Set();

                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        if (Params.ContainsKey("WifiRetList"))
                                        {
                                            TraceIt("NetScan_WiFiList", "WiFiList Params ACCESSPOINTS", cLogger.enLoggingType.Trace);
                                            cScanWifi_FefeniCommunication_Localization loc4WifiList = new cScanWifi_FefeniCommunication_Localization();

                                            cApplicationParameters.Instance.WifiList = loc4WifiList.GetList(Params["WifiRetList"]);

                                            foreach (var item in cApplicationParameters.Instance.WifiList)
                                            {
                                                TraceIt("NetScan_WiFiList", item.ToString(), cLogger.enLoggingType.Trace);
                                            }

                                            cManualWiFiListPage.SetListWiFi(cApplicationParameters.Instance.WifiList);
                                            cManualWiFiListPage.CheckState();

                                        }
                                        else
                                        {
                                            TraceIt("NetScan_WiFiList", "WiFiList Params null", cLogger.enLoggingType.Trace);
                                            cApplicationParameters.Instance.WifiList = new ObservableCollection<cScanWifi>();
                                        }
                                    });
                                }
                            }
                        }
                        break;

                    // A configuration reply is accepted in the GetConfiguration state, which is
                    // set after the portal association is acknowledged.
                    case enCommandContent.RetGetConfiguration:
                        if (lcStatusCommissioning == enStatusCommissioning.GetConfiguration && Params.ContainsKey("ACK"))
                        {
                            TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("RX DRATAREL RETCONFIGURATION:{0}", Params["thermostat_file_content"].ToString()), cLogger.enLoggingType.Trace);

                            // The content is kept in lcConfigFind; without the key, the previous
                            // value is what gets parsed below.
                            if (Params.ContainsKey("thermostat_file_content"))
                            {
                                lcConfigFind = Params["thermostat_file_content"].ToString();
                            }

                            Device.BeginInvokeOnMainThread(() =>
                            { 
                                // _isDownloading chooses between importing the configuration file
                                // and ending the commissioning on the configuring page with
                                // EndCommissioning set to true.
                                if (_isDownloading)
                                {
                                    PlantSetting plantSetting = new PlantSetting();
                                    int start = -1;
                                    int end = -1;

                                    try
                                    {
                                        TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("File contant — 1"), cLogger.enLoggingType.Trace);

                                        // The JSON object is cut from the first '{' to the last
                                        // '}', so text around it is dropped. Example: for
                                        // xx{"a":1}yy, start is 2 and end is 8, and Substring(2,
                                        // 7) yields {"a":1}.
                                        start = lcConfigFind.IndexOf("{");
                                        end = lcConfigFind.LastIndexOf("}");

                                        TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("File contant — 2"), cLogger.enLoggingType.Trace);

                                        if (start >= 0 && end >= 0)
                                        {
                                            string dataToDeserialize = lcConfigFind.Substring(start, end - start + 1);
                                            TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("File contant — 3"), cLogger.enLoggingType.Trace);

                                            plantSetting = plantSetting.DeserializeJSONFromString<PlantSetting>(dataToDeserialize);
                                            TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("File contant — 4"), cLogger.enLoggingType.Trace);
                                        }
                                        else
                                        {
                                            // Without a brace pair, the whole string is handed to
                                            // the parser as it is.
                                            plantSetting = plantSetting.DeserializeJSONFromString<PlantSetting>(lcConfigFind);
                                            TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("File contant — 5"), cLogger.enLoggingType.Trace);
                                        }

                                        // The parsed setting is stored and sent to the cloud as a converted one is below.
                                        File.WriteAllText(cMacroDevice.getInstance().GetDocumentPath() + "PlantSetting.json", System.Text.Json.JsonSerializer.Serialize(plantSetting));
                                        TranferToCloud(lcSelectedPlantId);
                                    }
                                    catch(Exception ex)
                                    {
                                        // If no braces were found, a failed parse reports an
                                        // error. If braces were found but the JSON did not parse,
                                        // the content is converted with ParseDratarelToPlantSetting,
                                        // written to PlantSetting.json in the document path
                                        // (overwriting any earlier file), and sent to the cloud
                                        // for lcSelectedPlantId.
                                        if (start < 0 || end < 0)
                                        {
                                            SetError();
                                        }
                                        else
                                        {
                                            System.IO.StreamWriter fileToWrite = File.CreateText(cMacroDevice.getInstance().GetDocumentPath() + "PlantSetting.json");
                                            string JsonString = System.Text.Json.JsonSerializer.Serialize(Galsarel.App.Common.cUtilityClass.ParseDratarelToPlantSetting(lcConfigFind));
                                            fileToWrite.Write(JsonString);
                                            fileToWrite.Close();  
                                            
                                            TranferToCloud(lcSelectedPlantId);
                                        }
                                    }

                                    // The flag is cleared after both the parsed path and the
                                    // converted path. A later configuration reply therefore ends
                                    // the commissioning instead of importing again, unless the
                                    // flag is set once more.
                                    _isDownloading = false;
                                }
                                else
                                {
                                    (lcCurrentPage as cCommissioningConfiguring)?.SetFunctionResult(enPageFunctionResult.Commissioning_End, new Dictionary<string, object> { { "EndCommissioning", true } });
                                }
                            });
                        }
                        break;

                    // Replies to the network write, the portal association and the configuration
                    // writes arrive with this content type. The branch is therefore chosen by the
                    // step currently awaited.
                    case enCommandContent.NotOk:
                        switch (lcStatusCommissioning)
                        {
                            case enStatusCommissioning.SetWiFi:
                                // An acknowledged network write moves the state to RetSetWiFi and
                                // signals the handle for any thread waiting on that step.
                                if (Params.ContainsKey("ACK"))
                                {
                                    TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("RX DRATAREL RETWIFI:{0}", Params["ACK"].ToString()), cLogger.enLoggingType.Trace);
                                    lcStatusCommissioning = enStatusCommissioning.RetSetWiFi;
                                    lcTimeoutObject.Set();

                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        var CommissioningConfPage = lcCurrentPage as Galsarel.App.LibPages.cCommissioningConfiguring;
                                        if (CommissioningConfPage != null)
                                        {
                                            // The device may report its LAN address. It is stored
                                            // only when the configuring page is current, and the
                                            // write happens on the main thread after this handler
                                            // has returned.
                                            if (Params.ContainsKey("IP"))
                                            {
                                                lcLAN_IP = Params["IP"].ToString();
                                            }
                                        }
                                    });
                                }
                                break;
                            // Both the first association reply and replies to resent requests land
                            // here. Setting AnsSetPortalAss and signalling stops the retry loop in
                            // the connect handler, which breaks as soon as the state leaves
                            // ReqSetPortalAss.
                            case enStatusCommissioning.ReqSetPortalAss:
                            case enStatusCommissioning.AnsSetPortalAss:
                                lcStatusCommissioning = enStatusCommissioning.AnsSetPortalAss;
                                lcTimeoutObject.Set();

                                var commissioningConfPage = lcCurrentPage as cCommissioningConfiguring;
                                if (commissioningConfPage != null)
                                {
                                    // On ACK, the next step is the configuration request. The
                                    // state is set to GetConfiguration before the send so the
                                    // configuration reply is accepted, and Reset re-arms the
                                    // handle; no wait follows this request here.
                                    if (Params.ContainsKey("ACK"))
                                    {
                                        TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("RX DRATAREL SetPortalAss:{0}", Params["ACK"].ToString()), cLogger.enLoggingType.Trace);
                                        commissioningConfPage.ShowSpinningOperation(AppResources.REQUESTING_CONF);

                                        lcStatusCommissioning = enStatusCommissioning.GetConfiguration;
                                        lcTimeoutObject.Set();

                                        lcTimeoutObject.Reset();

                                        Task.Run(() =>
                                        {
                                            //Send to DRATAREL Data for request thermostat_file_content
                                            lcDeviceManagerThermostat.GetConfiguration();

                                        });
                                    }
                                    else if (Params.ContainsKey("NACK"))
                                    {
                                        TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("RX DRATAREL SetPortalAss:{0}", Params["NACK"].ToString()), cLogger.enLoggingType.Trace);

                                        // Each NACK counts toward RetryAssGTW. Example: a counter
                                        // of 1 after this increment causes a resend, and the
                                        // increment that reaches 3 gives up.
                                        RetryAssGTW++;

                                        // On giving up, the device is disconnected and the
                                        // plant-gateway link is removed through DeletePlant_GTW.
                                        // The error code shown depends on lcGatewayId: (0001) when
                                        // it is negative, (0002) otherwise.
                                        if (RetryAssGTW >= 3)
                                        {

                                                lcConnectionDratarelStatus = false;
                                                lcDeviceManagerThermostat.Disconnect();
                                                DeletePlant_GTW(lcPlantID, lcGatewayId);

                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    try
                                                    {
                                                        if (lcGatewayId < 0)
                                                        {
                                                            commissioningConfPage.SetlblOpe("COMMISSIONING_ERROR", " (0001)");
                                                            commissioningConfPage.SetActionInError();
                                                        }
                                                        else
                                                        {
                                                            commissioningConfPage.SetlblOpe("COMMISSIONING_ERROR", " (0002)");
                                                            commissioningConfPage.SetActionInError();
                                                        }
                                                    }
                                                    catch (Exception ex)
                                                    {
                                                        LogIt(cLogger.enLoggingType.Error, "Exception in LcDeviceManagerThermostat_ReceivedData()!! Message: " + ex.Message);
                                                    }
                                                });
                                        }
                                        else
                                        {
                                            // The state stays AnsSetPortalAss, so the reply to
                                            // this resend is handled by this same branch.
                                            lcTimeoutObject.Reset();
                                            Task.Run(() =>
                                            {
                                                //1.- PortalAss
                                                lcDeviceManagerThermostat.GatewayPortalAss(lcMAC2Find, lcSEC_TOCKEN, lcGatewayId);

                                            });
                                        }
                                    }
                                }
                                break;
                            // An acknowledged configuration write leads to
                            // ApplicationParameters_Send on the main thread; the state is left as
                            // it was.
                            case enStatusCommissioning.SetConfiguration:
                                if (Params.ContainsKey("ACK"))
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        ApplicationParameters_Send();
                                    });
                                }
                                break;
                            // The first configuration write is acknowledged by moving to
                            // RetSetConfiguration and signalling any waiter.
                            case enStatusCommissioning.SetFirstConfiguration:
                                if (Params.ContainsKey("ACK"))
                                {
                                    TraceIt("LcDeviceManagerThermostat_ReceivedData", string.Format("RX ACK FOR DRATAREL SETCONFIGURATION:{0}", Params["ACK"].ToString()), cLogger.enLoggingType.Trace);
                                    lcStatusCommissioning = enStatusCommissioning.RetSetConfiguration;
                                    lcTimeoutObject.Set();
                                }
                                break;
                        }
                        break;
                }
            }
            catch(Exception ex)
            {
                TraceIt("LcDeviceManagerThermostat_ReceivedData", ex.Message, cLogger.enLoggingType.Exception, ex);
            }
        }
        /// <summary>
        /// Only clears the connection flag. The commissioning state is left as it is and no waiter
        /// is signalled, so a pending wait runs until its timeout.
        /// </summary>
        private void LcDeviceManagerThermostat_DisconnectToServer(Guid ID_Marker, string ipAddress, bool isIDrejected = false)
        {
            lcConnectionDratarelStatus = false;
            TraceIt("LcDeviceManagerThermostat_DisconnectToServer", string.Format("Events"), cLogger.enLoggingType.Trace);
        }

        /// <summary>
        /// Runs on each successful connection to the device. Set releases any thread waiting for
        /// the connection itself, and the current state picks the step that runs over this
        /// connection.
        /// </summary>
        private void LcDeviceManagerThermostat_ConnectToserver(System.Guid ID_Marker, string ipAddress, string FCodeServer, string UCodeServer)
        {
            lcConnectionDratarelStatus = true;
            lcTimeoutObject.Set();

            TraceIt("LcDeviceManagerThermostat_ConnectToserver",
                string.Format("Connect to server FC:{0} UC:{1} StatusCommissioning:{2}", FCodeServer, UCodeServer, lcStatusCommissioning.ToString()), cLogger.enLoggingType.Trace);

            switch (lcStatusCommissioning)
            {
                // Unknown starts the sequence with the MAC request. Reset comes before the task so
                // the Set just above cannot satisfy the task's wait for the MAC reply. The state
                // is set to GetMac before the request is sent, so even a fast reply is accepted.
                case enStatusCommissioning.Unknown:
                    lcTimeoutObject.Reset();
                    Task.Run(() =>
                    {
                        #region DRATAREL_GetMac
                        //Send to DRATAREL Data
                        lcStatusCommissioning = enStatusCommissioning.GetMac;
                        lcDeviceManagerThermostat.GetMACAddress();

                        //Wait Answer
                        lcTimeoutObject.WaitOne(lccTimeOutAnswer /*Timeout*/);

                        // If the state is still GetMac after the wait, no MAC reply was accepted
                        // within lccTimeOutAnswer. The state returns to Unknown and the device is
                        // disconnected, so a new connection starts over.
                        if (lcStatusCommissioning == enStatusCommissioning.GetMac)
                        {
                            lcStatusCommissioning = enStatusCommissioning.Unknown;
                            lcConnectionDratarelStatus = false;
                            lcDeviceManagerThermostat.Disconnect();
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                try
                                {
                                    TraceIt("LcDeviceManagerThermostat_ConnectToserver", string.Format("Fail request GetMac"), cLogger.enLoggingType.Trace);
                                    var CommissioningConfPage = lcCurrentPage as cManaualRequestData;
                                    if (CommissioningConfPage != null)
                                    {
                                        CommissioningConfPage.StopSpinningOperation();
                                        CommissioningConfPage.SetlblOpe("COMMISSIONING_NO_SERVER", string.Empty);
                                        CommissioningConfPage.SetActionInError();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogIt(cLogger.enLoggingType.Error, "Exception in LcDeviceManagerThermostat_ConnectToServer()!! Message: " + ex.Message);
                                }
                            });
                        }
                        #endregion
                    });

                    break;

                // RetWiFiList means the list was received, and this connection is used to write
                // the selected network. The write runs only when the configuring page is current.
                case enStatusCommissioning.RetWiFiList:
                    #region DRATAREL_SetNetwork
                    var commissioningConfiguringPage = lcCurrentPage as cCommissioningConfiguring;
                    if (commissioningConfiguringPage != null)
                    {
                        commissioningConfiguringPage.ShowSpinningOperation(AppResources.SET_NET_THERMOSTAT);

                        lcTimeoutObject.Reset();

                        Task.Run(() =>
                        {
                            TraceIt($"{nameof(LcDeviceManagerThermostat_ConnectToserver)}", "Writing DRATAREL network", cLogger.enLoggingType.Trace);

                            // A blank SSID sends nothing. SSIDs longer than 22 characters are cut
                            // to their first 22, so a 30-character name is sent as characters 0 to
                            // 21; the password is sent unchanged.
                            if (!string.IsNullOrWhiteSpace(lcDRATAREL_SSID))
                            {
                                if (lcDRATAREL_SSID.Length <= 22)
                                {
                                    lcDeviceManagerThermostat.SetWiFiList(lcDRATAREL_SSID, lcDRATAREL_SSIDPSW);
                                }
                                else
                                {
                                    lcDeviceManagerThermostat.SetWiFiList(lcDRATAREL_SSID.Substring(0, 22), lcDRATAREL_SSIDPSW);
                                }
                            }
                        });
                    }
                    #endregion
                    break;

                // Associates the gateway with the portal using lcMAC2Find, lcSEC_TOCKEN and
                // lcGatewayId. This runs only when the configuring page is current.
                case enStatusCommissioning.SetPortalAss:
                    #region DRATAREL_PortalAss
                    lcTimeoutObject.Reset();

                    Task.Run(() =>
                    {
                        var portalAssPage = lcCurrentPage as cCommissioningConfiguring;
                        if (portalAssPage != null)
                        {
                            // The association is tried up to three times. Attempt 1 sends and
                            // waits; if the state is still ReqSetPortalAss, the page shows retry 1
                            // and retryCount becomes 2. After the third unanswered wait,
                            // retryCount is 4 and the loop ends. A reply that changes the state
                            // breaks out early.
                            int retryCount = 1;

                            do
                            {
                                // The state is set before each send so the reply handler
                                // recognizes the answer as belonging to this request.
                                lcStatusCommissioning = enStatusCommissioning.ReqSetPortalAss;
                                lcDeviceManagerThermostat.GatewayPortalAss(lcMAC2Find, lcSEC_TOCKEN, lcGatewayId);

                                lcTimeoutObject.WaitOne(lccTimeOutAnswer);

                                if (lcStatusCommissioning != enStatusCommissioning.ReqSetPortalAss)
                                {
                                    break;
                                }

                                portalAssPage.ShowSpinningOperation(AppResources.ASSOCIATION_RETRY + ' ' + retryCount.ToString() + " ...");
                                retryCount++;
                            }
                            while (retryCount <= 3);

                            // If the state is still ReqSetPortalAss, all three attempts went
                            // unanswered. The state is put back to SetPortalAss, the device is
                            // disconnected and error (0004) is shown.
                            if (lcStatusCommissioning == enStatusCommissioning.ReqSetPortalAss)
                            {
                                lcStatusCommissioning = enStatusCommissioning.SetPortalAss;
                                lcConnectionDratarelStatus = false;

                                lcDeviceManagerThermostat.Disconnect();

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        portalAssPage.SetlblOpe("COMMISSIONING_ERROR", " (0004)");
                                        portalAssPage.SetActionInError();
                                    }
                                    catch (Exception ex)
                                    {
                                        LogIt(cLogger.enLoggingType.Error, "Exception in LcDeviceManagerThermostat_ConnectToServer()!! Message: " + ex.Message);
                                    }
                                });
                            }
                        }
                    });
                    #endregion
                    break;
            }
        }

        /// <summary>
        /// Called when discovery finishes. deviceFound false means no gateway answered; true passes
        /// the gateway's IP and MAC.
        /// </summary>
        public void LcDeviceManagerThermostat_BrutalForceEnd(bool deviceFound, string ipAddress = "", string macAddress = "")
        {
            string method = "LcDeviceManagerThermostat_BrutalForceEnd";

            if (!deviceFound)
            {
                #region UPNP_DRATAREL IP Response UDP 
                var page = lcCurrentPage as cPageMasterTypeContent;
                if (page != null)
                {

                    // The first miss retries discovery once by MAC with a ConnectTimeout of 350,
                    // using the device password during a Wi-Fi change and lccSoftAP_RemotePwd
                    // otherwise. A later miss stops the spinner and returns to the previous page.
                    // retryNumb is raised inside the posted action, so it changes only when the
                    // main thread runs it.
                    if (retryNumb == 0)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            retryNumb++;
                            if (lcDeviceManagerThermostat != null)
                            {
                                lcDeviceManagerThermostat.ConnectTimeout = 350;
                                lcDeviceManagerThermostat.StartDiscoverybyMAC(lcMAC2Find.ToUpper(), isWiFiChange ? cAppData.Instance.Dev_Password : lccSoftAP_RemotePwd);
                            }
                        });
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            page.StopSpinningOperation();
                            page.SetFunctionResult(enPageFunctionResult.BackToPage, null);
                        });
                    }
                }
                #endregion
            }
            else
            {
                #region got IP Response UDP
                // In WPS commissioning, each found device is collected into lcUPNPDeviceList
                // instead of being used at once. The probe object holds only the MAC, so the
                // duplicate check depends on how cUPNPDevice compares for equality.
                if (lcIsCommissioningWPS)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        var updevice = new cUPNPDevice
                        {
                            MAC = macAddress
                        };
                        if (lcUPNPDeviceList.IndexOf(updevice) < 0)
                        {
                            lcUPNPDeviceList.Add(new cUPNPDevice
                            {
                                IP = ipAddress,
                                MAC = macAddress
                            });
                        }
                    });
                }
                else
                {
                    // Set before posting, so progress events that arrive after the device was
                    // found no longer redraw the page.
                    skipProgressNotifications = true;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            lcDeviceManagerThermostat?.StopDiscovery();

                            if (isWiFiChange)
                            {
                                TraceIt(method, "WiFi of Gateway changed successfully MAC:" + macAddress + " IP:" + ipAddress, cLogger.enLoggingType.Trace);
                                ChangeWifi();                           
                            }
                            else
                            {
                                TraceIt(method, "UPNP found Gateway MAC:" + macAddress + " IP:" + ipAddress, cLogger.enLoggingType.Trace);
                                // _selectedPlantId is parsed as an int. "42" sends plant id 42,
                                // while text that is not a number, such as "abc", sends 0.
                                if (int.TryParse(_selectedPlantId, out int plantIdToSet))
                                {
                                    PortalAssociation(macAddress, ipAddress, plantIdToSet);
                                }
                                else
                                {
                                    PortalAssociation(macAddress, ipAddress, 0);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogIt(cLogger.enLoggingType.Error, "Exception in " + method + "()!! Message: " + ex.Message);
                        }
                    });
                }

                #endregion
            }
        }

        /// <summary>
        /// Handles discovery progress. perc arrives as text and is ignored when it does not parse
        /// as an int, and nothing is shown once skipProgressNotifications is set.
        /// </summary>
        private void LcDeviceManagerThermostat_DiscoveryProgress(string perc, int phase)
        {
            if (skipProgressNotifications)
            {
                return;
            }

            var page = lcCurrentPage as cPageMasterTypeContent;
            if (page != null)
            {
                try
                {
                    if (int.TryParse(perc, out int percent))
                    {
                        // The progress display is shown again when it is not yet available or the
                        // phase has changed, so each phase gets its own label: phase 2 shows the
                        // finding-device text and any other phase shows the network-scan text.
                        // Example: phase 1 at 40 followed by phase 2 at 5 re-shows the display
                        // with the new label and sets it to 5.
                        if (!page.IsSpinningWheelProgressAvailable || _discoveryPhase != phase)
                        {
                            _discoveryPhase = phase;
                            page.ShowProgress(phase == 2 ? AppResources.COMMISSIONING_FINDING_DEVICE : AppResources.SCANNING_NETWORK);
                        }

                        page.UpdateProgress(percent);
                    }
                }
                catch (Exception ex)
                {
                    LogIt(cLogger.enLoggingType.Error, "Exception in LcDeviceManagerThermostat_DiscoveryProgress()!! Message: " + ex.Message);
                }
            }
        }
        #endregion

        #region PUBLIC_METHODS
        /// <summary>
        /// Raises ForceScan from the thread pool with EndCommissioning false and DeviceWifiChange
        /// true. param is passed by ref, so the handler may replace the dictionary, but the result
        /// is not read here.
        /// </summary>
        public void ChangeWifi()
        {
            Task.Run(() =>
            {
                Dictionary<string, object> param = new Dictionary<string, object> { { "EndCommissioning", false }, { "DeviceWifiChange", true } };
                OnNotifyApp(enNotifyApp.ForceScan, ref param);
            });
        }

        /// <summary>
        /// Starts a timer on the configuring page that repeats every two seconds, because the
        /// callback returns true. lcTick counts the ticks, and from tick 300, that is after 600
        /// seconds, each tick stops the spinner.
        /// </summary>
        private void StartFindingDevice()
        {
            var commissioningConfiguringPage = lcCurrentPage as cCommissioningConfiguring;
            if (commissioningConfiguringPage != null)
            {
                try
                {
                    lcTick = 0;
                    int connectionTick = 0;
                    TimeSpan interval = new TimeSpan(0, 0, 2);
                    string mySSIDFound = string.Empty;
                    Device.StartTimer(interval, () =>
                    {
                        lcTick++;

                        if (lcTick >= 300)
                        {
                            commissioningConfiguringPage.StopSpinningOperation();
                        }
                        return true;
                    });

                }
                catch (Exception ex)
                {
                    TraceIt("StartFindingDevice", ex.Message, cLogger.enLoggingType.Exception, ex);

                    commissioningConfiguringPage.StopSpinningOperation();
                }
            }
        }

        /// <summary>
        /// Shows the portal login spinner on the calling thread, then runs PortalAssociation_ on
        /// the thread pool and returns at once. Exceptions from the association are traced, not
        /// rethrown, so the caller gets neither a result nor an error.
        /// </summary>
        public void PortalAssociation(string MAC, string IP, int plantIdToSet = 0)
        {
            (lcCurrentPage as cPageMasterTypeContent)?.ShowSpinningOperation(AppResources.LOGIN_PORTAL);

            Task.Run(async () =>
            {
                try
                {
                    await PortalAssociation_(MAC, IP, plantIdToSet).ConfigureAwait(false);
                }
                catch (Exception ex)
                {
                    TraceIt("PortalAssociation", ex.Message, cLogger.enLoggingType.Exception, ex);
                }
            });
        }

        /// <summary>
        /// Returns the cached Connection._NetConnection when it is true and was stamped two minutes
        /// ago or less; otherwise it probes with _checkConnectivity. Example: true stamped 90
        /// seconds ago returns true without a probe, while a stamp 3 minutes old, or a cached
        /// false, triggers a probe. An exception yields false.
        /// </summary>
        private async Task<bool> CheckConnectivity()
        {
            bool checkConn = false;

            try
            {
                if ((DateTime.Now - Connection._NetConnectionTstamp).TotalMinutes > 2 || !Connection._NetConnection)
                {
                    checkConn = await _checkConnectivity.CheckConnection();
                }
                else
                    checkConn = Connection._NetConnection;
            }
            catch (Exception ex)
            {
                TraceIt("CheckConnectivity", ex.Message, cLogger.enLoggingType.Exception, ex);
            }

            return checkConn;
        }
        #endregion
    }
}
