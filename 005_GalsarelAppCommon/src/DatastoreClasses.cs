/*
 * Data holders for a Wi-Fi network entry, a plant with its gateways and devices, a gateway, and a
 * device. PlantGWsInfo owns the gateway and device lists and takes its MAC and gateway ID from the
 * first gateway. It also keeps a separate DevicesInfo list, which RemoveCurrentGWfromDevice
 * deduplicates by device ID. GWsInfo raises PropertyChanged only for IsUpdateAvailable, so
 * bindings see changes to that flag but not to its other properties. Members marked XmlIgnore stay
 * out of XML serialization, among them DevicesInfo and DEVsInfo's DevId and RefreshData.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using RESTsrv.Client;
using Galsarel.App.Common.Thermostat;

namespace Galsarel.App.Common
{
    /// <summary>
    /// Every field of the network entry is kept as text, signal quality and frequency included.
    /// </summary>
    public class cWiFiData
    {
        public string SSID { get; set; }
        public string Quality { get; set; }
        public string Frequency { get; set; }
        public string AuthenticationMode { get; set; }
        public string Encryption { get; set; }
        public string Type { get; set; }
    }
    public class PlantGWsInfo
    {
        /// <summary>
        /// Starts both lists empty, so Gateways and Devices are non-null unless a caller assigns
        /// null. The constructor taking cGetPlantsGateways chains here to get them.
        /// </summary>
        public PlantGWsInfo()
        {
            _gateways = new List<GWsInfo>();
            _devices = new List<DEVsInfo>();
        }
        private int _id;
        private string _name;
        private string _address;
        private string _city;
        private string _zipCode;
        private string _country;
        private List<GWsInfo> _gateways;
        private List<DEVsInfo> _devices;
        private int _enabled;
        private int _pushNotifyID;
        private int _threshold;
        private int _geolocEnable;
        private double _lat;
        private double _lng;
        private float _lastDistance;

        public int ID
        {
            get => _id;
            set => _id = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string Address
        {
            get => _address;
            set => _address = value;
        }

        public string City
        {
            get => _city;
            set => _city = value;
        }

        public string ZipCode
        {
            get => _zipCode;
            set => _zipCode = value;
        }

        public string Country
        {
            get => _country;
            set => _country = value;
        }

        public List<GWsInfo> Gateways
        {
            get => _gateways;
            set => _gateways = value;
        }

        public List<DEVsInfo> Devices
        {
            get => _devices;
            set => _devices = value;
        }

        public int Enabled
        {
            get => _enabled;
            set => _enabled = value;
        }

        public int PushNotifyId
        {
            get => _pushNotifyID;
            set => _pushNotifyID = value;
        }

        public int Threshold
        {
            get => _threshold;
            set => _threshold = value;
        }

        public int GeolocEnable
        {
            get => _geolocEnable;
            set => _geolocEnable = value;
        }

        public double Lat
        {
            get => _lat;
            set => _lat = value;
        }

        public double Lng
        {
            get => _lng;
            set => _lng = value;
        }

        public float LastDistance
        {
            get => _lastDistance;
            set => _lastDistance = value;
        }

        /// <summary>
        /// Both lists start empty, and gateways and devices are added afterwards. PushNotifyId is
        /// not among the arguments and stays 0.
        /// </summary>
        public PlantGWsInfo(int plantId, string plantName, string plantAddress, string plantCity, string plantZipCode,
            string plantCountry, double plantLat, double plantLng, int enabled, int threshold, int geolocEnable,
            float lastDistance)
        {
            _gateways = new List<GWsInfo>();
            _devices = new List<DEVsInfo>();
            _id = plantId;
            _name = plantName;
            _address = plantAddress;
            _city = plantCity;
            _zipCode = plantZipCode;
            _country = plantZipCode;
            _country = plantCountry;
            _lat = plantLat;
            _lng = plantLng;
            _enabled = enabled;
            _threshold = threshold;
            _geolocEnable = geolocEnable;
            _lastDistance = lastDistance;
        }

        // The plant as the user manager's complete-info retrieval reads it.
        public PlantGWsInfo(cGetPlantsGateways plant, Action<string, string, cLogger.enLoggingType, Exception> traceIt, cLogger.enLoggingType loggingLevel) : this()
        {
            // Only the ID, name and enabled flag are copied from the source. Address, position,
            // threshold and the other fields keep their defaults, and the lists stay empty from
            // the chained constructor.
            _id = plant.PlantId;
            _name = plant.PlantName;
            _enabled = plant.Enabled;
        }

        /// <summary>
        /// Same value as ID.
        /// </summary>
        public int PlantId => ID;

        /// <summary>
        /// MAC address of the first gateway in the list, or null when the plant has no gateways.
        /// </summary>
        public string MAC => Gateways.FirstOrDefault()?.MACAddress;

        /// <summary>
        /// ID of the first gateway, or 0 when the plant has no gateways, so 0 is the value to test
        /// for a plant without any.
        /// </summary>
        public int GWID => Gateways.FirstOrDefault()?.ID ?? 0;

        /// <summary>
        /// The plant's devices whose full information is asked.
        /// </summary>
        [XmlIgnore]
        public List<DEVsInfo> DevicesInfo { get; } = new List<DEVsInfo>();

        /// <summary>
        /// A device seen again (through the plant's other gateway) is kept once, as last seen.
        /// </summary>
        public void RemoveCurrentGWfromDevice(cDevicesGeolcalizedData device)
        {
            // The last entry with the device's ID is the one kept. For example, entries A(dev1),
            // B(dev2), C(dev1) leave B and C after the call.
            DEVsInfo last = DevicesInfo.LastOrDefault(d => d.DevId == device.DevId);
            // The test d != last compares references, so earlier duplicates are removed even if
            // their data matches the kept one. When no entry has the ID, nothing is removed.
            DevicesInfo.RemoveAll(d => d.DevId == device.DevId && d != last);
        }
    }

    /// <summary>
    /// Only IsUpdateAvailable notifies listeners when it is set. The other properties change
    /// silently.
    /// </summary>
    public class GWsInfo : INotifyPropertyChanged
    {
        int _id;
        int _plantID;
        string _macAddress;
        string _ipAddress;
        string _name;
        string _pwdOPEN;
        int _pushNotifyID;
        string _token;
        string utcOffset;
        cThermostatStatus _status;
        decimal _lastAmbTemp;
        decimal _lastAmbHum;
        Constants.enMode _lastMode;
        int _program_number;
        string _fwVer;
        bool _isUpdateAvailable;

        public GWsInfo()
        {

        }
        /// <summary>
        /// Stores the given identifiers, password and token. IP address, UTC offset, status, last
        /// readings and program number stay at their defaults until assigned through their
        /// properties.
        /// </summary>
        public GWsInfo(int gwID, int plantId, string MACAddress, string GWName, string PWOpen,
                    int PushNotifId, string Token)
        {
            _id = gwID;
            _plantID = plantId;
            _macAddress = MACAddress;
            _name = GWName;
            _pwdOPEN = PWOpen;
            _pushNotifyID = PushNotifId;
            _token = Token;
            _fwVer = FwVer;
        }

        public int ID
        {
            get => _id;
            set => _id = value;
        }

        public int PlantID
        {
            get => _plantID;
            set => _plantID = value;
        }

        public string MACAddress
        {
            get => _macAddress;
            set => _macAddress = value;
        }

        public string IPAddress
        {
            get => _ipAddress;
            set => _ipAddress = value;
        }

        public string Name
        {
            get => _name;
            set => _name = value;
        }

        public string PwOPEN
        {
            get => _pwdOPEN;
            set => _pwdOPEN = value;
        }

        public int PushNotifId
        {
            get => _pushNotifyID;
            set => _pushNotifyID = value;
        }

        public string Token
        {
            get => _token;
            set => _token = value;
        }

        public string UTCOffset
        {
            get => utcOffset;
            set => utcOffset = value;
        }
        
        public cThermostatStatus Status { get => _status; set => _status = value; }
        public decimal LastAmbTemp { get => _lastAmbTemp; set => _lastAmbTemp = value; }
        public decimal LastAmbHum { get => _lastAmbHum; set => _lastAmbHum = value; }
        public Constants.enMode LastMode { get => _lastMode; set => _lastMode = value; }
        public int Program_number { get => _program_number; set => _program_number = value; }
        public string FwVer { get => _fwVer; set => _fwVer = value; }
        public bool IsUpdateAvailable
        {
            get => _isUpdateAvailable;
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            set
            {
                _isUpdateAvailable = value;
                // The property name is a literal string, so renaming the property means changing
                // this text too, or listeners stop matching it.
                OnPropertyChanged("IsUpdateAvailable");
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        //INotifyPropertyChanged Method
        public void OnPropertyChanged(string name)
        {
            // The null-conditional call skips raising the event when no handler is attached.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    public class DEVsInfo
    {
        string _deviceName;
        string _deviceDescription;
        string _registrationId;
        string _enable;
        string _inOut;
        string _provider;
        string _userName;
        float _lastDistance;

        public DEVsInfo()
        {

        }

        /// <summary>
        /// The Geolocated argument is stored in InOut.
        /// </summary>
        public DEVsInfo(string DeviceName, string DeviceDescription, string RegistrationId,
            string Enable, string Geolocated, string Provider, string UserName, float LastDistance)
        {
            _deviceName = DeviceName;
            _deviceDescription = DeviceDescription;
            _registrationId = RegistrationId;
            _enable = Enable;
            _inOut = Geolocated;
            _provider = Provider;
            _userName = UserName;
            _lastDistance = LastDistance;
        }

        // A device as the user manager's complete-info retrieval builds it, bound to the REST
        // calls that refresh it.
        public DEVsInfo(string design, string userName, string token, cClientREST.enProvider provider, string name,
            string belongsToGw, string culture, string devId, bool flValid, bool flConnectStat, string devModelId,
            string devModelDescription, double devLatitude, double devLongitude,
            Func<string, Task<cClientREST.enResultCode>> readActivationStatus,
            Func<string, Task<cClientREST.enResultCode>> registerActivation,
            Func<string, Task<cClientREST.enResultCode>> retrieveCRVs,
            Func<string, Task<cClientREST.enResultCode>> writeCRV,
            Func<string, Task<cClientREST.enResultCode>> refreshData,
            Action<string, string, cLogger.enLoggingType, Exception> traceIt, cLogger.enLoggingType loggingLevel)
        {
            // Of this constructor's arguments, only name, user name, provider, device ID and the
            // refresh delegate are kept. The other values and delegates are not stored on the
            // instance.
            _deviceName = name;
            _userName = userName;
            // The provider is kept as the text of the enum member's name.
            _provider = provider.ToString();
            DevId = devId;
            RefreshData = refreshData;
        }

        /// <summary>
        /// Device ID and refresh delegate are left out of serialized output, so a device read back
        /// from XML has neither until they are set again.
        /// </summary>
        [XmlIgnore]
        public string DevId { get; set; }

        [XmlIgnore]
        public Func<string, Task<cClientREST.enResultCode>> RefreshData { get; set; }

        public string DeviceName
        {
            get => _deviceName;
            set => _deviceName = value;
        }

        public string DeviceDescription
        {
            get => _deviceDescription;
            set => _deviceDescription = value;
        }

        public string RegistrationId
        {
            get => _registrationId;
            set => _registrationId = value;
        }

        public string Enable
        {
            get => _enable;
            set => _enable = value;
        }

        public string InOut
        {
            get => _inOut;
            set => _inOut = value;
        }

        public string Provider
        {
            get => _provider;
            set => _provider = value;
        }

        public string UserName
        {
            get => _userName;
            set => _userName = value;
        }

        public float LastDistance
        {
            get => _lastDistance;
            set => _lastDistance = value;
        }
    }
}
