using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Galsarel.App.Common;
using Galsarel.App.LibPages.XmlStoreData;
using Newtonsoft.Json;
using RESTsrv.Client;

namespace Galsarel.App.Commissioning
{
    /// <summary>
    /// The pages of the frame-driven flow (cCommissioning.WizardSteps), as the page types GetPage builds.
    /// </summary>
    public enum enPageList
    {
        frmStartCommissioning = enPagesType.StartCommissioning,
        frmStartCommissioningSetup = enPagesType.StartCommissioning,
        frmCommissioningConnId = enPagesType.CommissioningManualRequestData,
        frmCommissionigGetWifiList = enPagesType.CommissioningManualWiFiList,
        frmCommissioningList = enPagesType.CommissioningConfiguring,
        frmCommissioningEnd = enPagesType.CommissioningFinish
    }

    public enum Get_WiFi_Status
    {
        NotJoined,
        Joined
    }

    public enum IPMode
    {
        Dynamic,
        Static
    }

    public enum Accuracy
    {
        High
    }

    public static class cPageProperty
    {
        /// <summary>
        /// The key under which a page's result travels in its parameters.
        /// </summary>
        public const string PageFunctionKey = nameof(PageFunctionKey);
    }

    /// <summary>
    /// The parameters the commissioning shares between its steps: the networks the thermostat sees.
    /// </summary>
    public class cApplicationParameters
    {
        public static cApplicationParameters Instance { get; } = new cApplicationParameters();

        public ObservableCollection<cWiFiData> WifiList { get; set; }
    }

    /// <summary>
    /// The access points the thermostat reports, as the device manager lists them (WifiRetList).
    /// </summary>
    public class cScanWifi_FefeniCommunication_Localization
    {
        public ObservableCollection<cWiFiData> GetList(object accessPoints)
        {
            return accessPoints as ObservableCollection<cWiFiData> ?? new ObservableCollection<cWiFiData>();
        }
    }

    /// <summary>
    /// A plant's settings as the cloud takes them (cPushPlant), kept as JSON.
    /// </summary>
    public class PlantSetting : cPushPlant
    {
        public T DeserializeJSONFromString<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    /// <summary>
    /// The phone's time zone: its offsets from UTC in minutes.
    /// </summary>
    public class TimeZoneManager
    {
        public string UTC_Offset => ((int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes).ToString(CultureInfo.InvariantCulture);

        public string UTC_Offset_DaylightSaving => ((int)(TimeZoneInfo.Local.GetUtcOffset(DateTime.Now) - TimeZoneInfo.Local.BaseUtcOffset).TotalMinutes).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// The device the app runs on.
    /// </summary>
    public class cMacroDevice
    {
        private static readonly cMacroDevice _instance = new cMacroDevice();

        public static cMacroDevice getInstance()
        {
            return _instance;
        }

        /// <summary>
        /// The app's documents folder, ending with a separator.
        /// </summary>
        public string GetDocumentPath()
        {
            return Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar;
        }
    }

    /// <summary>
    /// The kinds of test address a discovery can be given (cDeviceManager.SetBfTest).
    /// </summary>
    public class cTUri
    {
        public enum enTestUriType
        {
            limit_AC_BF,
            limit_IPv4,
            limit_IPv4_OnlyOne
        }
    }

    public class cTestUri
    {
        public static cTestUri Instance { get; } = new cTestUri();

        private cTUri.enTestUriType _uriType;

        public cTUri.enTestUriType GetUriType()
        {
            return _uriType;
        }
    }

    public static class cUtilities
    {
        /// <summary>
        /// True for an IPv4 address, the only kind the thermostat takes.
        /// </summary>
        public static bool checkAcAdapterIpCompliancy(string ip)
        {
            return IPAddress.TryParse(ip, out IPAddress address) && address.AddressFamily == AddressFamily.InterNetwork;
        }
    }

    /// <summary>
    /// The configuration the app keeps for the current thermostat.
    /// </summary>
    public class cThermostatServicesProvider
    {
        public cThermostatConfiguration GetThermostatConfiguration()
        {
            return new cThermostatConfiguration(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);
        }
    }

    public class cThermostatConfiguration : ThermostatConfigurationProvider
    {
        public cThermostatConfiguration(string user, int plantId, int gatewayId) : base(user, plantId, gatewayId)
        {
        }

        /// <summary>
        /// Joined once the configuration names the network the thermostat is on.
        /// </summary>
        public Get_WiFi_Status WiFi_Mode => string.IsNullOrEmpty(Ssid) ? Get_WiFi_Status.NotJoined : Get_WiFi_Status.Joined;

        /// <summary>
        /// The configuration names no fixed address: the thermostat takes one from the network.
        /// </summary>
        public IPMode IPMode => IPMode.Dynamic;
    }
}
