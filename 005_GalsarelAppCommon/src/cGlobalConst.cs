/*
 * Holds the string names and connection values that other code refers to by member instead of by
 * literal: settings and parameter keys, device and gateway field names, commissioning keys,
 * protocol tokens, and a dev/prod pair of log server host and port. The members up to the
 * GalsarelSettings region are const, so C# copies their values into every caller at compile time,
 * and a changed value needs those callers rebuilt. The members below it are plain static fields,
 * set once per process and assignable by any code. No member reads another, so there is no call
 * order to keep.
 */
using System;

namespace Galsarel.App.Common
{
    public static class cGlobalConst
    {
        #region public constants 
            
            // for settings
        #region parameter strings
            public const string lccNewPassword = "NewPassword";
            /// <summary>
            /// The trailing dev and prod markers are all that separate this host from
            /// lccSysLogServerProd; nothing here chooses between the two, so the caller decides
            /// which pair applies.
            /// </summary>
            public const string lccSysLogServer = "203.0.113.10";//dev
            public const string lccSysLogServerProd = "log.syslog-prod.example";//prod
            /// <summary>
            /// Dev and prod ports hold the same value, so switching from one pair to the other
            /// changes only the host.
            /// </summary>
            public const int lccSysLogServerPort = 12401;//dev
            public const int lccSysLogServerPortProd = 12401;//prod
            public const string lccUser2ResetPwd = "User2ResetPwd";
            public const string lccUserLogin = "UserLogin";
            public const string lccPwdLogin = "PwdLogin";
            public const string lccUserClass = "UserClass";
            public const string lccURL2Start = "URL2Start";
            public const string lccContractVersion = "ContractVersion";
            public const string lccWiFiSelected = "WiFiSelected";
            public const string lccDeviceLogGuid = "DeviceLogGuid";
            public const string lccDeviceReqSendTopics = "DeviceReqSendTopics";
            public const string lccDeviceWPSSelected = "DeviceWPSSelected";
            public const string lccDeviceWPSMAC = "DeviceWPSMAC";
            public const string lccDeviceWPSIP = "DeviceWPSIP";

            public const string lccWiFiPwd = "WiFiPwd";
            public const string lccWifiRetList = "WifiRetList";

            /// <summary>
            /// A key's string value does not follow from its member name, as these snake_case
            /// values show: renaming the member keeps the key, while editing the value changes it.
            /// </summary>
            public const string lccParamKeyFileContent = "thermostat_file_content";
            public const string lccParamKeyFileName ="thermostat_file_name";
            public const string lccWiFiSSID = "WiFiSSID";
            public const string lccEndCommissioning = "EndCommissioning";


        // commissioning of devices to the cloud
        public const string lccCommissioningNewDev_PlantID = "CommissioningNewDev_PlantID";
            public const string lccCommissioningNewDev_PlantName = "CommissioningNewDev_PlantName";
            public const string lccCommissioningNewDev_PlantAddress = "CommissioningNewDev_PlantAddress";
            public const string lccCommissioningNewDev_GatewayId = "CommissioningNewDev_GatewayId";
            public const string lccCommissioningNewDev_MAC = "CommissioningNewDev_MAC";
            public const string lccCommissioningNewDev_IP = "CommissioningNewDev_IP";
            public const string lccCommissioningNewDev_SEC_TOCKEN = "CommissioningNewDev_SEC_TOCKEN";
            public const string lccCommissioningNewDev_PushNotifId = "CommissioningNewDev_PushNotifId";

            // Fields sent by GW  
            public const string lccDeviceFileName = "FileName";
            public const string lccDeviceBrand = "DeviceBrand";
            public const string lccSpReleaseNotes="SpReleaseNotes";
            /// <summary>
            /// The value is "DevFwVersion", shorter than the member name, and
            /// lccDeviceRecoveryFwVersion follows the same pattern, so copy the literal exactly
            /// rather than rebuilding it from the name.
            /// </summary>
            public const string lccDeviceFwVersion = "DevFwVersion";
            public const string lccSpFwVersion = "SpFwVersion";
            public const string lccDeviceNewFwAvailability = "NewFwAvailability";
            public const string lccDeviceDateAndTimeValidity = "DateAndTimeValidity";
            public const string lccDeviceObjModel = "DeviceObjModel";
            public const string lccDeviceType = "DeviceType";
            public const string lccDeviceHwVersion = "DeviceHwVersion";
            public const string lccDeviceIsCapacitiveSensorWorking = "DeviceIsCapacitiveSensorWorking";
            public const string lccDeviceExtTempFromSensorValidity = "DeviceExtTempFromSensorValidity";
            public const string lccDeviceIsRecoveryFwRunning = "is_recovery_firmware_running_now";
            public const string lccDeviceHumidityAndSensorValidity = "DeviceHumidityAndSensorValidity";
            public const string lccDeviceRecoveryFwVersion = "DevRecoveryFwVersion";
            /// <summary>
            /// These three values are generic words ("device_state", "progress", "status"), and
            /// lccSaveData's value bears no relation to its name.
            /// </summary>
            public const string lccDeviceUpdState = "device_state";
            public const string lccDeviceUpdProgress = "progress";
            public const string lccSaveData = "status";
            public const string lccPingDevice = "PingDevice";

