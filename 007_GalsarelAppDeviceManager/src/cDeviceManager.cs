/*
 * Manages one gateway link over a DRATAREL client, one MQTT link through the shared plugin client,
 * and a local-network search for a gateway. Init builds the DRATAREL client and hooks its Connect
 * and Disconnect events, which update StatusConnection, raise this class's events and set
 * lcTimeoutObject; Connect, SendMessage and the message builders then work through that client.
 * InitMQTT hooks the MQTT client's events, and TryConnectMQTT logs in with the app's stored
 * credentials; the connect and disconnect handlers run on the UI thread and keep
 * StatusConnectionMQTT in step. StartDiscovery runs StartBrutForce in the background: a lookup in
 * the mDNS table, then a TCP probe of every candidate address, then a protocol handshake with each
 * address that answered. The run ends by raising BrutalForceEnd, and the shared _cts lets
 * StopDiscovery or a match cancel it.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using OWN.Dratarel;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using Galsarel.App.Common;
using MQTT.Plugin.Abstractions;
using MqttLib.Core.Messages;
using Xamarin.Forms;
using Galsarel.App.Common.Thermostat;
using BrutalForceDriver;

namespace Galsarel.App.DeviceManager
{
    /// <summary>
    /// Abstract base that holds all state and logic for device managers; ID_Marker tells instances
    /// apart in the connection and log events it raises.
    /// </summary>
    public abstract class cDeviceManager
    {
        #region Const

        /// <summary>
        /// Put in front of every sender name by TraceIt, and sent to the gateway as
        /// ProcessProjectName by Init.
        /// </summary>
        private String _className = "cDeviceManager";

        #endregion Const

        #region PublicProperties

        /// <summary>
        /// Id della corrente istanza
        /// </summary>
        public Guid ID_Marker { get; set; } = Guid.NewGuid();

        /// <summary>
        /// FCode sorgente con cui viene inviato il messaggio. Valore utilizzato per la creazione del messaggio.
        /// </summary>
        public string FCodeSrc { get; set; } = String.Empty;

        /// <summary>
        /// UCode sorgente con cui viene inviato il messaggio. Valore utilizzato per la creazione del messaggio.
        /// </summary>
        public string UCodeSrc { get; set; } = String.Empty;

        /// <summary>
        /// FCode Destinatario  (? non sembra utilizzato ma salvato per inviarlo alla creazione del template).
        /// </summary>
        public string FCodeDst { get; set; } = String.Empty;

        /// <summary>
        /// UCode Destinatario  (? non sembra utilizzato ma salvato per inviarlo alla creazione del template).
        /// </summary>
        public string UCodeDst { get; set; } = String.Empty;

        /// <summary>
        /// ID Plant da salvare per il trasferimento.
        /// </summary>
        public string PlantID { get; set; } = String.Empty;

        /// <summary>
        /// ID Gateway (di solito corrisponde all'Indirizzo MAC).
        /// </summary>
        public string GatewayID { get; set; } = String.Empty;

        public static string MainTopicMQTT = "";

        /// <summary>
        /// Nome della piattaforma da indicare in fare da client.
        /// </summary>
        public string ProcessName { get; set; } = String.Empty;

        /// <summary>
        /// Versione in inviare come client.
        /// </summary>
        public string ProcessVersion { get; set; } = String.Empty;

        #endregion PublicProperties

        #region PrivateProperties

        #region Busy

        public enum enBusy
        {
            Idle = 0,
            GetStopGoStatus = 1,
            GetConfiguration = 2,
            SetConfiguration = 3,
        }

        /// <summary>
        /// Nothing in this class reads it or moves it from Idle; callers set and check it.
        /// </summary>
        public enBusy Busy { get; set; } = enBusy.Idle;

        #endregion Busy

        /// <summary>
        /// Stato della connessione. Valorizzata dagli eventi di connessione del client DRATAREL.
        /// </summary>
        public bool StatusConnection { get; private set; } = false;

        /// <summary>
        /// Variabile semaforica per uso brute XOPEN discover
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// Held for a whole StartBrutForce run, so two discoveries never scan at the same time;
        /// _lock only guards the per-address handshake flags.
        /// </summary>
        private readonly object _brutelock = new object();

        /// <summary>
        /// Indirizzo MAC utilizzato nel messaggi inviati/ricevuti
        /// </summary>
        public string MACSrc { get; set; } = String.Empty;

        /// <summary>
        /// Client DRATAREL da utilizzare.
        /// Tutte le funzioni di scambio messaggi passano per questa variabile.
        /// </summary>
        public cDratarelClient lcDratarelClient;

        private bool skipSubscribeAfterLogin = false;

        /// <summary>
        /// Set to the plugin's shared cMQTTCross.Current by InitMQTT and CleanUpMQTT. While it is
        /// null, PublishMQTT returns false and SubscribeMQTT and UnsubscribeMQTT do nothing.
        /// </summary>
        public IMQTT lcMQTT;

        /// <summary>
        /// Written by TryConnectMQTT and read by SubscribeTopics: false subscribes one wildcard
        /// filter, true subscribes four fixed subtopics.
        /// </summary>
        private bool allHouseCommands = false;

        /// <summary>
        /// Stato della connessione. Valorizzata dagli eventi di connessione MQTT.
        /// </summary>
        public bool StatusConnectionMQTT { get; set; } = false;

        /// <summary>
        /// Timeout nell'attesa della risposta DRATAREL su MQTT
        /// </summary>
        private readonly ManualResetEvent lcTimeoutObjectMQTT = new ManualResetEvent(false);

        /// <summary>
        /// Timeout nell'attesa della risposta DRATAREL.
        /// </summary>
        private ManualResetEvent lcTimeoutObject = new ManualResetEvent(false);

        /// <summary>
        /// Wait in milliseconds for each handshake attempt in phase 2. With three attempts and a
        /// 100 ms pause before each retry, one silent address can hold a worker for about 36.2 s.
        /// </summary>
        private int lcDratarelClientBruteTimeoutConnect = 12000;

        /// <summary>
        /// Gateway password sent in each phase-2 handshake. StartDiscoverybyMAC replaces it, and
        /// the new value stays for later searches by UDN prefix too.
        /// </summary>
        private string _gwPassword = "<GATEWAY_PASSWORD>";

        private BrutalForceDriver.cBrutalForceDriver _brutalForceDriver = null;

        /// <summary>
        /// Candidate addresses for phase 1, from the driver's CalculateRange or the single test
        /// address; StopDiscovery swaps it for an empty queue.
        /// </summary>
        public ConcurrentQueue<string> RangeAddresses = new ConcurrentQueue<string>();
        /// <summary>
        /// Addresses that accepted a TCP connection in phase 1; rebuilt at the start of each run
        /// and walked by phase 2.
        /// </summary>
        public ConcurrentQueue<string> RangeAddressesWhiteList = new ConcurrentQueue<string>();
        public List<string> CurrRangeAddr = new List<string>();
        /// <summary>
        /// Overwritten at the start of every scan with cores plus half the cores (integer
        /// division), e.g. 4 cores give 6 workers and 1 core gives 1.
        /// </summary>
        public int NumberOfThreads = 4;
        /// <summary>
        /// Timeout in milliseconds for each of the up to three TCP probes per address in phase 1.
        /// </summary>
        public int ConnectTimeout = 250;

        /// <summary>
        /// Token per la gestione delle attivita asincrone. quando richiesto passa l'eccezioen che termina l'attivita OperaionCanceledException
        /// </summary>
        private CancellationTokenSource _cts;

        /// <summary>
        /// Busy flag for discovery. StartDiscovery sets it and only OnBrutalForceEnd clears it, so
        /// a second StartDiscovery before BrutalForceEnd throws SemaphoreFullException.
        /// </summary>
        private bool lockStartDiscovery;

        #endregion PrivateStruct

        #region PublicMethods

        /// <summary>
        /// Inizializza le variabili principali di DeviceManager
        /// </summary>
        public bool Init()
        {
            // On any exception the error is logged and false is returned, leaving lcDratarelClient
            // and _brutalForceDriver as far as they got.
            try
            {
                // Starts the driver's mDNS lookup in the background. The task is not awaited and
                // its result is not kept here; Init returns without waiting for it.
                Task.Run<Dictionary<string, string>>(() =>
                {
                    return DependencyService.Get<cBrutalForceDriver>().FindMDNSAsync();
                });

                // Each call makes a new client with its own handlers. The identity fields are
                // copied from this instance now, so FCodeSrc, UCodeSrc, ProcessName and
                // ProcessVersion must be set before Init; later changes to them do not reach this
                // client.
                lcDratarelClient = new cDratarelClient();
                lcDratarelClient.Connect += lcXopenClient_Connect;
                lcDratarelClient.Disconnect += lcXopenClient_Disconnect;

                lcDratarelClient.ProcessName = this.ProcessName;
                lcDratarelClient.ProcessOS = Xamarin.Forms.Device.OS.ToString();
                lcDratarelClient.ProcessProjectName = _className;
                lcDratarelClient.ProcessVersion = ProcessVersion;
                lcDratarelClient.FCode = FCodeSrc;
                lcDratarelClient.UCode = UCodeSrc;
                lcDratarelClient.ProtocolType = cDratarelClient.enProtocolType.XOPEN;

                // Discovery needs this driver: while it is null, StartDiscovery throws
                // SemaphoreFullException.
                _brutalForceDriver = DependencyService.Get<cBrutalForceDriver>();

                return true;
            }
            catch (Exception ex)
            {
                TraceIt(nameof(Init),ex.Message, cLogger.enLoggingType.Error,ex);
                return false;
            }
        }

        /// <summary>
        /// Each call adds the three handlers again, so two calls without a CleanUpMQTT between them
        /// would run each handler twice per event.
        /// </summary>
        public bool InitMQTT()
        {
            try
            {
                // create client instance
                lcMQTT = MQTT.Plugin.cMQTTCross.Current;
                // set options
                lcMQTT.LoggingLevel = enLoggingType.Information;
                //add events handlers
                lcMQTT.Connect += LcMQTT_Connect;
                lcMQTT.Disconnect += LcMQTT_Disconnect;
                lcMQTT.LogIt += LcMQTT_LogIt;
                return true;
            }
            catch (Exception ex)
            {
                TraceIt(nameof(Init), ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        public bool CleanUpMQTT()
        {
            try
            {
                // Reads the shared client again instead of trusting lcMQTT, then removes the
                // handlers InitMQTT added. It does not disconnect, and lcMQTT stays set
                // afterwards.
                lcMQTT = MQTT.Plugin.cMQTTCross.Current;
                //remove events handlers
                lcMQTT.Connect -= LcMQTT_Connect;
                lcMQTT.Disconnect -= LcMQTT_Disconnect;
                lcMQTT.LogIt -= LcMQTT_LogIt;

                return true;
            }
            catch (Exception ex)
            {
                TraceIt("Cleanup MQTT", ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        /// <summary>
        /// Rimuove gli eventi e chiude la connessione.
        /// Chiamare a fine processo lato programma chiamante.
        /// </summary>
        public bool CleanUp()
        {
            try
            {
                // Closes the link before removing the handlers. If Init never ran,
                // lcDratarelClient is null, the call throws, and the catch returns false.
                lcDratarelClient.Close();
                lcDratarelClient.Connect -= lcXopenClient_Connect;
                lcDratarelClient.Disconnect -= lcXopenClient_Disconnect;

                return true;
            }
            catch (Exception ex)
            {
                TraceIt("Cleanup", ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        /// <summary>
        /// Apre la connessione con i parametri contenuti nelle variabili.
        /// </summary>
        public bool Connect(String remoteHost, String password, Int32 remotePort, Boolean requestMac = false)
        {
            try
            {
                // Without Init the method returns false at once. Otherwise it returns Open's
                // result; StatusConnection and the ConnectToserver event only change when the
                // client's Connect event fires.
                if (lcDratarelClient != null)
                {
                    this.TraceIt(nameof(Connect), $"Connecting DRATAREL IP:{remoteHost} Port:{remotePort}", cLogger.enLoggingType.Info);
                    lcDratarelClient.PwdXOpen = password;
                    lcDratarelClient.RemotePort = remotePort;
                    lcDratarelClient.RemoteHost = remoteHost;
                    return lcDratarelClient.Open(requestMac);
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                this.TraceIt(nameof(Connect), ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        /// <summary>
        /// Chiude la connessione con il client.
        /// </summary>
        public bool Disconnect()
        {
            try
            {
                if (lcDratarelClient != null)
                    return lcDratarelClient.Close();
                else
                    return false;
            }
            catch (Exception ex)
            {
                this.TraceIt(nameof(Disconnect), ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        /// <summary>
        /// Apre la connessione con i parametri contenuti nelle variabili.
        /// </summary>
        public bool ConnectPunctual(cDratarelClient lcDratarelCli, String remoteHost, String password, Int32 remotePort)
        {
            // Works on a client passed in, not on lcDratarelClient, and always asks for the MAC
            // with Open(true); phase 2 of discovery uses it so each worker's client stays
            // separate. A null client throws and ends in the catch with false.
            try
            {
                this.TraceIt(nameof(Connect), $"Connecting DRATAREL IP:{remoteHost} Port:{remotePort}", cLogger.enLoggingType.Info);
                lcDratarelCli.PwdXOpen = password;
                lcDratarelCli.RemotePort = remotePort;
                lcDratarelCli.RemoteHost = remoteHost;
                return lcDratarelCli.Open(true);
            }
            catch (Exception ex)
            {
                this.TraceIt(nameof(Connect), ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        /// <summary>
        /// Chiude la connessione con il client.
        /// </summary>
        public bool DisconnectPunctual(cDratarelClient lcDratarelCli)
        {
            try
            {
                if (lcDratarelCli != null)
                {
                    // Logged at Error level even on a normal close.
                    this.TraceIt(nameof(Disconnect), $"Disconecting DRATAREL {lcDratarelCli.RemoteHost} . . .", cLogger.enLoggingType.Error);
                    return lcDratarelCli.Close();
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                this.TraceIt(nameof(Disconnect), ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        /// <summary>
        /// Subscribe MQTT topic
        /// </summary>
        public void SubscribeTopics(string topic)
        {
            try
            {
                // The topic is joined with no separator, so it must already end with the level
                // separator, e.g. "home/1/" gives "home/1/#" or "home/1/device_state".
                if (!allHouseCommands)
                {
                    this.SubscribeMQTT(topic + "#");
                }
                else
                {
                    this.SubscribeMQTT($"{topic}device_state");
                    this.SubscribeMQTT($"{topic}device_state/err");
                    this.SubscribeMQTT($"{topic}device_configuration");
                    this.SubscribeMQTT($"{topic}connection_state");
                }                            
            }
            catch (Exception ex)
            {
                // Errors from SubscribeMQTT reach the caller; nothing is logged here.
                throw ex;
            }
        }

        /// <summary>
        /// Unsubscribe MQTT topic
        /// </summary>
        public void UnSubscribeTopics(string topic)
        {
            // Removes only the wildcard filter topic + "#", whatever SubscribeTopics subscribed.
            UnsubscribeMQTT(topic + "#");
        }

        /// <summary>
        /// Publish MQTT topic
        /// </summary>
        public bool PublishMQTT(string payload, string topic, bool retained = false)
        {
            try
            {
                if (lcMQTT != null)
                {
                    // QoS at most once, so nothing is resent if the broker does not get the
                    // message. A failed publish is logged and returns false, the same result as a
                    // null lcMQTT.
                    if (!lcMQTT.Publish(topic, payload, MQTT.Plugin.Abstractions.QoS_.AtMostOnce, retained))
                        throw new Exception("Impossibile to publish");

                    this.TraceIt(nameof(PublishMQTT), $"Published topic: {topic}", cLogger.enLoggingType.Info);
                    this.TraceIt(nameof(PublishMQTT), $"with payload: {payload}", cLogger.enLoggingType.Info);
                    return true;
                }
                else
                    return false;
            }
            catch (Exception ex)
            {
                this.TraceIt(nameof(PublishMQTT), ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        /// <summary>
        /// Subscribe MQTT topic
        /// </summary>
        public void SubscribeMQTT(string topic)
        {
            try
            {
                // With no MQTT client the call returns silently, without logging or throwing.
                if (lcMQTT != null)
                {
                    if(!lcMQTT.RegisterSubscriptions(topic,QoS_.AtMostOnce))
                        throw new Exception("Impossibile to subscribe");

                    this.TraceIt(nameof(SubscribeMQTT), $"Subscribed to {topic}", cLogger.enLoggingType.Info);
                }
            }
            catch (Exception ex)
            {
                this.TraceIt($"MQTT: error subscribing message {topic}", ex.Message, cLogger.enLoggingType.Error, ex);
                // The broker error is logged above and the caller gets only a generic exception;
                // SubscribeTopics passes it on.
                throw new Exception("Impossibile to subscribe");
            }
        }

        /// <summary>
        /// Unsubscribe MQTT topic
        /// </summary>
        private void UnsubscribeMQTT(string topic)
        {
            try
            {
                if (lcMQTT != null)
                {
                    // Never throws: a refusal is logged at Info level and exceptions are logged as
                    // errors.
                    if (!lcMQTT.UnRegisterSubscriptions(topic))
                        this.TraceIt("UnSubscribeMQTT", $"Impossible to unsubscribe", cLogger.enLoggingType.Info);
                    else
                        this.TraceIt("UnSubscribeMQTT", $"UnSubscribed from {topic}", cLogger.enLoggingType.Info);
                }
            }
            catch (Exception ex)
            {
                this.TraceIt($"MQTT: error unsubscribing message {topic}", ex.Message, cLogger.enLoggingType.Error, ex);
            }
        }

        /// <summary>
        /// Connect to MQTT server
        /// </summary>
        public bool TryConnectMQTT(bool skipSubscribe = false, bool secondTry = false, bool allHouseCommands = false)
        {
            try
            {
                // Stored for the login; the value is kept even when the checks below make the
                // method return false.
                this.skipSubscribeAfterLogin = skipSubscribe;

                var tmp = cAppData.Instance;

                // Client ID is the MD5 (from the driver) of device ID and user name, so the same
                // user on the same device always gets the same ID. With secondTry the fixed
                // Constants.SessionGUIDforMQTT is used instead.
                var SessionGUIDforMQTT = NotManagedFields.DeviceID + cAppDataLogin.Instance.User;
                SessionGUIDforMQTT = DependencyService.Get<cBrutalForceDriver>().MakeMD5(SessionGUIDforMQTT);

                if (secondTry)
                    SessionGUIDforMQTT = Constants.SessionGUIDforMQTT;

                #region PrepareLogin
                // These defaults are always replaced in the block below by the logged-in user and
                // Dev_Password.
                string myid = "gateway";
                string mypassword = "gateway";

                {
                    var myAppData = cAppData.Instance;
                    myid = cAppDataLogin.Instance.User;
                    mypassword = myAppData.Dev_Password;
                }
                #endregion PrepareLogin

                TraceIt(nameof(TryConnectMQTT), "Try connect to " + Constants.ApiUrlMQTT + " with ID/usr:" + SessionGUIDforMQTT + "," + myid + "", cLogger.enLoggingType.Info);

                // An empty password, client ID or user name stops the login before the network is
                // touched.
                if (string.IsNullOrEmpty(mypassword) || string.IsNullOrEmpty(SessionGUIDforMQTT) || string.IsNullOrEmpty(myid))
                {
                    TraceIt(nameof(TryConnectMQTT), "Can't connect because a required field is empy!", cLogger.enLoggingType.Error);
                    return false;
                }

                // Stored only after the checks pass, so a call that fails validation keeps the
                // previous subscription mode.
                this.allHouseCommands = allHouseCommands;

                // lcMQTT must have been set by InitMQTT; if it is null the call throws and the
                // catch returns false.
                if (lcMQTT.TryConnect(Constants.ApiUrlMQTT, SessionGUIDforMQTT, myid, mypassword, true))
                    return true;
                else
                {
                    // On a refused connection the app is told to check its servers' status through
                    // MessagingCenter, then the exception sends the method to the catch, which
                    // logs it and returns false.
                    MessagingCenter.Send<string>("", "CheckServersServiceStatus");
                    throw new Exception("Impossibile to connect to: "+Constants.ApiUrlMQTT);
                }
            }
            catch (Exception ex)
            {
                this.TraceIt(nameof(TryConnectMQTT), ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        /// <summary>
        /// Disconnect from  MQTT server
        /// </summary>
        public bool DisconnectMQTT()
        {
            try
            {
                // StatusConnectionMQTT is cleared here only on success; after a failure it keeps
                // whatever the event handlers last set.
                if (!lcMQTT.DisconnectServer())
                    throw new Exception("Impossibile to disconnect");

                this.StatusConnectionMQTT = false;
                return true;
            }
            catch (Exception ex)
            {
                this.TraceIt(nameof(DisconnectMQTT), ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        public void StartDiscoverybyPrefixUDN(string prefixUdn)
        {
            // prefixUdn is never compared to anything: a non-empty value only makes phase 2 accept
            // the first gateway that completes a handshake.
            StartDiscovery(String.Empty, prefixUdn);
        }

        public void StartDiscoverybyMAC(string mac, string gwPassword)
        {
            // The MAC is compared exactly (case-sensitive) with the MAC from the handshake, while
            // the mDNS check uses it upper-cased with ':' turned into '-', so one format may match
            // only one of the two paths.
            this._gwPassword = gwPassword;
            StartDiscovery(mac, String.Empty);
        }

        private void StartDiscovery(string mac, string prefixUdn)
        {
            try
            {
                // A new token source is made on every call, before the busy check.
                _cts = new CancellationTokenSource();

                if (!lockStartDiscovery && _brutalForceDriver != null)
                {
                    lockStartDiscovery = true;
                    // After SetBfTest only that one host is probed; otherwise the driver supplies
                    // the candidate range.
                    RangeAddresses = _testAddress != null ? new ConcurrentQueue<string>(new[] { _testAddress }) : _brutalForceDriver.CalculateRange();
                    this.TraceIt($"{_className}.StartDiscovery", $"Start brute force on {RangeAddresses.Count.ToString()} addresses...", cLogger.enLoggingType.Info);

                    // The scan runs in the background and this method returns at once. Progress
                    // comes through DiscoveryProgress and the result through BrutalForceEnd. The
                    // count is taken now and used as the phase-1 percentage base.
                    Task.Factory.StartNew(() => this.StartBrutForce(RangeAddresses.Count, mac, prefixUdn));
                }
                else
                {
                    // Thrown when a discovery is still running or Init has not set the driver; the
                    // catch below passes it on to the caller.
                    throw new SemaphoreFullException();
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        private void StartBrutForce(int numberOfAddresses, string macAddress, string prefixUdn)
        {
            int numberOfAdressesChecked;
            string mac;
            bool deviceFound;
            string ipAddress;

            lock (_brutelock)
            {
                // Short cut: if the mDNS table already maps this MAC, the scan is skipped. Keys
                // are the MAC upper-cased with ':' turned into '-', e.g. "aa:bb:cc:dd:ee:ff" is
                // looked up as "AA-BB-CC-DD-EE-FF".
                Dictionary<string, string> mdnsResult = DependencyService.Get<cBrutalForceDriver>().GetMDNS();

                if (mdnsResult != null && mdnsResult.ContainsKey(macAddress.ToUpper().Replace(":", "-")))
                {
                    string ipAddressMDNSResult = "";
                    mdnsResult.TryGetValue(macAddress.ToUpper().Replace(":", "-"), out ipAddressMDNSResult);

                    this.TraceIt($"{_className}.StartDiscovery", $"MAC found via MDNS: {ipAddressMDNSResult}", cLogger.enLoggingType.Info);
                    // The result is reported with the MAC upper-cased but still in the caller's
                    // separator format, and OnBrutalForceEnd clears the busy flag before the early
                    // return.
                    OnBrutalForceEnd(true, ipAddressMDNSResult, macAddress.ToUpper());

                    return;
                }

                // These locals are shared by all workers of both phases; deviceFound and ipAddress
                // are only written by the worker whose handshake matches.
                deviceFound = false;
                numberOfAdressesChecked = 0;
                ipAddress = String.Empty;
                mac = String.Empty;
                NumberOfThreads = _brutalForceDriver.GetNumberOfCores();
                NumberOfThreads = NumberOfThreads + (NumberOfThreads / 2);

                //ParallelOptions valorizzati a livello di thread e come cancellazione mediante _cts (da connettere nel rihiamo dei processi secondari)
                try
                {
                    // Phase 1 uses the same token, so StopDiscovery or a match during either phase
                    // cancels the loop that is running.
                    RangeAddressesWhiteList = new ConcurrentQueue<string>();
                    ParallelOptions parallelOptions = new ParallelOptions()
                    {
                        CancellationToken = _cts.Token,
                        MaxDegreeOfParallelism = NumberOfThreads
                    };
                    Parallel.ForEach(RangeAddresses, parallelOptions, (address) =>
                    {
                        try
                        {
                            // Integer arithmetic before the decimal conversion gives whole
                            // percentages, e.g. the 37th of 254 addresses gives 3700 / 254 = 14.
                            // Interlocked keeps the count right across workers, though reports can
                            // arrive out of order.
                            decimal percentageCounter = (Interlocked.Increment(ref numberOfAdressesChecked) * 100) / numberOfAddresses;
                            this.OnDiscoveryProgress(Math.Truncate(percentageCounter).ToString(), 1);
                            // Up to three TCP probes; the first success puts the address on the
                            // whitelist and stops the probes. An address that never answers is
                            // left out of phase 2.
                            for (int i = 0; i < 3; i++)
                            {
                                if (_brutalForceDriver.TryConnect(address, ConnectTimeout))
                                {
                                    TraceIt("cDeviceManager", $"Socket opened for IP {address}: true", cLogger.enLoggingType.Info);

                                    RangeAddressesWhiteList.Enqueue(address);

                                    break;
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            // A failed address is logged and skipped, so one error does not stop
                            // the loop.
                            TraceIt("CDeviceManager", $"Error while brute searching:{err.Message}", cLogger.enLoggingType.Error);
                        }
                    });

                    // The counter is reused for phase 2, and a 0 % report with phase 2 marks the
                    // switch between phases.
                    numberOfAdressesChecked = 0;
                    OnDiscoveryProgress("0", 2);
                    Parallel.ForEach(RangeAddressesWhiteList, parallelOptions, (address) =>
                    {
                        try
                        {
                            // The whitelist count is the base here; inside the loop it is at least
                            // 1, so the division never divides by zero.
                            decimal percentageCounter = (Interlocked.Increment(ref numberOfAdressesChecked) * 100) / RangeAddressesWhiteList.Count;
                            this.OnDiscoveryProgress(Math.Truncate(percentageCounter).ToString(), 2);
                            // Each address has its own event and client. The Connect and
                            // Disconnect handlers set the event, so the wait below ends when the
                            // gateway answers or after lcDratarelClientBruteTimeoutConnect ms.
                            ManualResetEvent manualResetEvent = new ManualResetEvent(false);
                            bool statusConnection = false;

                            cDratarelClient dratarelClient = new cDratarelClient();
                            dratarelClient.Connect += delegate (string server, String codeServer, String macServer)
                            {
                                // Ignores late events after cancellation, so a gateway answering
                                // after a match cannot change the result.
                                if (_cts != null && _cts.IsCancellationRequested)
                                    return;
                                MACSrc = macServer;

                                lock (_lock)
                                {
                                    // mac is a single variable shared by all phase-2 workers, so
                                    // it holds the MAC from whichever handshake succeeded last.
                                    mac = macServer;
                                    statusConnection = true;
                                }

                                manualResetEvent.Set();
                                TraceIt("dratarelClient_Connect", "Connected with MAC:" + macServer + " IP:" + dratarelClient.RemoteHost, cLogger.enLoggingType.Info);
                            };

                            // A refused or dropped handshake wakes the waiter at once with the
                            // flag false, so the attempt fails without using the full timeout.
                            dratarelClient.Disconnect += delegate (cDratarelClient.enReasonDisconnect disconnect)
                            {
                                if (_cts != null && _cts.IsCancellationRequested)
                                    return;
                                TraceIt("dratarelClient_Disconnect", "Disconnection ReasonDisconnect:" + disconnect.ToString(), cLogger.enLoggingType.Info);
                                lock (_lock)
                                {
                                    statusConnection = false;
                                }

                                manualResetEvent.Set();
                            };

                            // Same identity as the main client in Init, so the gateway sees these
                            // handshakes from the same process.
                            dratarelClient.ProcessName = this.ProcessName;
                            dratarelClient.ProcessOS = Xamarin.Forms.Device.OS.ToString();
                            dratarelClient.ProcessProjectName = "cDeviceManager";
                            dratarelClient.ProcessVersion = ProcessVersion;
                            dratarelClient.FCode = FCodeSrc;
                            dratarelClient.UCode = UCodeSrc;
                            dratarelClient.ProtocolType = cDratarelClient.enProtocolType.XOPEN;

                            // Up to three handshake attempts per address, with a 100 ms pause
                            // before each retry.
                            int repCount = 0;
                            do
                            {
                                if (repCount > 0)
                                {
                                    TraceIt("CDeviceManager", $"[TH2] Retry connection with IP:{address}", cLogger.enLoggingType.Info);
                                    Task.Delay(100).Wait();
                                }

                                // The flag and the event are reset before each attempt, so a
                                // result from an earlier attempt cannot count as a match.
                                lock (_lock)
                                {
                                    statusConnection = false;
                                }
                                manualResetEvent.Reset();

                                if (_cts != null && _cts.IsCancellationRequested)
                                    return;

                                // The result of Open is ignored: only the Connect or Disconnect
                                // event, or the timeout, decides the attempt. Port 40000 and
                                // _gwPassword are the same for every address.
                                ConnectPunctual(dratarelClient, address, _gwPassword, 40000);
                                // A timeout leaves statusConnection false, so a gateway that does
                                // not answer within 12000 ms counts as a failed attempt.
                                manualResetEvent.WaitOne(lcDratarelClientBruteTimeoutConnect);

                                // Cancelled while waiting (by a match elsewhere or by
                                // StopDiscovery): this client is closed and the worker leaves at
                                // once.
                                if (_cts != null && _cts.IsCancellationRequested)
                                {
                                    DisconnectPunctual(dratarelClient);
                                    return;
                                }

                                lock (_lock)
                                {
                                    // A match needs a live connection and, in a search by MAC,
                                    // an exact, case-sensitive match with macAddress as passed in
                                    // (a search by UDN prefix takes the gateway that answered). On a
                                    // match the client is closed, and cancelling the token stops
                                    // the other workers and ends ForEach with
                                    // OperationCanceledException.
                                    if (statusConnection && (mac.Equals(macAddress) || !string.IsNullOrEmpty(prefixUdn)))
                                    {
                                        deviceFound = true;
                                        ipAddress = address;
                                        DisconnectPunctual(dratarelClient);
                                        _cts?.Cancel();
                                        // Leaves the retry loop; the cancelled token stops the
                                        // other workers.
                                        break;
                                    }
                                    else
                                    {
                                        DisconnectPunctual(dratarelClient);
                                        repCount++;
                                    }
                                }
                            }
                            while (repCount < 3);
                        }
                        catch (Exception err)
                        {
                            TraceIt("CDeviceManager", $"Error while brute searching:{err.Message}", cLogger.enLoggingType.Error);
                        }
                    });
                }
                catch (OperationCanceledException err)
                {
                    // Both a match and StopDiscovery reach this point: cancelling the token makes
                    // ForEach throw OperationCanceledException, which is logged here.
                    TraceIt("cDeviceManager", err.Message ?? "", cLogger.enLoggingType.Error);
                }
                finally
                {
                    // Cleared so that event handlers still running see no token, and so
                    // StopDiscovery after the end has nothing to cancel.
                    _cts?.Dispose();
                    _cts = null;

                    // A search by UDN prefix reports the MAC from the handshake (empty if nothing
                    // matched); a search by MAC reports the caller's MAC even when nothing was
                    // found.
                    if (string.IsNullOrEmpty(macAddress) && !string.IsNullOrEmpty(prefixUdn))
                        OnBrutalForceEnd(deviceFound, ipAddress, mac);
                    else
                        OnBrutalForceEnd(deviceFound, ipAddress, macAddress);
                }
            }
        }

        /// <summary>
        /// Set only by SetBfTest and never cleared here, so once set it stays in effect for every
        /// later StartDiscovery call on this instance.
        /// </summary>
        private string _testAddress;

        /// <summary>
        /// A discovery probes the test address's host only, in place of the phone's network.
        /// </summary>
        public void SetBfTest(Uri testUri)
        {
            // Only the host part of the URI is kept; port and path are dropped.
            _testAddress = testUri.Host;
        }

        public void StopDiscovery()
        {
            // A running ForEach keeps walking the queue it started with; the replacement only
            // affects later reads of RangeAddresses.
            RangeAddresses = new ConcurrentQueue<string>();
            // With no scan running _cts is null and nothing happens. Otherwise the finally block
            // in StartBrutForce still raises BrutalForceEnd, with deviceFound false unless a match
            // came first.
            _cts?.Cancel();
        }

        #endregion PublicMethods

        #region Events

        public delegate void OnDisconnectToServerEventHandler(Guid idMarker, String ipAddress, Boolean isIDrejected = false);

        public event OnDisconnectToServerEventHandler DisconnectToServer;

        /// <summary>
        /// Always reports isIDrejected as false; only the MQTT disconnect path tells rejected IDs
        /// apart.
        /// </summary>
        private void OnDisconnectToServer(String ipAddress)
        {
            if (DisconnectToServer != null)
                DisconnectToServer(ID_Marker, ipAddress, false);
        }

        public delegate void OnConnectToserverEventHandler(Guid idMarker, String ipAddress, String fCodeServer, String uCodeServer);

        public event OnConnectToserverEventHandler ConnectToserver;

        private void OnConnect(String ipAddress, String fCodeServer, String uCodeServer)
        {
            if (ConnectToserver != null)
                ConnectToserver(ID_Marker, ipAddress, fCodeServer, uCodeServer);
        }

        public delegate void OnDisconnectToServerMQTTEventHandler(Guid idMarker, String ipAddress, Boolean isIDrejected, bool isLoginRequired);

        public event OnDisconnectToServerMQTTEventHandler DisconnectToServerMQTT;

        /// <summary>
        /// The MQTT disconnect has no single remote host, so the address argument is always empty.
        /// </summary>
        private void OnDisconnectToServerMQTT(Boolean isIDrejected, bool isLoginRequired)
        {
            if (DisconnectToServerMQTT != null)
                DisconnectToServerMQTT(this.ID_Marker, String.Empty, isIDrejected, isLoginRequired);
        }

        public delegate void OnConnectToserverMQTTEventHandler(Guid idMarker);

        public event OnConnectToserverMQTTEventHandler ConnectToserverMQTT;

        private void OnConnectMQTT()
        {
            if (ConnectToserverMQTT != null)
                ConnectToserverMQTT(this.ID_Marker);
        }

        public delegate void OnDiscoveryProgressEventHandler(String percentage, Int32 phase);

        public event OnDiscoveryProgressEventHandler DiscoveryProgress;

        private void OnDiscoveryProgress(String percentage, Int32 phase)
        {
            if (DiscoveryProgress != null)
                DiscoveryProgress(percentage, phase);
        }

        public delegate void OnBrutalForceEndEventHandler(bool deviceFound, string ipAddress, string macAddress);

        public event OnBrutalForceEndEventHandler BrutalForceEnd;

        /// <summary>
        /// The busy flag is cleared before the handlers run, so a BrutalForceEnd handler can start
        /// a new discovery at once.
        /// </summary>
        public void OnBrutalForceEnd(bool deviceFound, string ipAddress, string macAddress)
        {
            this.lockStartDiscovery = false;

            if (BrutalForceEnd != null)
                BrutalForceEnd(deviceFound, ipAddress, macAddress);
        }

        // Logging

        public delegate void LogItEventHandler(Guid idMarker, cLogger.enLoggingType loggingType, String message);

        public event LogItEventHandler LogIt;

        private void OnLogIt(cLogger.enLoggingType loggingType, String message)
        {
            if (LogIt != null)
                LogIt(ID_Marker, loggingType, message);
        }

        #endregion Events

        #region PrivateMethods

        /// <summary>
        /// Runs from the main client's Disconnect event: the flag is cleared before listeners hear
        /// of it, then lcTimeoutObject is set.
        /// </summary>
        private void lcXopenClient_Disconnect(cDratarelClient.enReasonDisconnect reasonDisconnect)
        {
            TraceIt("lcXopenClient_Disconnect", $"Disconnection ReasonDisconnect:{reasonDisconnect}", cLogger.enLoggingType.Info);
            this.StatusConnection = false;
            this.OnDisconnectToServer(lcDratarelClient.RemoteHost);
            this.lcTimeoutObject.Set();
        }

        private void lcXopenClient_Connect(string fCodeServer, string uCodeServer, String macServer)
        {
            // The server's codes become the default destination for PreBuildDratarelMessage, and
            // MACSrc is overwritten with the gateway's MAC.
            FCodeDst = fCodeServer;
            UCodeDst = uCodeServer;
            MACSrc = macServer;

            this.StatusConnection = true;
            this.OnConnect(lcDratarelClient.RemoteHost, fCodeServer, uCodeServer);
            this.lcTimeoutObject.Set();
            TraceIt("lcXopenClient_Connect", "Connected with MAC:" + macServer + " IP:" + lcDratarelClient.RemoteHost, cLogger.enLoggingType.Info);
        }

        private void LcMQTT_LogIt(object sender, MQTT.Plugin.Abstractions.LogItEventArgs e)
        {
            // The MQTT level is mapped by member name. If no member of cLogger.enLoggingType has
            // that name, TryParse sets the type's default value (0), not the Info set above.
            cLogger.enLoggingType myType = cLogger.enLoggingType.Information;
            myType = cLogger.enLoggingType.Info;
            Enum.TryParse<cLogger.enLoggingType>(e.LoggingType.ToString(), out myType);
            // Logged straight through cLogger with IsProtocol false, so these lines skip TraceIt
            // and its class-name prefix.
            cLogger.TraceIt("cDeviceManager.lcMQTTClient", e.Message, myType, Galsarel.App.Common.Thermostat.Utils.GetCurrentTime(), null, false);
        }

        private void LcMQTT_Disconnect(object sender, MQTT.Plugin.Abstractions.DisconnectEventArgs e)
        {
            // Runs on the UI thread, so the flag and the DisconnectToServerMQTT handlers update
            // along with the UI.
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                Boolean isIDrejected = false;
                Boolean isLoginRequired = false;

                if (e.EVT != null)
                {
                    // EVT is read as a CONNACK result: a rejected identifier sets isIDrejected,
                    // and not authorised sets isLoginRequired so the listener can ask for a new
                    // login; any other response sets neither.
                    if ((((MqttLib.Core.Messages.MqttConnackEventArgs)e.EVT).ConnectionResponse == MqttConnectionResponse.RejectedIdentifier))
                    {
                        TraceIt("lcMQTTClient_Disconnect", $"Disconnection ReasonDisconnect:{(string)"Identifier Rejected!"}", cLogger.enLoggingType.Info);
                        isIDrejected = true;
                    }
                    else if ((((MqttLib.Core.Messages.MqttConnackEventArgs)e.EVT).ConnectionResponse == MqttConnectionResponse.RejectedNotAuthorised))
                    {
                        TraceIt("lcMQTTClient_Disconnect", $"Disconnection ReasonDisconnect:{(string)"Not Authorized, new login is requested!"}", cLogger.enLoggingType.Info);
                        isLoginRequired = true;
                    }
                    else
                    {
                        TraceIt("lcMQTTClient_Disconnect", $"Disconnection ReasonDisconnect:{e.ToString()}", cLogger.enLoggingType.Info);
                        string responseDescription = ((MqttLib.Core.Messages.MqttConnackEventArgs)e.EVT).ConnectionResponse.ToString();
                        TraceIt("lcMQTTClient_Disconnect", $"Disconnection ReasonDisconnect:{responseDescription}", cLogger.enLoggingType.Info);
                    }
                }
                else
                {
                    TraceIt("lcMQTTClient_Disconnect", $"Disconnection ReasonDisconnectB:{e.ToString()}", cLogger.enLoggingType.Info);
                }

                // The flag is cleared on every disconnect, which lets the next connect raise
                // ConnectToserverMQTT again.
                this.StatusConnectionMQTT = false;
                this.OnDisconnectToServerMQTT(isIDrejected, isLoginRequired);
                this.lcTimeoutObjectMQTT.Set();
            });
        }

        private void LcMQTT_Connect(object sender, MQTT.Plugin.Abstractions.ConnectEventArgs e)
        {
            Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                // Only the first connect after a disconnect raises the event; repeated connect
                // events are ignored while the flag is still true.
                if (!StatusConnectionMQTT)
                {
                    this.StatusConnectionMQTT = true;
                    this.OnConnectMQTT();
                    this.lcTimeoutObjectMQTT.Set();
                    TraceIt("lcMQTTClient_Connect", $"Connected with Portal:{Constants.ApiUrlMQTT}", cLogger.enLoggingType.Info);
                }
            });
        }

        public bool PreBuildDratarelMessage(ref string XMLOUT,
            string FCodeSRC_IN = "", string UCodeSRC_IN = "",
            string FCodeDST_IN = "", string UCodeDST_IN = "")
        {
            try
            {
                string MessageID = System.Guid.NewGuid().ToString();
                Int32 MessageReceived = 0;
                // An empty string argument means "use this instance's value", e.g. FCodeDST_IN ""
                // takes FCodeDst from the last Connect event. A null argument is not equal to ""
                // and is passed on as null.
                string fCodeDST = this.FCodeDst;
                if (FCodeDST_IN != "")
                    fCodeDST = FCodeDST_IN;
                string uCodeDST = this.UCodeDst;
                if (UCodeDST_IN != "")
                    uCodeDST = UCodeDST_IN;
                Int32 UID_MessageToRespondTo = -1;
                string fCodeSRC = FCodeSrc;
                if (FCodeSRC_IN != "")
                    fCodeSRC = FCodeSRC_IN;
                string uCodeSRC = this.UCodeSrc;
                if (UCodeSRC_IN != "")
                    uCodeSRC = UCodeSRC_IN;
                Int32 IS_UIDMessageRF = -1;
                string UCodeACK = "";
                string UCodeTrouble = "";
                Int32 IS_UIDMessageTrouble = 0;
                Int32 InfoCode = -1;
                Int32 EventCode = -1;
                Int32 ReferenceCode = -1;
                string CustomField = "";
                // The remaining template fields get fixed values (-1, 0 or empty). XMLOUT is
                // changed only when the template is built; without Init, lcDratarelClient is null,
                // the call throws, and the catch returns false.
                if (lcDratarelClient.MakeTemplateXOpen(ref CustomField, MessageID,
                    MessageReceived, UCodeACK,
                    ReferenceCode, UID_MessageToRespondTo,
                    fCodeDST, uCodeDST,
                    UCodeTrouble, EventCode,
                    IS_UIDMessageRF, fCodeSRC,
                    uCodeSRC, IS_UIDMessageTrouble,
                    InfoCode, "",
                    "", -1))
                {
                    XMLOUT = CustomField;
                    return true;
                }
                return false;
            }
            catch (Exception ex)
            {
                TraceIt("PreBuildDratarelMessage", ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        public bool GetPSK(string SSID, string PasswordWiFI, ref string PSK)
        {
            try
            {
                // Cleared first, so a caller reading PSK after a failure sees an empty string
                // rather than an older key.
                PSK = "";

                byte[] ssid = Encoding.UTF8.GetBytes(SSID);
                // PBKDF2 with the SSID bytes as salt, 4096 iterations and HMAC-SHA1 gives the
                // 32-byte WPA2 key. ToHexTextVersion turns it into 64 lowercase hex characters.
                byte[] psk = PCLCrypto.NetFxCrypto.DeriveBytes.GetBytes(PasswordWiFI, ssid, 4096, 32, System.Security.Cryptography.HashAlgorithmName.SHA1);
                PSK = ToHexTextVersion(psk);
                return true;
            }
            catch (Exception ex)
            {
                TraceIt("GetPSK", ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        public bool CustomizeAndSendMessage(string XMLHeader, string CMLCustom)
        {
            try
            {
                bool result;
                string headerOut = "";
                // The custom part is merged into the header first; if that fails, nothing is
                // queued and false is returned.
                result = lcDratarelClient.CustomizeXopenMessage(XMLHeader, ref headerOut, CMLCustom);

                if (!result)
                    throw new Exception("Impossible to CustomizeXopenMessage");

                // The result only says whether Send2Queue accepted the message; it does not wait
                // for an answer.
                result = lcDratarelClient.Send2Queue(headerOut);

                return result;
            }
            catch (Exception ex)
            {
                TraceIt("CustomizeAndSendMessage", ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        public bool SendMessage(String XMLHeader)
        {
            try
            {
                // Needs Init: with a null client the exception is logged and false is returned.
                return lcDratarelClient.Send2Queue(XMLHeader);
            }
            catch (Exception ex)
            {
                TraceIt("SendMessage", ex.Message, cLogger.enLoggingType.Error, ex);
                return false;
            }
        }

        private String ToHexTextVersion(byte[] input)
        {
            var hexString = new StringBuilder();
            for (var i = 0; i < input.Length; i++)
            {
                // Each byte becomes two lowercase hex digits, e.g. 10 gives "a", padded to "0a",
                // and 255 gives "ff", so the output is twice as long as the input.
                var hexValue = input[i].ToString("x").PadLeft(2, '0');
                hexString.Append(hexValue[0]);
                hexString.Append(hexValue[1]);
            }
            return hexString.ToString();
        }

        public void TraceIt(String Sender, String Message, cLogger.enLoggingType LoggingType,
             Exception ex = null, bool IsProtocol = true)
        {
            // Puts the class name in front of the sender, e.g. "cDeviceManager.Connect", and
            // stamps the entry with Utils.GetCurrentTime.
            cLogger.TraceIt(_className + "." + Sender, Message, LoggingType, Utils.GetCurrentTime(), ex, IsProtocol);
        }

        #endregion PrivateMethods
    }
}
