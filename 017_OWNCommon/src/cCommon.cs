/*
 * Holds the message vocabulary shared across the assembly, as compile-time data only: numeric
 * codes in enXopenMessageType, consecutive codes in enXopenMessageType_V3, a hop-count range,
 * broadcast-notification modes, and string constants. Those constants give each message its tag
 * text plus, in a matching Descri constant, a readable label. Nothing here runs logic, so an enum
 * member, its tag and its label must be kept in step by hand when a message is added or renamed.
 * Each string is a const, so its value is copied into every assembly that uses it, and changing
 * one means rebuilding those callers.
 */
#region
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;

#endregion

namespace OWN.Common
{
	/// <summary>
	///     Enum e costanti comuni a tutto l'assembly
	/// </summary>
	/// 
	public static class cCommon
	{
		//------------------------
		// uri query string
		//------------------------

		public const string ns1 = "http://www.calravia.it/xopen/v1";
		///<summary>
		///
		///XMLSchema-instance del tag Xopen 
		/// 
		///</summary>
		public const string xsi = "http://www.w3.org/2001/XMLSchema-instance";
		///<summary>
		///
		///Descrive il messaggio con tag WMsg
		/// 
		///</summary>
		public const string constWMsgDescri = "Welcome Message";
		///<summary>
		///
		///Descrive il messaggio con tag RWMsg
		/// 
		///</summary>
		public const string constRWMsgDescri = "Reply Welcome Message";
		///<summary>
		///
		///Descrive il messaggio con tag CWMsg
		/// 
		///</summary>
		public const string constCWMsgDescri = "Confirmation Welcome Message";

		///**************************************************************************
		/// Enum con tutti gli element del tag Xopen definito in questa classe
		/// quindi funzioni dell'API
		///*************************************************************************

		public enum enXopenMessageType
		{
			/// <summary>
			/// Zero is the enum's default, so a field never assigned reads as xUnknown; UNKNOWN is
			/// a second name for the same number, and Enum.ToString on 0 may return either name, so
			/// compare values rather than names.
			/// </summary>
			xUnknown = 0,
			UNKNOWN = xUnknown,

			// Architectural messages
			xWelComeMessage = 1,
			/// <summary>
			/// Values are set explicitly and grouped by area in hundreds, with gaps, so a new
			/// member must take an unused number; reusing one turns it into an alias that switch
			/// statements and Enum.GetName can no longer tell apart.
			/// </summary>
			xReplyWelComeMessage = 2,
			xNack = 3,
			xACK = 4,
			xPing = 5,
			xOpenCommand = 6,

			/// <summary>
			/// Server-side client list codes 7 to 10 and the client-side set 11 to 14 have separate
			/// tags (ServerGetCliList versus ClientGetList) but share the same labels.
			/// </summary>
			xServerGetCliList = 7,
			xServerRetCliList = 8,
			xServerEvtNewCli = 9,
			xServerEvtDelCli = 10,

			xClientGetList = 11,
			xClientRetList = 12,
			xClientEvtNew = 13,
			xClientEvtDel = 14,

			/// <summary>
			/// Confirmation of the welcome exchange takes 15 rather than a number next to 1 and 2,
			/// so the three welcome-step codes are 1, 2 and 15; they pair with constWMsg,
			/// constRWMsg and constCWMsg below.
			/// </summary>
			xConfirmWelcomeMessage = 15,

			// Names the local client gives the handshake messages
			WelcomeMessage = xWelComeMessage,
			/// <summary>
			/// These names repeat existing numbers (WelcomeMessage is 1, ServerChallengeMessage is
			/// 15); because each shares a value with its original member, the two cannot both
			/// appear as case labels in one switch.
			/// </summary>
			NotifyNackMessage = xNack,
			NotifyAckMessage = xACK,
			ServerChallengeMessage = xConfirmWelcomeMessage,