            public const string lccActionDevice_ID_MARKER = "ID_MARKER";
            
            public const string lccActionDeviceSelected = "DeviceSelected";
            public const string lccActionDeviceListUser = "DeviceListUser";
            public const string lccActionInviteUser = "InviteUser";
            public const string lccActionInviteEmail = "InviteEmail";
            /// <summary>
            /// This has the same value as lccDeviceName further down, so wherever both are used as
            /// keys compared by value, they address one entry; changing only one of them splits
            /// that entry in two.
            /// </summary>
            public const string lccActionSettingsDeviceName = "DeviceName";
            public const string lccActionSettingsHomeName = "HomeName";
            public const string lccActionSettingsHomeLocation = "HomeLocation";
            public const string lccGatewayId = "GatewayId";
            public const string lccActionSettingsPlantId = "PlantId";

            public const string lccCurrentPage = "CurrentPage";
            public const string lccExceptionParam = "Exception_Parameter";
            public const string lccProfileProviderParam = "ProfileProvider";

            /// <summary>
            /// The value "program_number" is not equal to lccProgramNumber's "ProgramNumber" under
            /// ordinal comparison, so the two are distinct keys despite the similar meaning of
            /// their names.
            /// </summary>
            public const string lccProfileID = "program_number";
            public const string lccProfileList = "profile_list";
            
            public const string lccShowDashboard = "ShowDashboard";

            public const string lccSetFunctionHeating = "SetFunctionHeating";
            public const string lccGeolocalizedDevices = "GeolocalizedDevices";
            public const string lccPlantData = "PlantData";
            public const string lccDeviceWifiChange = "DeviceWifiChange";
            public const string lccHomeClicked = "HomeClicked";
            public const string lccCancellationToken = "CancellationToken";
            public const string lccTimelineItemsDataProvider = "TimelineItemsDataProvider";


        #endregion
        #region "BUSINESS CONSTANV"
            // BUSINESS
            public const string lccOpenV3CODE = "CODE";
            public const string lccOpenV3ACK = "ACK";
            public const string lccOpenV3NACK = "NACK";
            /// <summary>
            /// "MAC" and "MAC_ADDR" are separate tokens, so the two constants cannot be swapped for
            /// each other.
            /// </summary>
            public const string lccOpenV3MAC = "MAC";
            public const string lccOpenV3MAC_ADDRESS = "MAC_ADDR";
            public const string lccOpenV3SEC_TOKEN = "SEC_TOKEN";
            public const string lccOpenV3GW_ID = "GW_ID";
            /// <summary>
            /// "Status" differs from lccSaveData's "status" only in the case of its first letter,
            /// so the two are equal only under a case-insensitive comparison.
            /// </summary>
            public const string lccOpenV3Status = "Status";
            #endregion        
        #endregion public constants

        #region GalsarelSettings constants
        /// <summary>
        /// This is neither const nor readonly: it starts as true, and any code can change it for
        /// the rest of the process.
        /// </summary>
        public static bool isAnalyticsEnabled = true;
        #endregion GalsarelSettings constants
        /// <summary>
        /// From here on the keys are static fields rather than const, so they can be reassigned at
        /// runtime and cannot appear where C# requires a constant, such as switch case labels or
        /// attribute arguments; String and string name the same type.
        /// </summary>
        public  static String lccProgramNumber ="ProgramNumber";
        public static String lccUserDirectory = "UserDirectoryPath";
        public static string lccHouseName = "HouseName";
        public static string lccDeviceName = "DeviceName";

        public static string lccEvtMsg = "EventMessage";
        public static string lccRemainingMinutes = "RemainingMinutes";
        public static string lccBrightnessLevel = "BrightnessLevel";
        public static string lccLockTouchInterface = "TouchInterface";

        /// <summary>
        /// These values begin with a lower-case letter, unlike the PascalCase keys above, so
        /// ordinal comparison treats them as different from any capitalised form.
        /// </summary>
        public static string lccHeatingTemperatureSet = "heatingTemperatureSet";
        public static string lccCoolingTemperatureSet = "coolingTemperatureSet";
        public static string lccTemperatureFormatSet = "temperatureFormatSet";
        public static string lccBeepStatusSet = "beepStatusSet";
        public static string lccVibrationStatusSet = "vibrationStatusSet";
        public static string lccCalibrateTemperature = "calibrateTemperature";
        public static string lccHeatingSystemTemperature = "heatingSystemTemperature";
        public static string lccCoolingSystemTemperature = "coolingSystemTemperature";
        public static string lccLocationServiceEnabled = "LocationServiceEnabled";
        public static string lccLocationServiceThreshold = "LocationServiceThreshold";
        public static string lccProfileProviderText = "ProfileProviderText";
        /// <summary>
        /// The value "GWCONNECTED" is all capitals and does not follow from the member name.
        /// </summary>
        public static string lccIsGwConnected = "GWCONNECTED";

    }
}
