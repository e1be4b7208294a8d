/*
 * Keeps one TCP client connection to a gateway, authenticates it with one of three handshakes,
 * then sends queued text commands and raises events for the frames it receives. Open or Send2Queue
 * starts a background loop (TaskManagerQueue). The loop connects, starts a reader task (TaskRX)
 * and waits up to six seconds on lcTimeoutObject for the reader to finish authenticating. The
 * reader accumulates socket text and passes it to ManageDataRXSocket, which cuts out complete
 * frames, drives the enStateAuth state machine and, once authenticated, forwards each parsed frame
 * through XOpenReceive. After that the loop drains _BufferQueue and sleeps on
 * lcTimeoutObjectQueue, which Send2Queue, Close and the reader's exit set to wake it. The two
 * tasks coordinate only through shared fields without a lock, and each start of the loop makes a
 * single connection attempt.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Sockets.Plugin;
using OWN.Common;
using Galsarel.App.Common.Thermostat;
using Xamarin.Forms;
using CheckConnectivity;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Galsarel.App.Common;

namespace OWN.Dratarel
{
    public class cDratarelClient
    {
        /// <summary>
        /// Connect is raised when authentication completes. The Welcome and V2 flows pass the
        /// server codes taken from the acknowledging or challenge frame. The V3 flow passes empty
        /// codes, plus the address in MACServer when a MAC was requested at Open.
        /// </summary>
        public delegate void OnConnectEventHandler(string FCodeServer, string UCodeServer, string MACServer = "");
        public event OnConnectEventHandler Connect;
        /// <summary>
        /// ManageDataRXSocket calls this from inside the reader task started with Task.Run, so
        /// handlers run on a thread-pool thread, not on the thread that called Open.
        /// </summary>
        private void OnConnect(string FCodeServer, string UCodeServer, string MACServer = "")
        {
            if (Connect != null)
            {
                Connect(FCodeServer, UCodeServer, MACServer);
            }
        }



        /// <summary>
        /// Raised in several places: by TaskManagerQueue for connect, authentication and queue-send
        /// failures; by TaskRX when an authenticated session's read ends without Close; and by
        /// Close itself with UserDisconnection on the caller's thread.
        /// </summary>
        public delegate void DisconnectEventHandler(enReasonDisconnect ReasonDisconnect);
        public event DisconnectEventHandler Disconnect;
        private void OnDisconnect(enReasonDisconnect ReasonDisconnect)
        {
            if (Disconnect != null)
            {
                Disconnect(ReasonDisconnect);
            }
        }



        /// <summary>
        /// Mapping used by the loop: an exception while connecting gives RemoteHostNotFound, a
        /// server rejection (authKO) gives BadPasswordorService, and any attempt still unfinished
        /// after the authentication wait gives TimeOutConnection.
        /// </summary>
        public enum enReasonDisconnect : int
        {
            NetworkDown = 1,
            TimeOutConnection = 2,
            UserDisconnection = 3,
            ByRemoteHost = 4,
            BadPasswordorService = 5,
            RemoteHostNotFound = 6
        }



        public delegate void DriverActivityEventHandler(enDirectionActivity DirectionActivity, string Message);
        public event DriverActivityEventHandler DriverActivity;
        /// <summary>
        /// The trace entry is written only when at least one handler is attached, so with no
        /// subscribers neither the log line nor the event happens. Every inbound frame and most
        /// outbound writes pass through here.
        /// </summary>
        private void OnDriverActivity(enDirectionActivity DirectionActivity, string Message)
        {
            if (DriverActivity != null)
            {
                TraceIt(_className + ".OnDriverActivity", string.Format("DIRECTION {0}: {1}", DirectionActivity.ToString(), Message), cLogger.enLoggingType.Trace);

                DriverActivity(DirectionActivity, Message);
            }
        }



        /// <summary>
        /// Direction reported with each DriverActivity message: OutBound for text written by
        /// SocketWrite or the negotiate steps, InBound for frames cut from the receive buffer.
        /// </summary>
        public enum enDirectionActivity : int
        {
            OutBound = 0,
            InBound = 1
        }



        public delegate void XOpenReceiveEventHandler(string XmlIn, int gatewayID, bool forceEnd);
        public event XOpenReceiveEventHandler XOpenReceive;
        /// <summary>
        /// Every call in this class uses the defaults gatewayID 0 and forceEnd false. It is raised
        /// only for frames that parse successfully after the state has reached authOk.
        /// </summary>
        private void OnXOpenReceive(string XmlIn, int gatewayID = 0, bool forceEnd = false)
        {
            if (XOpenReceive != null)
            {
                XOpenReceive(XmlIn, gatewayID, forceEnd);
            }
        }



        /// <summary>
        /// These settings are read when they are needed, not copied at Open. RemoteHost and
        /// RemotePort are read at each connection attempt, and PwdXOpen, FCode, UCode and the
        /// Process values are read when a welcome or handshake reply is built. Changing them
        /// therefore affects the next connection, not an authenticated session.
        /// </summary>
        public string PwdXOpen { get; set; } = "12345";
        public string RemoteHost { get; set; } = "127.0.0.1";
        public int RemotePort { get; set; } = 20005;
        public string FCode { get; set; } = "";
        public string UCode { get; set; } = "";
        public string ProcessName { get; set; } = "";
        public string ProcessVersion { get; set; } = "";
        public string ProcessProjectName { get; set; } = "";
        public string ProcessOS { get; set; } = "";
        private string ObjectModel { get; set; } = "";

        /// <summary>
        /// No connection is opened here: the queue starts empty and InitNetworkState hooks
        /// connectivity notifications. Connecting begins only with Open or Send2Queue.
        /// </summary>
        public cDratarelClient()
        {
            idMarker = Guid.NewGuid();
            _BufferQueue = new List<string>();
            InitNetworkState();
        }

        #region Private VARIABLES

        /// <summary>
        /// authInit means no handshake frame has been handled yet. authNegotiated means the
        /// negotiate frame was sent. authReqService means the client reply was sent and a server
        /// verdict (or, in V3, the MAC exchange) is pending. TaskManagerQueue checks only for
        /// authOk; authKO is the only other state it maps to its own reason.
        /// </summary>
        public enum enStateAuth : int
        {
            authInit = 0,
            authReqService = 1,
            authRecPWD = 2,
            authOk = 3,
            authKO = 4,
            authNegotiated = 5
        }

        /// <summary>
        /// Chosen from the data received while still at authInit: Welcome when an OWNxml frame has
        /// arrived, Negoziate when lccACKOpenV1 appears. Unknown means nothing is decided yet, so
        /// received text only accumulates.
        /// </summary>
        private enum enAuthMetod : int
        {
            Unknown = 1,
            Welcome = 2,
            Negoziate = 3
        }


        /// <summary>
        /// Reset to Unknown before every connection attempt, so each session detects its handshake
        /// again.
        /// </summary>
        private enAuthMetod lcAuthMetod = enAuthMetod.Unknown;

        /// <summary>
        /// Filled by the V2 welcome reply or the V3 handshake reply builder through ref, and read
        /// back when the server challenge is verified. Cleared with lcHMACRb at every connection
        /// attempt.
        /// </summary>
        private string lcHMACRa = "";

        private string lcHMACRb = "";

        /// <summary>
        /// Refreshed from the platform wifi check at construction and on each connectivity change.
        /// </summary>
        private bool lcNetworkState = false;

        /// <summary>
        /// Pending outbound commands in FIFO order: Send2Queue appends and QueueManager sends from
        /// index 0. Whenever a session ends the field is replaced with a new empty list, which
        /// drops any unsent commands.
        /// </summary>
        private List<string> _BufferQueue = null;


        /// <summary>
        /// Written by the reader task in ManageDataRXSocket and read by the loop after its
        /// authentication wait, so the reader must assign it before setting lcTimeoutObject.
        /// </summary>
        private enStateAuth lcIsAuthProgress = enStateAuth.authInit;

        public enum enConnectionState : int
        {
            Unknown = 0,
            Connected = 1,
            Disconnected = 2,
            ConnectionInProgress = 3
        };


        /// <summary>
        /// Unknown tells the loop to attempt a connection. Only ManageDataRXSocket sets Connected,
        /// on a successful handshake. Disconnected is set when a session ends and makes the loop
        /// exit on its next check.
        /// </summary>
        private enConnectionState lcIsConnect = enConnectionState.Unknown;

        /// <summary>
        /// Prevents a second background loop. TaskManagerQueue sets it before Task.Run and the loop
        /// clears it on exit, including after an exception.
        /// </summary>
        private bool IsThreadManagerQueueStarted = false;

        /// <summary>
        /// Set only by Close and cleared when a loop starts. While true it suppresses the failure
        /// events of the reader and the loop, and QueueManager stops after the command in progress.
        /// </summary>
        private bool lcForceEnd = false;

        /// <summary>
        /// A new event is created for each attempt. The reader sets it once the state reaches
        /// authOk or authKO, which releases the loop's six-second wait early.
        /// </summary>
        private ManualResetEvent lcTimeoutObject = null;

        private TcpSocketClient myTCPClient = null;

        /// <summary>
        /// Filled by MakeReplyWelcomeMessageHMAC_V2 and passed to GetDigestHMAC during the V2
        /// challenge. Reset to 0 at each connection attempt.
        /// </summary>
        private int lcAuthMode = 0;

        /// <summary>
        /// V3 MAC exchange flags. MacRequestSent becomes true once the request is written, and
        /// ReqAckForMac once an Evnt frame delivered the address into DescriRetMac. The final
        /// AckMsg completes the connection only when both are set.
        /// </summary>
        bool ReqAckForMac = false;
        bool MacRequestSent = false;
        string DescriRetMac = "";

        /// <summary>
        /// Used for both the connect wait and the authentication wait. A failed attempt can take
        /// about 200 + 6000 + 6000 = 12200 ms before TimeOutConnection is raised.
        /// </summary>
        const int lccTimeOutmSec4Auth = 6000; //6 scondi di timeout

        const int lccTimeOutmSec4TX = 25000; //25 scondi di timeout

        /// <summary>
        /// When this text appears in the first data received, the negotiate path is chosen. The
        /// same text is then reported as inbound activity, because the buffer is cleared before any
        /// frame is read.
        /// </summary>
        const string lccACKOpenV1 = "*#*1##";

        enum enStatusTX
        {
            RX_UNKONWN = 1,
            RX_ACK = 2,
            RX_NACK = 3
        }

        private Guid idMarker;




        /// <summary>
        /// Wakes the loop from its unbounded wait after the queue is drained. Set by Send2Queue,
        /// Close and the reader's exit; the loop resets it before each wait.
        /// </summary>
        private ManualResetEvent lcTimeoutObjectQueue = new ManualResetEvent(false);



        /// <summary>
        /// Static, so all instances share it, and each constructor reassigns it through
        /// DependencyService.
        /// </summary>
        static CheckConnectivity.cCheckConnectivity _checkConnectivity;
        /// <summary>
        /// Adds the command to the queue. If the background loop is not running, this call starts
        /// it, which also opens a new connection; otherwise it only wakes the loop. Returns true
        /// when the command was queued, not when it was sent. Add is done under the same lock that
        /// QueueManager takes.
        /// </summary>
        public bool Send2Queue(string XOpenCommand)
        {
            try
            {
                lock (_BufferQueue)
                {
                    _BufferQueue.Add(XOpenCommand);
                }

                if (IsThreadManagerQueueStarted == false)
                {
                    TaskManagerQueue();
                }
                else
                {
                    // If the loop is still inside the authentication wait, this Set has no effect
                    // there. The command is still sent, because after authOk the loop runs
                    // QueueManager before it first resets and waits on this event.
                    lcTimeoutObjectQueue.Set();
                }

                return true;
            }
            catch (Exception ex)
            {

                Ins2LogException(ex);
                return false;
            }
        }

        #endregion
        #region Public SECTION

        /// <summary>
        /// Chiude la connessione
        /// </summary>
        /// <returns></returns>
        public bool Close()
        {
            try
            {


                // Acts only while a loop is running and returns false otherwise. lcForceEnd is
                // raised before the socket closes, so the reader's failing read and the loop's
                // authentication check raise no extra event beyond the UserDisconnection below.
                if (IsThreadManagerQueueStarted)
                {
                    lcForceEnd = true;
                    lcTimeoutObjectQueue.Set();

                    SocketClose();
                    lcIsAuthProgress = enStateAuth.authInit;
                    lcIsConnect = enConnectionState.Unknown;
                    // Commands still queued are discarded, not sent later.
                    _BufferQueue = new List<string>();

                    OnDisconnect(enReasonDisconnect.UserDisconnection);


                    return true;
                }

                else
                    return false;


            }
            catch (Exception ex)
            {
                Ins2LogException(ex);
                return false;
            }
        }
        /// <summary>
        /// Apre la connessione
        /// </summary>
        /// <param name="RequestMAC">per MAC Request,, actually only v3 protocol</param>
        /// <returns></returns>
        public bool Open(bool RequestMAC = false)
        {
            try
            {
                if (IsThreadManagerQueueStarted == false)
                {
                    TaskManagerQueue(RequestMAC);
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Ins2LogException(ex);
                return false;
            }

        }

        /// <summary>
        /// Legge i campi relativi
        /// </summary>
        /// <param name="XMLIn"></param>
        /// <param name="MessageType"></param>
        /// <param name="XopenCommandName"></param>
        /// <param name="SIDout"></param>
        /// <param name="PIDout"></param>
        /// <param name="FCodeDST"></param>
        /// <param name="UCodeDST"></param>
        /// <param name="SktIDDST"></param>
        /// <param name="FCodeSRC"></param>
        /// <param name="UCodeSRC"></param>
        /// <param name="SktIDSRC"></param>
        /// <param name="Priority"></param>
        /// <param name="PAYLOAD"></param>
        /// <returns></returns>
        public bool GetDataFromXopenMessage(string XMLIn, ref cCommon.enXopenMessageType MessageType, ref string XopenCommandName, ref string SIDout, ref int PIDout, ref string FCodeDST, ref string UCodeDST, ref int SktIDDST, ref string FCodeSRC, ref string UCodeSRC, ref int SktIDSRC, ref string IPAddressDST, ref string IPAddressSRC, ref int Priority, ref int Hop, ref int SktTypeSRC, ref int SktTypeDST, ref string PAYLOAD)
        {
            // Direct pass-through to cXMLXopen that uses no connection state, so event handlers
            // can call it on any received frame.
            if (cXMLXopen.GetMessageTypeFast(XMLIn, ref MessageType, ref XopenCommandName, ref SIDout, ref PIDout, ref FCodeDST, ref UCodeDST, ref SktIDDST, ref FCodeSRC, ref UCodeSRC, ref SktIDSRC, ref IPAddressDST, ref IPAddressSRC, ref Priority, ref Hop, ref SktTypeSRC, ref SktTypeDST, ref PAYLOAD))
            {
                return true;

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Crea il template in OWNXML
        /// </summary>
        /// <param name="XMLOut"></param>
        /// <param name="SID"></param>
        /// <param name="PID"></param>
        /// <param name="DST_IP"></param>
        /// <param name="DST_SktType"></param>
        /// <param name="DST_SktID"></param>
        /// <param name="DST_FCode"></param>
        /// <param name="DST_UCode"></param>
        /// <param name="SRC_IP"></param>
        /// <param name="SRC_SktType"></param>
        /// <param name="SRC_SktID"></param>
        /// <param name="SRC_FCode"></param>
        /// <param name="SRC_UCode"></param>
        /// <param name="Priority"></param>
        /// <returns></returns>
        public bool MakeTemplateXOpen(ref string XMLOut, string SID = "", int PID = -1, string DST_IP = "", int DST_SktType = -1, int DST_SktID = -1, string DST_FCode = "", string DST_UCode = "", string SRC_IP = "", int SRC_SktType = -1, int SRC_SktID = -1, string SRC_FCode = "", string SRC_UCode = "", int Priority = -1, int Hop = 255, string SRC_Domain = "", string DST_Domain="", int Marker= -1)
        {
            // Default values (-1, empty strings, Hop 255, Marker -1) are passed to cXMLXopen
            // unchanged. The V2 challenge reply calls cXMLXopen directly with the same positional
            // layout.
            if (cXMLXopen.ACTMakeTemplateXOpen(ref XMLOut,SID,  PID,  DST_IP,  DST_SktType,  DST_SktID,  DST_FCode,  DST_UCode,  SRC_IP,  SRC_SktType,  SRC_SktID,  SRC_FCode,  SRC_UCode,  Priority, Hop, SRC_Domain, DST_Domain, Marker))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Restituisce la stringa XOpen meglio personalizzata
        /// </summary>
        /// <param name="XMLIn"></param>
        /// <param name="XMLOut"></param>
        /// <param name="TypeMessage"></param>
        /// <returns></returns>
        public bool CustomizeXopenMessage(string XMLIn, ref string XMLOut, cCommon.enXopenMessageType TypeMessage)
        {
            // The V2 challenge handling uses this overload to turn its reply template into a
            // NotifyAck or NotifyNack frame.
            return cXMLXopen.ACTCustomizeXopenMessage(XMLIn, ref XMLOut, TypeMessage);
        }

        /// <summary>
        /// Restituisce la stringa XOpen meglio personalizzata
        /// </summary>
        /// <param name="XMLIn"></param>
        /// <param name="XMLOut"></param>
        /// <param name="XmlCommand"></param>
        /// <returns></returns>
        public bool CustomizeXopenMessage(string XMLIn, ref string XMLOut, string XmlCommand)
        {
            // Same as the typed overload, but selects the command by name instead of by enum.
            return cXMLXopen.ACTCustomizeXopenMessage(XMLIn, ref XMLOut, XmlCommand);
        }



        public bool GetDataFromXopenMessage_V3(string XMLIn, ref cCommon.enXopenMessageType_V3 MessageType, ref string ActionID,
            ref string ServiceType, ref string SIDout, ref int PIDout, ref string AddressOut, ref Dictionary<string, object> ParamListOut)
        {
            // The Evnt branch of ManageDataRXSocket uses this to reparse a frame into fresh locals
            // before it searches for the MAC address.
            if (cXMLXopen.GetMessageTypeFast_V3(XMLIn, ref MessageType, ref ActionID,
                ref ServiceType, ref SIDout, ref PIDout, ref AddressOut, ref ParamListOut))
            {
                return true;

            }
            else
            {
                return false;
            }
        }

        #endregion
        public bool SyntaxValidationMessage_V3(string XML)
        {


            // Pass-through that does not touch the socket or the queue.
            return cXMLXopen.SyntaxValidationMessage_V3(XML);

        }
        public bool MakeMessage_V3(string ServiceType, string SID, int PID, string ActionID, Dictionary<string, object> Params, ref string XMLOut)
        {
            // The V3 challenge reply makes the same cXMLXopen call directly with service type RSP.
            return cXMLXopen.MakeMessage_V3(ServiceType, SID, PID, ActionID, Params, ref XMLOut);
        }



        #region Private METHODS

        /// <summary>
        /// Task Manager Thread
        /// </summary>
        private void TaskManagerQueue(bool RequestMAC = false)
        {
            // The loop body below runs on a thread-pool thread, and this method returns at once.
            IsThreadManagerQueueStarted = true;
            Task.Run(() =>
            {
                // The flag is already set before the task starts, so a second quick call to Open
                // or Send2Queue sees true.
                IsThreadManagerQueueStarted = true;
                try
                {

                    // A fresh loop always starts from Unknown and authInit, whatever the previous
                    // session left behind.
                    lcIsConnect = enConnectionState.Unknown;
                    lcIsAuthProgress = enStateAuth.authInit;

                    lcForceEnd = false;
                    bool EndLoop = false;

                    while (EndLoop == false)
                    {
                        bool ToDo = false;

                        if (lcIsConnect == enConnectionState.Unknown && lcForceEnd == false)
                        {
                            ToDo = true;
                        }

                        if (ToDo == true)
                        {
                            // Per-attempt handshake state is cleared so that values from an
                            // earlier session never reach the new HMAC or MAC steps.
                            lcAuthMetod = enAuthMetod.Unknown;
                            lcHMACRa = "";
                            lcHMACRb = "";
                            lcAuthMode = 0;
                            ReqAckForMac = false;
                            MacRequestSent = false;


                            if (SocketConnect(RemoteHost, RemotePort) == true)
                            {



                                lcIsConnect = enConnectionState.ConnectionInProgress;
                                // Created before the reader starts, because the reader may set it
                                // as soon as the first frame arrives.
                                lcTimeoutObject = new System.Threading.ManualResetEvent(false);
                                lcTimeoutObject.Reset();


                                // The reader runs for the whole session and its result is not
                                // awaited; its exit is signalled through lcIsConnect and
                                // lcTimeoutObjectQueue.
                                var x = Task.Run(() => { return TaskRX(RequestMAC); });


                                // WaitOne returns false after 6000 ms without a Set. Either way,
                                // the outcome is then read from lcIsAuthProgress.
                                if (!lcTimeoutObject.WaitOne(lccTimeOutmSec4Auth))
                                {
                                    TraceIt(_className + ".SocketConnect", string.Format("Authentication with HOST: {0} PORT: {1} failed (timeout of 6s)!", RemoteHost, RemotePort), cLogger.enLoggingType.Error);

                                }

                                // Skipped when Close forced the end, so a user disconnect during
                                // authentication raises only Close's own event.
                                if (lcIsAuthProgress != enStateAuth.authOk && lcForceEnd == false)
                                {

                                    // authKO maps to BadPasswordorService, and any other
                                    // unfinished state maps to TimeOutConnection. For example, a
                                    // V3 MAC request left unanswered keeps authReqService and so
                                    // yields TimeOutConnection.
                                    switch (lcIsAuthProgress)
                                    {
                                        case enStateAuth.authKO:
                                            {
                                                OnDisconnect(enReasonDisconnect.BadPasswordorService);
                                                break;
                                            }
                                        case enStateAuth.authOk:
                                            {
                                                OnDisconnect(enReasonDisconnect.ByRemoteHost);
                                                break;
                                            }
                                        default:
                                            {
                                                OnDisconnect(enReasonDisconnect.TimeOutConnection);
                                                break;
                                            }




                                    }

                                    // Closing the socket ends the reader's blocking read, so the
                                    // reader task finishes too.
                                    SocketClose();
                                    lcIsAuthProgress = enStateAuth.authInit;
                                    _BufferQueue = new List<string>();

                                    lcIsConnect = enConnectionState.Disconnected;
                                    EndLoop = true;

                                }
                            }
                            else
                            {
                                // lcIsConnect stays Unknown, and the Connected check below then
                                // ends the loop, so no retry follows.
                                OnDisconnect(enReasonDisconnect.RemoteHostNotFound);
                            }
                        }



                        if (lcIsConnect == enConnectionState.Connected)
                        {
                            // Any false result, including one caused by an empty command or a
                            // forced end, closes the socket and is reported as ByRemoteHost.
                            if (QueueManager() == false)
                            {
                                SocketClose();
                                OnDisconnect(enReasonDisconnect.ByRemoteHost);
                                lcIsAuthProgress = enStateAuth.authInit;

                                lcIsConnect = enConnectionState.Disconnected;
                                _BufferQueue = new List<string>();
                                EndLoop = true;
                                continue;
                            }

                            // The event is reset before waiting, then waited on with no timeout
                            // until Send2Queue, Close or the reader's exit sets it.
                            lcTimeoutObjectQueue.Reset();
                            lcTimeoutObjectQueue.WaitOne(-1);
                        }
                        else
                        {
                            // After a wake, any state other than Connected ends the loop:
                            // Disconnected comes from the reader's exit, Unknown from Close.
                            EndLoop = true;
                        }


                    }

                }
                catch (Exception ex)
                {
                    Ins2LogException(ex);
                }

                // Cleared on every exit path so that a later Open or Send2Queue can start a new
                // loop.
                IsThreadManagerQueueStarted = false;
                return;

            });
        }


        /// <summary>
        /// Legge il dato dalla connessione
        /// </summary>
        private async Task<bool> TaskRX(bool RequestMAC = false)
        {
            try
            {
                // The loop runs while EndLoop is true; an empty read or a false result from
                // ManageDataRXSocket sets it false.
                bool EndLoop = true;
                string BufferRX = "";

                while (EndLoop)
                {
                    string ReadBuffer = "";

                    // Blocks until data arrives. It returns an empty string both when the peer
                    // closes and on any exception.
                    ReadBuffer = SocketRead();

                    if (ReadBuffer != "")
                    {
                        // Chunks are appended so that a frame split across reads is completed by a
                        // later read. ManageDataRXSocket removes consumed frames through ref and
                        // leaves any incomplete tail for the next read.
                        BufferRX = BufferRX + ReadBuffer;

                        if (ManageDataRXSocket(ref BufferRX, RequestMAC) == false)
                        {
                            EndLoop = false;
                        }

                    }
                    else
                    {
                        EndLoop = false;
                    }

                }

                lcIsConnect = enConnectionState.Disconnected;
                // Only an authenticated session that ends without Close reports here. If the
                // server closes during authentication, this exits at once without setting
                // lcTimeoutObject, so the loop waits the full 6000 ms and reports
                // TimeOutConnection.
                if (lcForceEnd == false && lcIsAuthProgress == enStateAuth.authOk)
                {
                    OnDisconnect(enReasonDisconnect.ByRemoteHost);
                    lcIsAuthProgress = enStateAuth.authInit;

                    lcIsConnect = enConnectionState.Disconnected;
                    _BufferQueue = new List<string>();
                }



                // Wakes the loop from its queue wait; it then sees Disconnected and exits.
                lcTimeoutObjectQueue.Set();

                return true;
            }
            catch (Exception ex)
            {

                Ins2LogException(ex);
                lcIsConnect = enConnectionState.Disconnected;
                return false;
            }
        }

        /// <summary>
        /// Returns false only when an exception escapes frame handling, which makes TaskRX stop
        /// reading. A buffer with no complete frame returns true and is kept as it is.
        /// </summary>
        private bool ManageDataRXSocket(ref string BufferRX, bool RequestMAC = false)
        {
            try
            {

                // Detection runs only at authInit. The Welcome check comes first, so it wins when
                // both markers are present in the same data.
                if (lcIsAuthProgress == enStateAuth.authInit)
                {
                    if (BufferRX.IndexOf("</OWNxml>") >= 0)
                    {
                        lcAuthMetod = enAuthMetod.Welcome;
                    }
                    else if (BufferRX.IndexOf(lccACKOpenV1) >= 0)
                    {
                        lcAuthMetod = enAuthMetod.Negoziate;
                    }
                }



                switch (lcAuthMetod)
                {

                    case enAuthMetod.Welcome:

                        // Nothing is done until at least one closing tag has arrived.
                        if (BufferRX.IndexOf("</OWNxml>") >= 0)
                        {
                            string Myxml = "";
                            do
                            {
                                Myxml = "";
                                // A frame runs from the first "<?" to the end of the first
                                // "</OWNxml>", whose 9 characters are included. For example, idx 0
                                // and ixdEnd 120 give Substring(0, 129).
                                int idx = BufferRX.IndexOf("<?");
                                int ixdEnd = BufferRX.IndexOf("</OWNxml>");

                                // If either marker is missing, Myxml stays empty and the do-while
                                // ends, leaving the buffer for the next read.
                                if (idx >= 0 && ixdEnd >= 0)
                                {
                                    Myxml = BufferRX.Substring(idx, (ixdEnd + 9) - idx);
                                    cCommon.enXopenMessageType MessageType = cCommon.enXopenMessageType.UNKNOWN;
                                    string XopenCommandName = "";
                                    string SIDout = "";
                                    int PIDout = -1;
                                    string SourceFCodeoOut = "";
                                    string SourceUCodeoOut = "";
                                    int SourceSktIDOut = -1;

                                    string DestinationFCodeOut = "";
                                    string DestinationUCodeOut = "";
                                    int DestinationSktIDOut = -1;
                                    string DestinationIPAddress = "";
                                    string SourceIPAddress = "";

                                    int Priority = -1;
                                    int Hop = -1;
                                    int DestinationSocketType = -1;
                                    int SourceSocketType = -1;
                                    string payload = "";

                                    // By position, the Source locals fill the slots
                                    // GetDataFromXopenMessage names DST, and the Destination
                                    // locals fill the SRC slots. OnConnect below therefore
                                    // receives the frame's SRC codes.
                                    if (cXMLXopen.GetMessageTypeFast(Myxml, ref MessageType, ref XopenCommandName, ref SIDout, ref PIDout,
                                    ref SourceFCodeoOut, ref SourceUCodeoOut, ref SourceSktIDOut, ref DestinationFCodeOut, ref DestinationUCodeOut, ref DestinationSktIDOut,
                                    ref SourceIPAddress, ref DestinationIPAddress, ref Priority, ref Hop, ref SourceSocketType, ref DestinationSocketType, ref payload))
                                    {
                                        // Once authenticated, every parsed frame goes to
                                        // subscribers unfiltered, with no handshake processing.
                                        if (lcIsAuthProgress == enStateAuth.authOk)
                                        {
                                            OnXOpenReceive(Myxml);
                                            OnDriverActivity(enDirectionActivity.InBound, Myxml);



                                        }
                                        else
                                        {

                                            switch (MessageType)
                                            {
                                                case cCommon.enXopenMessageType.WelcomeMessage:

                                                    OnDriverActivity(enDirectionActivity.InBound, Myxml);

                                                    string MessReplyWelcome = "";

                                                    // The reply is built from the welcome frame plus the
                                                    // credentials. The state waits at authReqService
                                                    // until the server answers with NotifyAck or
                                                    // NotifyNack.
                                                    if (cXMLXopen.MakeReplyWelcomeMessage(Myxml, ref MessReplyWelcome, PwdXOpen, FCode, UCode, ProcessName, ProcessVersion, ProcessProjectName, ProcessOS, ObjectModel))
                                                    {
                                                        SocketWrite(MessReplyWelcome);
                                                        lcIsAuthProgress = enStateAuth.authReqService;

                                                    }
                                                    else
                                                    {
                                                        // Setting the event releases the loop at once, so
                                                        // the failure is reported as BadPasswordorService
                                                        // without waiting the full timeout.
                                                        lcIsAuthProgress = enStateAuth.authKO;
                                                        lcTimeoutObject.Set();
                                                    }



                                                    break;

                                                case cCommon.enXopenMessageType.NotifyAckMessage:

                                                    // The state and Connected are written before the
                                                    // Set, so the loop sees both when it wakes.
                                                    lcIsAuthProgress = enStateAuth.authOk;
                                                    lcIsConnect = enConnectionState.Connected;
                                                    OnDriverActivity(enDirectionActivity.InBound, Myxml);
                                                    lcTimeoutObject.Set();

                                                    OnConnect(DestinationFCodeOut, DestinationUCodeOut, "");


                                                    break;
                                                case cCommon.enXopenMessageType.NotifyNackMessage:

                                                    OnDriverActivity(enDirectionActivity.InBound, Myxml);
                                                    lcIsAuthProgress = enStateAuth.authKO;
                                                    lcTimeoutObject.Set();

                                                    break;
                                                // Before authentication, any other frame is only
                                                // reported as activity.
                                                default:

                                                    OnDriverActivity(enDirectionActivity.InBound, Myxml);

                                                    break;
                                            }


                                        }



                                    }
                                    // Cutting two characters into the closing tag removes "</", so
                                    // the leftover "OWNxml>" no longer matches and the next search
                                    // finds the following frame. A frame that failed to parse is
                                    // dropped the same way.
                                    BufferRX = BufferRX.Substring((ixdEnd + 2));
                                }

                            } while (Myxml != "");

                        }

                        break;

                    case enAuthMetod.Negoziate:


                        // XOPEN and SnapTCP have the same value as ProtocolV3, so they take the V3
                        // branch.
                        if (_ProtocolType == enProtocolType.ProtocolV2)
                        {

                            if (lcIsAuthProgress == enStateAuth.authInit)
                            {
                                // Whatever arrived together with the acknowledgement is discarded
                                // before the negotiate frame is sent.
                                BufferRX = "";
                                
                                OnDriverActivity(enDirectionActivity.InBound, lccACKOpenV1);
                                string xml = "";
                                // The negotiate frame uses a new GUID as SID and PID 0. It is
                                // written with tracing off and reported only as the text "OWNMsg".
                                if (cXMLXopen.MakeNegotiateMessage_V2(ref xml, Guid.NewGuid().ToString(), 0))
                                {
                                    OnDriverActivity(enDirectionActivity.OutBound, "OWNMsg");
                                    SocketWrite(xml, false);
                                    lcIsAuthProgress = enStateAuth.authNegotiated;


                                }
                                else
                                {
                                    lcIsAuthProgress = enStateAuth.authKO;
                                    lcTimeoutObject.Set();
                                }
                            }

                            // After negotiation, frames use the same OWNxml framing and +9 cut as
                            // the Welcome path.
                            if (BufferRX.IndexOf("</OWNxml>") >= 0)
                            {

                                string Myxml = "";
                                do
                                {
                                    Myxml = "";
                                    int idx = BufferRX.IndexOf("<?");
                                    int ixdEnd = BufferRX.IndexOf("</OWNxml>");
                                    if (idx >= 0 && ixdEnd >= 0)
                                    {
                                        Myxml = BufferRX.Substring(idx, (ixdEnd + 9) - idx);
                                        cCommon.enXopenMessageType MessageType = cCommon.enXopenMessageType.UNKNOWN;
                                        string XopenCommandName = "";
                                        string SIDout = "";
                                        int PIDout = -1;
                                        string SourceFCodeoOut = "";
                                        string SourceUCodeoOut = "";
                                        int SourceSktIDOut = -1;

                                        string DestinationFCodeOut = "";
                                        string DestinationUCodeOut = "";
                                        int DestinationSktIDOut = -1;
                                        string DestinationIPAddress = "";
                                        string SourceIPAddress = "";

                                        int Priority = -1;
                                        int Hop = -1;
                                        int DestinationSocketType = -1;
                                        int SourceSocketType = -1;
                                        string payload = "";

                                        // Here every Destination local, including the socket type,
                                        // lands in a slot GetDataFromXopenMessage names SRC, and
                                        // every Source local in a DST slot. The challenge reply
                                        // template therefore addresses the answer to the
                                        // challenge's sender.
                                        if (cXMLXopen.GetMessageTypeFast(Myxml, ref MessageType, ref XopenCommandName, ref SIDout, ref PIDout,
                                        ref SourceFCodeoOut, ref SourceUCodeoOut, ref SourceSktIDOut, ref DestinationFCodeOut, ref DestinationUCodeOut, ref DestinationSktIDOut,
                                        ref SourceIPAddress, ref DestinationIPAddress, ref Priority, ref Hop, ref DestinationSocketType, ref SourceSocketType, ref payload))
                                        {
                                            if (lcIsAuthProgress == enStateAuth.authOk)
                                            {
                                                OnXOpenReceive(Myxml);
                                                OnDriverActivity(enDirectionActivity.InBound, Myxml);



                                            }
                                            else
                                            {
                                                switch (MessageType)
                                                {
                                                    case cCommon.enXopenMessageType.WelcomeMessage:

                                                        OnDriverActivity(enDirectionActivity.InBound, Myxml);

                                                        string MessReplyWelcome = "";

                                                        // Besides the reply text, this fills lcHMACRa,
                                                        // lcHMACRb and lcAuthMode, which the challenge step
                                                        // needs later.
                                                        if (cXMLXopen.MakeReplyWelcomeMessageHMAC_V2(Myxml, ref MessReplyWelcome, PwdXOpen, FCode, UCode, ref lcHMACRa, ref lcHMACRb, ref lcAuthMode, ProcessName, ProcessVersion, ProcessProjectName, ProcessOS, ObjectModel))
                                                        {
                                                            SocketWrite(MessReplyWelcome);
                                                            lcIsAuthProgress = enStateAuth.authReqService;

                                                        }
                                                        else
                                                        {
                                                            lcIsAuthProgress = enStateAuth.authKO;
                                                            lcTimeoutObject.Set();
                                                        }



                                                        break;

                                                    case cCommon.enXopenMessageType.NotifyNackMessage:

                                                        OnDriverActivity(enDirectionActivity.InBound, Myxml);
                                                        lcIsAuthProgress = enStateAuth.authKO;
                                                        lcTimeoutObject.Set();
                                                        break;

                                                    case cCommon.enXopenMessageType.ServerChallengeMessage:
                                                        {
                                                            OnDriverActivity(enDirectionActivity.InBound, Myxml);

                                                            bool DigestHMACOk = false;
                                                            // The server digest is checked with the password and
                                                            // the values stored when the welcome reply was
                                                            // built.
                                                            if (cXMLXopen.GetDigestHMAC(Myxml, PwdXOpen, lcHMACRa, lcHMACRb, lcAuthMode))
                                                            {
                                                                DigestHMACOk = true;
                                                            }

                                                            //invio Notify

                                                            string XMLNotifyClientAck = "";
                                                            // The reply keeps the challenge's SID and uses the
                                                            // next PID; for example, a challenge with PID 7 is
                                                            // answered with PID 8.
                                                            PIDout = PIDout + 1;

                                                            cXMLXopen.ACTMakeTemplateXOpen(ref XMLNotifyClientAck, SIDout, PIDout, DestinationIPAddress, DestinationSocketType, DestinationSktIDOut, DestinationFCodeOut, DestinationUCodeOut, SourceIPAddress, SourceSocketType, SourceSktIDOut, SourceFCodeoOut, SourceUCodeoOut, Priority, Hop);

                                                            string ACK_NOTF_MESS = "";

                                                            // On success the NotifyAck is written before the
                                                            // state becomes authOk. On failure a NotifyNack is
                                                            // written and authKO releases the loop.
                                                            if (DigestHMACOk == true)
                                                            {
                                                                CustomizeXopenMessage(XMLNotifyClientAck, ref ACK_NOTF_MESS, cCommon.enXopenMessageType.NotifyAckMessage);
                                                                SocketWrite(ACK_NOTF_MESS);
                                                                lcIsAuthProgress = enStateAuth.authOk;
                                                                lcIsConnect = enConnectionState.Connected;
                                                                lcTimeoutObject.Set();

                                                                OnConnect(DestinationFCodeOut, DestinationUCodeOut, "");

                                                            }
                                                            else
                                                            {

                                                                CustomizeXopenMessage(XMLNotifyClientAck, ref ACK_NOTF_MESS, cCommon.enXopenMessageType.NotifyNackMessage);
                                                                SocketWrite(ACK_NOTF_MESS);
                                                                lcIsAuthProgress = enStateAuth.authKO;
                                                                lcTimeoutObject.Set();

                                                            }

                                                            break;
                                                        }
                                                    default:

                                                        OnDriverActivity(enDirectionActivity.InBound, Myxml);

                                                        break;
                                                }


                                            }



                                        }
                                        BufferRX = BufferRX.Substring((ixdEnd + 2));
                                    }

                                } while (Myxml != "");
                            }
                        }
                        else if (_ProtocolType == enProtocolType.ProtocolV3)
                        {



                            // Same first step as V2, but the full negotiate text is reported
                            // before it is written with tracing off, so it appears once.
                            if (lcIsAuthProgress == enStateAuth.authInit)
                            {
                                BufferRX = "";
                               
                                OnDriverActivity(enDirectionActivity.InBound, lccACKOpenV1);
                                string xml = "";
                                if (cXMLXopen.MakeNegotiateMessage_V3(ref xml, Guid.NewGuid().ToString(), 0))
                                {
                                    OnDriverActivity(enDirectionActivity.OutBound, xml);
                                    SocketWrite(xml, false);
                                    lcIsAuthProgress = enStateAuth.authNegotiated;


                                }
                                else
                                {
                                    lcIsAuthProgress = enStateAuth.authKO;
                                    lcTimeoutObject.Set();
                                }
                            }

                            //new version
                            if (BufferRX.IndexOf("</OWNMsg>") >= 0)
                            {

                                string Myxml = "";
                                do
                                {
                                    Myxml = "";
                                    int idx = BufferRX.IndexOf("<OWNMsg");
                                    int ixdEnd = BufferRX.IndexOf("</OWNMsg>");
                                    if (idx >= 0 && ixdEnd >= 0)
                                    {
                                        Myxml = BufferRX.Substring(idx, (ixdEnd + 9) - idx);
                                        cCommon.enXopenMessageType_V3 MessageType = cCommon.enXopenMessageType_V3.UNKNOWN;

                                        string ActionID = "";
                                        string ServiceType = "";
                                        string SIDout = "";
                                        int PIDout = -1;
                                        string AddressOut = "";
                                        Dictionary<string, object> ParamListOut = null;

                                        if (cXMLXopen.GetMessageTypeFast_V3(Myxml, ref MessageType, ref ActionID,
                                            ref ServiceType, ref SIDout, ref PIDout, ref AddressOut, ref ParamListOut))
                                        {
                                            if (lcIsAuthProgress == enStateAuth.authOk)
                                            {
                                                OnXOpenReceive(Myxml);
                                                OnDriverActivity(enDirectionActivity.InBound, Myxml);



                                            }
                                            else
                                            {
                                                switch (MessageType)
                                                {

                                                    case cCommon.enXopenMessageType_V3.HandshakeMsg:
                                                        {
                                                            OnDriverActivity(enDirectionActivity.InBound, Myxml);

                                                            string MessReplyWelcome = "";

                                                            // The handshake reply takes the frame's SID, PID and
                                                            // parameters and fills lcHMACRa and lcHMACRb for the
                                                            // challenge step.
                                                            if (cXMLXopen.MakeClientHandshakeHMAC_V3(Myxml, SIDout, PIDout, PwdXOpen, ParamListOut, ref lcHMACRa,
                                                    ref lcHMACRb, ref MessReplyWelcome))
                                                            {
                                                                SocketWrite(MessReplyWelcome);
                                                                lcIsAuthProgress = enStateAuth.authReqService;

                                                            }
                                                            else
                                                            {
                                                                lcIsAuthProgress = enStateAuth.authKO;
                                                                lcTimeoutObject.Set();
                                                            }
                                                        }
                                                        break;


                                                    // A DisconnectMsg before authentication counts as a
                                                    // rejection and releases the loop with authKO.
                                                    case cCommon.enXopenMessageType_V3.DisconnectMsg:
                                                        {
                                                            OnDriverActivity(enDirectionActivity.InBound, Myxml);
                                                            lcIsAuthProgress = enStateAuth.authKO;
                                                            lcTimeoutObject.Set();
                                                        }
                                                        break;

                                                    case cCommon.enXopenMessageType_V3.AckMsg:
                                                        // An AckMsg completes the connection only after both
                                                        // the MAC request and the address event. Any other
                                                        // AckMsg before authentication is ignored and not
                                                        // even reported as activity.
                                                        if (ReqAckForMac && MacRequestSent)
                                                        {
                                                            ReqAckForMac = false;
                                                            MacRequestSent = false;
                                                            lcIsAuthProgress = enStateAuth.authOk;
                                                            lcIsConnect = enConnectionState.Connected;
                                                            lcTimeoutObject.Set();

                                                            OnConnect("", "", DescriRetMac);


                                                        }
                                                        break;
                                                    case cCommon.enXopenMessageType_V3.ServerChallengeMsg:
                                                        {
                                                            OnDriverActivity(enDirectionActivity.InBound, Myxml);

                                                            Dictionary<string, object> ParamListOutCh = new Dictionary<string, object>();
                                                            Dictionary<string, object> ParamListOutChParam = new Dictionary<string, object>();


                                                            bool DigestHMACOk = false;
                                                            // On success the reply is an AckMsg with an empty
                                                            // parameter dictionary. On failure it is a NackMsg
                                                            // carrying Param_0 with Code "401".
                                                            if (cXMLXopen.ManageServerHandshakeHMAC_V3(ParamListOut, PwdXOpen, lcHMACRa, lcHMACRb))
                                                            {
                                                                ActionID = "AckMsg";
                                                                DigestHMACOk = true;
                                                            }
                                                            else
                                                            {
                                                                ActionID = "NackMsg";
                                                                DigestHMACOk = false;

                                                                ParamListOutChParam.Add("Code", "401");

                                                                ParamListOutCh.Add("Param_0", ParamListOutChParam);
                                                            }


                                                            //invio Notify

                                                            PIDout = PIDout + 1;
                                                            // The reply is a response (RSP) that keeps the
                                                            // challenge's SID and uses the next PID.
                                                            string ServTypeTx = "RSP";




                                                            string ACK_NOTF_MESS = "";
                                                            cXMLXopen.MakeMessage_V3(ServTypeTx, SIDout, PIDout, ActionID, ParamListOutCh, ref ACK_NOTF_MESS);


                                                            if (DigestHMACOk == true)
                                                            {

                                                                // Without a MAC request the session becomes
                                                                // Connected as soon as the ack is written.
                                                                if (RequestMAC == false)
                                                                {
                                                                    SocketWrite(ACK_NOTF_MESS);
                                                                    lcIsAuthProgress = enStateAuth.authOk;
                                                                    lcIsConnect = enConnectionState.Connected;
                                                                    lcTimeoutObject.Set();

                                                                    OnConnect("", "");
                                                                }
                                                                else
                                                                {
                                                                    //invio ack per Mac request
                                                                    SocketWrite(ACK_NOTF_MESS);
                                                                    // With a MAC request the ack is written, then the
                                                                    // request. The state stays authReqService without a
                                                                    // Set, so the MAC exchange must finish within the
                                                                    // rest of the six-second wait, or the loop reports
                                                                    // TimeOutConnection.
                                                                    ACK_NOTF_MESS = "";

                                                                    if (cXMLXopen.MakeReqMACMessage_V3(ref ACK_NOTF_MESS, Guid.NewGuid().ToString(), 0))
                                                                    {
                                                                        SocketWrite(ACK_NOTF_MESS);
                                                                        MacRequestSent = true;
                                                                        lcIsAuthProgress = enStateAuth.authReqService;

                                                                    }
                                                                    else
                                                                    {
                                                                        lcIsAuthProgress = enStateAuth.authKO;
                                                                        lcTimeoutObject.Set();
                                                                    }
                                                                }

                                                            }
                                                            else
                                                            {
                                                                // The NackMsg is still written, then authKO releases
                                                                // the loop.
                                                                SocketWrite(ACK_NOTF_MESS);
                                                                lcIsAuthProgress = enStateAuth.authKO;
                                                                lcTimeoutObject.Set();

                                                            }

                                                            break;
                                                        }
                                                    case cCommon.enXopenMessageType_V3.Evnt:
                                                        {
                                                            OnDriverActivity(enDirectionActivity.InBound, Myxml);

                                                            try
                                                            {


                                                                cCommon.enXopenMessageType_V3 MessageType1 = cCommon.enXopenMessageType_V3.UNKNOWN;

                                                                ActionID = "";
                                                                ServiceType = "";
                                                                SIDout = "";
                                                                PIDout = -1;
                                                                ParamListOut = new Dictionary<string, object>();

                                                                // The frame is parsed again into reset locals so the
                                                                // parameter dictionary is fresh for the MAC search.
                                                                if (GetDataFromXopenMessage_V3(Myxml, ref MessageType1, ref ActionID,
                                                                     ref ServiceType, ref SIDout, ref PIDout, ref AddressOut, ref ParamListOut))
                                                                {
                                                                    try
                                                                    {
                                                                        //manage MAC request
                                                                        if (MacRequestSent && ActionID != null && ActionID == "device_mac_address")
                                                                        {
                                                                            foreach (var par1 in ParamListOut)
                                                                            {

                                                                                // Each top-level parameter value is cast to
                                                                                // Dictionary<string, object>. Any other type throws
                                                                                // here, the exception reaches the method's catch,
                                                                                // and the reader stops.
                                                                                foreach (var par2 in (Dictionary<string, object>)par1.Value)
                                                                                {

                                                                                    switch (par2.Key.ToString())
                                                                                    {
                                                                                        case "device_mac_address":
                                                                                            {

                                                                                                // If several entries carry the key, the last one
                                                                                                // wins. The state stays authReqService until the
                                                                                                // following AckMsg.
                                                                                                DescriRetMac = par2.Value.ToString();
                                                                                                ReqAckForMac = true;
                                                                                                lcIsAuthProgress = enStateAuth.authReqService;
                                                                                            }
                                                                                            break;


                                                                                    }

                                                                                }
                                                                            }
                                                                        }

                                                                    }
                                                                    catch (Exception exx)
                                                                    {
                                                                        // The rethrow passes the exception to the outer
                                                                        // handler, and from there to the method's catch,
                                                                        // which returns false.
                                                                        throw exx;
                                                                    }
                                                                }
                                                            }
                                                            catch (Exception ex)
                                                            {

                                                                throw ex;
                                                            }

                                                        }
                                                        break;
                                                    default:

                                                        OnDriverActivity(enDirectionActivity.InBound, Myxml);

                                                        break;
                                                }


                                            }



                                        }
                                        // Same two-character cut as the other paths; the leftover
                                        // "OWNMsg>" lacks "<", so "<OWNMsg" cannot match it again.
                                        BufferRX = BufferRX.Substring((ixdEnd + 2));
                                    }

                                } while (Myxml != "");
                            }

                        }
                        break;
                }
                // True even when no frame was complete; partial data remains in BufferRX.
                return true;

            }
            catch (Exception ex)
            {

                Ins2LogException(ex);
                return false;
            }
        }
        /// <summary>
        /// Gestisce i pacchetti in TX settando gli ACK RX
        /// </summary>
        /// <param name="MessageOut"></param>
        /// <returns></returns>
        private bool ACTTXFrame(string MessageOut)
        {
            try
            {
                bool RetA = false;

                // Nothing is written unless the session is Connected, so queued commands never go
                // out during the handshake.
                if (lcIsConnect != enConnectionState.Connected)
                {
                    return RetA;

                }

                if (SocketWrite(MessageOut) == true) { RetA = true; } else { RetA = false; }

                return RetA;
            }
            catch (Exception ex)
            {

                Ins2LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Gestione della coda di trasmissione
        /// </summary>
        /// <returns></returns>
        private bool QueueManager()
        {
            bool Ret = false;

            // With no socket the queue is left untouched and true keeps the loop alive.
            if (myTCPClient == null)
            {
                return true;
            }
            try
            {

                if (_BufferQueue.Count > 0)
                {
                    bool isEnd = false;

                    while (isEnd == false)
                    {
                        isEnd = false;

                        if (_BufferQueue.Count > 0)
                        {

                            string MessCommand = "";
                            // Only the head is read under the lock. The write happens outside it,
                            // so Send2Queue is not blocked by a slow send.
                            lock (_BufferQueue)
                            {
                                MessCommand = _BufferQueue[0];
                            }

                            // An empty command ends the session: the false result makes the loop
                            // close the socket, raise ByRemoteHost and clear the queue.
                            if (MessCommand == "")
                            {
                                return false;
                            }

                            Ret = ACTTXFrame(MessCommand);

                            lock (_BufferQueue)
                            {
                                // List.Remove takes the first equal string, which is the head just
                                // sent. It is removed even when the send failed. For example, with
                                // ["A","B"], a failed A is removed, false is returned, and the
                                // loop then replaces the list, so B is dropped too.
                                _BufferQueue.Remove(MessCommand);
                            }

                            if (Ret == false)
                            {

                                return Ret;

                            }

                        }
                        else
                        {
                            isEnd = true;
                        }



                        // Checked after each command, so Close or the reader's exit stops the
                        // drain between commands.
                        if (lcForceEnd == true || lcIsConnect != enConnectionState.Connected)
                        {
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {

                Ins2LogException(ex);
                return false;
            }
        }





        #endregion


        private bool SocketConnect(string hostName, int portNumber)
        {
            // A new client is created for each attempt, replacing any earlier reference.
            myTCPClient = new TcpSocketClient();

            try
            {
                // Waits 200 ms before each connection attempt.
                Task.Delay(200).Wait();

                TraceIt(_className + ".SocketConnect", string.Format("Connecting async to HOST: {0} PORT: {1}...", hostName, RemotePort), cLogger.enLoggingType.Trace);

                // A connection error surfaces as an exception from Wait and lands in the catch
                // below, which upstream becomes RemoteHostNotFound.
                myTCPClient.ConnectAsync(hostName, portNumber).Wait(lccTimeOutmSec4Auth);

                TraceIt(_className + ".SocketConnect", string.Format("Socket opened to HOST: {0} PORT: {1}!", hostName, RemotePort), cLogger.enLoggingType.Trace);

                return true;
            }
            catch (Exception Ex)
            {
                TraceIt(_className + ".SocketConnect", string.Format("ERROR while connecting to HOST: {0} PORT: {1}! Exception: {2}.", hostName, RemotePort, Ex.Message), cLogger.enLoggingType.Error);

                return false;
            }
        }

        private string SocketRead()
        {
            try
            {
                // Reads at most 10000 bytes per call. A result of 0 bytes, meaning the peer
                // closed, decodes to the empty string that TaskRX treats as the end of the
                // session.
                Stream network = (myTCPClient.ReadStream);
                byte[] result = new byte[10000];

                int BytesRead = network.Read(result, 0, result.Length);

                return System.Text.Encoding.UTF8.GetString(result, 0, BytesRead);


            }
            catch (Exception ex)
            {
                Ins2LogException(ex);
                return "";
            }
        }


        private bool SocketWrite(string BufferOut, bool TraceMessage = true)
        {
            try
            {

                // The negotiate steps pass false so that they can report the frame themselves.
                // Otherwise activity is raised before the write, so it is reported even if the
                // write then fails.
                if (TraceMessage == true)
                {
                    OnDriverActivity(enDirectionActivity.OutBound, BufferOut);
                }

                byte[] data;
                data = System.Text.Encoding.UTF8.GetBytes(BufferOut);

                // The write is waited on for at most 5000 ms; the flush is waited on without a
                // limit. Any exception from either returns false.
                myTCPClient.WriteStream.WriteAsync(data, 0, data.Length).Wait(5000);

                myTCPClient.WriteStream.FlushAsync().Wait();


                return true;
            }
            catch (Exception ex)
            {

                Ins2LogException(ex);
                return false;
            }
        }


        private bool SocketClose()
        {
            try
            {

                // With no client, this throws, the catch returns false, and the finally does
                // nothing.
                myTCPClient.DisconnectAsync().Wait();

                return true;
            }
            catch (Exception ex)
            {

                Ins2LogException(ex);
                return false;
            }
            finally
            {
                // The client is disposed and the field nulled even if the disconnect threw, so
                // QueueManager then finds no socket.
                if (myTCPClient != null)
                {
                    try
                    {
                        myTCPClient.Dispose();
                        myTCPClient = null;
                    }
                    catch
                    {
                    }
                }
            }
        }

        protected void TraceIt(string sender, string message, cLogger.enLoggingType logLevel, bool isProtocolLog = true)
        {
            // Forwards to cLogger with the current time, marked as a protocol log unless the
            // caller says otherwise.
            cLogger.TraceIt(sender, message, logLevel, Utils.GetCurrentTime(), null, isProtocolLog);
        }


        private void Ins2LogException(Exception ExIn)
        {

        }


        private void InitNetworkState()
        {
            // Hooks this instance into the process-wide connectivity notification and takes the
            // initial wifi state from the platform service found through DependencyService.
            CrossConnectivity.Current.ConnectivityChanged += Current_ConnectivityChanged;
            _checkConnectivity = DependencyService.Get<CheckConnectivity.cCheckConnectivity>();
            this.lcNetworkState = (bool)_checkConnectivity?.isWifiConnected();
        }

        private void Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            // Refreshes the stored wifi state on every connectivity change.
            this.lcNetworkState = (bool)_checkConnectivity?.isWifiConnected();
        }


        private bool NetworkAvailable()
        {
            return CrossConnectivity.Current.IsConnected;
        }





        /// <summary>
        /// Read by ManageDataRXSocket only on the Negoziate path, so servers that open with an XML
        /// welcome are handled the same whatever this is set to.
        /// </summary>
        private enProtocolType _ProtocolType = enProtocolType.ProtocolV2;
        
        public enum enProtocolType : int
        {
            ProtocolV2 = 0,
            ProtocolV3=1,
            // 007 opens thermostats with the V3 handshake; 014 sends V3 commands as bare OWNMsg frames.
            XOPEN = ProtocolV3,
            SnapTCP = ProtocolV3
        }
        /// <summary>
        /// The value is read on each received chunk, so it must be set before Open for the
        /// handshake to follow it.
        /// </summary>
        public enProtocolType ProtocolType { get { return this._ProtocolType; } set { this._ProtocolType = value; } }




        /// <summary>
        /// Prefix used for the sender name of trace entries.
        /// </summary>
        private string _className = "cDratarelClient";



    }
}