			/// <summary>
			/// The single generic open command sits apart at 60, between the architectural block
			/// ending at 15 and the process block starting at 101.
			/// </summary>
			xOpenCommandGeneric = 60,

			// Process funtions
			xProcWD = 101,
			/// <summary>
			/// Process commands occupy 101 to 109 and pair with the constProc tags and labels.
			/// </summary>
			xProcInit = 102,
			xProcSetLanguage = 103,
			xProcClose = 104,
			xProcSave = 105,
			xProcPrint = 106,
			xProcMaximize = 107,
			xProcMinimize = 108,
			xProcToFront = 109,

			// Alarm functions
			xAlarmEvtDeleted = 201,
			xAlarmEvtClosed = 202,
			xAlarmEvtForcedReset = 203,
			xAlarmEvtTakenOver = 204,
			xAlarmRetList = 205,
			xAlarmGetList = 206,
			xAlarmRetListVer = 207,
			xAlarmGetListVer = 208,
			xAlarmEvtListVer = 209,
			xChgNotification = 210,
			xAlarmGetListRunTime = 211,
			xAlarmEvt = 212,
			xAlarmEvtEmergencyCall = 213,
			xAlarmEvtEmergencyCallResult = 214,

			/// <summary>
			/// These two codes pair with constRW5C101 and constCW5D101, whose tag text is the
			/// member name without the leading x.
			/// </summary>
			xRW5C101 = 216,
			xCW5D101 = 217,

			/// <summary>
			/// Delete request and reply take 220 and 221, apart from the other alarm list codes at
			/// 205 to 208.
			/// </summary>
			xAlarmGetDelete = 220,
			xAlarmRetDelete = 221,

			//DataBase functions
			xDBRetData = 301,
			/// <summary>
			/// Database codes 301 to 303 pair with the DBRetData, DBSetData and DBGetData tags.
			/// </summary>
			xDBSetData = 302,
			xDBGetData = 303,

			//File functions
			xDF = 401,
			/// <summary>
			/// File codes use two-letter tags: DF, PF and GF.
			/// </summary>
			xPF = 402,
			xGF = 403,

			//Other features
			xServerEvtEnableLog = 501,
			xServerEvtDisableLog = 502,

			/// <summary>
			/// UPnP device list and change notifications use 600 to 605; their tags are the
			/// constUPNP strings.
			/// </summary>
			xUPNPGetList = 600,
			xUPNPRetList = 601,
			xUPNPEvtNewDev = 602,
			xUPNPEvtDelDev = 603,
			xUPNPEvtUpdVar = 604,
			xUPNPEvtUpdDev = 605,

			/// <summary>
			/// Service registration codes use 700 to 704, single-service and multi-service variants
			/// interleaved.
			/// </summary>
			xRegistrationService = 700,
			xUnRegistrationService = 701,
			xServiceEvtStatus = 702,
			xRegistrationServices = 703,
			xUnRegistrationServices = 704,

			/// <summary>
			/// Alarm state events use 801 to 813.
			/// </summary>
			xAlarmEvtEngage = 801,
			xAlarmEvtDisengage = 802,
			xAlarmEvtTechnical = 803,
			xAlarmEvtResetTechnical = 804,
			xAlarmEvtIntrusionAlarm = 805,
			xAlarmEvtTampering = 806,
			xAlarmEvtAntiPanicAlarm = 807,
			xAlarmEvtEndTechnical = 808,
			xAlarmEvtPowerLineState = 809,
			xAlarmEvtBatteryState = 810,
			xAlarmEvtDoorOpen = 811,
			xAlarmEvtShortCircuit = 812,
			xAlarmEvtStressPassword = 813,

			/// <summary>
			/// Like the other groups, this trio is numbered in Get, Ret, Evt order.
			/// </summary>
			xAlarmGetPollingStatus = 901,
			xAlarmRetPollingStatus = 902,
			xAlarmEvtPollingStatus = 903,

