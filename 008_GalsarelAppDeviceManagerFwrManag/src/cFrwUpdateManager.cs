/*
 * Runs a thermostat firmware update as a state machine driven by one background loop.
 * InitFRWUpdate stores the connection data and starts ProcTaskMonitoring; VerifyUpgrade,
 * StartDwnFrw, StartUpgrade and CleanUpFRWUpdate only write a request state into lcStatusUpdate
 * and wake the loop. Most ProcMonitoring passes send one request through a
 * cDeviceManagerThermostat and then block for up to 15 s on lcTimeoutAnswer. Meanwhile the device
 * manager's connect, data and disconnect handlers advance lcStatusUpdate and set that event, and a
 * state still equal to the request after the wait counts as no answer. Callers learn progress and
 * results only through the NewState event, tagged with ID_Marker. The expected order is: connect
 * and availability answer, StartDwnFrw, download polling, release notes, StartUpgrade, then
 * post-upgrade polling and a version check.
 */
using Galsarel.App.Common;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages.Service;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galsarel.App.DeviceManager.FwrManager.ChrthrWifi
{
    /// <summary>
    /// The loop thread and the device manager's event handlers both write lcStatusUpdate,
    /// lcConnectionStatus, lcDeviceManagerCrono and the Params field. The ManualResetEvent fields
    /// are how each side signals the other that it has acted.
    /// </summary>
    public class cFrwUpdateManager
    {
        #region private variable
        /// <summary>
        /// Classifies a reply inside lcDeviceManagerCrono_ReceivedData before the per-state switch
        /// acts on it. Unknown means the message type set no class, so the availability switch does
        /// nothing with it.
        /// </summary>
        private enum enAction
        {
            Unknown,
            FwAvailableForDownload,
            FwNotAvailableForDownload,
            FwWriting,
            FwWriteEnd,
            FwWriteEndWithError

        }


        // STATO DI PROCESSO
        private enum enStatusUpdate
        {
            /// <summary>
            /// Idle state: ProcMonitoring has no case for it, and VerifyUpgrade accepts a request
            /// only from here.
            /// </summary>
            Unknown,
            ReqInit,
            ReqEnd,
            ReqConnect,             //connessione
            ReqFrwAvailableDwn,     //richiesta verifica disponibilità nuovo FW
            NewFrwAvailable4Dwn,    //nuovo fw disponibile per il download
            ReqActDwnFrw,           //richiesta attiva di avviare il download di un nuovo fw sul gw o su crono wifi
            AnsPollingActDwnFrw,    //Polling in ascolto se scarico del fw avviato
            ReqPollingActDwnFrw,    //Polling in ascolto se scarico del fw avviato
            ReqFrwUpgrade,          //Comanda il flash del fw scaricato
            ReqPollingActUpgrade,   //Polling in ascolto sulla scrittura del flash
            AnsPollingActUpgrade,   //Polling in risposta sulla scrittura del flash
            FrwUpgradeEnd,          //Gestore fine del flash

            ReqGatewayFwUpdStateAfterUpgrade,   //Chiedo lo stato dopo l'update
            AnsGatewayFwUpdStateAfterUpgrade,   //Risposta dello stato dopo l'update
            ReqDiagnosticAfterUpgrade,          //Chiedo la diagnostica dopo l'update
            AnsDiagnosticAfterUpgrade,          //Risposta dalla diagnostica dopo l'update
            ReqReleaseNote,                     //Richiesta Release Notes al gestore
            AnsReleaseNote                      //risposta release Notes al gestore
        }
        /// <summary>
        /// Set true only by the ReqEnd case and by the upgrade polling when it finds FrwUpgradeEnd.
        /// ProcTaskMonitoring exits when it is true, and the three Start/Verify methods refuse
        /// requests while it is true.
        /// </summary>
        bool lcAbortFreeRunning;
        /// <summary>
        /// While true, ProcMonitoring skips its whole switch; it is set around the connectivity
        /// check that follows a "no new firmware" answer.
        /// </summary>
        bool lcPauseMonitoring;
        /// <summary>
        /// Current step of the update, written by the loop thread and by the handlers. After each
        /// 15 s wait the loop compares it with the request it sent to tell an answer from a
        /// timeout.
        /// </summary>
        enStatusUpdate lcStatusUpdate;
        /// <summary>
        /// Milliseconds to wait on lcTimeoutAnswer for a connection or a reply before the step is
        /// judged unanswered.
        /// </summary>
        private const int lccTimeOutAnswer = 15000;
        private const int lccTimeOutAnswerMQTT = 4000;
        private readonly IConnectionService _connectionService;
        /// <summary>
        /// Replaced by each initlcDeviceManagerCrono call and set to null by the availability
        /// answer and by ResetFwUpdateTopic; tryConnect rebuilds it when it is null.
        /// </summary>
        private cDeviceManagerThermostat lcDeviceManagerCrono = new cDeviceManagerThermostat("");
        string lcRemoteIP = "";
        /// <summary>
        /// Filled from the post-upgrade diagnostic's DevFwVersion and compared with lcFwVerFromSp
        /// to choose FrwUpgradeEndOk or FrwUpgradeEndKo.
        /// </summary>
        string lcFwVersion = "";
        string lcRecoveryFwVersion = "";
        /// <summary>
        /// Device version reported with the "new firmware available" answer, later passed to
        /// listeners as DevFwVersion alongside the release notes.
        /// </summary>
        string lcFwVerBeforeUpdate = "";
        /// <summary>
        /// Target version read from the release-notes JSON; after the upgrade it must equal
        /// lcFwVersion exactly for the Ok result.
        /// </summary>
        string lcFwVerFromSp = "";
        /// <summary>
        /// technical_release_note text from the release-notes JSON, passed to listeners as
        /// SpReleaseNotes.
        /// </summary>
        string lcReleaseNotes = "";
        /// <summary>
        /// Default only; InitFRWUpdate overwrites it with the caller's port.
        /// </summary>
        int lcRemotePort = 40000;
        string lcRemotePassword = "";
        string lcMAC = "";
        /// <summary>
        /// Set by the connect handler and cleared by the disconnect handler, by InitFRWUpdate and
        /// at the start of each upgrade poll.
        /// </summary>
        bool lcConnectionStatus;
        /// <summary>
        /// Starts from the app-wide flag at construction; CleanMQTT and the MQTT connect handler
        /// write both this field and the app-wide flag.
        /// </summary>
        bool lcConnectionMQTTStatus = Galsarel.App.Common.Thermostat.Connection._MQTTConnection;
        /// <summary>
        /// Setting it lets ProcTaskMonitoring cut its 1 s pause short so a new request state is
        /// handled sooner.
        /// </summary>
        System.Threading.ManualResetEvent lcTimeoutMonitoring = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Released by the connect and data handlers to end the loop's 15 s wait early. Every wait
        /// on it is preceded by a Reset, so only signals raised after that Reset count.
        /// </summary>
        System.Threading.ManualResetEvent lcTimeoutAnswer = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Set by the MQTT connect handler.
        /// </summary>
        System.Threading.ManualResetEvent lcTimeoutObjectMQTT = new System.Threading.ManualResetEvent(false);
        /// <summary>
        /// Time the upgrade ACK arrived; the upgrade polling gives the device 60 s from this
        /// moment.
        /// </summary>
        DateTime lcStartWaitingForDevDT;
        #endregion private variable

        #region Constructors
        /// <summary>
        /// Constructor
        /// </summary>
        public cFrwUpdateManager()
        {
            // Resolved through the Xamarin.Forms DependencyService and used only by
            // ResetFwUpdateTopic to message the gateway.
            _connectionService = DependencyService.Get<IConnectionService>();
        }
        #endregion Constructors


        #region Properties


        /// <summary>
        /// Random until InitFRWUpdate replaces it with the caller's marker. It is passed with every
        /// LogIt and NewState event, so listeners can tell several managers apart.
        /// </summary>
        private Guid _ID_Marker = Guid.NewGuid();
        public Guid ID_Marker
        {
            get { return _ID_Marker; }
            set { _ID_Marker = value; }
        }


        #endregion Properties

        #region Public methods
        /// <summary>
        /// Keys used in the Params dictionaries handed to NewState listeners.
        /// </summary>
        public const string KEY_DEVICE_IP = "KEY_DEVICE_IP";
        public const string KEY_FRW_VERSION = "KEY_FRW_VERSION";
        public const string KEY_FRW_STATUS = "KEY_FRW_STATUS";
        public const string KEY_FRW_DWN_PERCENTAGE = "KEY_FRW_DWN_PERCENTAGE";
        public const string KEY_FRW_UPGRADE_CURSTEP = "KEY_FRW_UPGRADE_CURSTEP";
        public const string KEY_FRW_UPGRADE_TOTSTEP = "KEY_FRW_UPGRADE_TOTSTEP";

        /// <summary>
        /// Set by InitFRWUpdate and cleared by CleanUpFRWUpdate; this class never reads it.
        /// </summary>
        public bool IsFWUpdateInProgress = false;
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool InitFRWUpdate(string RemoteIP , int  RemotePort, string RemotePassword, Guid ID_MARKER, string MAC)
        {
            // Returns true once the loop task is started, and false if validation or startup
            // throws. The outcome of the firmware check itself arrives later through NewState, not
            // through this return value.
            try
            {
                IsFWUpdateInProgress = true;
                lcConnectionStatus = false;
                lcMAC = MAC;
                lcRemoteIP = RemoteIP;
                lcRemotePort = RemotePort;
                lcRemotePassword = RemotePassword;
                _ID_Marker = ID_MARKER;
                lcStatusUpdate = enStatusUpdate.Unknown;
                // Empty strings are rejected, but a null value is not equal to "" and gets past
                // this check.
                if (lcRemoteIP == "" || lcRemotePassword == "" || lcMAC == "") { throw new Exception("IP or Password not valid"); }

                // Uso il timeout per partire

                lcAbortFreeRunning = false;
                //Faccio partire il gestore e gli dico di connettersi e di chiedere la presenza di nuovi FW
                lcStatusUpdate = enStatusUpdate.ReqInit;
                lcTimeoutMonitoring.Set();

                // Runs the loop on a thread-pool thread. Its first pass runs at once and handles
                // ReqInit; the loop then lasts until ReqEnd or FrwUpgradeEnd sets
                // lcAbortFreeRunning.
                Task.Factory.StartNew(() => { ProcTaskMonitoring(); });


                return true;

            }
            catch (Exception ex)
            {
                TraceIt("InitFRWUpdate", ex.Message, cLogger.enLoggingType.Error, ex);
                // On false, no loop was started by this call.
                return false;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool CleanUpFRWUpdate()
        {
            try
            {
                // The running loop handles ReqEnd itself: it tears down the device manager and
                // then sets lcAbortFreeRunning, which ends the loop. Clearing the flag here does
                // not restart a loop that has already ended.
                IsFWUpdateInProgress = false;
                lcAbortFreeRunning = false;
                lcStatusUpdate = enStatusUpdate.ReqEnd;
                lcTimeoutMonitoring.Set();

                return true;
            }
            catch (Exception ex)
            {
                TraceIt("CleanUpFRWUpdate", ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool VerifyUpgrade()
        {
            try
            {
                //Faccio partire il gestore e gli dico di connettersi e di chiedere la presenza di nuovi FW
                if (lcStatusUpdate == enStatusUpdate.Unknown && lcAbortFreeRunning == false)
                {
                    // Accepted only from Unknown while the loop may run, so it returns false
                    // during a download or upgrade. The ReqConnect case then connects and waits
                    // for the availability answer.
                    lcStatusUpdate = enStatusUpdate.ReqConnect;
                    lcTimeoutMonitoring.Set();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                TraceIt("VerifyUpgrade", ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        // Inizializzazione variabili d'istanza MQTT
        void InitMQTT()
        {
            // Subscribes on whichever lcDeviceManagerCrono exists now. initlcDeviceManagerCrono
            // later builds instances without this subscription.
            lcDeviceManagerCrono.ConnectToserverMQTT += LcDeviceManagerCrono_ConnectToserverMQTT;
        }
        // Pulizia variabili d'istanza da MQTT
        void CleanMQTT()
        {
            // Undoes InitMQTT on the current instance and clears the local flag and the app-wide
            // Connection._MQTTConnection, so other code reading that static sees MQTT as down.
            lcDeviceManagerCrono.ConnectToserverMQTT -= LcDeviceManagerCrono_ConnectToserverMQTT;
            lcDeviceManagerCrono.DisconnectMQTT();
            lcDeviceManagerCrono.CleanUpMQTT();
            lcConnectionMQTTStatus = false;
            Galsarel.App.Common.Thermostat.Connection._MQTTConnection = false;
            lcDeviceManagerCrono.StatusConnectionMQTT = false;
        }
        
        /// <summary>
        /// Questa funzione non e' utilizzata in questo contesto e viene utilizata nella fase di primo setup
        /// </summary>
        /// <returns></returns>
        public bool GetDiagnostic()
        {
            // The answer comes back later through lcDeviceManagerCrono_ReceivedData. In state
            // ReqDiagnosticAfterUpgrade its DevFwVersion becomes lcFwVersion; the bool is whatever
            // the device manager returns.
            return lcDeviceManagerCrono.GetDiagnostic();
        }
        /// <summary>
        /// 
        /// </summary>
        /// <param name="Param"></param>
        /// <returns></returns>
        public bool SetGatewayFwUpdState(enUpdateState reqState,
            Dictionary<string, string> Param)
        {
            // Used twice by ProcMonitoring: with fw_start_dwn to start the download and with
            // fw_start_req_upg to start the flash. Each time the same name is also passed under
            // "device_state".
            return lcDeviceManagerCrono.SetGatewayFwUpdState(reqState, Param);
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool GetGatewayFwUpdState()
        {
            // Polled during the download and after the upgrade. The reply's device_state and
            // progress values drive the polling cases in ReceivedData.
            return lcDeviceManagerCrono.GetGatewayFwUpdState();
        }
        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool GetGatewayFwReleaseNote()
        {
            // Requested once the download poll reports "NOTHING". The reply's
            // thermostat_file_content is parsed by SetReleaseNotesString.
            return lcDeviceManagerCrono.GetGatewayFwReleaseNotes();
        }

        /// <summary>
        /// 
        /// </summary>
        /// <returns></returns>
        public bool StartDwnFrw()
        {
            try
            {
                //Faccio partire il gestore e gli dico di connettersi e di chiedere la presenza di nuovi FW
                if (lcStatusUpdate == enStatusUpdate.NewFrwAvailable4Dwn && lcAbortFreeRunning == false)
                {
                    // Accepted only after the availability answer set NewFrwAvailable4Dwn. The
                    // ReqActDwnFrw case then reconnects and sends the start command.
                    lcStatusUpdate = enStatusUpdate.ReqActDwnFrw;
                    lcTimeoutMonitoring.Set();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                TraceIt("StartDwnFrw", ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }


        void ResetFwUpdateTopic()
        {
            // Sends a GW_UPDATE_FIRMWARE device_event for the gateway held in cAppData.Instance.
            // It then detaches and discards lcDeviceManagerCrono.
            _connectionService.SendMessageToGateway(cAppData.Instance.GatewayID, false, "device_event", enCommandContent.GW_UPDATE_FIRMWARE, GatewayInteractionStatus.Valid);

            terminatelcDeviceManagerCrono();
            lcDeviceManagerCrono = null;
        }

        // Procedura partenza upgrade
        public bool StartUpgrade()
        {
            try
            {
                //Faccio partire il gestore e gli dico di connettersi e di chiedere la presenza di nuovi FW
                if (lcAbortFreeRunning == false)
                {
                    // Unlike VerifyUpgrade and StartDwnFrw, this does not check the current state;
                    // it only checks lcAbortFreeRunning.
                    lcStatusUpdate = enStatusUpdate.ReqFrwUpgrade;
                    lcTimeoutMonitoring.Set();
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                TraceIt("StartUpgrade", ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }
        #endregion Public methods

        #region Events
        /// <summary>
        /// 
        /// </summary>
        public delegate void LogItEventHandler(Guid ID_Marker, cLogger.enLoggingType LoggingType, string Message);

        /// <summary>
        /// Logging inside this class goes through TraceIt to cLogger, not through this event.
        /// </summary>
        public event LogItEventHandler LogIt;
        private void OnLogIt(cLogger.enLoggingType LoggingType, string Message)
        {
            // Listeners also receive ID_Marker, so one handler can serve several managers.
            if (LogIt != null) LogIt(ID_Marker, LoggingType, Message);
        }

        /// <summary>
        /// Results and progress reported to NewState listeners.
        /// </summary>
        public enum enNewStateProcess
        {
            DeviceConnect,
            NoDeviceFound,
            DeviceDisconnect,
            NoFrwAvailable4Dwn,
            NewFrwAvailable4Dwn,
            FrwDwnNotStartable,
            FrwDwnInAction,
            FrwDwnError,
            FrwDownloaded,
            FrwUpgradeStart,
            FrwUpgradeInAction,
            FrwUpgradeError,
            FrwUpgradeEndOk,
            FrwUpgradeEndKo,
            StartUpnpDiscovery,
            StopUpnpDiscovery,

            // 003's names of the states above
            Initialized = DeviceConnect,
            /// <summary>
            /// The second set of names are aliases holding the same values as the first set in
            /// order: for example Initialized equals DeviceConnect, and FrwRebooted equals
            /// StopUpnpDiscovery. No comparison can tell an alias from its original.
            /// </summary>
            Error_FrwDwnAvail = NoDeviceFound,
            ErrorCommunication = DeviceDisconnect,
            FrwUpdated = NoFrwAvailable4Dwn,
            FrwAvailableToBeDwn = NewFrwAvailable4Dwn,
            FrwUpdateInvalid = FrwDwnNotStartable,
            FrwDwnProgress = FrwDwnInAction,
            ErrorFrwDwn = FrwDwnError,
            FrwDwn = FrwDownloaded,
            FrwUpdating = FrwUpgradeStart,
            FrwUpgradeProgress = FrwUpgradeInAction,
            FrwUpdateError = FrwUpgradeError,
            FrwUpgraded = FrwUpgradeEndOk,
            FrwUpdateFwError = FrwUpgradeEndKo,
            FrwRebooting = StartUpnpDiscovery,
            FrwRebooted = StopUpnpDiscovery
        }
        /// <summary>
        /// Params depends on the call site: a fresh dictionary, the shared Params field as last
        /// assigned, or the received message's own dictionary. Most events carry KEY_DEVICE_IP, but
        /// not all.
        /// </summary>
        public delegate void NewStateEventHandler(Guid ID_Marker, enNewStateProcess NewStateProcess, Dictionary<string, object> Params);

        public event NewStateEventHandler NewState;
        private void OnNewState(enNewStateProcess NewStateProcess, Dictionary<string, object> Params)
        {
            // Handlers run on the calling thread: the loop thread for timeouts, or whichever
            // thread raised the device manager's event for answers.
            if (NewState != null) NewState(ID_Marker, NewStateProcess, Params);
        }

        #endregion Events


        #region Private methods




        /// <summary>
        /// 
        /// </summary>
        private void ProcTaskMonitoring()
        {
            // Each round is one pass followed by a pause of up to 1 s. Checking the flag before
            // the pause lets ReqEnd stop the loop without waiting.
            while (lcAbortFreeRunning == false)
            {
                ProcMonitoring();
                if (lcAbortFreeRunning == true) break;
                // Reset comes after the pass, so only a Set made during the pause shortens it; a
                // Set made while ProcMonitoring was busy is cleared.
                lcTimeoutMonitoring.Reset();
                lcTimeoutMonitoring.WaitOne(1000);
            }
        }
        /// <summary>
        /// Shared dictionary for NewState. ProcMonitoring and the connect and disconnect handlers
        /// replace it, but inside ReceivedData the parameter of the same name hides it.
        /// </summary>
        Dictionary<string, object> Params = new Dictionary<string, object>();
        /// <summary>
        /// 
        /// </summary>
        private void ProcMonitoring()
        {
            try
            {
                // While paused, no step runs, so the loop stays off lcDeviceManagerCrono while the
                // background task may be discarding it.
                if (lcPauseMonitoring == false)
                {
                    // A state with no case here, such as Unknown, NewFrwAvailable4Dwn,
                    // AnsReleaseNote or FrwUpgradeEnd, leaves the loop idle until a public method
                    // writes a new request.
                    switch (lcStatusUpdate)
                    {
                        // Runs once per InitFRWUpdate. It builds a fresh device manager, returns
                        // to Unknown so VerifyUpgrade will accept, and lets VerifyUpgrade set
                        // ReqConnect.
                        case enStatusUpdate.ReqInit:
                            lcAbortFreeRunning = false;
                            initlcDeviceManagerCrono();
                            lcStatusUpdate = enStatusUpdate.Unknown;
                            // VerifyUpgrade's Set of lcTimeoutMonitoring is cleared by the Reset
                            // after this pass, so ReqConnect runs after the full 1 s pause. A
                            // false result raises FrwDwnError with the shared Params as last set.
                            if (VerifyUpgrade() == false)
                            {
                                OnNewState(enNewStateProcess.FrwDwnError, Params);
                            }

                            break;

                        // Teardown errors are swallowed, so lcAbortFreeRunning is set and the loop
                        // ends even if CleanUp or Disconnect throws.
                        case enStatusUpdate.ReqEnd:
                            try
                            {
                                // Calling terminate before Disconnect detaches the handlers, so a
                                // disconnect callback from this call does not reach
                                // lcDeviceManagerCrono_DisconnectToServer.
                                this.terminatelcDeviceManagerCrono();
                                this.lcDeviceManagerCrono.Disconnect();
                            }
                            catch { }
                            lcAbortFreeRunning = true;
                            break;

                        // tryConnect blocks for up to 15 s. The connect handler moves the state to
                        // ReqFrwAvailableDwn without ending that wait; the availability answer in
                        // ReceivedData ends it and picks the next state.
                        case enStatusUpdate.ReqConnect:

                            tryConnect();

                            // Still ReqConnect means the connect handler never ran within 15 s. A
                            // connection without an availability answer leaves ReqFrwAvailableDwn,
                            // which raises nothing here.
                            if (lcStatusUpdate == cFrwUpdateManager.enStatusUpdate.ReqConnect)
                            {
                                lcStatusUpdate = cFrwUpdateManager.enStatusUpdate.Unknown;
                                lcDeviceManagerCrono.Disconnect();
                                Params = new Dictionary<string, object>();
                                Params.Add(KEY_DEVICE_IP, lcRemoteIP);
                                OnNewState(enNewStateProcess.NoDeviceFound, Params);
                            }

                            break;

                        // Starts the download: fresh device manager, connection, then the
                        // fw_start_dwn command. The ACK in ReceivedData moves the state to
                        // ReqPollingActDwnFrw.
                        case enStatusUpdate.ReqActDwnFrw:
                            // The availability answer left lcDeviceManagerCrono null, so a new
                            // instance is built before connecting.
                            initlcDeviceManagerCrono();
                            //Faccio connettere l'esecuzione dei comandi
                            tryConnect();

                            // In this state the connect handler sets lcTimeoutAnswer, so
                            // tryConnect returns as soon as the link is up rather than after 15 s.
                            if (lcConnectionStatus == true)
                            {
                                var deployFR = new Dictionary<string, string>();

                                deployFR.Add("device_state", enUpdateState.fw_start_dwn.ToString());

                                SetGatewayFwUpdState(enUpdateState.fw_start_dwn, deployFR);
                                // Clears the signal left by the connect handler, so the wait below
                                // lasts until the command's reply or 15 s.
                                lcTimeoutAnswer.Reset();
                                lcTimeoutAnswer.WaitOne(lccTimeOutAnswer);
                                // An unchanged state means no reply arrived, because any reply,
                                // with or without ACK, changes the state.
                                if (lcStatusUpdate == enStatusUpdate.ReqActDwnFrw)
                                {
                                    lcStatusUpdate = enStatusUpdate.Unknown;
                                    lcDeviceManagerCrono.Disconnect();
                                    Params = new Dictionary<string, object>();
                                    Params.Add(KEY_DEVICE_IP, lcRemoteIP);
                                    OnNewState(enNewStateProcess.FrwDwnNotStartable, Params);
                                }
                            }
                            else
                            {
                                // No connection within 15 s produces the same FrwDwnNotStartable
                                // as a missing reply.
                                lcStatusUpdate = enStatusUpdate.Unknown;
                                lcDeviceManagerCrono.Disconnect();
                                Params = new Dictionary<string, object>();
                                Params.Add(KEY_DEVICE_IP, lcRemoteIP);
                                OnNewState(enNewStateProcess.FrwDwnNotStartable, Params);
                            }
                            break;

                        // The reply handler writes Ans and this case turns it back into Req, so
                        // each pass sends one poll. After each reply, polls run roughly 1 s apart
                        // because of the loop's pause.
                        case enStatusUpdate.AnsPollingActDwnFrw:
                        case enStatusUpdate.ReqPollingActDwnFrw:
                            lcStatusUpdate = enStatusUpdate.ReqPollingActDwnFrw;
                            GetGatewayFwUpdState();

                            lcTimeoutAnswer.Reset();
                            lcTimeoutAnswer.WaitOne(lccTimeOutAnswer);
                            // No status reply within 15 s ends the download with FrwDwnError and
                            // leaves the loop idle in Unknown.
                            if (lcStatusUpdate == enStatusUpdate.ReqPollingActDwnFrw)
                            {
                                lcStatusUpdate = enStatusUpdate.Unknown;
                                lcDeviceManagerCrono.Disconnect();
                                Params = new Dictionary<string, object>();
                                Params.Add(KEY_DEVICE_IP, lcRemoteIP);
                                OnNewState(enNewStateProcess.FrwDwnError, Params);
                            }
                            break;

                        // Entered after a poll reports "NOTHING". A reply moves the state to
                        // AnsReleaseNote, or to Unknown with FrwDwnError when the notes fail to parse.
                        case enStatusUpdate.ReqReleaseNote:
                            // The reply carries the release-notes JSON. No reply within 15 s ends
                            // the download with FrwDwnError.
                            GetGatewayFwReleaseNote();

                            lcTimeoutAnswer.Reset();
                            lcTimeoutAnswer.WaitOne(lccTimeOutAnswer);
                            if (lcStatusUpdate == enStatusUpdate.ReqReleaseNote)
                            {
                                lcStatusUpdate = enStatusUpdate.Unknown;
                                lcDeviceManagerCrono.Disconnect();
                                Params = new Dictionary<string, object>();
                                Params.Add(KEY_DEVICE_IP, lcRemoteIP);
                                OnNewState(enNewStateProcess.FrwDwnError, Params);
                            }
                            break;
                        // Started by StartUpgrade. Same pattern as the download start but sends
                        // fw_start_req_upg, and every failure reports FrwUpgradeError.
                        case enStatusUpdate.ReqFrwUpgrade:
                            lcStatusUpdate = enStatusUpdate.ReqFrwUpgrade;
                            initlcDeviceManagerCrono();
                            //Faccio connettere l'esecuzione dei comandi
                            tryConnect();

                            if (lcConnectionStatus == true)
                            {
                                var deployFR = new Dictionary<string, string>();
                                deployFR.Add("device_state", enUpdateState.fw_start_req_upg.ToString());
                                SetGatewayFwUpdState(enUpdateState.fw_start_req_upg, deployFR);
                                lcTimeoutAnswer.Reset();
                                lcTimeoutAnswer.WaitOne(lccTimeOutAnswer);
                                // The ACK in ReceivedData records lcStartWaitingForDevDT and moves
                                // the state to ReqPollingActUpgrade, so an unchanged state here
                                // means no reply.
                                if (lcStatusUpdate == enStatusUpdate.ReqFrwUpgrade)
                                {
                                    lcStatusUpdate = enStatusUpdate.Unknown;
                                    lcDeviceManagerCrono.Disconnect();
                                    Params = new Dictionary<string, object>();
                                    Params.Add(KEY_DEVICE_IP, lcRemoteIP);
                                    OnNewState(enNewStateProcess.FrwUpgradeError, Params);
                                    break;
                                }
                            }
                            else
                            {
                                lcStatusUpdate = enStatusUpdate.Unknown;
                                lcDeviceManagerCrono.Disconnect();
                                Params = new Dictionary<string, object>();
                                Params.Add(KEY_DEVICE_IP, lcRemoteIP);
                                OnNewState(enNewStateProcess.FrwUpgradeError, Params);
                                break;
                            }


                            break;

                        // Every pass builds a new device manager and reconnects. In
                        // ReqPollingActUpgrade the connect handler releases tryConnect's wait, so
                        // a successful connection returns early.
                        case enStatusUpdate.ReqPollingActUpgrade:
                        case enStatusUpdate.AnsPollingActUpgrade:


                            // The 60 s limit runs from the flash ACK. Once it has passed, the Ko
                            // event is raised and the polling stops.
                            if ((DateTime.Now - lcStartWaitingForDevDT).TotalSeconds > 60)
                            {
                                // Timeout waiting for the device to send FW upgrade success result!!!!!
                                lcStatusUpdate = enStatusUpdate.Unknown;
                                OnNewState(enNewStateProcess.FrwUpgradeEndKo, Params);
                                break;
                            }
                            // If no connection ever succeeds and Connect returns promptly, each
                            // pass takes about 16 s (15 s wait plus 1 s pause). Passes then start
                            // near 1, 17, 33 and 49 s after the ACK, and the one near 65 s hits
                            // the 60 s limit.
                            lcStatusUpdate = enStatusUpdate.ReqPollingActUpgrade;
                            // Cleared so a true left from an earlier connection cannot pass the
                            // check below; only the connect handler sets it again.
                            lcConnectionStatus = false;
                            initlcDeviceManagerCrono();
                            tryConnect();

                            if (lcConnectionStatus == true)
                            {

                                // Moved off ReqPollingActUpgrade before asking, so the reply lands
                                // in the ReqGatewayFwUpdStateAfterUpgrade case of ReceivedData
                                // rather than the write-status case.
                                lcStatusUpdate = enStatusUpdate.ReqGatewayFwUpdStateAfterUpgrade;

                                GetGatewayFwUpdState();
                                lcTimeoutAnswer.Reset();
                                lcTimeoutAnswer.WaitOne(lccTimeOutAnswer);


                                // Any reply moves the state to AnsGatewayFwUpdStateAfterUpgrade.
                                // Its content is not checked; only the fact that the device
                                // answered matters.
                                if (lcStatusUpdate != enStatusUpdate.ReqGatewayFwUpdStateAfterUpgrade)
                                {
                                    lcStatusUpdate = enStatusUpdate.ReqDiagnosticAfterUpgrade;
                                    // The diagnostic reply supplies DevFwVersion, which is stored
                                    // in lcFwVersion for the comparison below.
                                    GetDiagnostic();

                                    lcTimeoutAnswer.Reset();
                                    lcTimeoutAnswer.WaitOne(lccTimeOutAnswer);
                                    // The device manager is torn down before the result is judged,
                                    // whether or not the diagnostic arrived.
                                    terminatelcDeviceManagerCrono();
                                    if (lcDeviceManagerCrono != null) lcDeviceManagerCrono.Disconnect();
                                    // Both outcomes leave a state with no case in ProcMonitoring,
                                    // so the post-upgrade polling stops here.
                                    if (lcStatusUpdate != enStatusUpdate.ReqDiagnosticAfterUpgrade)
                                    {
                                        // Exact string comparison: a diagnostic "1.2" against a
                                        // notes version "1.2.0" gives FrwUpgradeEndKo.
                                        if (lcFwVerFromSp == lcFwVersion)
                                        {
                                            Params = new Dictionary<string, object>();
                                            Params.Add(KEY_DEVICE_IP, lcRemoteIP);
                                            OnNewState(enNewStateProcess.FrwUpgradeEndOk, Params);
                                        }
                                        else
                                        {
                                            // This Ko event carries the shared Params field as
                                            // last assigned, not a fresh dictionary.
                                            OnNewState(enNewStateProcess.FrwUpgradeEndKo, Params);
                                        }
                                    }
                                    else
                                    {
                                        //In questo caso ho avuto un timeout nella ricezione della diagnostica
                                        Params = new Dictionary<string, object>();
                                        Params.Add(KEY_DEVICE_IP, lcRemoteIP);
                                        OnNewState(enNewStateProcess.FrwUpgradeEndKo, Params);
                                    }

                                }
                                else
                                {
                                    // No answer within 15 s (the device still restarting): the
                                    // next pass connects and asks again.
                                    lcStatusUpdate = enStatusUpdate.ReqPollingActUpgrade;
                                    // Calling terminate before Disconnect keeps the disconnect
                                    // handler from resetting the state to Unknown, so the next
                                    // pass still finds ReqPollingActUpgrade.
                                    terminatelcDeviceManagerCrono();
                                    lcDeviceManagerCrono.Disconnect();
                                    // FrwUpgradeEnd is set only by the data handler's write-status
                                    // case. This is true only if such a reply landed after the
                                    // assignment above, and the loop then stops.
                                    if (lcStatusUpdate == enStatusUpdate.FrwUpgradeEnd)
                                    {
                                        lcAbortFreeRunning = true;
                                        lcStatusUpdate = enStatusUpdate.Unknown;
                                        lcDeviceManagerCrono.Disconnect();
                                    }
                                }

                            }
                            else
                            {
                                // Not connected: the state stays ReqPollingActUpgrade, so the next
                                // pass retries until the 60 s limit.
                                terminatelcDeviceManagerCrono();
                                lcDeviceManagerCrono.Disconnect();
                                break;
                            }
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                TraceIt("ProcMonitoring", ex.Message, cLogger.enLoggingType.Error, ex);
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="FCodeServer"></param>
        /// <param name="UCodeServer"></param>
        /// 
        private void lcDeviceManagerCrono_ConnectToserver(Guid ID_Marker, string ipAddress, string FCodeServer, string UCodeServer)
        {
            try
            {
                // The loop reads this flag after tryConnect's wait to decide whether to send its
                // command.
                lcConnectionStatus = true;

                // In these three states the loop is blocked in tryConnect with its next step
                // already chosen, so the handler only releases the wait.
                if (lcStatusUpdate == enStatusUpdate.ReqActDwnFrw ||
                    lcStatusUpdate == enStatusUpdate.ReqFrwUpgrade ||
                    lcStatusUpdate == enStatusUpdate.ReqPollingActUpgrade)
                {
                    lcTimeoutAnswer.Set();
                }
                else
                {
                    // Any other state is treated as the connection of the availability check. The
                    // state becomes ReqFrwAvailableDwn and DeviceConnect is raised, but the wait
                    // continues until the availability answer.
                    lcStatusUpdate = enStatusUpdate.ReqFrwAvailableDwn;
                    Params = new Dictionary<string, object>();
                    Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);
                    OnNewState(enNewStateProcess.DeviceConnect, Params);
                }

                TraceIt("lcXopenClient_Connect", string.Format("Connected with FC:{0} UC:{1}", FCodeServer, UCodeServer), cLogger.enLoggingType.Info);
            }
            catch (Exception ex)
            {
                TraceIt("lcXopenClient_Connect", ex.Message, cLogger.enLoggingType.Error, ex);
            }

        }

        #region DratarelMsg

        /// <summary>
        /// Each handled state ends with lcTimeoutAnswer.Set, which is how the blocked loop learns
        /// an answer came; the state left behind tells the loop which answer it was.
        /// </summary>
        private void lcDeviceManagerCrono_ReceivedData(Guid ID_Marker, enCommandContent TypeMessage, Dictionary<string, object> Params)
        {
            bool isAvailableNewFw = false;
            string devFwVersion = "";
            string cronoStatus = "";
            string cronoPerformance = "";

            TraceIt("lcDeviceManagerCrono_ReceivedData", string.Format("RX DRATAREL Message:{0} StatusFwrUpdate:{1}", TypeMessage.ToString(), lcStatusUpdate.ToString()), cLogger.enLoggingType.Info);
            enAction checkResponseAnswer = enAction.Unknown;

            // Only the four message types below reach the state switch; any other message is
            // traced and ignored.
            bool bCalledFromMe = false;
            switch (TypeMessage)
            {
                case enCommandContent.CMD_VERSION_STATUS_UPDATE:
                    bCalledFromMe = true;
                    // cronoStatus stays empty when device_state is missing, and both polling cases
                    // treat an empty status as an error.
                    if (Params.ContainsKey("device_state"))
                    {
                        cronoStatus = (string)Params["device_state"];
                        cronoPerformance = (string)Params["progress"];
                    }
                    break;

                // The availability answer tears down and nulls the device manager before judging
                // it, so every later step builds a new one.
                case enCommandContent.GATEWAY_STATUS_UPDATE_PUSH:
                    //Risposta di CHECK AVAILABILITY DI FIRMWARE
                    bCalledFromMe = true;
                    terminatelcDeviceManagerCrono();
                    lcDeviceManagerCrono.Disconnect();
                    lcDeviceManagerCrono = null;

                    if (Params.ContainsKey("NewFwAvailability"))
                    {
                        // Convert.ToBoolean accepts "true" or "false" in any letter case and gives
                        // false for null; any other text throws FormatException out of this
                        // handler.
                        isAvailableNewFw = Convert.ToBoolean((string)Params["NewFwAvailability"]);
                    }

                    if (Params.ContainsKey("DevFwVersion"))
                    {
                        devFwVersion = (string)Params["DevFwVersion"];
                    }


                    if (isAvailableNewFw)
                    {
                        checkResponseAnswer = enAction.FwAvailableForDownload;
                    }
                    else
                    {
                        // Monitoring pauses while the connectivity check and ResetFwUpdateTopic
                        // run. The answer itself is judged at once, and the task runs alongside.
                        lcPauseMonitoring = true;
                        Task.Run(async () =>
                        {
                            // The gateway message is sent only when connectivity is reported;
                            // lcPauseMonitoring is cleared after the check whatever its result.
                            if(await DependencyService.Get<CheckConnectivity.cCheckConnectivity>().CheckConnection())
                                // Close Software Gateway connection
                                ResetFwUpdateTopic();

                            lcPauseMonitoring = false;
                        });
                        checkResponseAnswer = enAction.FwNotAvailableForDownload;
                    }
                    break;

                // These carry the replies to start commands and status requests. Nothing is
                // extracted from them here; the state cases read Params directly.
                case enCommandContent.GATEWAY_FW_UPDATE_ACK:
                case enCommandContent.GATEWAY_STATUS_UPDATE_REQUEST:
                    bCalledFromMe = true;
                    break;
            }


            if (bCalledFromMe)
            {

                switch (lcStatusUpdate)
                {

                    // Handles the availability answer whether it arrives before or after the
                    // connect handler ran. A message that set no class leaves the state unchanged
                    // but still releases the wait.
                    case enStatusUpdate.ReqConnect:
                    case enStatusUpdate.ReqFrwAvailableDwn:

                        switch (checkResponseAnswer)
                        {
                            case enAction.FwAvailableForDownload:
                                // Kept so the release-notes event can report the version the
                                // device ran before the update.
                                lcFwVerBeforeUpdate = devFwVersion;
                                lcStatusUpdate = enStatusUpdate.NewFrwAvailable4Dwn;
                                // Here Params is the handler's parameter, which hides the field.
                                // The reassignment affects only this call, and the shared field
                                // keeps its value.
                                Params = new Dictionary<string, object>();
                                Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);
                                OnNewState(enNewStateProcess.NewFrwAvailable4Dwn, Params);
                                break;
                            case enAction.FwNotAvailableForDownload:
                                // Unknown lets VerifyUpgrade run the availability check again.
                                lcStatusUpdate = enStatusUpdate.Unknown;
                                Params = new Dictionary<string, object>();
                                string ver = "";
                                try
                                {
                                    ver = devFwVersion;
                                }
                                catch { }
                                Params.Add(KEY_FRW_VERSION, ver);
                                Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);
                                OnNewState(enNewStateProcess.NoFrwAvailable4Dwn, Params);
                                break;
                        }
                        // Ends the wait in tryConnect for the ReqConnect case.
                        lcTimeoutAnswer.Set();
                        break;

                    case enStatusUpdate.ReqActDwnFrw:

                        // "ACK" is only looked up as a key in the received message; its value is
                        // not read.
                        if (Params.ContainsKey("ACK"))
                        {
                            lcStatusUpdate = enStatusUpdate.ReqPollingActDwnFrw;
                            Params = new Dictionary<string, object>();
                            Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);
                            OnNewState(enNewStateProcess.FrwDwnInAction, Params);
                        }
                        else
                        {
                            lcStatusUpdate = enStatusUpdate.Unknown;
                            Params = new Dictionary<string, object>();
                            Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);
                            OnNewState(enNewStateProcess.FrwDwnNotStartable, Params);
                        }
                        lcTimeoutAnswer.Set();
                        break;

                    case enStatusUpdate.AnsPollingActDwnFrw:
                    case enStatusUpdate.ReqPollingActDwnFrw:

                        // Ans tells the loop a reply arrived, and the loop's next pass turns it
                        // back into a new poll.
                        lcStatusUpdate = enStatusUpdate.AnsPollingActDwnFrw;

                        if (cronoStatus == "DOWNLOAD")
                        {
                            Params = new Dictionary<string, object>();
                            int perc = 0;
                            try
                            {
                                // Progress that is not a number gives 0 instead of failing: "42"
                                // gives 42, "" gives 0.
                                perc = Convert.ToInt32(cronoPerformance);
                            }
                            catch { }
                            Params.Add(KEY_FRW_DWN_PERCENTAGE, perc);
                            Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);
                            OnNewState(enNewStateProcess.FrwDwnInAction, Params);
                        }
                        else if (cronoStatus == "NOTHING")
                        {
                            // The next loop pass sees ReqReleaseNote and requests the notes.
                            lcStatusUpdate = enStatusUpdate.ReqReleaseNote;
                        }
                        else
                        {
                            // The state stays AnsPollingActDwnFrw, so the loop's next pass sends
                            // another poll. The error event carries the received message's own
                            // dictionary.
                            terminatelcDeviceManagerCrono();
                            lcDeviceManagerCrono.Disconnect();
                            OnNewState(enNewStateProcess.FrwDwnError, Params);
                        }
                        lcTimeoutAnswer.Set();
                        break;
                    case enStatusUpdate.ReqReleaseNote:
                        lcStatusUpdate = enStatusUpdate.AnsReleaseNote;
                        var releaseNote = "";
                        var errorMessage = "";

                        if (Params.ContainsKey("thermostat_file_content"))
                        {
                            releaseNote = Params["thermostat_file_content"].ToString();
                        }

                        // On failure, lcFwVerFromSp may already hold the new version while
                        // lcReleaseNotes keeps its old value, because the two are assigned one
                        // after the other.
                        SetReleaseNotesString(releaseNote, ref errorMessage);

                        Params = new Dictionary<string, object>();

                        // FrwDownloaded listeners receive the raw notes, the version before the
                        // update, the target version and its technical notes.
                        Params.Add("thermostat_file_content", releaseNote);
                        Params.Add("DevFwVersion", lcFwVerBeforeUpdate);
                        Params.Add("SpFwVersion", lcFwVerFromSp);
                        Params.Add("SpReleaseNotes", lcReleaseNotes);

                        //ricevuto tutti i dati necessari
                        if (errorMessage == "")
                        {
                            // On success the state stays AnsReleaseNote, which has no loop case,
                            // so nothing happens until StartUpgrade.
                            terminatelcDeviceManagerCrono();
                            lcDeviceManagerCrono.Disconnect();

                            OnNewState(enNewStateProcess.FrwDownloaded, Params);
                        }
                        else
                        {
                            lcStatusUpdate = enStatusUpdate.Unknown;
                            terminatelcDeviceManagerCrono();
                            lcDeviceManagerCrono.Disconnect();
                            Params = new Dictionary<string, object>();
                            Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);
                            OnNewState(enNewStateProcess.FrwDwnError, Params);
                        }
                        lcTimeoutAnswer.Set();
                        break;
                    case enStatusUpdate.ReqFrwUpgrade:

                        if (Params.ContainsKey("ACK"))
                        {
                            // Starts the 60 s window used by the upgrade polling.
                            lcStartWaitingForDevDT = DateTime.Now;
                            terminatelcDeviceManagerCrono();
                            lcDeviceManagerCrono.Disconnect();
                            // The device manager was torn down first, so the disconnect handler
                            // cannot reset this state, and the polling reconnects from scratch.
                            lcStatusUpdate = enStatusUpdate.ReqPollingActUpgrade;
                            Params = new Dictionary<string, object>();
                            Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);
                            OnNewState(enNewStateProcess.FrwUpgradeStart, Params);
                        }
                        else
                        {
                            lcStatusUpdate = enStatusUpdate.Unknown;
                            Params = new Dictionary<string, object>();
                            Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);
                            OnNewState(enNewStateProcess.FrwUpgradeError, Params);
                        }
                        lcTimeoutAnswer.Set();


                        break;

                    case enStatusUpdate.ReqPollingActUpgrade:
                    case enStatusUpdate.AnsPollingActUpgrade:
                        // Any status other than "WRITE" or "NOTHING", including an empty one,
                        // counts as a failed write.
                        if (cronoStatus == "WRITE")
                        {
                            checkResponseAnswer = enAction.FwWriting;
                        }
                        else
                        {
                            if (cronoStatus == "NOTHING")
                            {
                                checkResponseAnswer = enAction.FwWriteEnd;
                            }
                            else
                            {
                                checkResponseAnswer = enAction.FwWriteEndWithError;
                            }
                        }

                        switch (checkResponseAnswer)
                        {
                            case enAction.FwWriting:
                                Params = new Dictionary<string, object>();
                                Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);
                                lcStatusUpdate = enStatusUpdate.AnsPollingActUpgrade;
                                OnNewState(enNewStateProcess.FrwUpgradeInAction, Params);
                                break;
                            case enAction.FwWriteEnd:
                                // FrwUpgradeEnd has no loop case. If the polling branch sees it,
                                // the loop stops.
                                lcStatusUpdate = enStatusUpdate.FrwUpgradeEnd;
                                Params = new Dictionary<string, object>();
                                Params.Add(KEY_FRW_VERSION, devFwVersion);
                                Params.Add(KEY_FRW_STATUS, cronoStatus);
                                Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);
                                OnNewState(enNewStateProcess.FrwUpgradeEndOk, Params);
                                break;
                            case enAction.FwWriteEndWithError:
                                lcStatusUpdate = enStatusUpdate.FrwUpgradeEnd;
                                Params = new Dictionary<string, object>();
                                Params.Add(KEY_FRW_VERSION, devFwVersion);
                                Params.Add(KEY_FRW_STATUS, cronoStatus);
                                Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);
                                OnNewState(enNewStateProcess.FrwUpgradeEndKo, Params);
                                break;
                        }
                        lcTimeoutAnswer.Set();
                        break;

                    // Only the arrival of a reply matters; its content is not read.
                    case enStatusUpdate.ReqGatewayFwUpdStateAfterUpgrade:

                        lcStatusUpdate = enStatusUpdate.AnsGatewayFwUpdStateAfterUpgrade;
                        lcTimeoutAnswer.Set();
                        break;

                    // A reply without DevFwVersion keeps the earlier lcFwVersion, which then
                    // decides between Ok and Ko.
                    case enStatusUpdate.ReqDiagnosticAfterUpgrade:
                        if (Params.ContainsKey("DevFwVersion"))
                        {
                            lcFwVersion = (string)Params["DevFwVersion"];
                            if (Params.ContainsKey("DevRecoveryFwVersion"))
                                lcRecoveryFwVersion = (string)Params["DevRecoveryFwVersion"];
                        }
                        lcStatusUpdate = enStatusUpdate.AnsDiagnosticAfterUpgrade;
                        lcTimeoutAnswer.Set();
                        break;
                }
            }
        }
        #endregion DratarelMsg

        /// <summary>
        /// 
        /// </summary>
        /// <param name="ipAddress"></param>
        private void lcDeviceManagerCrono_DisconnectToServer(Guid ID_Marker, string ipAddress, bool isIDrejected = false)
        {
            TraceIt("lcXopenClient_Disconnect", string.Format("Disconnection from thermostat"), cLogger.enLoggingType.Info);
            try
            {
                // Only a disconnect after a successful connect resets the state to Unknown and
                // raises DeviceDisconnect. An instance already detached by
                // terminatelcDeviceManagerCrono never calls this.
                if (lcConnectionStatus)
                {
                    lcStatusUpdate = enStatusUpdate.Unknown;
                    Params = new Dictionary<string, object>();
                    Params.Add(KEY_DEVICE_IP, this.lcRemoteIP);

                    OnNewState(enNewStateProcess.DeviceDisconnect, Params);
                }
                lcConnectionStatus = false;
            }
            catch (Exception ex)
            {
                TraceIt("lcXopenClient_Disconnect", ex.Message, cLogger.enLoggingType.Error, ex);
            }

        }

        /// <summary>
        /// Builds a device manager if there is none or it has no lcDratarelClient, connects, and
        /// blocks for up to 15 s. Callers then read lcConnectionStatus and lcStatusUpdate to learn
        /// the outcome.
        /// </summary>
        private void tryConnect()
        {
            if (lcDeviceManagerCrono == null || lcDeviceManagerCrono.lcDratarelClient == null)
            {
                if (lcDeviceManagerCrono != null)
                {
                    terminatelcDeviceManagerCrono();
                }

                initlcDeviceManagerCrono();
            }
            lcDeviceManagerCrono.Connect(lcRemoteIP, lcRemotePassword, lcRemotePort, false);
            // The connect handler releases this wait only in the download-start, upgrade-start and
            // upgrade-polling states; during the availability check it ends on the answer or after
            // 15 s.
            lcTimeoutAnswer.Reset();
            lcTimeoutAnswer.WaitOne(lccTimeOutAnswer);
        }
        private void initlcDeviceManagerCrono()
        {
            // Each call creates a new instance. Handlers attached to an earlier instance are
            // removed only by terminatelcDeviceManagerCrono.
            lcDeviceManagerCrono = new cDeviceManagerThermostat("");

            lcDeviceManagerCrono.FCodeDst = "9005";
            lcDeviceManagerCrono.UCodeDst = "1";
            lcDeviceManagerCrono.FCodeSrc = "9006";
            lcDeviceManagerCrono.UCodeSrc = "9999";
            lcDeviceManagerCrono.ProcessName = "Mobile Client";
            lcDeviceManagerCrono.ProcessVersion = "1.0";
            // Init runs before the handlers are attached.
            lcDeviceManagerCrono.Init();

            // The new delegates here match those removed in terminatelcDeviceManagerCrono by
            // target and method, so removal detaches these subscriptions.
            lcDeviceManagerCrono.ConnectToserver += new cDeviceManager.OnConnectToserverEventHandler(lcDeviceManagerCrono_ConnectToserver);
            lcDeviceManagerCrono.DisconnectToServer += new cDeviceManager.OnDisconnectToServerEventHandler(lcDeviceManagerCrono_DisconnectToServer);
            lcDeviceManagerCrono.ReceivedData += new cDeviceManagerThermostat.OnReceivedDataEventHandler(lcDeviceManagerCrono_ReceivedData);
        }
        /// <summary>
        /// Does nothing when the field is null. Otherwise it detaches the three handlers and calls
        /// CleanUp but leaves the field set, so callers null it or call initlcDeviceManagerCrono
        /// themselves.
        /// </summary>
        private void terminatelcDeviceManagerCrono()
        {
            if (lcDeviceManagerCrono != null)
            {
                lcDeviceManagerCrono.ConnectToserver -= new cDeviceManager.OnConnectToserverEventHandler(lcDeviceManagerCrono_ConnectToserver);
                lcDeviceManagerCrono.DisconnectToServer -= new cDeviceManager.OnDisconnectToServerEventHandler(lcDeviceManagerCrono_DisconnectToServer);
                lcDeviceManagerCrono.ReceivedData -= new cDeviceManagerThermostat.OnReceivedDataEventHandler(lcDeviceManagerCrono_ReceivedData);
                lcDeviceManagerCrono.CleanUp();
            }
        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="releaseNote_dev"></param>
        /// <param name="errorMessage"></param>
        /// <returns></returns>
        private bool SetReleaseNotesString(string releaseNote_dev, ref string errorMessage)
        {
            // Expects JSON with package.software_releases[0] holding version and
            // release_notes.technical_release_note. An empty or non-JSON string, a missing key or
            // an empty release list throws; the message goes to errorMessage and false is
            // returned.
            try
            {
                errorMessage = "";
                //Verifico se mi stanno restituendo la version
                JObject ret = JsonConvert.DeserializeObject<JObject>(releaseNote_dev);
                var verWithW = ret["package"]["software_releases"][0]["version"];
                // ToString on a string token gives its bare text, which is later compared with the
                // device's DevFwVersion.
                lcFwVerFromSp = verWithW.ToString();
                var releaseNote = ret["package"]["software_releases"][0]["release_notes"]["technical_release_note"];
                lcReleaseNotes = releaseNote.ToString();
                return true;

            }
            catch (Exception ex)
            {
                // The caller treats any non-empty errorMessage as failure and does not use the
                // bool result.
                errorMessage = ex.Message;
                return false;
            }
        }
        #region MQTT Methods

        /// <summary>
        /// Records the MQTT link both locally and in the app-wide Connection._MQTTConnection flag,
        /// then releases lcTimeoutObjectMQTT.
        /// </summary>
        private void LcDeviceManagerCrono_ConnectToserverMQTT(Guid ID_Marker)
        {
            lcConnectionMQTTStatus = true;
            Galsarel.App.Common.Thermostat.Connection._MQTTConnection = true;
            lcTimeoutObjectMQTT.Set();
            TraceIt("LcDeviceManagerCrono_ConnectToserverMQTT", string.Format("Connect to server MQTT"), cLogger.enLoggingType.Info);
        }
        #endregion
        /// <summary>
        /// 
        /// </summary>
        /// <param name="Sender"></param>
        /// <param name="Message"></param>
        /// <param name="LoggingType"></param>
        /// <param name="e"></param>
        public void TraceIt(string Sender, string Message, cLogger.enLoggingType LoggingType, Exception e = null)
        {
            // Prefixes the sender with "cDeviceManager.", so TraceIt("StartDwnFrw", ...) is logged
            // under "cDeviceManager.StartDwnFrw", with the current time as text.
            cLogger.TraceIt(String.Format("{0}.{1}", "cDeviceManager", Sender), Message, LoggingType, DateTime.Now.ToString(), e, false);
        }
#endregion Private methods
    }
}
