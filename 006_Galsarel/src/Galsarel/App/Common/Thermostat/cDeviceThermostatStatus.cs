/*
 * Bindable models for device status in the UI. cEventData holds one status event (a state code, a
 * display date string and a DateTime) and raises PropertyChanged for each of the three.
 * cDeviceThermostatStatus extends it with a gateway's identity, network address, token, time zone,
 * update and configuration dates, and its mode and connection state. Only the inherited event
 * properties and Name notify bindings. Every other property is a plain setter, so bound views do
 * not refresh when those values change.
 */
using System;
using Xamarin.Forms;

namespace Galsarel.App.Common.Thermostat
{
    /// <summary>
    /// Inherits from Xamarin.Forms BindableObject, so OnPropertyChanged raises PropertyChanged for
    /// data binding.
    /// </summary>
    public class cEventData :BindableObject
    {
        /// <summary>
        /// One enum covers device open and close states, fault and trip states, network conditions
        /// and error codes. Unknown is the first member, so default(enStatusDevice) is Unknown.
        /// </summary>
        public enum enStatusDevice
        { 
            Unknown, OpenAutoLocal, OpenManualLocal, OpenLockedAutoLocal, OpenLockedManualLocal, OpenTrippedManualLocal, OpenNoIsolationAutoLocal, CloseManualLocal, CloseAutoLocal,
            OpenAutoRemote, OpenNoIsolationAutoRemote, CloseAutoRemote, Disconnected, OpenBlocked, OpenFaultRCCP, OpenShortCircuitFault, OpenEarthFault, OpenTripped15byMonthFault,
            OpenTripped7byWeekFault, OpenTripped5byDayFault, OpenTripped3byHourFault,
            NoWifi_Network, WiFiLowSignal, SoftAPEnabled, NoInternetConnection, GatewayPowerOn, ConnectedWiFi, RemoteRearmBlocked,ErrorPortal5xx, Error1000
        }

        public enStatusDevice StatusDevice
        {
            get { return _StatusDevice; }       
            // Raises the notification on every assignment, even when the value has not changed.
            set { 
                    _StatusDevice = value;  
                    OnPropertyChanged("StatusDevice");                             
                }
        } 
        public string StatusDate
        {
            get { return _StatusDate; }       
            set { 
                    // StatusDate and StatusDateDT are independent: setting one never updates the
                    // other.
                    _StatusDate = value;
                    OnPropertyChanged("StatusDate");                          
                }
        } 
        public DateTime StatusDateDT
        {
            get { return _StatusDateDT; }       
            set { 
                    _StatusDateDT = value;
                    OnPropertyChanged("StatusDateDT");                          
                }
        } 
        /// <summary>
        /// A new event starts as NoWifi_Network, not Unknown. StatusDateDT takes the local time at
        /// construction.
        /// </summary>
        private enStatusDevice _StatusDevice = enStatusDevice.NoWifi_Network;
        private string _StatusDate = "";
        private DateTime _StatusDateDT = DateTime.Now;
        public cEventData(){}

    }
    /// <summary>
    /// Inherits the event fields, so each device object also carries its latest status for binding.
    /// </summary>
    public class cDeviceThermostatStatus : cEventData
    {
        public enum enModeUpdate
        {
            /// <summary>
            /// Unknown is the first member, so _ModeUpdate holds Unknown until a value is assigned.
            /// </summary>
            Unknown, Remote, RemoteLocal, Local, Disconnected,
            // 003's names
            UpdatingRemote, UpdatedRemote
        }
        public enum enStatusConnectionDevice
        {
            Connectiong, Connect, Disconnect
        }

     
        /// <summary>
        /// A new Guid is generated for each instance, so two objects for the same gateway have
        /// different markers unless the caller copies one over.
        /// </summary>
        public Guid ID_Marker
        {
            get { return _ID_Marker; }       
            set { _ID_Marker = value; }
        }   
        public int PlantID
        { 
            get { return _PlantID; }       
            set { _PlantID = value; }
        } 
        public int GatewayId
        {
            get { return _GatewayId; }       
            set { _GatewayId = value; }
        } 
        public string Name
        {
            get { return _Name; }       
            // Name is the only property declared in this class that notifies bindings.
            set { 
                _Name = value;
                OnPropertyChanged("Name");
            }
        } 
        public string MAC
        {
            get { return _MAC; }       
            set { _MAC = value; }
        }
        public string IP
        {
            get { return _IP; }       
            set { _IP = value; }
        } 
        public int ServerPort
        {
            get { return _ServerPort; }       
            set { _ServerPort = value; }
        } 
        public string SEC_TOCKEN
        {
            get { return _SEC_TOCKEN; }       
            set { _SEC_TOCKEN = value; }
        }
        public string TimeZone
        {
            get { return _TimeZone; }       
            set { _TimeZone = value; }
        }
        public DateTime LastDataUpdateLocal
        { 
            get { return _LastDataUpdateLocal; }       
            set { _LastDataUpdateLocal = value; }
        }
        public DateTime LastDataUpdateRemote
        { 
            get { return _LastDataUpdateRemote; }       
            set { _LastDataUpdateRemote = value; }
        }
        public DateTime DateConfig
        { 
            get { return _DateConfig; }       
            set { _DateConfig = value; }
        }
        public int PushNotifId { get; set; } = 0;
        public bool MustRequireConfig
        {
            get { return _MustRequireConfig; }       
            set { _MustRequireConfig = value; }
        } 
        public int GeneralId
        {
            get { return _GeneralId; }       
            set { _GeneralId = value; }
        }     

        public enModeUpdate ModeUpdate
        {
            get { return _ModeUpdate; }       
            set { _ModeUpdate = value; }
        } 
        public enStatusConnectionDevice StatusConnection
        {
            get { return _StatusConnection; }       
            set { _StatusConnection = value; }
        }

        private Guid _ID_Marker = Guid.NewGuid();
        private int _PlantID;
        private int _GatewayId;
        private string _Name = "Stop&Go";
        private string _MAC = "";
        private string _IP = "";
        /// <summary>
        /// These defaults apply until a caller assigns real values: port 40000 and empty MAC, IP
        /// and token strings. Name and TimeZone also start with fixed strings.
        /// </summary>
        private int _ServerPort = 40000;
        private string _SEC_TOCKEN = "";
        private string _TimeZone = "Europe/Paris";
        private DateTime _LastDataUpdateLocal;
        private DateTime _LastDataUpdateRemote;
        private DateTime _DateConfig;
        private bool _MustRequireConfig;
        private int _GeneralId ;
        private enModeUpdate _ModeUpdate;
        /// <summary>
        /// StatusConnection starts at Disconnect, while ModeUpdate keeps the enum default.
        /// </summary>
        private enStatusConnectionDevice _StatusConnection = enStatusConnectionDevice.Disconnect;
       
    }
}