			/// <summary>
			/// Message codes 950 and 951 sit inside the 900 block after the polling status codes.
			/// </summary>
			xMessageNew = 950,
			xMessageEvt = 951,

			xConfigurationRefresh = 1000,
			xEnableLog = 1100,
			xDisableLog = 1101,
			xAppGetVersion = 1200,// restituisce la versione di file della app
			xAppRetVersion = 1201,// restituisce la versione di file della app
			xAppGetAsyncVersion = 1202,// restituisce la versione di file della app all'evento delle modifiche di SVNGetFileLength
			xAppEvtVersion = 1203,// restituisce la versione di file della app all'evento delle modifiche di SVNGetFileLength
			xGetCheckForUpdates = 1300,// lato client non legge il fascile di configurazione
			xRetCheckForUpdates = 1301, // lato client ritorna $true, $false
			xHSESetRegistration = 1302,	 // Permette alla app la registrazione alla periferica HSE che genera gli eventi
			xHSEEvtRegistration = 1303,// restituisce se la app è autorizzata a ricevere gli eventi, $false
			xEvtCommuncationFrameworkStatus = 1304,// Notifica lo stato della comunicazione HSE, sempre true.
			xAskCommuncationFrameworkStatus = 1305,//Richiede lo stato della comunicazione HSE restituisce xEvtxDBCommuncationFrameworkStatus
			/// <summary>
			/// 1400 is the highest code; xPing at 5 and xPingRequest at 1400 are distinct members
			/// with the tags PING and PingRequest.
			/// </summary>
			xPingRequest = 1400
		}

		/**************************************************************************
		/// Enum con tutti gli element del tag Xopen definito in questa classe
		/// quindi funzioni dell'API
		///*************************************************************************/

		public enum enXopenMessageType_V3
		{
			/// <summary>
			/// Members after Unknown take implicit consecutive values: AckMsg 1, NackMsg 2,
			/// OWNSetProtocol 3, RandomStringHMAC 4, ClientHandshakeHMAC 5, ServerHandshakeHMAC 6,
			/// ServerMAC 7, DisconnectMsg 8, Evnt 9. Inserting a member anywhere before Evnt shifts
			/// every later number and changes any value already stored or exchanged as an integer.
			/// </summary>
			Unknown = 0,

			// Architectural messages
			AckMsg,
			NackMsg,
			OWNSetProtocol,
			RandomStringHMAC,
			ClientHandshakeHMAC,
			ServerHandshakeHMAC,
			ServerMAC,
			DisconnectMsg,
			Evnt,

			/// <summary>
			/// Aliases are assigned explicitly so they do not advance the counter, but an implicit
			/// member added after this block would continue from the last alias: after
			/// ServerChallengeMsg (6) it would become 7 and collide with ServerMAC.
			/// </summary>
			UNKNOWN = Unknown,
			ACK = AckMsg,
			NACK = NackMsg,
			HandshakeMsg = RandomStringHMAC,
			ServerChallengeMsg = ServerHandshakeHMAC,
		}

		public enum enHop
		{
			/// <summary>
			/// Unknown is 255, outside the range 0 to 254 bounded by MinHop and MaxHop, so a real
			/// hop count must stay at or below MaxHop to remain distinct from it.
			/// </summary>
			Unknown = 0xff,
			MinHop = 0x00,
			MaxHop = 0xfe,
		}

		public enum enConnBroadNotify
		{
			/// <summary>
			/// Implicit values 0, 1 and 2, so NoBroadcastNotify is the default for an unassigned
			/// field.
			/// </summary>
			NoBroadcastNotify,
			GeneralBroadcastNotify,
			LocalBroadcastNotify
		}

		///<summary>
		///
		///Costante Ack
		///
		///</summary>
		public const string constACK = "ACK";

		///<summary>
		///
		///Costante Nack
		///
		///</summary>			
		public const string constNack = "NACK";

