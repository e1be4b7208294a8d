/*
 * Drives a thermostat through commands and turns its replies into events. Public Get and Set
 * methods each name a command kind and hand it to ACTSendMessage, which checks the connection,
 * builds a header, takes an XML body from GetCommandContent and sends it. Replies arrive through
 * the Dratarel client's XOpenReceive event or through MQTT PublishArrived, which routes by topic
 * and passes XML payloads to lcXopenClient_XOpenReceive. That handler gathers parsed values in the
 * shared Params dictionary until a message ends the session. It then raises ReceivedData on the
 * main thread and signals lcTimeoutObject. Subscribe and unsubscribe methods wire caller handlers
 * and run the matching initialisation or clean-up under one lock.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Text;
using System.Globalization;
using Xamarin.Forms;
using System.Threading;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.ObjectModel;
using OWN.Common;
using OWN.Dratarel;
using MQTT.Plugin.Abstractions;
using Galsarel.App.DeviceManager;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using static Galsarel.App.Common.cLogger;
using enLoggingType = Galsarel.App.Common.cLogger.enLoggingType;
using static Galsarel.App.Common.Thermostat.Constants;

namespace Galsarel.App.DeviceManager.Thermostat
{
    /// <summary>
    /// Adds the thermostat's command set and reply parsing on top of cDeviceManager.
    /// Initialisation, clean-up and raw sending go through the base class, as the calls to
    /// base.Init, base.InitMQTT, base.CleanUp and base.SendMessage show.
    /// </summary>
    public class cDeviceManagerThermostat : cDeviceManager
    {
        /// <summary>
        /// Dictionary keys for network settings. SetWiFiList fills SSID and PSK. The
        /// SET_DEVICE_CURRENT_NETWORK case of GetCommandContent reads them back and writes them
        /// under other attribute names (ssid, password, enterprise_user_id, enterprise_password).
        /// SSID is also used as a case label when scan-list keys are compared after ToUpper, so it
        /// must stay upper-case.
        /// </summary>
        private const string lccParamKeySSID = "SSID";
        private const string lccParamKeyPSK = "PSK";
        private const string lccParamKeyEnterpriseUserID = "enterpriseuserID";
        private const string lccParamKeyEnterprisePassword = "enterprisepassword";
        /// <summary>
        /// These three keys are also written unchanged as the attribute names of the fixed-address
        /// element. That element is emitted only when all three keys are in the dictionary.
        /// </summary>
        private const string lccIpfix = "ip_fixed";
        private const string lccsubnetmask = "subnet_mask";
        private const string lccgateway = "gateway";

        /// <summary>
        /// Starts unsignalled. LcMQTT_PublishArrived resets it after forwarding a payload and then
        /// waits on it for up to 500 ms. The main-thread callback in lcXopenClient_XOpenReceive
        /// sets it once ReceivedData has been raised, which ends that wait early.
        /// </summary>
        private ManualResetEvent lcTimeoutObject = new ManualResetEvent(false);
        /// <summary>
        /// Signature of ReceivedData. It carries the base's ID_Marker, the reply kind held in
        /// MainTypeMessage, and the Params dictionary collected for the session, passed as the same
        /// object rather than a copy.
        /// </summary>
        public delegate void OnReceivedDataEventHandler(Guid ID_Marker, enCommandContent TypeMessage, Dictionary<string, object> Params);
        /// <summary>
        /// The status, firmware and error handlers below receive either the MQTT payload text
        /// unparsed or a firmware version string, together with the gateway number taken from the
        /// topic.
        /// </summary>
        public delegate void OnReceivedGwStatusEventHandler(string status, int gatewayId);
        public delegate void OnReceivedNewFwAvailableEventHandler(string fwupd, int gatewayId);
        public delegate void OnReceivedGwProfileEventHandler(string profile, string profileId);
        public delegate void OnReceivedDeviceStateErrEventHandler(string error, int gatewayID);
        public delegate void OnReceivedDeviceProfileErrEventHandler(string error, int gatewayID);
        public delegate void OnReceivedDeviceConfigurationErrEventHandler(string error, int gatewayID);
        /// <summary>
        /// Reply values gathered across the messages of one session, under keys such as "MAC",
        /// "status" or "WifiRetList". It is never cleared in place. After delivery, mustReset makes
        /// the next incoming message assign a fresh dictionary, so the instance a subscriber
        /// received is not emptied by later sessions.
        /// </summary>
        Dictionary<string, object> Params = new Dictionary<string, object>();
        /// <summary>
        /// Profile number for the next device_file reply. LcMQTT_PublishArrived sets it from a
        /// device_profile topic. The device_file branch of lcXopenClient_XOpenReceive uses it as
        /// program_number and then sets it back to null. When it is already null, that branch
        /// derives the number from the file name inside the payload.
        /// </summary>
        String profileID = null;
        /// <summary>
        /// Set by the main-thread callback once a session's data has been handed out. The next call
        /// to lcXopenClient_XOpenReceive sees it and starts over with empty Params and
        /// MainTypeMessage set to UNRECOGNIZED.
        /// </summary>
        private bool mustReset;
        /// <summary>
        /// Counts subscriptions across both the MQTT and the Dratarel variants. Subscribe runs only
        /// at zero and then increments; unsubscribe runs only above zero and then decrements. The
        /// value therefore stays at 0 or 1.
        /// </summary>
        private int _deviceManagerEvtSubscribed = 0;
        /// <summary>
        /// Reply kind sent with ReceivedData. Each recognised action branch sets it. An ACK, a NACK
        /// or an FWAVAIL message leaves whatever an earlier message of the same session set, which
        /// is UNRECOGNIZED right after a reset.
        /// </summary>
        private enCommandContent MainTypeMessage = enCommandContent.UNRECOGNIZED;

        // for when connected through MQTT
        private List<string> _mqttTopics;
        
        /// <summary>
        /// Prefix for the trace names used by the SetModality methods. It is joined without a
        /// separator, giving "cDeviceManagerThermostatSetModality".
        /// </summary>
        private string _className = "cDeviceManagerThermostat";
        /// <summary>
        /// GatewayID is kept as text. lcXopenClient_XOpenReceive uses it for Params["GatewayId"]
        /// only when the numeric gateway number it receives is 0. With the empty default, no
        /// GatewayId key is added in that case.
        /// </summary>
        public cDeviceManagerThermostat(string gatewayID = "")
        {
            GatewayID = gatewayID;
        }

        /// <summary>
        /// Replaces the whole topic list under topicsLock. The list object passed in is kept as it
        /// is, so later changes the caller makes to it also change which MQTT topics
        /// LcMQTT_PublishArrived accepts.
        /// </summary>
        public void SetMqttTopics(List<string> topics)
        {
            lock (topicsLock)
            {
                _mqttTopics = topics;
            }
        }

        /// <summary>
        /// Creates the list on first use and ignores a topic that is already present, so
        /// AddMqttTopic never lists the same text twice. Entries are matched as substrings of
        /// incoming topics, and the first matching entry in list order decides how a topic is
        /// split.
        /// </summary>
        public void AddMqttTopic(string topic)
        {
            lock (topicsLock)
            {
                if (_mqttTopics == null)
                {
                    _mqttTopics = new List<string>() {topic};
                    return;
                }
                if (!_mqttTopics.Contains(topic))
                {
                    _mqttTopics.Add(topic);
                }
            }
        }

        /// <summary>
        /// Does nothing when no list exists yet or when the topic is absent. List.Remove takes out
        /// the first occurrence only.
        /// </summary>
        public void RemoveMqttTopic(string topic)
        {
            lock (topicsLock)
            {
                if (_mqttTopics != null && _mqttTopics.Contains(topic))
                {
                    _mqttTopics.Remove(topic);
                }
            }
        }

        /// <summary>
        /// Hooks the Dratarel receive path. The XOpenReceive handler is attached only after
        /// base.Init succeeds and a Dratarel client exists; otherwise nothing is attached and the
        /// method returns false. An exception is logged and also gives false.
        /// </summary>
        public bool Init()
        {
            try
            {
                if (base.Init() && lcDratarelClient != null)
                {
                    lcDratarelClient.XOpenReceive += lcXopenClient_XOpenReceive;
                }
                else
                {
                    return false;
                }

                return (true);
            }
            catch (Exception e)
            {
                TraceIt("Init", e.Message, enLoggingType.Exception, e, true);
                return false;
            }
        }

        /// <summary>
        /// MQTT counterpart of Init. After base.InitMQTT succeeds and lcMQTT exists, PublishArrived
        /// is routed to LcMQTT_PublishArrived; otherwise the method returns false.
        /// </summary>
        public bool InitMQTT() {
            try
            {
                if (base.InitMQTT() && lcMQTT != null)
                {
                    // Detaching before attaching keeps a single subscription when InitMQTT runs
                    // more than once, so each publish is handled only once.
                    lcMQTT.PublishArrived -= LcMQTT_PublishArrived;
                    lcMQTT.PublishArrived += LcMQTT_PublishArrived;
                }
                else
                {
                    return false;
                }

                return (true);
            }
            catch (Exception e)
            {
                TraceIt("Init", e.Message, enLoggingType.Exception, e, true);
                return false;
            }

        }

        /// <summary>
        /// Detaches the receive handler before base.CleanUp runs, so the handler is already gone
        /// while the base cleans up. Returns the base result, or false on an exception.
        /// </summary>
        public bool CleanUp()
        {
            try
            {
                if (lcDratarelClient != null)
                {
                    lcDratarelClient.XOpenReceive -= lcXopenClient_XOpenReceive;
                }

                return base.CleanUp();
            }
            catch (Exception e)
            {
                TraceIt("cDeviceManagerThermostat.CleanUp", e.Message, enLoggingType.Exception, e, true);
                return false;
            }
        }

        /// <summary>
        /// Mirror of CleanUp for MQTT. PublishArrived is detached first, and base.CleanUpMQTT then
        /// decides the result.
        /// </summary>
        public bool CleanUpMQTT()
        {
            try
            {
                if (lcMQTT != null)
                {
                    lcMQTT.PublishArrived -= LcMQTT_PublishArrived;
                }

                return base.CleanUpMQTT();
            }
            catch (Exception e)
            {
                TraceIt("cDeviceManagerThermostat.CleanUp", e.Message, enLoggingType.Exception, e, true);
                return false;
            }
        }

        #region GET
        /// <summary>
        /// Every request method below follows the same pattern. It names a command kind and passes
        /// the source codes plus a fixed destination F-code, "9005" in most methods and "9001" for
        /// the MAC and gateway association requests. It returns ACTSendMessage's result, and true
        /// means the message was sent, not that the device answered. The answer arrives later
        /// through ReceivedData.
        /// </summary>
        public bool GetKeepAlive()
        {
            try
            {
                return ACTSendMessage(enCommandContent.GET_DEVICE_KEEP_ALIVE, null, FCodeSrc, UCodeSrc, "9005", UCodeDst);
            }
            catch (Exception e)
            {
                TraceIt("GetKeepAlive", e.Message, enLoggingType.Exception, e, true);
                return false;
            }
        }

        /// <summary>
        /// The reply comes back with action device_mac_address. It is stored as Params["MAC"] and
        /// reported as GET_DEVICE_MAC_ADDRESS_RESP.
        /// </summary>
        public bool GetMACAddress()
        {
            try
            {
                TraceIt("GetMACAddress", String.Format("Request"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.GET_DEVICE_MAC_ADDRESS, null, FCodeSrc, UCodeSrc, "9001", UCodeDst);
            }
            catch (Exception e)
            {
                TraceIt("GetMACAddress", e.Message, enLoggingType.Exception, e, true);
                return false;
            }
        }

        /// <summary>
        /// The scan reply is turned into cWiFiData entries. Those are stored as
        /// Params["WifiRetList"] and in ListWiFiAvailable.
        /// </summary>
        public bool GetWiFiList()
        {
            try
            {
                TraceIt("GetWiFiList", String.Format("Request"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.GET_DEVICE_NETWORK_SCAN_LIST, null, FCodeSrc, UCodeSrc, "9005", UCodeDst);

            }
            catch (Exception ex)
            {
                TraceIt("GetWiFiList", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }

        }

        /// <summary>
        /// Sends the network the device should join. With an empty or null password no PSK key is
        /// added, so GetCommandContent writes no password element and the command carries the SSID
        /// alone. Only the SSID goes into the debug log.
        /// </summary>
        public bool SetWiFiList(string SSID, string PasswordWiFI)
        {
            try
            {
                TraceIt("SetWiFiList", String.Format("Request with SSID:{0}", SSID), enLoggingType.Debug, null, true);
                Dictionary<string, string> Param = new Dictionary<string, string>();
                Param.Add(lccParamKeySSID, SSID);
                if (!String.IsNullOrEmpty(PasswordWiFI))
                    Param.Add(lccParamKeyPSK, PasswordWiFI);
                return ACTSendMessage(enCommandContent.SET_DEVICE_CURRENT_NETWORK, Param, FCodeSrc, UCodeSrc, "9005", UCodeDst);

            }
            catch (Exception ex)
            {
                TraceIt("SetWiFiList", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }

        }

        /// <summary>
        /// The reply, with action device_state, becomes a cThermostatStatus stored under
        /// Params["status"].
        /// </summary>
        public bool GetStatus()
        {
            try
            {
                TraceIt("GetStatus", String.Format("Request"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.GET_DEVICE_STATE, null, FCodeSrc, UCodeSrc, "9005", UCodeDst);

            }
            catch (Exception ex)
            {
                TraceIt("GetStatus", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }

        }

        /// <summary>
        /// Takes no parameters. The date and time are read from the local clock inside
        /// GetCommandContent at the moment the command is built.
        /// </summary>
        public bool SetDateHour() {
            try
            {
                TraceIt("SetDateHour", String.Format("Set"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.SET_DEVICE_DATE_AND_TIME, null, FCodeSrc, UCodeSrc, "9005", UCodeDst);

            }
            catch (Exception ex)
            {
                TraceIt("SetDateHour", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }
        }

        /// <summary>
        /// The reply fills keys such as DevFwVersion, DeviceHwVersion, DeviceType and
        /// NewFwAvailability in Params.
        /// </summary>
        public bool GetDiagnostic()
        {
            try
            {
                TraceIt("GetDiagnostic", String.Format("Request"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.GET_DEVICE_DIAGNOSTIC, null, FCodeSrc, UCodeSrc, "9005", UCodeDst);

            }
            catch (Exception ex)
            {
                TraceIt("GetDiagnostic", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }
        }

        /// <summary>
        /// The reply fills Params["device_state"] and Params["progress"].
        /// </summary>
        public bool GetGatewayFwUpdState()
        {
            try
            {
                TraceIt("GetGwFwUpdateState", String.Format("Get"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.GET_DEVICE_GATEWAY_FW_UPDATE_STATE, null, FCodeSrc, UCodeSrc, "9005", UCodeDst);

            }
            catch (Exception ex)
            {
                TraceIt("GetGwFwUpdateState", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }

        }

        /// <summary>
        /// Asks for one fixed file by name through the generic GET_DEVICE_FILE command. The content
        /// comes back in the device_file branch as Params["thermostat_file_content"].
        /// </summary>
        public bool GetGatewayFwReleaseNotes()
        {
            try
            {
                Dictionary<string, string> dicta = new Dictionary<string, string>();
                dicta.Add("FileName", "firmware_descriptor.txt");
                TraceIt("GetGatewayFwReleaseNotes", String.Format("Get"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.GET_DEVICE_FILE, dicta, FCodeSrc, UCodeSrc, "9005", UCodeDst);
            }
            catch (Exception ex)
            {
                TraceIt("GetGatewayFwReleaseNotes", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }
        }

        /// <summary>
        /// The reply is indexed by program number, giving Params keys "0" to "10" for the programs
        /// the device lists.
        /// </summary>
        public bool GetGatewayProgNumberList()
        {
            try
            {
                TraceIt("GetGatewayProgNumberList", String.Format("Get"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.GET_DEVICE_PROGRAM_NUMBER_LIST, null, FCodeSrc, UCodeSrc, "9005", UCodeDst);

            }
            catch (Exception ex)
            {
                TraceIt("GetGatewayProgNumberList", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }

        }
        #endregion

        #region SET

        /// <summary>
        /// Only a "device_state" entry of Param reaches the device, because GetCommandContent
        /// ignores every other key. A null Param makes the build fail, and the method then returns
        /// false.
        /// </summary>
        public bool SetGatewayFwUpdState(enUpdateState reqState, Dictionary<string, string> Param)
        {
            try
            {
                TraceIt("SetGwFwUpdateState", String.Format("Set"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.SET_DEVICE_GATEWAY_FW_UPDATE_STATE, Param, FCodeSrc, UCodeSrc, "9005", UCodeDst);
            }
            catch (Exception ex)
            {
                TraceIt("SetGwFwUpdateState", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }

        }

        /// <summary>
        /// Builds the SET_DEVICE_STATE parameters from a status without sending them;
        /// SetModality(cThermostatStatus) builds the same dictionary and sends it. Returns null
        /// when building throws, for example on a null status.
        /// </summary>
        public Dictionary<string, string> getParamsForSetModality(cThermostatStatus status)
        {
            try
            {
                Dictionary<string, string> Param = new Dictionary<string, string>();
                Param.Add("temperature_format", "CELSIUS");
                // The enum name is sent, so HEATING goes out as "HEATING". That is the text the
                // device_state parser maps back to HEATING.
                Param.Add("function", status.Function.ToString());
                // v0.3.15 --> by default check mode --> AUTOMATIC
                Param.Add("mode", "AUTOMATIC");
                // Maps the app's modes to the device's names. ANTIFREEZE goes out as "PROTECTION",
                // and any mode not listed keeps the "AUTOMATIC" default set above. The parser in
                // lcXopenClient_XOpenReceive applies the reverse mapping.
                switch (status.Mode)
                {
                    case enMode.BOOST:
                        Param["mode"] = "BOOST";
                        break;
                    case enMode.MANUAL:
                        Param["mode"] = "MANUAL";
                        break;
                    case enMode.OFF:
                        Param["mode"] = "OFF";
                        break;
                    case enMode.AUTOMATIC:
                        Param["mode"] = "AUTOMATIC";
                        break;
                    case enMode.ANTIFREEZE:
                        Param["mode"] = "PROTECTION";
                        break;
                }
                // The enValidity names give "TRUE" or "FALSE", the same strings the status parser
                // compares against.
                Param.Add("use_date_and_time_validity", status.Use_date_and_time_validity.ToString());
                // The validity-window times go back to the device exactly as the strings it sent
                // in init_ and end_date_and_time_validity, with no reformatting.
                Param.Add("end_date_and_time_validity", status.TSTimedOff);
                Param.Add("init_date_and_time_validity", status.TSTimedOn);
                // The device reads the setpoint with a decimal point ("20.5"), whatever the culture.
                Param.Add("setpoint", status.TempSetpoint.ToString(NumberFormatInfo.InvariantInfo));
                // Program_number is an Int32, so 3 is sent as "3".
                Param.Add("program_number", status.Program_number.ToString());
                return Param;
            }
            catch (Exception e)
            {
                TraceIt(_className + "SetModality", "Exception occurred while setting device modality! Message: " + e.Message, enLoggingType.Exception, e, true);
                return null;
            }
        }

        /// <summary>
        /// Sends a status change. The dictionary built here matches the one from
        /// getParamsForSetModality and is passed on to SetModality(Dictionary).
        /// </summary>
        public bool SetModality(cThermostatStatus status)
        {
            try
            {
                Dictionary<string, string> Param = new Dictionary<string, string>();
                Param.Add("temperature_format", "CELSIUS");
                Param.Add("function", status.Function.ToString());
                // v0.3.15 --> by default check mode --> AUTOMATIC
                Param.Add("mode", "AUTOMATIC");
                switch (status.Mode)
                {
                    case enMode.BOOST:
                        Param["mode"] = "BOOST";
                        break;
                    case enMode.MANUAL:
                        Param["mode"] = "MANUAL";
                        break;
                    case enMode.OFF:
                        Param["mode"] = "OFF";
                        break;
                    case enMode.AUTOMATIC:
                        Param["mode"] = "AUTOMATIC";
                        break;
                    case enMode.ANTIFREEZE:
                        Param["mode"] = "PROTECTION";
                        break;
                }
                Param.Add("use_date_and_time_validity", status.Use_date_and_time_validity.ToString());
                Param.Add("end_date_and_time_validity", status.TSTimedOff);
                Param.Add("init_date_and_time_validity", status.TSTimedOn);
                Param.Add("setpoint", status.TempSetpoint.ToString(NumberFormatInfo.InvariantInfo));
                Param.Add("program_number", status.Program_number.ToString());
                SetModality(Param);
            }
            catch (Exception e)
            {
                TraceIt(_className + "SetModality", "Exception occurred while setting device modality! Message: " + e.Message, enLoggingType.Exception, e, true);
                return false;
            }
            return true;
        }

        /// <summary>
        /// GetCommandContent writes one Params element per key it finds, always in this order:
        /// zone, temperature_format, function, mode, validity window, setpoint, program_number. A
        /// caller may add "zone", which the status-based builders never set.
        /// </summary>
        public bool SetModality(Dictionary<string, string> Param)
        {
            try
            {
                TraceIt("SetModality", String.Format("Set"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.SET_DEVICE_STATE, Param, FCodeSrc, UCodeSrc, "9005", UCodeDst);
            }
            catch (Exception ex)
            {
                TraceIt("SetModality", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }

        }

        /// <summary>
        /// Reads two keys from Param. DeviceLogGuid becomes the u_code attribute, and is empty when
        /// missing. The presence of DeviceReqSendTopics alone switches the log type from ALL to
        /// ALL_TOPIC; its value is not read.
        /// </summary>
        public bool SetLogReq(Dictionary<string, string> Param)
        {
            try
            {
                TraceIt("SetLogReq", String.Format("Set"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.SEND_LOG_REQ, Param, FCodeSrc, UCodeSrc, "9005", UCodeDst);
            }
            catch (Exception ex)
            {
                TraceIt("SetLogReq", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }
        }

        /// <summary>
        /// All three keys are always set here, so the association command always carries its GW_ID,
        /// SEC_TOKEN and MAC_ADDR attributes. The security token is left out of the debug log.
        /// </summary>
        public bool GatewayPortalAss(string MAC_ADDRESS, string SEC_TOKEN, int GW_ID)
        {
            try
            {
                TraceIt("GatewayPortalAss", String.Format("Request with MAC_ADDRESS:{0} GW_ID:{1}", MAC_ADDRESS, GW_ID), enLoggingType.Debug, null, true);
                Dictionary<string, string> Param = new Dictionary<string, string>();
                Param.Add("MAC_ADDR", MAC_ADDRESS);
                Param.Add("SEC_TOKEN", SEC_TOKEN);
                Param.Add("GW_ID", GW_ID.ToString());
                return ACTSendMessage(enCommandContent.SET_DEVICE_GATEWAY_ASSOCIATION, Param, FCodeSrc, UCodeSrc, "9001", UCodeDst);
            }
            catch (Exception ex)
            {
                TraceIt("GatewayPortalAss", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }

        }
        #endregion

        #region CONF
        /// <summary>
        /// The networks the device reported in its last scan list.
        /// </summary>
        public ObservableCollection<cWiFiData> ListWiFiAvailable { get; private set; }

        /// <summary>
        /// The set-up a device gets once the app reaches it: its date and time. The set-up's GUID
        /// names the project's set-up; this thermostat has one.
        /// </summary>
        public Task<bool> DeviceSetupAsync(string setupGuid = null)
        {
            // Runs SetDateHour on a thread-pool thread. The task's result is SetDateHour's send
            // result.
            return Task.Run(() => SetDateHour());
        }

        /// <summary>
        /// The file name is fixed inside GetCommandContent, so no parameters are passed. The device
        /// answers with action device_file, like any other file request.
        /// </summary>
        public bool GetConfiguration()
        {
            try
            {
                TraceIt("GetConfiguration", String.Format("Get"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.GET_DEVICE_CONFIGURATION_FILE, null, FCodeSrc, UCodeSrc, "9005", UCodeDst);
            }
            catch (Exception ex)
            {
                TraceIt("GetConfiguration", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }

        }

        /// <summary>
        /// Param should hold "FileName"; without it the request names an empty file_name. A null
        /// Param makes the build fail, and the method then returns false.
        /// </summary>
        public bool GetFile(Dictionary<string, string> Param)
        {
            try
            {
                TraceIt("GetFile", String.Format("Get"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.GET_DEVICE_FILE, Param, FCodeSrc, UCodeSrc, "9005", UCodeDst);
            }
            catch (Exception ex)
            {
                TraceIt("GetFile", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }

        }

        /// <summary>
        /// Param supplies thermostat_file_content and, optionally, thermostat_file_name. Without a
        /// name, the name is read from the &lt;filename&gt; element inside the content. The command
        /// also carries a SHA-256 checksum of the content.
        /// </summary>
        public bool SetFile(Dictionary<string, string> Param)
        {
            try
            {
                TraceIt("SetConfiguration", String.Format("Set"), enLoggingType.Debug, null, true);
                return ACTSendMessage(enCommandContent.SET_DEVICE_FILE, Param, FCodeSrc, UCodeSrc, "9005", UCodeDst);
            }
            catch (Exception ex)
            {
                TraceIt("SetConfiguration", ex.Message, enLoggingType.Exception, ex, true);
                return false;
            }

        }

        #endregion


        /// <summary>
        /// Raised once per session on the main thread, with the collected reply values.
        /// </summary>
        public event OnReceivedDataEventHandler ReceivedData;
        /// <summary>
        /// Adds the base's ID_Marker as the first argument, so subscribers receive it with the
        /// reply kind and the data.
        /// </summary>
        private void OnReceivedData(enCommandContent TypeMessage, Dictionary<string, object> Params)
        {
            if (ReceivedData != null)
                ReceivedData(ID_Marker, TypeMessage, Params);
        }

        /// <summary>
        /// Raised from LcMQTT_PublishArrived with the raw connection_state payload.
        /// </summary>
        public event OnReceivedGwStatusEventHandler ReceivedGwStatus;
        private void OnReceivedGwStatus(String status, int gatewayId)
        {
            if (ReceivedGwStatus != null)
                ReceivedGwStatus(status, gatewayId);
        }

        /// <summary>
        /// Raised from the FWAVAIL branch of lcXopenClient_XOpenReceive on the calling thread, not
        /// queued to the main thread. It fires once per reported version, or once with "" when no
        /// version is reported.
        /// </summary>
        public event OnReceivedNewFwAvailableEventHandler ReceivedNewFwAvailable;
        private void OnReceivedNewFwAvailable(String fwupd, int gatewayId)
        {
            if (ReceivedNewFwAvailable != null)
                ReceivedNewFwAvailable(fwupd, gatewayId);
        }

        public event OnReceivedGwProfileEventHandler ReceivedGwProfile;
        private void OnReceivedGwProfile(String profile, String profileId)
        {
            if (ReceivedGwProfile != null)
                ReceivedGwProfile(profile, profileId);
        }

        /// <summary>
        /// Raised with the raw payload of a device_state/err topic.
        /// </summary>
        public event OnReceivedDeviceStateErrEventHandler ReceivedDeviceStateErr;
        private void OnReceivedDeviceStateErr(String error, int gatewayID)
        {
            if (ReceivedDeviceStateErr != null)
                ReceivedDeviceStateErr(error, gatewayID);
        }

        /// <summary>
        /// Raised with the raw payload of a device_profile topic whose last segment is err.
        /// </summary>
        public event OnReceivedDeviceProfileErrEventHandler ReceivedDeviceProfileErr;
        private void OnReceivedDeviceProfileErr(String error, int gatewayID)
        {
            if (ReceivedDeviceProfileErr != null)
                ReceivedDeviceProfileErr(error, gatewayID);
        }

        /// <summary>
        /// Raised with the raw payload of a device_configuration/err topic.
        /// </summary>
        public event OnReceivedDeviceConfigurationErrEventHandler ReceivedDeviceConfigurationErr;
        private void OnReceivedDeviceConfigurationErr(String error, int gatewayID)
        {
            if (ReceivedDeviceConfigurationErr != null)
                ReceivedDeviceConfigurationErr(error, gatewayID);
        }

        /// <summary>
        /// Sends one command. It returns false at once when StatusConnection is false; otherwise it
        /// builds the header and the body and sends them. A failed build step throws, so the catch
        /// below logs it and returns false. The result therefore means the message was handed to
        /// the transport.
        /// </summary>
        private bool ACTSendMessage(enCommandContent CommandContentType, Dictionary<string, string> Params, String FCodeSRC = "", String UCodeSRC = "", String FCodeDST = "", String UCodeDST = "")
        {
            try
            {
                if (!StatusConnection)
                    return false;
                String XMLOUT = "";
                // PreBuildDratarelMessage writes the header text into XMLOUT through the ref
                // parameter.
                bool ret = PreBuildDratarelMessage(ref XMLOUT, FCodeSRC, UCodeSRC, FCodeDST, UCodeDST);

                if (!ret)
                    throw new Exception("Impossible to PreBuildDratarelMessage");

                String DataGlobal = "";
                // The command kind travels as an int and is cast back inside GetCommandContent. A
                // kind without a case there returns false, which ends up as a false result here.
                ret = GetCommandContent((int)CommandContentType, Params, ref DataGlobal);

                if (!ret)
                    throw new Exception("Impossible to GetCommandContentGlobal");
                // Over SnapTCP only the command body is sent. Other protocols wrap it with the
                // header built by PreBuildDratarelMessage.
                if (lcDratarelClient.ProtocolType == cDratarelClient.enProtocolType.SnapTCP)
                    ret = base.SendMessage(DataGlobal);
                else
                    ret = CustomizeAndSendMessage(XMLOUT, DataGlobal);

                return ret;
            }
            catch (Exception e)
            {
                TraceIt("ACTSendMessage", e.Message, enLoggingType.Exception, e, true);
                return false;
            }
        }

        /// <summary>
        /// Builds the same body as ACTSendMessage without checking the connection or sending
        /// anything. Returns only the command body, or "" when either build step fails.
        /// </summary>
        public String BuildMessage(enCommandContent CommandContentType, Dictionary<string, string> Params, String FCodeSRC = "", String UCodeSRC = "", String FCodeDST = "", String UCodeDST = "")
        {
            try
            {
                String XMLOUT = string.Empty;
                bool ret = PreBuildDratarelMessage(ref XMLOUT, FCodeSRC, UCodeSRC, FCodeDST, UCodeDST);

                if (!ret)
                    throw new Exception("Impossible to PreBuildDratarelMessage");

                String DataGlobal = "";
                ret = GetCommandContent((int)CommandContentType, Params, ref DataGlobal);

                if (!ret)
                    throw new Exception("Impossible to GetCommandContentGlobal");

                return DataGlobal;
            }
            catch (Exception e)
            {
                TraceIt("BuildMessage", e.Message, enLoggingType.Exception, e, true);
                return "";
            }
        }

        /// <summary>
        /// Writes the XML body for one command kind into XMLOUT. Each case writes an OWNMsg element
        /// (Profile V3) whose Payload holds five parts: a Service element with TYPE GET or SET, a
        /// single-part SeqID (ID 0, IsLast TRUE), an Address with a per-command WHO value, an
        /// ActionID naming the action, and a ParamList. Returns false for a kind without a case or
        /// when writing throws.
        /// </summary>
        private bool GetCommandContent(int CommandContentType, Dictionary<string, string> Params, ref String XMLOUT)
        {
            try
            {
                enCommandContent CommandType = (enCommandContent)CommandContentType;
                switch (CommandType)
                {
                    case enCommandContent.GET_DEVICE_MAC_ADDRESS:
                        StringBuilder sbMACResp = new StringBuilder();
                        StringWriter swMACResp = new StringWriter(sbMACResp);

                        // No indentation and no XML declaration, so the body is a single line
                        // starting at <OWNMsg>. CloseOutput makes disposing the writer also close
                        // the StringWriter.
                        XmlWriterSettings xwmsMACResp = new XmlWriterSettings();
                        xwmsMACResp.Indent = false;
                        xwmsMACResp.CloseOutput = true;
                        xwmsMACResp.OmitXmlDeclaration = true;
                        XmlWriter xwMACResp = XmlWriter.Create(swMACResp, xwmsMACResp);
                        xwMACResp.WriteStartElement("OWNMsg");
                        xwMACResp.WriteAttributeString("Profile", "V3");
                        xwMACResp.WriteAttributeString("Version", "Official");

                        xwMACResp.WriteStartElement("Payload");
                        xwMACResp.WriteStartElement("Service", "");
                        xwMACResp.WriteAttributeString("TYPE", "GET");
                        xwMACResp.WriteEndElement();

                        xwMACResp.WriteStartElement("SeqID", "");
                        xwMACResp.WriteAttributeString("ID", "0");
                        xwMACResp.WriteAttributeString("Progress", "0");
                        xwMACResp.WriteAttributeString("Marker", "0");
                        xwMACResp.WriteAttributeString("IsLast", "TRUE");
                        xwMACResp.WriteEndElement();

                        xwMACResp.WriteStartElement("Address", "");
                        // WHO is 13 for the MAC, network scan, current network and gateway
                        // association commands, 1004 for the file commands, and 4 for all the
                        // others.
                        xwMACResp.WriteAttributeString("WHO", "13");
                        xwMACResp.WriteAttributeString("WHERE", "");
                        xwMACResp.WriteEndElement();

                        xwMACResp.WriteElementString("ActionID", "device_mac_address");

                        xwMACResp.WriteStartElement("ParamList", "");
                        xwMACResp.WriteEndElement();

                        xwMACResp.WriteEndElement();

                        // WriteEndDocument closes whatever is still open, which here is OWNMsg.
                        // Cases without it close OWNMsg with an explicit WriteEndElement instead.
                        xwMACResp.WriteEndDocument();
                        // Flush pushes buffered output into the StringBuilder; reading the builder
                        // before Flush could return an incomplete string.
                        xwMACResp.Flush();
                        XMLOUT = sbMACResp.ToString();
                        // Dispose comes after the text has been copied out. With CloseOutput set,
                        // it also closes the StringWriter.
                        xwMACResp.Dispose();

                        break;
                    // Asks for the configuration file through the device_file action. The file
                    // name is fixed in the command, so Params may be null here.
                    case enCommandContent.GET_DEVICE_CONFIGURATION_FILE:
                        StringBuilder sbGDConfFile = new StringBuilder();
                        StringWriter swGDConfFile = new StringWriter(sbGDConfFile);

                        XmlWriterSettings xwmsGDConfFile = new XmlWriterSettings();
                        xwmsGDConfFile.Indent = false;
                        xwmsGDConfFile.CloseOutput = true;
                        xwmsGDConfFile.OmitXmlDeclaration = true;
                        XmlWriter xwGDConfFile = XmlWriter.Create(swGDConfFile, xwmsGDConfFile);
                        xwGDConfFile.WriteStartElement("OWNMsg");
                        xwGDConfFile.WriteAttributeString("Profile", "V3");
                        xwGDConfFile.WriteAttributeString("Version", "Official");

                        xwGDConfFile.WriteStartElement("Payload");
                        xwGDConfFile.WriteStartElement("Service", "");
                        xwGDConfFile.WriteAttributeString("TYPE", "GET");
                        xwGDConfFile.WriteEndElement();

                        xwGDConfFile.WriteStartElement("SeqID", "");
                        xwGDConfFile.WriteAttributeString("ID", "0");
                        xwGDConfFile.WriteAttributeString("Progress", "0");
                        xwGDConfFile.WriteAttributeString("Marker", "0");
                        xwGDConfFile.WriteAttributeString("IsLast", "TRUE");
                        xwGDConfFile.WriteEndElement();

                        xwGDConfFile.WriteStartElement("Address", "");
                        xwGDConfFile.WriteAttributeString("WHO", "1004");
                        xwGDConfFile.WriteAttributeString("WHERE", "");
                        xwGDConfFile.WriteEndElement();

                        xwGDConfFile.WriteElementString("ActionID", "device_file");

                        xwGDConfFile.WriteStartElement("ParamList", "");
                        xwGDConfFile.WriteStartElement("Params", "");
                        xwGDConfFile.WriteAttributeString("file_name", "device_configuration.xml");
                        xwGDConfFile.WriteEndElement();
                        xwGDConfFile.WriteEndElement();

                        xwGDConfFile.WriteEndElement();

                        xwGDConfFile.WriteEndDocument();
                        xwGDConfFile.Flush();
                        XMLOUT = sbGDConfFile.ToString();
                        xwGDConfFile.Dispose();

                        break;
                    // The braces give this case its own scope. The file name comes from
                    // Params["FileName"], and a missing key sends an empty file_name.
                    case enCommandContent.GET_DEVICE_FILE:
                        {
                            StringBuilder sbGDevFile = new StringBuilder();
                            StringWriter swGDevFile = new StringWriter(sbGDevFile);
                            String fileName = "";
                            if (Params.ContainsKey("FileName"))
                                fileName = Params["FileName"];

                            XmlWriterSettings xwmsGDevFile = new XmlWriterSettings();
                            xwmsGDevFile.Indent = false;
                            xwmsGDevFile.CloseOutput = true;
                            xwmsGDevFile.OmitXmlDeclaration = true;
                            XmlWriter xwGDevFile = XmlWriter.Create(swGDevFile, xwmsGDevFile);
                            xwGDevFile.WriteStartElement("OWNMsg");
                            xwGDevFile.WriteAttributeString("Profile", "V3");
                            xwGDevFile.WriteAttributeString("Version", "Official");

                            xwGDevFile.WriteStartElement("Payload");
                            xwGDevFile.WriteStartElement("Service", "");
                            xwGDevFile.WriteAttributeString("TYPE", "GET");
                            xwGDevFile.WriteEndElement();

                            xwGDevFile.WriteStartElement("SeqID", "");
                            xwGDevFile.WriteAttributeString("ID", "0");
                            xwGDevFile.WriteAttributeString("Progress", "0");
                            xwGDevFile.WriteAttributeString("Marker", "0");
                            xwGDevFile.WriteAttributeString("IsLast", "TRUE");
                            xwGDevFile.WriteEndElement();

                            xwGDevFile.WriteStartElement("Address", "");
                            xwGDevFile.WriteAttributeString("WHO", "1004");
                            xwGDevFile.WriteAttributeString("WHERE", "");
                            xwGDevFile.WriteEndElement();

                            xwGDevFile.WriteElementString("ActionID", "device_file");

                            xwGDevFile.WriteStartElement("ParamList", "");
                            xwGDevFile.WriteStartElement("Params", "");
                            xwGDevFile.WriteAttributeString("file_name", fileName);
                            xwGDevFile.WriteEndElement();
                            xwGDevFile.WriteEndElement();

                            xwGDevFile.WriteEndElement();

                            xwGDevFile.WriteEndDocument();
                            xwGDevFile.Flush();
                            XMLOUT = sbGDevFile.ToString();
                            xwGDevFile.Dispose();
                        }
                        break;

                    // A keep-alive carries an empty ParamList.
                    case enCommandContent.GET_DEVICE_KEEP_ALIVE:
                        StringBuilder sbG = new StringBuilder();
                        StringWriter swG = new StringWriter(sbG);

                        XmlWriterSettings xwmsG = new XmlWriterSettings();
                        xwmsG.Indent = false;
                        xwmsG.CloseOutput = true;
                        xwmsG.OmitXmlDeclaration = true;
                        XmlWriter xwG = XmlWriter.Create(swG, xwmsG);
                        xwG.WriteStartElement("OWNMsg");
                        xwG.WriteAttributeString("Profile", "V3");
                        xwG.WriteAttributeString("Version", "Official");

                        xwG.WriteStartElement("Payload");
                        xwG.WriteStartElement("Service", "");
                        xwG.WriteAttributeString("TYPE", "GET");
                        xwG.WriteEndElement();

                        xwG.WriteStartElement("SeqID", "");
                        xwG.WriteAttributeString("ID", "0");
                        xwG.WriteAttributeString("Progress", "0");
                        xwG.WriteAttributeString("Marker", "0");
                        xwG.WriteAttributeString("IsLast", "TRUE");
                        xwG.WriteEndElement();

                        xwG.WriteStartElement("Address", "");
                        xwG.WriteAttributeString("WHO", "4");
                        xwG.WriteAttributeString("WHERE", "");
                        xwG.WriteEndElement();

                        xwG.WriteElementString("ActionID", "device_keep_alive");

                        xwG.WriteStartElement("ParamList", "");
                        xwG.WriteEndElement();

                        xwG.WriteEndElement();

                        xwG.WriteEndDocument();
                        xwG.Flush();
                        XMLOUT = sbG.ToString();
                        xwG.Dispose();

                        break;


                    // The scan request carries an empty ParamList; the list comes back in the
                    // device_network_scan_list reply.
                    case enCommandContent.GET_DEVICE_NETWORK_SCAN_LIST:
                        StringBuilder sbGetWiFiList = new StringBuilder();
                        StringWriter swGetWiFiList = new StringWriter(sbGetWiFiList);

                        XmlWriterSettings xwmsGetWiFiList = new XmlWriterSettings();
                        xwmsGetWiFiList.Indent = false;
                        xwmsGetWiFiList.CloseOutput = true;
                        xwmsGetWiFiList.OmitXmlDeclaration = true;
                        XmlWriter xwGetWiFiList = XmlWriter.Create(swGetWiFiList, xwmsGetWiFiList);
                        xwGetWiFiList.WriteStartElement("OWNMsg");
                        xwGetWiFiList.WriteAttributeString("Profile", "V3");
                        xwGetWiFiList.WriteAttributeString("Version", "Official");
                        xwGetWiFiList.WriteStartElement("Payload");


                        xwGetWiFiList.WriteStartElement("Service", "");
                        xwGetWiFiList.WriteAttributeString("TYPE", "GET");
                        xwGetWiFiList.WriteEndElement();

                        xwGetWiFiList.WriteStartElement("SeqID", "");
                        xwGetWiFiList.WriteAttributeString("ID", "0");
                        xwGetWiFiList.WriteAttributeString("Progress", "0");
                        xwGetWiFiList.WriteAttributeString("Marker", "0");
                        xwGetWiFiList.WriteAttributeString("IsLast", "TRUE");
                        xwGetWiFiList.WriteEndElement();

                        xwGetWiFiList.WriteStartElement("Address", "");
                        xwGetWiFiList.WriteAttributeString("WHO", "13");
                        xwGetWiFiList.WriteAttributeString("WHERE", "");
                        xwGetWiFiList.WriteEndElement();

                        xwGetWiFiList.WriteElementString("ActionID", "device_network_scan_list");

                        xwGetWiFiList.WriteStartElement("ParamList", "");
                        xwGetWiFiList.WriteEndElement();

                        xwGetWiFiList.WriteEndElement();

                        xwGetWiFiList.WriteEndDocument();
                        xwGetWiFiList.Flush();
                        XMLOUT = sbGetWiFiList.ToString();
                        xwGetWiFiList.Dispose();

                        break;

                    case enCommandContent.SET_DEVICE_GATEWAY_ASSOCIATION:
                        StringBuilder sbGPortASS = new StringBuilder();
                        StringWriter swGPortASS = new StringWriter(sbGPortASS);

                        XmlWriterSettings xwmsGPortASS = new XmlWriterSettings();
                        xwmsGPortASS.Indent = false;
                        xwmsGPortASS.CloseOutput = true;
                        xwmsGPortASS.OmitXmlDeclaration = true;
                        XmlWriter xwGPortASS = XmlWriter.Create(swGPortASS, xwmsGPortASS);
                        xwGPortASS.WriteStartElement("OWNMsg");
                        xwGPortASS.WriteAttributeString("Profile", "V3");
                        xwGPortASS.WriteAttributeString("Version", "Official");
                        xwGPortASS.WriteStartElement("Payload");
                        xwGPortASS.WriteStartElement("Service", "");
                        xwGPortASS.WriteAttributeString("TYPE", "SET");
                        xwGPortASS.WriteEndElement();

                        xwGPortASS.WriteStartElement("SeqID", "");
                        xwGPortASS.WriteAttributeString("ID", "0");
                        xwGPortASS.WriteAttributeString("Progress", "0");
                        xwGPortASS.WriteAttributeString("Marker", "0");
                        xwGPortASS.WriteAttributeString("IsLast", "TRUE");
                        xwGPortASS.WriteEndElement();

                        xwGPortASS.WriteStartElement("Address", "");
                        xwGPortASS.WriteAttributeString("WHO", "13");
                        xwGPortASS.WriteAttributeString("WHERE", "");
                        xwGPortASS.WriteEndElement();

                        xwGPortASS.WriteElementString("ActionID", "device_gateway_association");

                        xwGPortASS.WriteStartElement("ParamList", "");

                        // The Params element is written only when all three keys exist; if any is
                        // missing, the command goes out with an empty ParamList. The attributes
                        // are written in the order GW_ID, SEC_TOKEN, MAC_ADDR.
                        if (Params.ContainsKey("MAC_ADDR") && Params.ContainsKey("SEC_TOKEN") && Params.ContainsKey("GW_ID"))
                        {
                            xwGPortASS.WriteStartElement("Params", "");
                            xwGPortASS.WriteAttributeString("GW_ID", Params["GW_ID"]);
                            xwGPortASS.WriteAttributeString("SEC_TOKEN", Params["SEC_TOKEN"]);
                            xwGPortASS.WriteAttributeString("MAC_ADDR", Params["MAC_ADDR"]);
                            xwGPortASS.WriteEndElement();
                        }

                        // These three calls close ParamList, Payload and OWNMsg. This case has no
                        // WriteEndDocument, so the number of end calls has to match the number of
                        // open elements.
                        xwGPortASS.WriteEndElement();
                        xwGPortASS.WriteEndElement();

                        xwGPortASS.WriteEndElement();
                        xwGPortASS.Flush();
                        XMLOUT = sbGPortASS.ToString();
                        xwGPortASS.Dispose();

                        break;

                    // State request. Its ParamList holds one empty Params element with no
                    // attributes.
                    case enCommandContent.GET_DEVICE_STATE:
                        StringBuilder sbGDevSt = new StringBuilder();
                        StringWriter swGDevSt = new StringWriter(sbGDevSt);

                        XmlWriterSettings xwmsGDevSt = new XmlWriterSettings();
                        xwmsGDevSt.Indent = false;
                        xwmsGDevSt.CloseOutput = true;
                        xwmsGDevSt.OmitXmlDeclaration = true;
                        XmlWriter xwGDevSt = XmlWriter.Create(swGDevSt, xwmsGDevSt);
                        xwGDevSt.WriteStartElement("OWNMsg");
                        xwGDevSt.WriteAttributeString("Profile", "V3");
                        xwGDevSt.WriteAttributeString("Version", "Official");
                        xwGDevSt.WriteStartElement("Payload");


                        xwGDevSt.WriteStartElement("Service", "");
                        xwGDevSt.WriteAttributeString("TYPE", "GET");
                        xwGDevSt.WriteEndElement();

                        xwGDevSt.WriteStartElement("SeqID", "");
                        xwGDevSt.WriteAttributeString("ID", "0");
                        xwGDevSt.WriteAttributeString("Progress", "0");
                        xwGDevSt.WriteAttributeString("Marker", "0");
                        xwGDevSt.WriteAttributeString("IsLast", "TRUE");
                        xwGDevSt.WriteEndElement();

                        xwGDevSt.WriteStartElement("Address", "");
                        xwGDevSt.WriteAttributeString("WHO", "4");
                        xwGDevSt.WriteAttributeString("WHERE", "");
                        xwGDevSt.WriteEndElement();

                        xwGDevSt.WriteElementString("ActionID", "device_state");

                        xwGDevSt.WriteStartElement("ParamList", "");
                        xwGDevSt.WriteElementString("Params", "");
                        xwGDevSt.WriteEndElement();

                        xwGDevSt.WriteEndElement();
                        xwGDevSt.WriteEndElement();
                        xwGDevSt.Flush();
                        XMLOUT = sbGDevSt.ToString();
                        xwGDevSt.Dispose();

                        break;

                    // Diagnostic request, built like the state request with an empty Params
                    // element.
                    case enCommandContent.GET_DEVICE_DIAGNOSTIC:
                        StringBuilder sbGDevDiag = new StringBuilder();
                        StringWriter swGDevDiag = new StringWriter(sbGDevDiag);

                        XmlWriterSettings xwmsGDevDiag = new XmlWriterSettings();
                        xwmsGDevDiag.Indent = false;
                        xwmsGDevDiag.CloseOutput = true;
                        xwmsGDevDiag.OmitXmlDeclaration = true;
                        XmlWriter xwGDevDiag = XmlWriter.Create(swGDevDiag, xwmsGDevDiag);
                        xwGDevDiag.WriteStartElement("OWNMsg");
                        xwGDevDiag.WriteAttributeString("Profile", "V3");
                        xwGDevDiag.WriteAttributeString("Version", "Official");
                        xwGDevDiag.WriteStartElement("Payload");


                        xwGDevDiag.WriteStartElement("Service", "");
                        xwGDevDiag.WriteAttributeString("TYPE", "GET");
                        xwGDevDiag.WriteEndElement();

                        xwGDevDiag.WriteStartElement("SeqID", "");
                        xwGDevDiag.WriteAttributeString("ID", "0");
                        xwGDevDiag.WriteAttributeString("Progress", "0");
                        xwGDevDiag.WriteAttributeString("Marker", "0");
                        xwGDevDiag.WriteAttributeString("IsLast", "TRUE");
                        xwGDevDiag.WriteEndElement();

                        xwGDevDiag.WriteStartElement("Address", "");
                        xwGDevDiag.WriteAttributeString("WHO", "4");
                        xwGDevDiag.WriteAttributeString("WHERE", "");
                        xwGDevDiag.WriteEndElement();

                        xwGDevDiag.WriteElementString("ActionID", "device_diagnostic");

                        xwGDevDiag.WriteStartElement("ParamList", "");
                        xwGDevDiag.WriteElementString("Params", "");
                        xwGDevDiag.WriteEndElement();

                        xwGDevDiag.WriteEndElement();
                        xwGDevDiag.WriteEndElement(); 

                        xwGDevDiag.Flush();
                        XMLOUT = sbGDevDiag.ToString();
                        xwGDevDiag.Dispose();

                        break;

                    // Program list request with an empty ParamList.
                    case enCommandContent.GET_DEVICE_PROGRAM_NUMBER_LIST:
                        StringBuilder sbGPNList = new StringBuilder();
                        StringWriter swGPNList = new StringWriter(sbGPNList);

                        XmlWriterSettings xwmsGPNList = new XmlWriterSettings();
                        xwmsGPNList.Indent = false;
                        xwmsGPNList.CloseOutput = true;
                        xwmsGPNList.OmitXmlDeclaration = true;
                        XmlWriter xwGPNList = XmlWriter.Create(swGPNList, xwmsGPNList);
                        xwGPNList.WriteStartElement("OWNMsg");
                        xwGPNList.WriteAttributeString("Profile", "V3");
                        xwGPNList.WriteAttributeString("Version", "Official");
                        xwGPNList.WriteStartElement("Payload");


                        xwGPNList.WriteStartElement("Service", "");
                        xwGPNList.WriteAttributeString("TYPE", "GET");
                        xwGPNList.WriteEndElement();

                        xwGPNList.WriteStartElement("SeqID", "");
                        xwGPNList.WriteAttributeString("ID", "0");
                        xwGPNList.WriteAttributeString("Progress", "0");
                        xwGPNList.WriteAttributeString("Marker", "0");
                        xwGPNList.WriteAttributeString("IsLast", "TRUE");
                        xwGPNList.WriteEndElement();

                        xwGPNList.WriteStartElement("Address", "");
                        xwGPNList.WriteAttributeString("WHO", "4");
                        xwGPNList.WriteAttributeString("WHERE", "");
                        xwGPNList.WriteEndElement();

                        xwGPNList.WriteElementString("ActionID", "device_program_number_list");

                        xwGPNList.WriteStartElement("ParamList", "");
                        xwGPNList.WriteEndElement();

                        // These calls close Payload and OWNMsg; ParamList was closed just above.
                        xwGPNList.WriteEndElement();
                        xwGPNList.WriteEndElement();

                        xwGPNList.Flush();
                        XMLOUT = sbGPNList.ToString();
                        xwGPNList.Dispose();

                        break;

                    // Reads the firmware update state. The ParamList holds one Params element with
                    // no attributes, written as a start and end pair.
                    case enCommandContent.GET_DEVICE_GATEWAY_FW_UPDATE_STATE:
                        StringBuilder sbGDevFwState = new StringBuilder();
                        StringWriter swGDevFwState = new StringWriter(sbGDevFwState);

                        XmlWriterSettings xwmsGDevFwState = new XmlWriterSettings();
                        xwmsGDevFwState.Indent = false;
                        xwmsGDevFwState.CloseOutput = true;
                        xwmsGDevFwState.OmitXmlDeclaration = true;
                        XmlWriter xwGDevFwState = XmlWriter.Create(swGDevFwState, xwmsGDevFwState);
                        xwGDevFwState.WriteStartElement("OWNMsg");
                        xwGDevFwState.WriteAttributeString("Profile", "V3");
                        xwGDevFwState.WriteAttributeString("Version", "Official");
                        xwGDevFwState.WriteStartElement("Payload");


                        xwGDevFwState.WriteStartElement("Service", "");
                        xwGDevFwState.WriteAttributeString("TYPE", "GET");
                        xwGDevFwState.WriteEndElement();

                        xwGDevFwState.WriteStartElement("SeqID", "");
                        xwGDevFwState.WriteAttributeString("ID", "0");
                        xwGDevFwState.WriteAttributeString("Progress", "0");
                        xwGDevFwState.WriteAttributeString("Marker", "0");
                        xwGDevFwState.WriteAttributeString("IsLast", "TRUE");
                        xwGDevFwState.WriteEndElement();

                        xwGDevFwState.WriteStartElement("Address", "");
                        xwGDevFwState.WriteAttributeString("WHO", "4");
                        xwGDevFwState.WriteAttributeString("WHERE", "");
                        xwGDevFwState.WriteEndElement();

                        xwGDevFwState.WriteElementString("ActionID", "device_gateway_firmware_update_state");

                        xwGDevFwState.WriteStartElement("ParamList", "");
                        xwGDevFwState.WriteStartElement("Params", "");
                        xwGDevFwState.WriteEndElement();

                        // Closes ParamList; the next two calls close Payload and OWNMsg.
                        xwGDevFwState.WriteEndElement();

                        xwGDevFwState.WriteEndElement();
                        xwGDevFwState.WriteEndElement();
                        xwGDevFwState.Flush();
                        XMLOUT = sbGDevFwState.ToString();
                        xwGDevFwState.Dispose();

                        break;

                    // Same action as the read above, but with TYPE SET. Only
                    // Params["device_state"] is sent, and without that key the ParamList is empty.
                    case enCommandContent.SET_DEVICE_GATEWAY_FW_UPDATE_STATE:
                        StringBuilder sbSetDevFwState = new StringBuilder();
                        StringWriter swSetDevFwState = new StringWriter(sbSetDevFwState);

                        XmlWriterSettings xwmsSetDevFwState = new XmlWriterSettings();
                        xwmsSetDevFwState.Indent = false;
                        xwmsSetDevFwState.CloseOutput = true;
                        xwmsSetDevFwState.OmitXmlDeclaration = true;
                        XmlWriter xwSetDevFwState = XmlWriter.Create(swSetDevFwState, xwmsSetDevFwState);
                        xwSetDevFwState.WriteStartElement("OWNMsg");
                        xwSetDevFwState.WriteAttributeString("Profile", "V3");
                        xwSetDevFwState.WriteAttributeString("Version", "Official");
                        xwSetDevFwState.WriteStartElement("Payload");


                        xwSetDevFwState.WriteStartElement("Service", "");
                        xwSetDevFwState.WriteAttributeString("TYPE", "SET");
                        xwSetDevFwState.WriteEndElement();

                        xwSetDevFwState.WriteStartElement("SeqID", "");
                        xwSetDevFwState.WriteAttributeString("ID", "0");
                        xwSetDevFwState.WriteAttributeString("Progress", "0");
                        xwSetDevFwState.WriteAttributeString("Marker", "0");
                        xwSetDevFwState.WriteAttributeString("IsLast", "TRUE");
                        xwSetDevFwState.WriteEndElement();

                        xwSetDevFwState.WriteStartElement("Address", "");
                        xwSetDevFwState.WriteAttributeString("WHO", "4");
                        xwSetDevFwState.WriteAttributeString("WHERE", "");
                        xwSetDevFwState.WriteEndElement();

                        xwSetDevFwState.WriteElementString("ActionID", "device_gateway_firmware_update_state");

                        xwSetDevFwState.WriteStartElement("ParamList", "");
                        if (Params.ContainsKey("device_state"))
                        {
                            xwSetDevFwState.WriteStartElement("Params", "");
                            xwSetDevFwState.WriteAttributeString("device_state", Params["device_state"]);
                            xwSetDevFwState.WriteEndElement();
                        }

                        xwSetDevFwState.WriteEndElement();

                        xwSetDevFwState.WriteEndElement();
                        xwSetDevFwState.WriteEndElement();
                        xwSetDevFwState.Flush();
                        XMLOUT = sbSetDevFwState.ToString();
                        xwSetDevFwState.Dispose();

                        break;

                    // Device state change. Each known key present in Params becomes its own Params
                    // element with one attribute. The validity window is the exception and groups
                    // up to three attributes.
                    case enCommandContent.SET_DEVICE_STATE:
                        StringBuilder sbSetDevSt = new StringBuilder();
                        StringWriter swSetDevSt = new StringWriter(sbSetDevSt);

                        XmlWriterSettings xwmsSetDevSt = new XmlWriterSettings();
                        xwmsSetDevSt.Indent = false;
                        xwmsSetDevSt.CloseOutput = true;
                        xwmsSetDevSt.OmitXmlDeclaration = true;
                        XmlWriter xwSetDevSt = XmlWriter.Create(swSetDevSt, xwmsSetDevSt);
                        xwSetDevSt.WriteStartElement("OWNMsg");
                        xwSetDevSt.WriteAttributeString("Profile", "V3");
                        xwSetDevSt.WriteAttributeString("Version", "Official");
                        xwSetDevSt.WriteStartElement("Payload");


                        xwSetDevSt.WriteStartElement("Service", "");
                        xwSetDevSt.WriteAttributeString("TYPE", "SET");
                        xwSetDevSt.WriteEndElement();

                        xwSetDevSt.WriteStartElement("SeqID", "");
                        xwSetDevSt.WriteAttributeString("ID", "0");
                        xwSetDevSt.WriteAttributeString("Progress", "0");
                        xwSetDevSt.WriteAttributeString("Marker", "0");
                        xwSetDevSt.WriteAttributeString("IsLast", "TRUE");
                        xwSetDevSt.WriteEndElement();

                        xwSetDevSt.WriteStartElement("Address", "");
                        xwSetDevSt.WriteAttributeString("WHO", "4");
                        xwSetDevSt.WriteAttributeString("WHERE", "");
                        xwSetDevSt.WriteEndElement();

                        xwSetDevSt.WriteElementString("ActionID", "device_state");

                        xwSetDevSt.WriteStartElement("ParamList", "");
                        if (Params.ContainsKey("zone"))
                        {
                            xwSetDevSt.WriteStartElement("Params", "");
                            xwSetDevSt.WriteAttributeString("zone", Params["zone"]);
                            xwSetDevSt.WriteEndElement();
                        }
                        if (Params.ContainsKey("temperature_format"))
                        {
                            xwSetDevSt.WriteStartElement("Params", "");
                            xwSetDevSt.WriteAttributeString("temperature_format", Params["temperature_format"]);
                            xwSetDevSt.WriteEndElement();
                        }
                        if (Params.ContainsKey("function"))
                        {
                            xwSetDevSt.WriteStartElement("Params", "");
                            xwSetDevSt.WriteAttributeString("function", Params["function"]);
                            xwSetDevSt.WriteEndElement();
                        }
                        if (Params.ContainsKey("mode"))
                        {
                            xwSetDevSt.WriteStartElement("Params", "");
                            xwSetDevSt.WriteAttributeString("mode", Params["mode"]);
                            xwSetDevSt.WriteEndElement();
                        }
                        // end_ and init_date_and_time_validity are written as extra attributes of
                        // the use_date_and_time_validity element, so they are dropped when that
                        // key is absent.
                        if (Params.ContainsKey("use_date_and_time_validity"))
                        {
                            xwSetDevSt.WriteStartElement("Params", "");
                            xwSetDevSt.WriteAttributeString("use_date_and_time_validity", Params["use_date_and_time_validity"]);
                            if (Params.ContainsKey("end_date_and_time_validity"))
                                xwSetDevSt.WriteAttributeString("end_date_and_time_validity", Params["end_date_and_time_validity"]);
                            if (Params.ContainsKey("init_date_and_time_validity"))
                                xwSetDevSt.WriteAttributeString("init_date_and_time_validity", Params["init_date_and_time_validity"]);
                            xwSetDevSt.WriteEndElement();
                        }
                        if (Params.ContainsKey("setpoint"))
                        {
                            xwSetDevSt.WriteStartElement("Params", "");
                            xwSetDevSt.WriteAttributeString("setpoint", Params["setpoint"]);
                            xwSetDevSt.WriteEndElement();
                        }
                        if (Params.ContainsKey("program_number"))
                        {
                            xwSetDevSt.WriteStartElement("Params", "");
                            xwSetDevSt.WriteAttributeString("program_number", Params["program_number"]);
                            xwSetDevSt.WriteEndElement();
                        }

                        // Closes ParamList, Payload and OWNMsg, in that order.
                        xwSetDevSt.WriteEndElement();
                        xwSetDevSt.WriteEndElement();
                        xwSetDevSt.WriteEndElement();

                        xwSetDevSt.Flush();
                        XMLOUT = sbSetDevSt.ToString();
                        xwSetDevSt.Dispose();

                        break;

                    // Date and time setting. The value is read from the local clock when the body
                    // is built.
                    case enCommandContent.SET_DEVICE_DATE_AND_TIME:
                        StringBuilder sbSetDevDate = new StringBuilder();
                        StringWriter swSetDevDate = new StringWriter(sbSetDevDate);

                        XmlWriterSettings xwmsSetDevDate = new XmlWriterSettings();
                        xwmsSetDevDate.Indent = false;
                        xwmsSetDevDate.CloseOutput = true;
                        xwmsSetDevDate.OmitXmlDeclaration = true;
                        XmlWriter xwSetDevDate = XmlWriter.Create(swSetDevDate, xwmsSetDevDate);
                        xwSetDevDate.WriteStartElement("OWNMsg");
                        xwSetDevDate.WriteAttributeString("Profile", "V3");
                        xwSetDevDate.WriteAttributeString("Version", "Official");
                        xwSetDevDate.WriteStartElement("Payload");


                        xwSetDevDate.WriteStartElement("Service", "");
                        xwSetDevDate.WriteAttributeString("TYPE", "SET");
                        xwSetDevDate.WriteEndElement();

                        xwSetDevDate.WriteStartElement("SeqID", "");
                        xwSetDevDate.WriteAttributeString("ID", "0");
                        xwSetDevDate.WriteAttributeString("Progress", "0");
                        xwSetDevDate.WriteAttributeString("Marker", "0");
                        xwSetDevDate.WriteAttributeString("IsLast", "TRUE");
                        xwSetDevDate.WriteEndElement();

                        xwSetDevDate.WriteStartElement("Address", "");
                        xwSetDevDate.WriteAttributeString("WHO", "4");
                        xwSetDevDate.WriteAttributeString("WHERE", "");
                        xwSetDevDate.WriteEndElement();

                        xwSetDevDate.WriteElementString("ActionID", "device_date_and_time");

                        xwSetDevDate.WriteStartElement("ParamList", "");
                        // Builds year-month-dayThour:minute:second from local time, with two-digit
                        // padding and no time zone. A clock reading of 7 h 5 min 9 s gives the
                        // time part T07:05:09.
                        String datetime = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString().PadLeft(2, '0') + "-" + DateTime.Now.Day.ToString().PadLeft(2, '0') + "T"
                            + DateTime.Now.Hour.ToString().PadLeft(2, '0') + ":" + DateTime.Now.Minute.ToString().PadLeft(2, '0') + ":" + DateTime.Now.Second.ToString().PadLeft(2, '0');

                        xwSetDevDate.WriteStartElement("Params", "");
                        xwSetDevDate.WriteAttributeString("date_and_time", datetime);
                        xwSetDevDate.WriteEndElement();
                        xwSetDevDate.WriteEndElement();

                        xwSetDevDate.WriteEndElement();
                        xwSetDevDate.WriteEndElement();

                        xwSetDevDate.Flush();
                        XMLOUT = sbSetDevDate.ToString();
                        xwSetDevDate.Dispose();

                        break;

                    // File upload. The first Params element names the file and carries its
                    // checksum. The second is present only when content is given and carries that
                    // content in a file_data element.
                    case enCommandContent.SET_DEVICE_FILE:
                        StringBuilder sbSetDevFile = new StringBuilder();
                        StringWriter swSetDevFile = new StringWriter(sbSetDevFile);

                        XmlWriterSettings xwmsSetDevFile = new XmlWriterSettings();
                        xwmsSetDevFile.Indent = false;
                        xwmsSetDevFile.CloseOutput = true;
                        xwmsSetDevFile.OmitXmlDeclaration = true;
                        XmlWriter xwSetDevFile = XmlWriter.Create(swSetDevFile, xwmsSetDevFile);
                        xwSetDevFile.WriteStartElement("OWNMsg");
                        xwSetDevFile.WriteAttributeString("Profile", "V3");
                        xwSetDevFile.WriteAttributeString("Version", "Official");
                        xwSetDevFile.WriteStartElement("Payload");


                        xwSetDevFile.WriteStartElement("Service", "");
                        xwSetDevFile.WriteAttributeString("TYPE", "SET");
                        xwSetDevFile.WriteEndElement();

                        xwSetDevFile.WriteStartElement("SeqID", "");
                        xwSetDevFile.WriteAttributeString("ID", "0");
                        xwSetDevFile.WriteAttributeString("Progress", "0");
                        xwSetDevFile.WriteAttributeString("Marker", "0");
                        xwSetDevFile.WriteAttributeString("IsLast", "TRUE");
                        xwSetDevFile.WriteEndElement();

                        xwSetDevFile.WriteStartElement("Address", "");
                        xwSetDevFile.WriteAttributeString("WHO", "1004");
                        xwSetDevFile.WriteAttributeString("WHERE", "");
                        xwSetDevFile.WriteEndElement();

                        xwSetDevFile.WriteElementString("ActionID", "device_file");

                        xwSetDevFile.WriteStartElement("ParamList", "");
                        xwSetDevFile.WriteStartElement("Params", "");
                        // An explicit thermostat_file_name wins. Otherwise the name is the text of
                        // the first <filename> element in the content, and "" when neither is
                        // available.
                        string setFileName = "";
                        if (Params.ContainsKey("thermostat_file_name"))
                            setFileName = Params["thermostat_file_name"];
                        else if(Params.ContainsKey("thermostat_file_content"))
                            setFileName = RetrieveFileNameFromXml(Params["thermostat_file_content"]);
                        xwSetDevFile.WriteAttributeString("file_name", setFileName);
                        cSHASupport sewsre = new cSHASupport();
                        // cSHASupport computes the checksum over the content string with SHA-256,
                        // and it is written as Hash_SHA_ToStr returns it.
                        xwSetDevFile.WriteAttributeString("sha256sum", sewsre.Hash_SHA_ToStr(Params["thermostat_file_content"], cSHASupport.SupportedShaAlg.SHA256));
                        xwSetDevFile.WriteEndElement();
                        if (Params.ContainsKey("thermostat_file_content"))
                        {
                            xwSetDevFile.WriteStartElement("Params", "");
                            // The content goes in as a CDATA section, so its markup is not
                            // escaped; the encoded attribute is written empty.
                            xwSetDevFile.WriteStartElement("file_data", "");
                            xwSetDevFile.WriteAttributeString("encoded", "");
                            xwSetDevFile.WriteCData(Params["thermostat_file_content"]);
                            xwSetDevFile.WriteEndElement();

                            xwSetDevFile.WriteEndElement();
                        }

                        // Closes ParamList, then Payload; WriteEndDocument below closes OWNMsg.
                        xwSetDevFile.WriteEndElement();

                        xwSetDevFile.WriteEndElement();

                        xwSetDevFile.WriteEndDocument();
                        xwSetDevFile.Flush();
                        XMLOUT = sbSetDevFile.ToString();
                        xwSetDevFile.Dispose();



                        break;

                    // Log request, with type and u_code carried in two separate Params elements.
                    case enCommandContent.SEND_LOG_REQ:
                        StringBuilder sbSEND_LOG_REQ = new StringBuilder();
                        StringWriter swSEND_LOG_REQ = new StringWriter(sbSEND_LOG_REQ);
                        // These defaults apply when the keys are missing: an empty u_code and type
                        // ALL.
                        String sDeviceLogGuid = "";
                        String sReqLogType = "ALL";
                        if (Params.ContainsKey("DeviceLogGuid"))
                            sDeviceLogGuid = Params["DeviceLogGuid"];
                        if (Params.ContainsKey("DeviceReqSendTopics"))
                            sReqLogType = "ALL_TOPIC";
                            
                        XmlWriterSettings xwmsSEND_LOG_REQ = new XmlWriterSettings();
                        xwmsSEND_LOG_REQ.Indent = false;
                        xwmsSEND_LOG_REQ.CloseOutput = true;
                        xwmsSEND_LOG_REQ.OmitXmlDeclaration = true;
                        XmlWriter xwSEND_LOG_REQ = XmlWriter.Create(swSEND_LOG_REQ, xwmsSEND_LOG_REQ);
                        xwSEND_LOG_REQ.WriteStartElement("OWNMsg");
                        xwSEND_LOG_REQ.WriteAttributeString("Profile", "V3");
                        xwSEND_LOG_REQ.WriteAttributeString("Version", "Official");
                        xwSEND_LOG_REQ.WriteStartElement("Payload");


                        xwSEND_LOG_REQ.WriteStartElement("Service", "");
                        xwSEND_LOG_REQ.WriteAttributeString("TYPE", "SET");
                        xwSEND_LOG_REQ.WriteEndElement();

                        xwSEND_LOG_REQ.WriteStartElement("SeqID", "");
                        xwSEND_LOG_REQ.WriteAttributeString("ID", "0");
                        xwSEND_LOG_REQ.WriteAttributeString("Progress", "0");
                        xwSEND_LOG_REQ.WriteAttributeString("Marker", "0");
                        xwSEND_LOG_REQ.WriteAttributeString("IsLast", "TRUE");
                        xwSEND_LOG_REQ.WriteEndElement();

                        xwSEND_LOG_REQ.WriteStartElement("Address", "");
                        xwSEND_LOG_REQ.WriteAttributeString("WHO", "4");
                        xwSEND_LOG_REQ.WriteAttributeString("WHERE", "");
                        xwSEND_LOG_REQ.WriteEndElement();

                        xwSEND_LOG_REQ.WriteElementString("ActionID", "send_log");

                        xwSEND_LOG_REQ.WriteStartElement("ParamList", "");
                        xwSEND_LOG_REQ.WriteStartElement("Params", "");

                        xwSEND_LOG_REQ.WriteAttributeString("type", sReqLogType);
                        xwSEND_LOG_REQ.WriteEndElement();
                        xwSEND_LOG_REQ.WriteStartElement("Params", "");
                        xwSEND_LOG_REQ.WriteAttributeString("u_code", sDeviceLogGuid);

                        xwSEND_LOG_REQ.WriteEndElement();
                        xwSEND_LOG_REQ.WriteEndElement();
                        xwSEND_LOG_REQ.WriteEndElement();
                        xwSEND_LOG_REQ.WriteEndElement();

                        xwSEND_LOG_REQ.Flush();
                        XMLOUT = sbSEND_LOG_REQ.ToString();
                        xwSEND_LOG_REQ.Dispose();



                        break;

                    // Network change. PSK and SSID become the password and ssid elements, written
                    // in that order and each only when present.
                    case enCommandContent.SET_DEVICE_CURRENT_NETWORK:
                        StringBuilder sbSETNET = new StringBuilder();
                        StringWriter swSETNET = new StringWriter(sbSETNET);

                        XmlWriterSettings xwmsSETNET = new XmlWriterSettings();
                        xwmsSETNET.Indent = false;
                        xwmsSETNET.CloseOutput = true;
                        xwmsSETNET.OmitXmlDeclaration = true;
                        XmlWriter xwSETNET = XmlWriter.Create(swSETNET, xwmsSETNET);
                        xwSETNET.WriteStartElement("OWNMsg");
                        xwSETNET.WriteAttributeString("Profile", "V3");
                        xwSETNET.WriteAttributeString("Version", "Official");

                        xwSETNET.WriteStartElement("Payload");
                        xwSETNET.WriteStartElement("Service", "");
                        xwSETNET.WriteAttributeString("TYPE", "SET");
                        xwSETNET.WriteEndElement();

                        xwSETNET.WriteStartElement("SeqID", "");
                        xwSETNET.WriteAttributeString("ID", "0");
                        xwSETNET.WriteAttributeString("Progress", "0");
                        xwSETNET.WriteAttributeString("Marker", "0");
                        xwSETNET.WriteAttributeString("IsLast", "TRUE");
                        xwSETNET.WriteEndElement();

                        xwSETNET.WriteStartElement("Address", "");
                        xwSETNET.WriteAttributeString("WHO", "13");
                        xwSETNET.WriteAttributeString("WHERE", "");
                        xwSETNET.WriteEndElement();

                        xwSETNET.WriteElementString("ActionID", "device_current_network");

                        xwSETNET.WriteStartElement("ParamList", "");
                        if (Params.ContainsKey(lccParamKeyPSK))
                        {
                            xwSETNET.WriteStartElement("Params", "");
                            xwSETNET.WriteAttributeString("password", Params[lccParamKeyPSK]);
                            xwSETNET.WriteEndElement();
                        }
                        if(Params.ContainsKey(lccParamKeySSID))
                        {
                            xwSETNET.WriteStartElement("Params", "");
                            xwSETNET.WriteAttributeString("ssid", Params[lccParamKeySSID]);
                            xwSETNET.WriteEndElement();
                        }
                        // Enterprise credentials are sent only as a pair, and fixed-address
                        // settings only when all three are present. SetWiFiList never sets these
                        // keys, so they arrive only through BuildMessage with a dictionary the
                        // caller built.
                        if (Params.ContainsKey(lccParamKeyEnterpriseUserID) && Params.ContainsKey(lccParamKeyEnterprisePassword))
                        {
                            xwSETNET.WriteStartElement("Params", "");
                            xwSETNET.WriteAttributeString("enterprise_user_id", Params[lccParamKeyEnterpriseUserID]);
                            xwSETNET.WriteAttributeString("enterprise_password", Params[lccParamKeyEnterprisePassword]);
                            xwSETNET.WriteEndElement();
                        }
                        if (Params.ContainsKey(lccIpfix) && Params.ContainsKey(lccsubnetmask) && Params.ContainsKey(lccgateway))
                        {
                            xwSETNET.WriteStartElement("Params", "");
                            xwSETNET.WriteAttributeString(lccIpfix, Params[lccIpfix]);
                            xwSETNET.WriteAttributeString(lccsubnetmask, Params[lccsubnetmask]);
                            xwSETNET.WriteAttributeString(lccgateway, Params[lccgateway]);
                            xwSETNET.WriteEndElement();
                        }
                        // Closes ParamList, Payload and OWNMsg.
                        xwSETNET.WriteEndElement();
                        xwSETNET.WriteEndElement();

                        xwSETNET.WriteEndElement();
                        xwSETNET.Flush();
                        XMLOUT = sbSETNET.ToString();
                        xwSETNET.Dispose();
                        break;
                    // Command kinds without a case, including the reply kinds such as
                    // GET_DEVICE_STATE_RESP, produce no body.
                    default:
                        return false;
                }

                return true;
            }
            catch (Exception e)
            {
                TraceIt("PreBuildDratarelMessage", e.Message, enLoggingType.Exception, e, true);
                return false;
            }
        }

        /// <summary>
        /// Returns the text of the first &lt;filename&gt;...&lt;/filename&gt; pair on one text
        /// line, or "" when there is none. For
        /// "&lt;filename&gt;device_program_profile_3.xml&lt;/filename&gt;" it returns
        /// "device_program_profile_3.xml". The capture is greedy and . stops at line ends, so two
        /// pairs on one line give everything between the first opening tag and the last closing
        /// tag.
        /// </summary>
        protected String RetrieveFileNameFromXml(String xmlContent)
        {
            string fileName = "";
            Regex nameExtractor = new Regex(@"<filename>(.+)</filename>");
            Match nameMatch = nameExtractor.Match(xmlContent);
            if (nameMatch.Success)
            {
                fileName = nameMatch.Groups[1].ToString();
            }
            return fileName;
        }

        /// <summary>
        /// Extracts the digits after device_program_profile_ in a file name.
        /// "device_program_profile_3.xml" gives "3", and a name without that pattern gives "". The
        /// dot before xml is unescaped in the pattern, so it matches any character there.
        /// </summary>
        protected String RetrieveProfileIDFromFileName(String fileName)
        {
            string profileID = "";
            Regex nameExtractor = new Regex(String.Format("device_program_profile_{0}.xml", "([0-9]+)"));
            Match nameMatch = nameExtractor.Match(fileName);
            nameMatch = nameExtractor.Match(fileName);
            if (nameMatch.Success)
            {
                profileID = nameMatch.Groups[1].ToString();
            }
            return profileID;
        }

        /// <summary>
        /// Serialises the subscribe and unsubscribe methods, so checking and updating
        /// _deviceManagerEvtSubscribed happen together.
        /// </summary>
        private readonly object Lock = new object();
        /// <summary>
        /// Guards the changes to _mqttTopics made through SetMqttTopics, AddMqttTopic and
        /// RemoveMqttTopic.
        /// </summary>
        private readonly object topicsLock = new object();
        /// <summary>
        /// Attaches the caller's handlers, creates a new cDratarelClient and then runs InitMQTT.
        /// The client is needed on the MQTT path too: lcXopenClient_XOpenReceive parses payloads
        /// with its GetDataFromXopenMessage_V3, and ACTSendMessage reads its ProtocolType.
        /// </summary>
        public void SubscribeToMqttEvents(cDeviceManager.OnConnectToserverMQTTEventHandler lcDeviceManagerCrono_ConnectToserverMQTT, cDeviceManager.OnDisconnectToServerMQTTEventHandler lcDeviceManagerCrono_DisconnectToServerMQTT,
                                                cDeviceManagerThermostat.OnReceivedDataEventHandler lcDeviceManagerCrono_ReceivedData,
                                                cDeviceManagerThermostat.OnReceivedGwStatusEventHandler lcDeviceManagerCrono_ReceivedGwStatus,
                                                cDeviceManagerThermostat.OnReceivedNewFwAvailableEventHandler lcDeviceManagerCrono_ReceivedNewFwAvailable,
                                                cDeviceManagerThermostat.OnReceivedDeviceStateErrEventHandler lcDeviceManagerCrono_ReceivedDeviceStateErr,
                                                cDeviceManagerThermostat.OnReceivedDeviceProfileErrEventHandler lcDeviceManagerCrono_ReceivedDeviceProfileErr,
                                                cDeviceManagerThermostat.OnReceivedDeviceConfigurationErrEventHandler lcDeviceManagerCrono_ReceivedDeviceConfigurationErr)
        {
            // A single counter guards both the MQTT and the Dratarel subscriptions. Once either has
            // subscribed, a second subscription of either kind is skipped.
            lock (Lock)
            {
                String FName = "SubscribeToMqttEvents";
                try
                {
                    if (_deviceManagerEvtSubscribed > 0)
                    {
                        TraceIt(FName, "Already subscribed, skip!", enLoggingType.Debug, null, true);
                        return;
                    }
                    ConnectToserverMQTT += lcDeviceManagerCrono_ConnectToserverMQTT;
                    DisconnectToServerMQTT += lcDeviceManagerCrono_DisconnectToServerMQTT;

                    ReceivedData += lcDeviceManagerCrono_ReceivedData;
                    ReceivedGwStatus += lcDeviceManagerCrono_ReceivedGwStatus;
                    ReceivedNewFwAvailable += lcDeviceManagerCrono_ReceivedNewFwAvailable;

                    ReceivedDeviceStateErr += lcDeviceManagerCrono_ReceivedDeviceStateErr;
                    ReceivedDeviceProfileErr += lcDeviceManagerCrono_ReceivedDeviceProfileErr;
                    ReceivedDeviceConfigurationErr += lcDeviceManagerCrono_ReceivedDeviceConfigurationErr;

                    // Assigns a fresh client, replacing whatever client reference was held before.
                    lcDratarelClient = new cDratarelClient();

                    InitMQTT();
                    _deviceManagerEvtSubscribed++;
                    TraceIt(FName, "Correctly subscribed to mqtt events", enLoggingType.Debug, null, true);
                }
                catch (Exception e)
                {
                    TraceIt(FName, "Exception occurred while trying to subscribe to lcDeviceManagerCrono events!", enLoggingType.Exception, e, true);
                }
            }
        }

        /// <summary>
        /// Removes the same handler instances that were passed to SubscribeToMqttEvents and runs
        /// CleanUpMQTT. Does nothing while the counter is zero; a -= on a delegate that is not
        /// attached leaves the event unchanged.
        /// </summary>
        public void UnsubscribeToMqttEvents(cDeviceManager.OnConnectToserverMQTTEventHandler lcDeviceManagerCrono_ConnectToserverMQTT, cDeviceManager.OnDisconnectToServerMQTTEventHandler lcDeviceManagerCrono_DisconnectToServerMQTT,
                                                cDeviceManagerThermostat.OnReceivedDataEventHandler lcDeviceManagerCrono_ReceivedData,
                                                cDeviceManagerThermostat.OnReceivedGwStatusEventHandler lcDeviceManagerCrono_ReceivedGwStatus,
                                                cDeviceManagerThermostat.OnReceivedNewFwAvailableEventHandler lcDeviceManagerCrono_ReceivedNewFwAvailable,
                                                cDeviceManagerThermostat.OnReceivedDeviceStateErrEventHandler lcDeviceManagerCrono_ReceivedDeviceStateErr,
                                                cDeviceManagerThermostat.OnReceivedDeviceProfileErrEventHandler lcDeviceManagerCrono_ReceivedDeviceProfileErr,
                                                cDeviceManagerThermostat.OnReceivedDeviceConfigurationErrEventHandler lcDeviceManagerCrono_ReceivedDeviceConfigurationErr)
        {
            lock (Lock)
            {
                String FName = "UnsubscribeToMqttEvents";
                try
                {
                    if (_deviceManagerEvtSubscribed > 0)
                    {


                    ConnectToserverMQTT -= lcDeviceManagerCrono_ConnectToserverMQTT;
                    DisconnectToServerMQTT -= lcDeviceManagerCrono_DisconnectToServerMQTT;

                    ReceivedData -= lcDeviceManagerCrono_ReceivedData;
                    ReceivedGwStatus -= lcDeviceManagerCrono_ReceivedGwStatus;
                    ReceivedNewFwAvailable -= lcDeviceManagerCrono_ReceivedNewFwAvailable;

                    ReceivedDeviceStateErr -= lcDeviceManagerCrono_ReceivedDeviceStateErr;
                    ReceivedDeviceProfileErr -= lcDeviceManagerCrono_ReceivedDeviceProfileErr;
                    ReceivedDeviceConfigurationErr -= lcDeviceManagerCrono_ReceivedDeviceConfigurationErr;

                    CleanUpMQTT();
                    // Back to zero, so either subscribe method can run again.
                    _deviceManagerEvtSubscribed--;
                    TraceIt(FName, "Correctly unsubscribed from mqtt events", enLoggingType.Debug, null, true);
                    }
                }
                catch (Exception e)
                {
                    TraceIt(FName, "Exception occurred while trying to unsubscribe to mqtt events!", enLoggingType.Exception, e, true);
                }
            }
        }

        /// <summary>
        /// Dratarel counterpart of SubscribeToMqttEvents. It attaches the caller's handlers,
        /// including BrutalForceEnd and the plain connect and disconnect events, and then runs
        /// Init, which hooks XOpenReceive on the existing client. It takes no configuration-error
        /// handler, and that event is raised only from the MQTT path.
        /// </summary>
        public void SubscribeToDratarelEvents(cDeviceManager.OnBrutalForceEndEventHandler lcDeviceManagerThermostat_BrutalForceEnd,
                                                cDeviceManager.OnConnectToserverEventHandler lcDeviceManagerCrono_ConnectToserver,
                                                cDeviceManager.OnDisconnectToServerEventHandler lcDeviceManagerCrono_DisconnectToServer,
                                                cDeviceManagerThermostat.OnReceivedDataEventHandler lcDeviceManagerCrono_ReceivedData,
                                                cDeviceManagerThermostat.OnReceivedGwStatusEventHandler lcDeviceManagerCrono_ReceivedGwStatus,
                                                cDeviceManagerThermostat.OnReceivedNewFwAvailableEventHandler lcDeviceManagerCrono_ReceivedNewFwAvailable,
                                                cDeviceManagerThermostat.OnReceivedDeviceStateErrEventHandler lcDeviceManagerCrono_ReceivedDeviceStateErr,
                                                cDeviceManagerThermostat.OnReceivedDeviceProfileErrEventHandler lcDeviceManagerCrono_ReceivedDeviceProfileErr)
        {
            lock (Lock)
            {
                String FName = "SubscribeToDMLocalEvents";
                try
                {
                    if (_deviceManagerEvtSubscribed > 0)
                    {
                        TraceIt(FName, "Already subscribed, skip!", enLoggingType.Debug, null, true);
                        return;
                    }
                    BrutalForceEnd += lcDeviceManagerThermostat_BrutalForceEnd;
                    ConnectToserver += lcDeviceManagerCrono_ConnectToserver;
                    DisconnectToServer += lcDeviceManagerCrono_DisconnectToServer;
                    ReceivedData += lcDeviceManagerCrono_ReceivedData;
                    ReceivedGwStatus += lcDeviceManagerCrono_ReceivedGwStatus;
                    ReceivedNewFwAvailable += lcDeviceManagerCrono_ReceivedNewFwAvailable;
                    ReceivedDeviceStateErr += lcDeviceManagerCrono_ReceivedDeviceStateErr;
                    ReceivedDeviceProfileErr += lcDeviceManagerCrono_ReceivedDeviceProfileErr;

                    Init();
                    _deviceManagerEvtSubscribed++;
                    TraceIt(FName, "Correctly subscribed to dratarel events", enLoggingType.Debug, null, true);
                }
                catch (Exception e)
                {
                    TraceIt(FName, "Exception occurred while trying to subscribe to lcDeviceManagerCrono events!", enLoggingType.Exception, e, true);
                }
            }

        }

        /// <summary>
        /// Removes the handlers given to SubscribeToDratarelEvents and runs CleanUp when the
        /// counter is above zero, then lowers the counter to zero.
        /// </summary>
        public void UnsubscribeToDratarelEvents(cDeviceManager.OnBrutalForceEndEventHandler lcDeviceManagerThermostat_BrutalForceEnd,
                                                cDeviceManager.OnConnectToserverEventHandler lcDeviceManagerCrono_ConnectToserver,
                                                cDeviceManager.OnDisconnectToServerEventHandler lcDeviceManagerCrono_DisconnectToServer,
                                                cDeviceManagerThermostat.OnReceivedDataEventHandler lcDeviceManagerCrono_ReceivedData,
                                                cDeviceManagerThermostat.OnReceivedGwStatusEventHandler lcDeviceManagerCrono_ReceivedGwStatus,
                                                cDeviceManagerThermostat.OnReceivedNewFwAvailableEventHandler lcDeviceManagerCrono_ReceivedNewFwAvailable,
                                                cDeviceManagerThermostat.OnReceivedDeviceStateErrEventHandler lcDeviceManagerCrono_ReceivedDeviceStateErr,
                                                cDeviceManagerThermostat.OnReceivedDeviceProfileErrEventHandler lcDeviceManagerCrono_ReceivedDeviceProfileErr)
        {
            lock (Lock)
            {
                String FName = "SubscribeToDMEvents";
                try
                {
                    if (_deviceManagerEvtSubscribed > 0)
                    {
                        BrutalForceEnd -= lcDeviceManagerThermostat_BrutalForceEnd;
                        ConnectToserver -= lcDeviceManagerCrono_ConnectToserver;
                        DisconnectToServer -= lcDeviceManagerCrono_DisconnectToServer;
                        ReceivedData -= lcDeviceManagerCrono_ReceivedData;
                        ReceivedGwStatus -= lcDeviceManagerCrono_ReceivedGwStatus;
                        ReceivedNewFwAvailable -= lcDeviceManagerCrono_ReceivedNewFwAvailable;
                        ReceivedDeviceStateErr -= lcDeviceManagerCrono_ReceivedDeviceStateErr;
                        ReceivedDeviceProfileErr -= lcDeviceManagerCrono_ReceivedDeviceProfileErr;

                        CleanUp();
                        _deviceManagerEvtSubscribed--;
                        TraceIt(FName, "Correctly unsubscribed from dratarel events", enLoggingType.Debug, null, true);
                    }
                }
                catch (Exception e)
                {
                    TraceIt(FName, "Exception occurred while trying to unsubscribe to dratarel  events!", enLoggingType.Exception, e, true);
                }
            }
        }

        /// <summary>
        /// Parses one XOpen message and merges its values into Params. gatewayID is the number
        /// supplied by the transport, 0 when unknown, and forceEndSession makes this message
        /// complete the session. When the session ends, delivery to subscribers is queued on the
        /// main thread; otherwise the values wait in Params for later messages.
        /// </summary>
        private void lcXopenClient_XOpenReceive(string XmlIn, Int32 gatewayID, Boolean forceEndSession = false)
        {
            string XmlforDebug = XmlIn;
            // Masks whatever lies between <password> and </password> before logging. Because .
            // does not cross line ends and the match is greedy, the mask spans from the first
            // opening tag to the last closing tag on a line. The unmasked XmlIn is what gets
            // parsed.
            XmlforDebug = Regex.Replace(XmlIn, String.Format(@"<password>(.*)</password>"), String.Format(@"<password>***</password>"));
            TraceIt("lcXopenClient_XOpenReceive", "Message received: " + XmlforDebug, enLoggingType.Debug, null, true);
            try
            {
                string primary_device_u_code = "";
                int trx_number = -1;

                // A previous session was delivered, so this message starts a new one with empty
                // Params.
                if (mustReset)
                {
                    Params = new Dictionary<string, object>();
                    MainTypeMessage = enCommandContent.UNRECOGNIZED;
                    mustReset = false;
                }

                cCommon.enXopenMessageType_V3 xOpenMessageType = cCommon.enXopenMessageType_V3.UNKNOWN;
                string actionID = "";
                string commandID = "";
                primary_device_u_code = "";
                trx_number = -1;
                string app_u_code = "";
                Dictionary<string, object> payloadMsg = new Dictionary<string, object>();
                cThermostatStatus status = new cThermostatStatus();
                // The MQTT routes pass true for their single-message topics, while FWAVAIL events
                // come in with false. With false, the session ends only on an EVT command, an ACK
                // or a NACK.
                bool is_last = forceEndSession;
                // GetDataFromXopenMessage_V3 fills the message type, action, command and payload
                // through ref parameters. When it returns false, the message is ignored and
                // nothing is delivered.
                if (lcDratarelClient.GetDataFromXopenMessage_V3(XmlIn, ref xOpenMessageType, ref actionID, ref commandID, ref primary_device_u_code, ref trx_number, ref app_u_code, ref payloadMsg))
                {
                    try { 
                    // GatewayId is set once per session. It is the numeric gatewayID when that is
                    // non-zero, otherwise the GatewayID text, so the stored value is an int in one
                    // case and a string in the other. With neither available, no key is added.
                    if (!Params.ContainsKey("GatewayId"))
                    {
                        if (gatewayID != 0)
                            Params.Add("GatewayId", gatewayID);
                        else if(!String.IsNullOrEmpty(GatewayID))
                            Params.Add("GatewayId", GatewayID);
                    }
                    // Event messages are always complete on their own.
                    if (commandID == "EVT")
                        is_last = true;
                    switch (xOpenMessageType)
                    {
                        // An ACK ends the session, and Params gets the marker "Generic ack" once.
                        case cCommon.enXopenMessageType_V3.ACK:
                            is_last = true;
                            if (!Params.ContainsKey("ACK"))
                                Params.Add("ACK", "Generic ack");
                            break;
                        case cCommon.enXopenMessageType_V3.NACK:
                            is_last = true;
                            // A NACK also ends the session. The error code starts at 404 and is
                            // replaced by the last parsable Code found in the payload. A
                            // non-numeric code is logged and leaves the previous value in place.
                            int ecode = 404;
                            foreach (KeyValuePair<string, object> param in payloadMsg)
                            {
                                // Each payload entry is expected to hold a Dictionary<string,
                                // object> of attribute names and values; every parsing branch
                                // below walks it the same way.
                                foreach (KeyValuePair<string, object> item in param.Value as Dictionary<string, object>)
                                {
                                    switch (item.Key)
                                    {
                                        case "Code":
                                            try
                                            {
                                                ecode = int.Parse(item.Value as string);
                                            }
                                            catch (Exception e)
                                            {
                                                TraceIt("lcXopenClient_XOpenReceive", "Error while parsing Nack error code: " + e.Message, enLoggingType.Exception, e, true);
                                            }
                                            break;
                                    }
                                }
                            }
                            
                            // nackDescriFromCode turns the code into an enNack value used only for
                            // the log line; Params keeps the numeric code under "NACK".
                            Constants.enNack nackDescription = Constants.nackDescriFromCode(ecode);
                            TraceIt("lcXopenClient_XOpenReceive", "Nack received from device: " + nackDescription.ToString(), enLoggingType.Debug, null, true);


                            if (!Params.ContainsKey("NACK"))
                                    Params.Add("NACK", ecode);

                            break;
                        default:
                            // Any other message type is dispatched on its action name. An unknown
                            // action adds nothing, but it can still end the session through EVT or
                            // forceEndSession.
                            switch (actionID)
                            {
                                // Diagnostic replies. Each known device attribute is copied under
                                // an app-side key. The ContainsKey guards keep the first value
                                // seen in the session, so a repeated attribute is ignored instead
                                // of making Add throw.
                                case "device_diagnostic":
                                    MainTypeMessage = enCommandContent.GET_DEVICE_DIAGNOSTIC_RESP;
                                    foreach (KeyValuePair<string, object> param in payloadMsg)
                                    {
                                        foreach (KeyValuePair<string, object> item in param.Value as Dictionary<string, object>)
                                        {
                                            switch (item.Key)
                                            {
                                                case "application_firmware_version":
                                                    if (!Params.ContainsKey("DevFwVersion"))
                                                        Params.Add("DevFwVersion", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "Fw version received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                                case "device_brand":
                                                    if (!Params.ContainsKey("DeviceBrand"))
                                                        Params.Add("DeviceBrand", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "Device brand received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                                case "device_model_object":
                                                    if (!Params.ContainsKey("DeviceObjModel"))
                                                        Params.Add("DeviceObjModel", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "Device objmodel received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                                case "device_type":
                                                    if (!Params.ContainsKey("DeviceType"))
                                                        Params.Add("DeviceType", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "Device type received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                                case "hardware_version":
                                                    if (!Params.ContainsKey("DeviceHwVersion"))
                                                        Params.Add("DeviceHwVersion", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "HW version received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                                case "is_capacitive_sensor_working":
                                                    if (!Params.ContainsKey("DeviceIsCapacitiveSensorWorking"))
                                                        Params.Add("DeviceIsCapacitiveSensorWorking", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "Capacity sensor working status received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                                case "is_device_date_and_time_valid":
                                                    if (!Params.ContainsKey("DateAndTimeValidity"))
                                                        Params.Add("DateAndTimeValidity", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "Date and time validity received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                                case "is_external_temperature_from_sensor_valid":
                                                    if (!Params.ContainsKey("DeviceExtTempFromSensorValidity"))
                                                        Params.Add("DeviceExtTempFromSensorValidity", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "External temperature from sensor validity received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                                case "is_firmware_update_available":
                                                    if (!Params.ContainsKey("NewFwAvailability"))
                                                        Params.Add("NewFwAvailability", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "New fw version availability received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                                case "is_humidity_and_temperature_sensor_working":
                                                    if (!Params.ContainsKey("DeviceHumidityAndSensorValidity"))
                                                        Params.Add("DeviceHumidityAndSensorValidity", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "Humidity and temp sensor working status received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                                case "is_recovery_firmware_running_now":
                                                    if (!Params.ContainsKey("is_recovery_firmware_running_now"))
                                                        Params.Add("is_recovery_firmware_running_now", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "Recovery firmware running status received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                                case "recovery_firmware_version":
                                                    if (!Params.ContainsKey("DevRecoveryFwVersion"))
                                                        Params.Add("DevRecoveryFwVersion", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "Recovery Fw version received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;

                                            }
                                        }
                                    }
                                    break;
                                // Firmware update progress. device_state and progress are stored
                                // under their own names, keeping the first value seen.
                                case "device_gateway_firmware_update_state":
                                    MainTypeMessage = enCommandContent.GET_DEVICE_GATEWAY_FW_UPDATE_STATE_RESP;
                                    

                                    foreach (KeyValuePair<string, object> param in payloadMsg)
                                    {
                                        foreach (KeyValuePair<string, object> item in param.Value as Dictionary<string, object>)
                                        {
                                            switch (item.Key)
                                            {
                                                case "device_state":
                                                    if (!Params.ContainsKey("device_state"))
                                                        Params.Add("device_state", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "Device state received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                                case "progress":
                                                    if (!Params.ContainsKey("progress"))
                                                        Params.Add("progress", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "Device fw update progress status received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                            }
                                        }
                                    }
                                    break;
                                // State replies build a fresh cThermostatStatus. Unlisted
                                // attributes are skipped, and listed attributes that are absent
                                // keep the status defaults.
                                case "device_state":
                                    MainTypeMessage = enCommandContent.GET_DEVICE_STATE_RESP;

                                    status = new cThermostatStatus();
                                    foreach (KeyValuePair<string, object> param in payloadMsg)
                                    {
                                        foreach (KeyValuePair<string, object> item in param.Value as Dictionary<string, object>)
                                        {
                                            switch (item.Key)
                                            {
                                                case "heating_thermoregulation_load_state":
                                                    // Only the exact text "ACTIVE" counts as active; any
                                                    // other value, including a different letter case,
                                                    // gives INACTIVE. Values are cast to string, so the
                                                    // parser must deliver strings.
                                                    status.LoadState_Heating = (string)item.Value == "ACTIVE" ? enLoadState.ACTIVE : enLoadState.INACTIVE;
                                                    break;
                                                case "cooling_thermoregulation_load_state":
                                                    status.LoadState_Cooling = (string)item.Value == "ACTIVE" ? enLoadState.ACTIVE : enLoadState.INACTIVE;
                                                    break;
                                                case "function":
                                                    // Anything other than "HEATING" is taken as COOLING.
                                                    status.Function = (string)item.Value == "HEATING" ? enFunction.HEATING : enFunction.COOLING;
                                                    break;
                                                case "timestamp":
                                                    status.TS_Status = (String)item.Value;
                                                    break;
                                                case "is_device_date_and_time_valid":
                                                    status.Is_device_date_and_time_valid = (string)item.Value == "TRUE" ? enValidity.TRUE : enValidity.FALSE;
                                                    break;
                                                case "is_ambient_temperature_valid":
                                                    status.Is_ambient_temperature_valid = (string)item.Value == "TRUE" ? enValidity.TRUE : enValidity.FALSE;
                                                    break;
                                                case "ambient_temperature_value": //"20.5"
                                                    decimal returnTamb;
                                                    // Parsed with the invariant culture, allowing only a
                                                    // decimal point. "20.5" gives 20.5, while "20,5", a
                                                    // sign or surrounding spaces fail and leave the
                                                    // status default.
                                                    if (decimal.TryParse((String)item.Value, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out returnTamb))
                                                        status.Ambient_temperature_value = returnTamb;
                                                    break;
                                                case "is_ambient_relative_humidity_valid":
                                                    status.Is_relative_humidity_valid = (string)item.Value == "TRUE" ? enValidity.TRUE : enValidity.FALSE;
                                                    break;
                                                case "ambient_relative_humidity_value": //"20"
                                                    decimal returnTRhumid;
                                                    // Same rule as the temperature: "45" or "45.0"
                                                    // parse, and anything else leaves the default.
                                                    if(decimal.TryParse((String)item.Value, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out returnTRhumid))
                                                        status.Relative_humidity_value = returnTRhumid;
                                                    break;
                                                case "is_ipv4_valid":
                                                    status.Is_ipv4_valid = (string)item.Value == "TRUE" ? enValidity.TRUE : enValidity.FALSE;
                                                    break;
                                                case "ip":
                                                    status.ThermostatIP = (String)item.Value;
                                                    break;
                                                case "temperature_format":
                                                    // Anything other than "CELSIUS" is taken as
                                                    // FAHRENHEIT.
                                                    status.UOM = (string)item.Value == "CELSIUS" ? enUnitOfMeasure.CELSIUS : enUnitOfMeasure.FAHRENHEIT;
                                                    break;
                                                case "mode":
                                                    String readMode = (String)item.Value;
                                                    // Reverse of the mapping in getParamsForSetModality.
                                                    // "PROTECTION" becomes ANTIFREEZE, and an unknown
                                                    // mode text becomes OFF.
                                                    switch (readMode)
                                                    {   case "OFF":
                                                             status.Mode = enMode.OFF;
                                                            break;
                                                        case "PROTECTION":
                                                            status.Mode = enMode.ANTIFREEZE;
                                                            break;
                                                        case "BOOST":
                                                            status.Mode = enMode.BOOST;
                                                            break;
                                                        case "MANUAL":
                                                            status.Mode = enMode.MANUAL;
                                                            break;
                                                        case "AUTOMATIC":
                                                            status.Mode = enMode.AUTOMATIC;
                                                            break;
                                                        default:
                                                            status.Mode = enMode.OFF;
                                                            break;
                                                    }
                                                    break;
                                                case "setpoint": //"20.5"
                                                    decimal returnTempSp;
                                                    // Same invariant decimal parsing as the ambient
                                                    // temperature, matching the invariant format used
                                                    // when the setpoint is sent.
                                                    if (decimal.TryParse((String)item.Value, NumberStyles.AllowDecimalPoint, NumberFormatInfo.InvariantInfo, out returnTempSp))
                                                        status.TempSetpoint = returnTempSp;
                                                    break;
                                                case "use_date_and_time_validity":
                                                    status.Use_date_and_time_validity = (string)item.Value == "TRUE" ? enValidity.TRUE : enValidity.FALSE;
                                                    break;
                                                case "init_date_and_time_validity":
                                                    status.TSTimedOn = (string)item.Value;
                                                    break;
                                                case "end_date_and_time_validity":
                                                    status.TSTimedOff = (string)item.Value;
                                                    break;
                                                case "program_number":
                                                    Int32 tmp = 0;
                                                    // A non-numeric program number becomes 0, because
                                                    // TryParse sets tmp to 0 on failure.
                                                    Int32.TryParse((string)item.Value, out tmp);
                                                    status.Program_number = tmp;
                                                    break;

                                            }
                                        }
                                    }

                                    // Only the first status of a session is kept; a later
                                    // device_state message in the same session does not replace
                                    // it.
                                    if (!Params.ContainsKey("status"))
                                        Params.Add("status", status);
                                    // Marks a status that came from an EVT command, rather than
                                    // from a reply, by setting the cGlobalConst.lccEvtMsg key to
                                    // "True".
                                    if (commandID == "EVT" && !Params.ContainsKey(cGlobalConst.lccEvtMsg))
                                        Params.Add(cGlobalConst.lccEvtMsg, "True");
                                    break;
                                case "device_mac_address":
                                    foreach (KeyValuePair<string, object> param in payloadMsg)
                                    {
                                        foreach (KeyValuePair<string, object> item in param.Value as Dictionary<string, object>)
                                        {
                                            switch (item.Key)
                                            {
                                                case "device_mac_address":
                                                    // The reply kind is set only when the MAC attribute
                                                    // is actually present.
                                                    MainTypeMessage = enCommandContent.GET_DEVICE_MAC_ADDRESS_RESP;
                                                    if (!Params.ContainsKey("MAC"))
                                                        Params.Add("MAC", item.Value);
                                                    TraceIt("lcXopenClient_XOpenReceive", "MAC received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                    break;
                                            }
                                        }

                                    }
                                    break;

                                case "device_file":
                                    foreach (KeyValuePair<string, object> param in payloadMsg)
                                    {
                                        foreach (KeyValuePair<string, object> item in param.Value as Dictionary<string, object>)
                                        {
                                            switch (item.Key)
                                            {
                                                // File replies. The content is stored once per
                                                // session. The profile number comes from the MQTT
                                                // topic when LcMQTT_PublishArrived set profileID,
                                                // and otherwise from the file name in the content's
                                                // <filename> element.
                                                case "file_data":
                                                    MainTypeMessage = enCommandContent.GET_DEVICE_FILE_RESP;
                                                    try {
                                                        if (!Params.ContainsKey("thermostat_file_content"))
                                                            Params.Add("thermostat_file_content", item.Value);
                                                        }
                                                    catch(Exception e)
                                                    {
                                                        TraceIt("lcXopenClient_XOpenReceive", "Error adding received file to Params (double event?): " + e.Message, enLoggingType.Exception, null, true);
                                                    }
                                                    
                                                    if (profileID == null)
                                                    {
                                                        string thermostatFileName = RetrieveFileNameFromXml(item.Value.ToString());
                                                        profileID = RetrieveProfileIDFromFileName(thermostatFileName);
                                                    }
                                                    try { 
                                                        if (!Params.ContainsKey("program_number"))
                                                            Params.Add("program_number", profileID);
                                                        }
                                                    catch (Exception e)
                                                    {
                                                        TraceIt("lcXopenClient_XOpenReceive", "Error adding received file to params (double event?): " + e.Message, enLoggingType.Exception, null, true);
                                                    }
                                                    // Clearing profileID makes the next file reply use
                                                    // its own topic or file name rather than this one.
                                                    profileID = null;
                                                    break;
                                            }
                                        }

                                    }
                                    break;
                                // Scan-list replies. Each payload entry describes one network and
                                // carries a network_number that picks its slot among 20.
                                case "device_network_scan_list":
                                    MainTypeMessage = enCommandContent.GET_DEVICE_NETWORK_SCAN_LIST_RESP;


                                    // Network numbers index these slots directly, so they must be
                                    // 0 to 19. Slots start empty, and a slot keeps a null SSID
                                    // unless a network fills it.
                                    cWiFiData[] dataProg = new cWiFiData[20];
                                    for (int i = 0; i < dataProg.Length; i++)
                                    {
                                        dataProg[i] = new cWiFiData();
                                    }

                                    ObservableCollection<cWiFiData> ret = new ObservableCollection<cWiFiData>();

                                    foreach (KeyValuePair<string, object> param in payloadMsg)
                                    {
                                        Dictionary<string, object> dicIta = (Dictionary<string, object>)param.Value;
                                        // Finds this entry's network number whatever the case of
                                        // its key, and First requires every entry to have one.
                                        // Keys are compared after ToUpper, so "ssid" and "SSID"
                                        // both reach the SSID case.
                                        KeyValuePair<string, object> itemKey = dicIta.First(p => dicIta.Comparer.Equals(p.Key.ToUpper(), "NETWORK_NUMBER"));
                                        foreach (KeyValuePair<string, object> item in dicIta)
                                        {
                                            Int32 progNumber = Int32.Parse((string)itemKey.Value);
                                            switch (item.Key.ToUpper())
                                            {
                                                case "NETWORK_NUMBER":
                                                    break;
                                                case lccParamKeySSID:
                                                    dataProg[progNumber].SSID = (string)item.Value;
                                                    break;
                                                case "SIGNAL_STRENGTH":
                                                    dataProg[progNumber].Quality = (string)item.Value;
                                                    break;
                                                case "FREQUENCY":
                                                    dataProg[progNumber].Frequency = (string)item.Value;
                                                    break;
                                                case "SECURITY_TYPE":
                                                    dataProg[progNumber].AuthenticationMode = (string)item.Value;
                                                    break;
                                                case "ENCRYPTIONTYPE":
                                                    dataProg[progNumber].Encryption = (string)item.Value;
                                                    break;
                                                case "ENTERPRISE":
                                                    dataProg[progNumber].Type = (string)item.Value;
                                                    break;
                                            }
                                        }

                                    }
                                    // Only slots that received an SSID are returned, in slot
                                    // order. Networks numbered 2 and 0 come out as 0 then 2,
                                    // whatever order they arrived in.
                                    foreach (cWiFiData ele in dataProg)
                                    {
                                        if (ele.SSID != null)
                                            ret.Add(ele);
                                    }
                                    
                                    // Params keeps the first list of the session, while
                                    // ListWiFiAvailable always takes the list just built.
                                    if (!Params.ContainsKey("WifiRetList"))
                                        Params.Add("WifiRetList", ret);
                                    ListWiFiAvailable = ret;
                                    TraceIt("lcXopenClient_XOpenReceive", "WIFI list received correctly from device", enLoggingType.Debug, null, true);
                                    break;

                                // Program list replies. program_N_present keys, for N from 0 to
                                // 10, fill an 11-slot table of [presence, timestamp] pairs.
                                case "device_program_number_list":
                                    {
                                        string[][] programList = new string[11][];
                                        MainTypeMessage = enCommandContent.GET_DEVICE_PROGRAM_NUMBER_LIST_RESP;
                                        int programIndex = 0;
                                        try
                                        {
                                            foreach (KeyValuePair<string, object> param in payloadMsg)
                                            {
                                                foreach (KeyValuePair<string, object> item in (Dictionary<string, object>)param.Value)
                                                {
                                                    switch (item.Key)
                                                    {
                                                        case "program_0_present":
                                                        case "program_1_present":
                                                        case "program_2_present":
                                                        case "program_3_present":
                                                        case "program_4_present":
                                                        case "program_5_present":
                                                        case "program_6_present":
                                                        case "program_7_present":
                                                        case "program_8_present":
                                                        case "program_9_present":
                                                        case "program_10_present":
                                                            // Splitting "program_10_present" on '_' gives
                                                            // "program", "10" and "present", so element 1 is the
                                                            // index, here 10.
                                                            Int32.TryParse(item.Key.Split(new char[] { '_' })?[1], out programIndex);
                                                            programList[programIndex] = new string[] { item.Value as string, null };
                                                            TraceIt("lcXopenClient_XOpenReceive", "Program " + programIndex.ToString() + " presence received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                            break;
                                                        case "timestamp":
                                                            // A timestamp belongs to the program whose present
                                                            // key was read last, so this relies on the payload
                                                            // listing each timestamp after its program's present
                                                            // key. Before any such key the index is 0, and the
                                                            // timestamp is skipped while that slot is still
                                                            // empty.
                                                            if (programList[programIndex] != null)
                                                                programList[programIndex][1] = item.Value as string;
                                                            if (!Params.ContainsKey("is_recovery_firmware_running_now"))
                                                                Params.Add("is_recovery_firmware_running_now", item.Value);
                                                            TraceIt("lcXopenClient_XOpenReceive", "Program " + programIndex.ToString() + " presence received correctly from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                            break;
                                                    }
                                                }
                                            }
                                            // Params gets one key per listed program, from "0" to
                                            // "10". Each key holds that program's timestamp, or
                                            // null when none followed. Programs not listed get no
                                            // key.
                                            for (int i = 0; i < programList.Count(); i++)
                                            {
                                                if (!Params.ContainsKey(i.ToString()) && programList[i] != null)
                                                    Params.Add(i.ToString(), programList[i][1]);
                                            }
                                        }
                                        catch (Exception e)
                                        {
                                            TraceIt("lcXopenClient_XOpenReceive", "Error while parsing Program list from device: " + e.Message, enLoggingType.Exception, null, true);
                                        }
                                        TraceIt("lcXopenClient_XOpenReceive", "Program list received correctly from device", enLoggingType.Debug, null, true);
                                        break;
                                    }

                                // Firmware-available events raise ReceivedNewFwAvailable straight
                                // away on the current thread. It fires once per
                                // ACTUAL_APPLICATION_FW_VER value, or once with "" when the
                                // payload has none. MainTypeMessage is not changed.
                                case "FWAVAIL":
                                    {
                                        Boolean newFwAvailable = false;
                                        foreach (KeyValuePair<string, object> param in payloadMsg)
                                        {
                                            foreach (KeyValuePair<string, object> item in param.Value as Dictionary<string, object>)
                                            {
                                                switch (item.Key)
                                                {
                                                    case "ACTUAL_APPLICATION_FW_VER":
                                                        TraceIt("lcXopenClient_XOpenReceive", "NEW firmware available for gateway message received from device: " + item.Value?.ToString(), enLoggingType.Debug, null, true);
                                                        OnReceivedNewFwAvailable(item.Value.ToString(), gatewayID);
                                                        newFwAvailable = true;
                                                        break;
                                                }
                                            }
                                        }
                                        if(!newFwAvailable)
                                            OnReceivedNewFwAvailable("", gatewayID);
                                        break;
                                    }
                            }
                            break;

                    }


                    }
                    catch(Exception e)
                        {
                              // Any failure while filling Params is passed on to the outer catch,
                              // which logs it. The is_last block is then skipped, so this message
                              // delivers nothing.
                              throw e;
                        }                    

                // Delivery is queued with BeginInvokeOnMainThread, so this method returns before
                // subscribers run.
                if (is_last)
                {
                    Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
                    {
                        try
                        {
                            // mustReset is raised before delivery, so the next message starts a
                            // new Params instead of adding to the one handed out.
                            mustReset = true;
                                OnReceivedData(MainTypeMessage, Params);
                        // Signalling after the event releases an MQTT thread waiting in
                        // LcMQTT_PublishArrived before its 500 ms limit.
                        lcTimeoutObject.Set();
                        }
                        catch (Exception e)
                        {
                            TraceIt("lcXopenClient_XOpenReceive", "Error during the parsing of receiving message! " + e.Message, enLoggingType.Exception, e, true);
                        }
                    });
                }
                }
            }
            catch (Exception e)
            {
                TraceIt("lcXopenClient_XOpenReceive", e.Message, enLoggingType.Exception, e, true);
            }

        }


        /// <summary>
        /// Routes MQTT publishes, handling only topics that contain one of the registered
        /// _mqttTopics entries. The gateway number is read from the topic and the matched entry is
        /// removed; the remaining suffix chooses the handling. XOpen payloads go to
        /// lcXopenClient_XOpenReceive, while connection-state and error suffixes raise their events
        /// with the raw payload.
        /// </summary>
        private void LcMQTT_PublishArrived(Object sender, PublishArrivedEventArgs e)
        {
            try
            {
                // Find returns the first registered entry that occurs anywhere in the topic.
                string topicFound = _mqttTopics.Find(topic => e.Topic.Contains(topic));
                if (!String.IsNullOrEmpty(topicFound))
                {


                    var gw_id_index = "/gwid/";
                    // Takes the segment after "/gwid/" up to the next '/', so
                    // ".../gwid/42/device_state" gives "42". A non-numeric segment leaves
                    // gatewayID at 0, and the receive handler then falls back to the GatewayID
                    // text.
                    var gw_id = e.Topic.Substring(e.Topic.IndexOf(gw_id_index) + gw_id_index.Length).Split('/').First();
                    Int32.TryParse(gw_id, out Int32 gatewayID);
                    // Removing the matched entry leaves the suffix used for routing. With the
                    // entry "app/gwid/42/" and the topic "app/gwid/42/device_state/err", the
                    // suffix is "device_state/err".
                    String topic = e.Topic.Replace(topicFound, "");
                    string payload = e.Payload;
                    Boolean error = false;
                    // Profile topics carry the profile number. For the suffix "device_profile/7"
                    // it is 7. For "device_profile/7/err" the last segment is err, so the second
                    // segment, 7, is used and the message is flagged as an error. The suffix is
                    // then reduced to device_profile for the switch.
                    if (topic.Contains("device_profile"))
                    {
                        profileID = topic.Split(new char[] { '/' }).Last();
                        if (profileID == "err")
                        {
                            try
                            {
                                profileID = topic.Split(new char[] { '/' })[1];
                                error = true;
                            }
                            catch (Exception ex)
                            {
                                TraceIt("lcMQTT_PublishReceived", "Error while retrieving profileID: ", enLoggingType.Exception, ex, true);
                            }
                        }
                        topic = "device_profile";
                    }
                    // XOpen suffixes are forwarded with forceEndSession true, so each publish is
                    // delivered as its own session. This handler then waits up to 500 ms for the
                    // main-thread delivery to signal lcTimeoutObject before it returns.
                    switch (topic)
                    {
                        case "device_diagnostic":

                            lcXopenClient_XOpenReceive(payload, gatewayID, forceEndSession: true);
                        lcTimeoutObject.Reset();
                        lcTimeoutObject.WaitOne(500);
                            break;
                        case "device_state":

                            lcXopenClient_XOpenReceive(payload, gatewayID, forceEndSession: true);
                        lcTimeoutObject.Reset();
                        lcTimeoutObject.WaitOne(500);
                            break;
                        // Connection state is not parsed; the payload text goes straight to
                        // ReceivedGwStatus.
                        case "connection_state":
                            TraceIt("lcMQTT_PublishReceived", "MQTT_connection_state received correctly from broker: " + payload, enLoggingType.Debug, null, true);
                            OnReceivedGwStatus(payload, gatewayID);
                            break;
                        // The payload is parsed according to its own action name, not the topic
                        // suffix.
                        case "device_configuration":
                            lcXopenClient_XOpenReceive(payload, gatewayID, forceEndSession: true);
                        lcTimeoutObject.Reset();
                        lcTimeoutObject.WaitOne(500);
                            break;
                        case "device_state/err":
                            TraceIt("lcMQTT_PublishReceived", "MQTT_device_state_err received correctly from broker: " + payload, enLoggingType.Debug, null, true);
                            OnReceivedDeviceStateErr(payload, gatewayID);
                            break;
                        case "device_configuration/err":
                            TraceIt("lcMQTT_PublishReceived", "MQTT_device_configuration_err received correctly from broker: " + payload, enLoggingType.Debug, null, true);
                            OnReceivedDeviceConfigurationErr(payload, gatewayID);
                            break;
                        case "device_profile":
                            
                            // Error profiles raise ReceivedDeviceProfileErr with the raw payload.
                            // Other profiles are parsed, and the profileID set above gives the
                            // device_file branch its program number.
                            if (error)
                            {
                                TraceIt("lcMQTT_PublishReceived", "MQTT_device_profile_err received correctly from broker: " + payload, enLoggingType.Debug, null, true);
                                OnReceivedDeviceProfileErr(payload, gatewayID);
                            }
                            else
                            {
                                lcXopenClient_XOpenReceive(payload, gatewayID, forceEndSession: true);
                            lcTimeoutObject.Reset();
                            lcTimeoutObject.WaitOne(500);
                            }
                            break;
                        case "device_event":
                            TraceIt("lcMQTT_PublishReceived", "MQTT_device_event received correctly from broker: " + payload, enLoggingType.Debug, null, true);
                            // Only payloads mentioning FWAVAIL are parsed, and without
                            // forceEndSession, so the session ends only through the EVT, ACK or
                            // NACK rules. Other device events are only logged.
                            if (payload.Contains("FWAVAIL"))
                            {
                                lcXopenClient_XOpenReceive(payload, gatewayID);
                            lcTimeoutObject.Reset();
                            lcTimeoutObject.WaitOne(500);
                            }
                            break;
                    }
                }
                else
                {
                    // Publishes on topics that match no registered entry are logged and dropped.
                    TraceIt("lcMQTT_PublishReceived", "MQTT_device_event received correctly from broker but not managed: " + e.Topic, enLoggingType.Debug, null, true);
                }
            }
            catch (Exception ex)
            {
                TraceIt("lcMQTT_PublishReceived", "Error while parsing meaage received from broker: ", enLoggingType.Exception, ex, true);
            }
        }
    }
}