		///<summary>
		///
		///Costante Ping
		///
		///</summary>			
		public const string constPING = "PING";

		///<summary>
		///
		///Costante RedirectingCommand
		///</summary>			
		public const string constRC = "RC";				

		///<summary>
		///
		///Costante OpneCommand
		///</summary>			
		public const string constEncOPEN = "EncOPEN";
		/// <summary>
		/// From here each tag constant is followed by its Descri label; the tags are all distinct,
		/// but labels are not (constServerGetCliListDescri and constClientGetListDescri are both
		/// Get Client List, as are the two Enable and Disable Client Log pairs), so a label cannot
		/// be mapped back to a single message.
		/// </summary>
		public const string constEncOPENDescri = "Open command";
		public const string constXopenGeneric = "GenericMessage";
		public const string constXopenGenericDescri = "XOpen Generic Message";
		public const string constProcWD = "ProcWD";
		public const string constProcWDDescri = "WDset";
		public const string constProcInit = "ProcInit";
		public const string constProcInitDesri = "Init";
		public const string constProcSetLanguage = "ProcSetLanguage";
		public const string constProcSetLanguageDescri = "Set language";
		public const string constProcClose = "ProcClose";
		public const string constProcCloseDescri = "Close";
		public const string constProcSave = "ProcSave";
		public const string constProcSaveDescri = "Save File";
		public const string constProcPrint = "ProcPrint";
		public const string constProcPrintDescri = "Print File";
		public const string constProcMaximize = "ProcMaximize";
		public const string constProcMaximizeDescri = "Maximize";
		public const string constProcMinimize = "ProcMinimize";
		public const string constProcMinimizeDescri = "Minimize";
		public const string constProcToFront = "ProcToFront";
		public const string constProcToFrontDescri = "Bring To Front";
		/// <summary>
		/// Alarm tags here keep the member name minus the leading x, while their labels use
		/// underscores, as in Alarm_deleted.
		/// </summary>
		public const string constAlarmEvtDeleted = "AlarmEvtDeleted";
		public const string constAlarmEvtDeletedDescri = "Alarm_deleted";
		public const string constAlarmEvtClosed = "AlarmEvtClosed";
		public const string constAlarmEvtClosedDescri = "Alarm_closed";
		public const string constAlarmEvtForcedReset = "AlarmEvtForcedReset";
		public const string constAlarmEvtForcedResetDescri = "Alarm_forcedreset";
		public const string constAlarmEvtTakenOver = "AlarmEvtTakenOver";
		public const string constAlarmEvtTakenOverDescri = "Alarm_takenover";
		public const string constAlarmRetList = "AlarmRetList";
		public const string constAlarmRetListDescri = "Ret_Alarms";
		public const string constAlarmGetList = "AlarmGetList";
		public const string constAlarmGetListDescri = "Get_Alarms";
		public const string constAlarmRetListVer = "AlarmRetListVer";
		public const string constAlarmRetListVerDescri = "Ret_Alarms_List_Version";
		public const string constAlarmGetListVer = "AlarmGetListVer";
		public const string constAlarmGetListVerDescri = "Get_Alarms_List_Version";
		public const string constAlarmEvtListVer = "AlarmEvtListVer";
		public const string constAlarmEvtListVerDescri = "Evt_Alarms_List_Version";
		public const string constChgNotification = "ChgNotification";
		public const string constChgNotificationDescri = "Change Notification";
		public const string constAlarmGetListRunTime = "AlarmGetListRunTime";
		public const string constAlarmGetListRunTimeDescri = "Get_RunTime_Alarms";
		public const string constAlarmEvt = "AlarmEvt";
		public const string constAlarmEvtDescri = "Alarm_event";
		public const string constAlarmEvtEmergencyCall = "AlarmEvtEmergencyCall";
		public const string constAlarmEvtEmergencyCallDescri = "Evt_Emergency_call";
		public const string constAlarmEvtEmergencyCallResult = "AlarmEvtEmergencyCallResult";
		public const string constAlarmEvtEmergencyCallResultDescri = "Evt_Emergency_call_result";
		public const string constAlarmGetDelete = "AlarmGetDelete";
		public const string constAlarmGetDeleteDescri = "Get_Alarm_To_Delete";
		public const string constAlarmRetDelete = "AlarmRetDelete";
		public const string constAlarmRetDeleteDescri = "Ret_Alarm_To_Delete";
		public const string constDBRetData = "DBRetData";
		public const string constDBRetDataDescri = "RET DATA";
		public const string constDBSetData = "DBSetData";
		public const string constDBSetDataDescri = "SET DATA";
		public const string constDBGetData = "DBGetData";
		public const string constDBGetDataDescri = "GET DATA";
		public const string constDF = "DF";
		public const string constDFDescri = "Delete File";
		public const string constPF = "PF";
		public const string constPFDescri = "Put File"; 
		public const string constGF = "GF";
		public const string constGFDescri = "Get File";
		public const string constRW5C101 = "RW5C101";
		public const string constRW5C101Descri = "Request Tamper Log";
		public const string constCW5D101 = "CW5D101";
		public const string constCW5D101Descri = "Command Tamper Log";
		public const string constServerGetCliList = "ServerGetCliList";
		public const string constServerGetCliListDescri = "Get Client List";
		public const string constServerRetCliList = "ServerRetCliList";
		public const string constServerRetCliListDescri = "Return Client List";
		public const string constServerEvtNewCli = "ServerEvtNewCli";
		public const string constServerEvtNewCliDescri = "New Client connected";
		public const string constServerEvtDelCli = "ServerEvtDelCli";
		public const string constServerEvtDelCliDescri = "Remove Client connected";
		public const string constServerEvtEnableLog = "ServerEvtEnableLog";
		public const string constServerEvtEnableLogDescri = "Enable Client Log";
		public const string constServerEvtDisableLog = "ServerEvtDisableLog";
		public const string constServerEvtDisableLogDescri = "Disable Client Log";
		public const string constClientGetList = "ClientGetList";
		public const string constClientGetListDescri = "Get Client List";
		public const string constClientRetList = "ClientRetList";
		public const string constClientRetListDescri = "Return Client List";
		public const string constClientEvtNew = "ClientEvtNew";
		public const string constClientEvtNewDescri = "New Client connected";
		public const string constClientEvtDel = "ClientEvtDel";
		public const string constClientEvtDelDescri = "Remove Client connected";
		/// <summary>
		/// The UPnP tags list DelDev before NewDev, the reverse of the enum order; the order of
		/// declarations has no effect, since each constant is referenced by name.
		/// </summary>
		public const string constUPNPGetList = "UPNPGetList";
		public const string constUPNPGetListDescri = "Get_UPNP_List";
		public const string constUPNPRetList = "UPNPRetList";
		public const string constUPNPRetListDescri = "Ret_UPNP_List";
		public const string constUPNPEvtDelDev = "UPNPEvtDelDev";
		public const string constUPNPEvtDelDevDescri = "Evt_UPNP_DelDev";
		public const string constUPNPEvtNewDev = "UPNPEvtNewDev";
		public const string constUPNPEvtNewDevDescri = "Evt_UPNP_NewDev";
		public const string constUPNPEvtUpdVar = "UPNPEvtUpdVar";
		public const string constUPNPEvtUpdVarDescri = "Evt_UPNP_UpdVar";
		public const string constUPNPEvtUpdDev = "UPNPEvtUpdDev";
		public const string constUPNPEvtUpdDevDescri = "Evt_UPNP_UpdDev";
		/// <summary>
		/// These tags do not echo the enum names: xRegistrationService uses the text ServiceEnable
		/// and xUnRegistrationService uses ServiceDisable, so take tag text from these constants
		/// rather than deriving it from member names.
		/// </summary>
		public const string constRegistrationService = "ServiceEnable";
		public const string constRegistrationServiceDescri = "Registration to a service";
		public const string constUnRegistrationService = "ServiceDisable";
		public const string constUnRegistrationServiceDescri = "Unregistration to a service";
		public const string constRegistrationServices = "ServicesEnable";
		public const string constRegistrationServicesDescri = "Registration to services";
		public const string constUnRegistrationServices = "ServicesDisable";
		public const string constUnRegistrationServicesDescri = "Unregistration to services";
		public const string constServiceEvtStatus = "ServiceEvtStatus";
		public const string constServiceEvtStatusDescri = "Event Service Status";
		public const string constAlarmEvtEngage = "AlarmEvtEngage";
		public const string constAlarmEvtEngageDescri = "Alarm Event Engage";
		public const string constAlarmEvtDisengage = "AlarmEvtDisengage";
		public const string constAlarmEvtDisengageDescri = "Alarm Event Disengage";
		public const string constAlarmEvtTechnical = "AlarmEvtTechnical";
		public const string constAlarmEvtTechnicalDescri = "Alarm Event Technical Alarm";
		public const string constAlarmEvtResetTechnical = "AlarmEvtResetTechnical";
		public const string constAlarmEvtResetTechnicalDescri = "Alarm Event Reset Technical Alarm";
		/// <summary>
		/// Two alarm tags drop the trailing word Alarm: constAlarmEvtIntrusionAlarm is
		/// AlarmEvtIntrusion and constAlarmEvtAntiPanicAlarm is AlarmEvtAntiPanic.
		/// </summary>
		public const string constAlarmEvtIntrusionAlarm = "AlarmEvtIntrusion";
		public const string constAlarmEvtIntrusionAlarmDescri = "Alarm Event Intrusion";
		public const string constAlarmEvtTampering = "AlarmEvtTampering";
		public const string constAlarmEvtTamperingDescri = "Alarm Tamper Intrusion";
		public const string constAlarmEvtAntiPanicAlarm = "AlarmEvtAntiPanic";
		public const string constAlarmEvtAntiPanicAlarmDescri = "Alarm Antipanic";
		public const string constAlarmEvtEndTechnical = "AlarmEvtEndTechnical";
		public const string constAlarmEvtEndTechnicalAlarmDescri = "Alarm Event End Technical Alarm";
		public const string constAlarmEvtPowerLineState = "AlarmEvtPowerLineState";
		public const string constAlarmEvtPowerLineStateDescri = "Alarm Event Power Line State";
		public const string constAlarmEvtBatteryState = "AlarmEvtBatteryState";
		public const string constAlarmEvtBatteryStateDescri = "Alarm Event Battery State";
		public const string constAlarmEvtDoorOpen = "AlarmEvtDoorOpen";
		public const string constAlarmEvtDoorOpenDescri = "Alarm Event Door Open";
		public const string constAlarmEvtShortCircuit = "AlarmEvtShortCircuit";
		public const string constAlarmEvtShortCircuitDescri = "Alarm Event Short Circuit";
		public const string constAlarmEvtStressPassword = "AlarmEvtStressPassword";
		public const string constAlarmEvtStressPasswordDescri = "Alarm Event Stress Password";
		public const string constAlarmGetPollingStatus = "AlarmGetPollingStatus";
		public const string constAlarmGetPollingStatusDescri = "Alarm Get Polling Status";
		public const string constAlarmRetPollingStatus = "AlarmRetPollingStatus";
		public const string constAlarmRetPollingStatusDescri = "Alarm Ret Polling Status";
		public const string constAlarmEvtPollingStatus = "AlarmEvtPollingStatus";
		public const string constAlarmEvtPollingStatusDescri = "Alarm Evt Polling Status";
		public const string constMessageNew = "MessageNew";
		public const string constMessageNewDescri = "New Message";
		public const string constMessageEvt = "MessageEvt";
		public const string constMessageEvtDescri = "Event Message";
		/// <summary>
		/// Code 1000 is tagged ProjectEvtIsChanged here, again not its member name.
		/// </summary>
		public const string constConfigurationRefresh = "ProjectEvtIsChanged";
		public const string constConfigurationRefreshDescri = "Project file changed";
		public const string constEnableLog = "EnableLog";
		public const string constEnableLogDescri = "Enable Client Log";
		public const string constDisableLog = "DisableLog";
		public const string constDisableLogDescri = "Disable Client Log";
		/// <summary>
		/// For the version messages the label is the same text as the tag.
		/// </summary>
		public const string constAppGetVersion = "AppGetVersion";
		public const string constAppGetVersionDescri = "AppGetVersion";
		public const string constAppRetVersion = "AppRetVersion";
		public const string constAppRetVersionDescri = "AppRetVersion";
		public const string constAppGetAsyncVersion = "AppGetAsyncVersion";
		public const string constAppGetAsyncVersionDescri = "AppGetAsyncVersion";
		public const string constAppEvtVersion = "AppEvtVersion";
		public const string constAppEvtVersionDescri = "AppEvtVersion";
		public const string constGetCheckForUpdates = "GetCheckForUpdates";
		public const string constGetCheckForUpdatesDescri = "Get CheckForUpdates";
		public const string constRetCheckForUpdates = "RetCheckForUpdates";
		public const string constRetCheckForUpdatesDescri = "Ret CheckForUpdates";
		public const string constHSESetRegistration = "HSESetRegistration";
		public const string constHSESetRegistrationDescri = "HSE Set Registration";
		public const string constHSEEvtRegistration = "HSEEvtRegistration";
		public const string constHSEEvtRegistrationDescri = "HSE Evt Registration";
		public const string constEvtCommuncationFrameworkStatus = "EvtCommuncationFrameworkStatus";
		public const string constEvtCommuncationFrameworkStatusDescri = "Event CommuncationFramework Status";
		public const string constAskCommuncationFrameworkStatus = "AskCommuncationFrameworkStatus";
		public const string constAskCommuncationFrameworkStatusDescri = "Ask CommuncationFramework Status";
		public const string constPingRequest = "PingRequest";
		public const string constPingRequestDescri = "Ping request";
		/// <summary>
		/// Tags for the three welcome-step messages; their labels are constWMsgDescri,
		/// constRWMsgDescri and constCWMsgDescri at the top of the class rather than beside them.
		/// </summary>
		public const string constWMsg = "WMsg";
		public const string constRWMsg = "RWMsg";
		public const string constCWMsg = "CWMsg";
		/// <summary>
		/// These four names have no Descri partner and no message code of their own in the enums.
		/// </summary>
		public const string constPwdOp = "PwdOp";
		public const string constPwdRes = "PwdRes";
		public const string constDigest = "Digest";
		public const string constRandom = "Random";

		/// <summary>
		/// Tag text for the V3 messages matches each enXopenMessageType_V3 member name except
		/// ServerMAC, whose text is device_mac_address; DisconnectMsg and Evnt have no tag here.
		/// </summary>
		public const string constX_V3_AckMsg = "AckMsg";
		public const string constX_V3_NackMsg = "NackMsg";
		public const string constX_V3_OWNSetProtocol = "OWNSetProtocol";
		public const string constX_V3_RandomStringHMAC = "RandomStringHMAC";
		public const string constX_V3_ClientHandshakeHMAC = "ClientHandshakeHMAC";
		public const string constX_V3_ServerHandshakeHMAC = "ServerHandshakeHMAC";
		public const string constX_V3_ServerMAC = "device_mac_address";
	}
}
