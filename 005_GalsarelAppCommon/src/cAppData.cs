/*
 * Holds the app's shared settings and session state in one lazily created instance. The platform
 * layer writes this instance to UserFiles/settings.xml as XML. The selected plant and gateway
 * drive derived data: setting GatewayID looks the gateway up in PlantGatewaysInfo under the
 * current PlantID and copies its address, name and password into the Dev_ fields, so PlantID has
 * to be set first. The setters for User, PlantID, GatewayID and the plant list raise change
 * events, which are kept out of the XML. Save and restore share one static busy flag so only one
 * of them writes at a time. Both first load the login settings into cAppDataLogin while its
 * LastValidUser is still null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using Galsarel.App.Common.Thermostat;
using static Galsarel.App.Common.Thermostat.Constants;
using Rg.Plugins.Popup;
using Xamarin.Forms;
using Plugin.Geolocator;
using Galsarel.App.Common.CustomApp;

namespace Galsarel.App.Common
{
    /// <summary>
    /// Class that hosts the XML settings in AppData - singleton pattern
    /// </summary>
    public class cAppData
    {
        #region Global Data Attributes

        /// <summary>
        /// Device IP address
        /// </summary>
        private string dev_IP;

        #endregion

        #region Public Variables

        /// <summary>
        /// Busy flag for save and restore
        /// </summary>
        private static int isBusy;

        /// <summary>
        /// Istance that host the class value
        /// </summary>
        private static cAppData _instance;

        #endregion

        #region Public Properties
        public string ProjectKey { get; set; }

        /// <summary>
        /// Token
        /// </summary>
        public string Token { get; set; }

        public string CurrentPushToken { get; set; }

        /// <summary>
        /// Password
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// Last valid user
        /// </summary>
        public string LastValidUser { get; set; }

        public string LastValidPassword { get; set; }

        /// <summary>
        /// Device MAC address
        /// </summary>
        public string Dev_MAC { get; set; }

        /// <summary>
        /// This is the list of the plant/gateways
        /// </summary>
        private List<PlantGWsInfo> plantGatewaysInfo;

        /// <summary>
        /// Set to true by the PlantGatewaysInfo setter whenever a different list object is
        /// assigned; no code in this class sets it back to false.
        /// </summary>
        public bool PlantListLocTBupdate { get; set; }

        public string CurrentDeviceName { get; set; }

        /// <summary>
        /// Plant list for location
        /// </summary>
        public List<PlantListLocComposed> PlantListLoc;

        #endregion

        #region Private Variables

        /// <summary>
        /// Besides direct assignment, the GatewayID setter overwrites this with the selected
        /// gateway's IPAddress.
        /// </summary>
        public string Dev_IP
        {
            get { return dev_IP; }
            set { dev_IP = value; }
        }

        /// <summary>
        /// Filled from the selected gateway's PwOPEN by the GatewayID setter; CopyData does not
        /// copy it directly, so after a copy it only changes if that setter finds the gateway.
        /// </summary>
        public string Dev_Password { get; set; }

        public string Dev_Name { get; set; }

        public string House_Name { get; set; }

        public bool SkipLogin { get; set; }

        public bool SkipCloud { get; set; }

        /// <summary>
        /// NewFwAlerted
        /// </summary>
        public bool NewFwAlerted { get; set; }

        public bool Is_device_date_and_time_valid { get; set; }

        #endregion

        #region Phase 3 variables
        public int RememberLogin { get; set; }

        public bool IsForcedBackground { get; set; }

        #endregion

        #region Phase 9 - variables

        public bool InvalidConfigurationPlantId { get; set; }

        public bool InvalidConfigurationFriendlyName { get; set; }

        public bool InvalidConfigurationTimeZone { get; set; }

        public bool IsLoggedState { get; set; }

        #endregion

        #region Enriched areas variables

        public enPagesType req_pagetype { get; set; }

        /// <summary>
        /// Copies another instance's values into this one field by field, so references already
        /// held to this instance stay valid. The lists and ThermostatGeoLocator are shared by
        /// reference, not duplicated. plantGatewaysInfo is written to the field, so
        /// PlantGatewaysInfoChanged does not fire, while User, PlantID and GatewayID go through
        /// their setters and raise their events.
        /// </summary>
        public void CopyData(cAppData anotherInstance)
        {
            this.ProjectKey = anotherInstance.ProjectKey;
            this.Token = anotherInstance.Token;
            this.CurrentPushToken = anotherInstance.CurrentPushToken;

            this.SetPhoneDisabledForGeoloc = anotherInstance.SetPhoneDisabledForGeoloc;
            this.IgnoreBatteryOptimizationsAlreadyAsked = anotherInstance.IgnoreBatteryOptimizationsAlreadyAsked;

            this.Password = anotherInstance.Password;
            this.LastJob = anotherInstance.LastJob;
            this.LastValidUser = anotherInstance.LastValidUser;
            this.LastValidPassword = anotherInstance.LastValidPassword;
            this.LastLocation = anotherInstance.LastLocation;
            this.LastLatitude = anotherInstance.LastLatitude;
            this.LastLongitude = anotherInstance.LastLongitude;
            this.LastLocDbUpdate = anotherInstance.LastLocDbUpdate;
            this.LastLocationTimerElapsed = anotherInstance.LastLocationTimerElapsed;
            this.LoginRequired = anotherInstance.LoginRequired;
            this.LoginNotBkRequired = anotherInstance.LoginNotBkRequired;
            this.Dev_MAC = anotherInstance.Dev_MAC;
            this.Dev_IP = anotherInstance.Dev_IP;
            this.Dev_Name = anotherInstance.Dev_Name;
            this.House_Name = anotherInstance.House_Name;
            this.SkipCloud = anotherInstance.SkipCloud;
            this.SkipLogin = anotherInstance.SkipLogin;
            this.Is_device_date_and_time_valid = anotherInstance.Is_device_date_and_time_valid;
            this.RememberLogin = anotherInstance.RememberLogin;
            this.IsForcedBackground = anotherInstance.IsForcedBackground;
            this.InvalidConfigurationTimeZone = anotherInstance.InvalidConfigurationTimeZone;
            this.InvalidConfigurationPlantId = anotherInstance.InvalidConfigurationPlantId;
            this.InvalidConfigurationFriendlyName = anotherInstance.InvalidConfigurationFriendlyName;
            this.ReadPhoneStateIsMissing = anotherInstance.ReadPhoneStateIsMissing;

            this.req_pagetype = anotherInstance.req_pagetype;
            this.plantGatewaysInfo = anotherInstance.plantGatewaysInfo;
            this.ThermostatGeoLocator = anotherInstance.ThermostatGeoLocator;
            this.AppVersion = anotherInstance.AppVersion;
            this.DeviceVersion = anotherInstance.DeviceVersion;
            // The CurrentCulture getter rebuilds the value from the device on every read, so this
            // assignment does not change what is read afterwards.
            this.CurrentCulture = anotherInstance.CurrentCulture;

            this.User = anotherInstance.User;
            this.PlantID = anotherInstance.PlantID;
            // Must stay after plantGatewaysInfo and PlantID: the setter finds the gateway in the
            // copied list and can overwrite the Dev_IP, Dev_MAC and Dev_Name copied above with
            // that gateway's values.
            this.GatewayID = anotherInstance.GatewayID;
            this.NewFwAlerted = anotherInstance.NewFwAlerted;
            this.StorePushToken = anotherInstance.StorePushToken;
            this.PlantJustChanged = anotherInstance.PlantJustChanged;
            this.PlantListLocTBupdate = anotherInstance.PlantListLocTBupdate;
            this.CurrentDeviceName = anotherInstance.CurrentDeviceName;
            this.PlantListLoc = anotherInstance.PlantListLoc;
        }

        /// <summary>
        /// Creates the instance on first read and returns that same object on every later read; the
        /// private constructor keeps other classes from making their own.
        /// </summary>
        public static cAppData Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new cAppData();
                }
                return _instance;
            }
        }
      
        public List<PlantGWsInfo> PlantGatewaysInfo
        {
            get { return plantGatewaysInfo; }
            // Compares by reference: assigning the same list object again does nothing. Any
            // different list, even an empty one, raises PlantGatewaysInfoChanged and sets
            // PlantListLocTBupdate.
            set { if (plantGatewaysInfo != value) { plantGatewaysInfo = value; PlantGatewaysInfoChanged?.Invoke(this, null); this.PlantListLocTBupdate = true; } }
        }

        /// <summary>
        /// XmlIgnore keeps the delegate out of settings.xml; the other event properties carry the
        /// same attribute.
        /// </summary>
        [XmlIgnore]
        public EventHandler PlantGatewaysInfoChanged { get; set; }

        public cThermostatGeoLocator ThermostatGeoLocator { get; set; }

        public string DeviceVersion { get; set; }

        public string AppVersion { get; set; }

        /// <summary>
        /// CurrentCulture
        /// </summary>
        public string CurrentCulture
        {
            get
            {
                // Ignores the stored value and rebuilds it on each read as language-country from
                // the platform ICustomApp service, e.g. language it and country IT give it-IT.
                // Serialization therefore writes the device culture, not the assigned one.
                _currentCulture = string.Format("{0}-{1}",
                                                 DependencyService.Get<ICustomApp>(DependencyFetchTarget.GlobalInstance).GetDeviceLanguage(),
                                                 DependencyService.Get<ICustomApp>(DependencyFetchTarget.GlobalInstance).GetDeviceCountry());

                return _currentCulture;                                    
            }
            set
            {
                _currentCulture = value;
            }
        }

        /// <summary>
        /// User name changed event
        /// </summary>
        [XmlIgnore]
        public EventHandler UserNameChanged { get; set; }

        /// <summary>
        /// Current user
        /// </summary>
        public string User
        {
            get { return _user; }
            set 
            { 
                _user = value; 
                // Fires on every assignment, even when the name does not change; CopyData,
                // CleanData and UpdateAppData all trigger it.
                if (UserNameChanged!=null)
                {
                    this.UserNameChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Plant id changed event
        /// </summary>
        [XmlIgnore]
        public EventHandler PlantIDChanged { get; set; }

        /// <summary>
        /// CurrentPlantID
        /// </summary>
        public int PlantID
        {
            get { return _plantID; }
            set 
            { 
                _plantID = value;
                // Raised on every assignment, including the -1 written by the cleaning methods.
                if (PlantIDChanged!=null)
                {
                    PlantIDChanged(this, null);
                }
            }
        }

        /// <summary>
        /// Event that is generated when the value of GatewayID changes
        /// </summary>
        [XmlIgnore]
        public EventHandler GatewayIDChanged { get; set; }

        /// <summary>
        /// GatewayID
        /// </summary>
        public int GatewayID
        {
            get { return _gatewayID; }
            set 
            {
                // Only positive IDs are stored and resolved; zero or a negative ID skips both
                // storing and the lookup, but GatewayIDChanged is still raised below.
                if (value > 0)
                {
                    _gatewayID = value;
                    // The lookup uses the current _plantID. Example: with PlantID 2 and value 5,
                    // gateway 5 inside plant 2 supplies Dev_IP, Dev_MAC, Dev_Name and
                    // Dev_Password. If the plant or gateway is not found, the Dev_ fields keep
                    // their earlier values.
                    PlantGWsInfo currentPlant = this.PlantGatewaysInfo.FirstOrDefault(thePlant => thePlant.ID == _plantID);
                    if (currentPlant != null)
                    {
                        GWsInfo currentGateway = currentPlant.Gateways.FirstOrDefault(gw => gw.ID == value);
                        if (currentGateway != null)
                        {
                            this.Dev_IP = currentGateway.IPAddress;
                            this.Dev_MAC = currentGateway.MACAddress;
                            this.Dev_Name = currentGateway.Name;
                            this.Dev_Password = currentGateway.PwOPEN;
                        }
                    }
                }
                if (GatewayIDChanged!=null)
                {
                    GatewayIDChanged(this, null);
                }
            }
        }

        /// <summary>
        /// LastLoginResult
        /// </summary>
        public bool LastLoginResult { get; set; }

        /// <summary>
        /// LoginRequired
        /// </summary>
        public bool LoginRequired { get; set; }
        

        public string StorePushToken { get; set; }

        public bool PlantJustChanged { get; set; }

        public bool LoginNotBkRequired { get; set; }

        public DateTime LastJob { get; set; }

        public DateTime LastLocation { get; set; }

        public DateTime LastLocDbUpdate { get; set; }

        public DateTime LastLocationTimerElapsed { get; set; }

        public bool ReadPhoneStateIsMissing { get; set; }

        public bool SetPhoneDisabledForGeoloc { get; set; }
        public bool IsAppInBackground { get; set; }
        public double LastLatitude { get; set; }
        public double LastLongitude { get; set; }

        public bool IgnoreBatteryOptimizationsAlreadyAsked { get; set; }

        #endregion

        #region Private data

        /// <summary>
        /// Class name for cLogger
        /// </summary>
        private string _className = "cAppData";

        /// <summary>
        /// Cached user
        /// </summary>
        private string _user;

        /// <summary>
        /// Cached plantID
        /// </summary>
        private int _plantID;

        /// <summary>
        /// Cached gatewayID
        /// </summary>
        private int _gatewayID;

        /// <summary>
        /// Starting value only; the CurrentCulture getter replaces it with the device culture on
        /// every read.
        /// </summary>
        private string _currentCulture = ("it-IT");

        #endregion

        #region Constructor
        /// <summary>
        /// Constructor
        /// </summary>
        private cAppData()
        {
            // Assigned through the property, so a new instance starts with PlantListLocTBupdate
            // set to true.
            PlantGatewaysInfo = new List<PlantGWsInfo>();
            ThermostatGeoLocator = new cThermostatGeoLocator();
            this.PlantListLoc = new List<PlantListLocComposed>();
        }
        #endregion

        #region Utils

        /// <summary>
        /// Clean Login Data
        /// </summary>
        public void CleanData()
        {
            // The time stamp is assembled from separate DateTime.Now reads as
            // hours:minutes:seconds.milliseconds.
            cLogger.TraceIt(_className + ".CleanData",
                         "Clean MAC,User,Pwd,GwID,HouseName,PlantGwInfo,PlantID,Token...",
                         cLogger.enLoggingType.InfoLogging,
                         DateTime.Now.Hour.ToString("00") + ":" +
                         DateTime.Now.Minute.ToString("00") + ":" +
                         DateTime.Now.Second.ToString("00") + "." +
                         DateTime.Now.Millisecond.ToString("000"));

            // Clears credentials, token and plant selection but leaves Dev_IP and Dev_Name in
            // place; CleanGatewayAndPlantData clears those but keeps the credentials.
            this.Dev_MAC = string.Empty;
            this.Dev_Password = string.Empty;
            // The setter does not store -1, so this line only raises GatewayIDChanged; the plant
            // list and PlantID are reset further down, each raising its own event.
            this.GatewayID = -1;
            this.House_Name = string.Empty;
            this.LastValidPassword = string.Empty;
            this.LastValidUser = string.Empty;
            this.User = string.Empty;
            this.Password = string.Empty;
            // A new list always differs by reference, so PlantGatewaysInfoChanged fires and
            // PlantListLocTBupdate becomes true.
            this.PlantGatewaysInfo = new List<PlantGWsInfo>();
            this.PlantID = -1;
            this.Token = string.Empty;
            this.RememberLogin = 0;
            this.IsForcedBackground = false;
        }

        public void CleanGatewayAndPlantData()
        {
            // Resets only the selected plant, gateway and device connection data; user, password,
            // token and login flags are left untouched.
            this.Dev_IP = string.Empty;
            this.Dev_MAC = string.Empty;
            this.Dev_Name = string.Empty;
            this.Dev_Password = string.Empty;
            this.GatewayID = -1;
            this.House_Name = string.Empty;
            this.PlantGatewaysInfo = new List<PlantGWsInfo>();
            this.PlantID = -1;
        }

        /// <summary>
        /// GetSelectedThermostatFunction
        /// </summary>
        /// <returns></returns>
        public enFunction? GetSelectedThermostatFunction()
        {
            // Passing -1 makes the lookup use the currently selected GatewayID.
            return GetThermostatFunctionForGateway(-1);
        }

        /// <summary>
        /// Get cached function for current plant/gateway
        /// </summary>
        /// <returns>selected function if any, <code>null</code> otherwise</returns>
        public enFunction? GetThermostatFunctionForGateway(int gatewayId = -1)
        {
            try
            {
                // -1 stands for the selected gateway; any other value is used as given, but it is
                // always searched inside the current PlantID's plant.
                if (gatewayId == -1)
                {
                    gatewayId = this.GatewayID;
                }

                if (PlantGatewaysInfo != null)
                {
                    PlantGWsInfo currentPlant = PlantGatewaysInfo.FirstOrDefault(p => p.ID == PlantID);
                    if (currentPlant != null)
                    {
                        GWsInfo currentGateway = currentPlant.Gateways.FirstOrDefault(p => p.ID == gatewayId);
                        // Returns null when the plant list is missing, the plant or gateway is not
                        // found, or the gateway has no cached status. Any exception is logged and
                        // also yields null.
                        if (currentGateway != null && currentGateway.Status != null)
                        {
                            return currentGateway.Status.Function;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cLogger.TraceIt("Settings.GetThermostatFunctionForGateway", "Exception while retrieving function!", cLogger.enLoggingType.ErrorLogging, Utils.GetCurrentTime(), ex);
            }

            return null;
        }

        /// <summary>
        /// GetSelectedThermostatMode
        /// </summary>
        /// <returns></returns>
        public enMode? GetSelectedThermostatMode()
        {
            // Same -1 shortcut as GetSelectedThermostatFunction.
            return this.GetThermostatModeForGateway(-1);
        }

        /// <summary>
        /// Get cached mode for current plant/gateway
        /// </summary>
        /// <returns>mode if found, <code>null</code> otherwise</returns>
        public enMode? GetThermostatModeForGateway(int gatewayId = -1)
        {
            try
            {
                // Resolves the gateway the same way GetThermostatFunctionForGateway does: -1 means
                // the selected gateway, searched only inside the current plant.
                if (gatewayId == -1)
                {
                    gatewayId = this.GatewayID;
                }

                if (PlantGatewaysInfo != null)
                {
                    PlantGWsInfo currentPlant = PlantGatewaysInfo.FirstOrDefault(p => p.ID == PlantID);
                    if (currentPlant != null)
                    {
                        GWsInfo currentGateway = currentPlant.Gateways.FirstOrDefault(p => p.ID == gatewayId);
                        if (currentGateway != null)
                        {
                            return currentGateway.Status.Mode;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cLogger.TraceIt("Settings.GetThermostatModeForGateway", "Exception while retrieving mode!", cLogger.enLoggingType.ErrorLogging, Utils.GetCurrentTime(), ex);
            }

            return null;
        }

        /// <summary>
        /// Save thermostat status to current plant/gateway
        /// </summary>
        /// <param name="gatewayId">gateway</param>
        /// <param name="gatewayStatus">status</param>
        /// <returns>true if succeeded, false otherwise</returns>
        public bool SetThermostatStatusForGateway(int gatewayId, cThermostatStatus gatewayStatus)
        {
            // Unlike the getters, gatewayId is used as given, with no -1 shortcut. The status
            // object is stored by reference in the cached plant list and no change event fires.
            // False means the list, plant or gateway was not found, or an exception was logged.
            try
            {
                if (PlantGatewaysInfo != null)
                {
                    PlantGWsInfo currentPlant = PlantGatewaysInfo.FirstOrDefault(p => p.ID == PlantID);
                    if (currentPlant != null)
                    {
                        GWsInfo currentGateway = currentPlant.Gateways.FirstOrDefault(p => p.ID == gatewayId);
                        if (currentGateway != null)
                        {
                            currentGateway.Status = gatewayStatus;
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                cLogger.TraceIt("Settings.SetThermostatStatusForGateway", "Exception while saving status!", cLogger.enLoggingType.ErrorLogging, Utils.GetCurrentTime(), ex);
            }

            return false;
        }

        #endregion

        #region The user manager's session data (not saved)

        /// <summary>
        /// Time allowed to each device of a plant for its full information, in milliseconds.
        /// </summary>
        public const int MAX_TIME_TO_WAIT_FOR_ONE_DEVICE_TO_UPDATE_IN_MS = 30000;

        /// <summary>
        /// Members marked XmlIgnore in this region hold session data only and are not written to
        /// settings.xml.
        /// </summary>
        [XmlIgnore]
        public cPageAppDataConnection Connection { get; set; }

        /// <summary>
        /// Get-only and created once, so callers can change its contents but never replace the
        /// list.
        /// </summary>
        [XmlIgnore]
        public List<DEVsInfo> DeviceData { get; } = new List<DEVsInfo>();

        [XmlIgnore]
        public string CountryID { get; set; }

        [XmlIgnore]
        public int IdGeolocalizedData { get; set; }

        [XmlIgnore]
        public string CurrentCodigoCSS { get; set; }

        /// <summary>
        /// The signed-in user's e-mail (the login user).
        /// </summary>
        public string Email => User;

        /// <summary>
        /// The complete plant list.
        /// </summary>
        public List<PlantGWsInfo> PlantsInfo { set => PlantGatewaysInfo = value; }

        /// <summary>
        /// Selects the plant and gateway the info names (none for an empty one).
        /// </summary>
        public void SetCurrentPlantInfo(cCurrentPlantInfo plantInfo)
        {
            // PlantID goes first because the GatewayID setter resolves the gateway inside the
            // plant held in _plantID.
            PlantID = plantInfo.PlantId;
            GatewayID = plantInfo.GatewayId;
        }

        /// <summary>
        /// Takes the signed-in e-mail as the user and returns the app data as the pages read it.
        /// </summary>
        public LibPages.cPageAppData UpdateAppData(string email)
        {
            // Goes through the User setter, so UserNameChanged fires; each call returns a new
            // wrapper around this same instance.
            User = email;
            return new LibPages.cPageAppData { Data = this };
        }

        #endregion

        #region Serialization and deserialization

        /// <summary>
        /// Save AppData
        /// </summary>
        /// <param name="appData">AppData</param>
        /// <returns>true if succeeded, false otherwise</returns>
        public static bool SaveAppData(cAppData appData)
        {
            // Atomically claims the busy flag shared with RestoreAppData; if another save or
            // restore holds it, the method returns false at once without writing.
            if (Interlocked.CompareExchange(ref isBusy, 1, 0) == 1)
            {
                return false;
            }

            var xmlSerializer = new XmlSerializer(typeof(cAppData));

            StringWriter writer = new StringWriter();

            try
            {
                // Loads login.xml into cAppDataLogin once, while its LastValidUser is still null.
                // LoadAppDataLogin fills the singleton itself and returns it, so CopyData copies
                // that instance onto itself.
                if (cAppDataLogin.Instance.LastValidUser == null)
                {
                    cAppDataLogin.Instance.CopyData(LoadAppDataLogin());
                }
                // Serializes into memory first and only then hands the string to the platform
                // ISaveAndLoad service, so a serialization exception leaves the stored file as it
                // was.
                xmlSerializer.Serialize(writer, appData);
                var settingsPath = Path.Combine("UserFiles", @"settings.xml");
                if (!string.IsNullOrEmpty(settingsPath))
                {
                        cLogger.TraceIt("SaveAppData", "Saving settings to " + settingsPath, cLogger.enLoggingType.InfoLogging, Utils.GetCurrentTime());

                        DependencyService.Get<ISaveAndLoad>().SaveSettings(settingsPath, writer.ToString());
                }
            }
            catch (Exception ex)
            {
                cLogger.TraceIt("Settings.SaveAppData", "Exception while saving settings!", cLogger.enLoggingType.ErrorLogging, Utils.GetCurrentTime(), ex);
                // The flag is released on both exit paths so that later saves and restores are not
                // refused.
                isBusy = 0;
                return false;
            }

            isBusy = 0;

            return true;
        }

        /// <summary>
        /// Restore AppData
        /// </summary>
        /// <param name="appData">AppData</param>
        /// <returns>true if succeeded, false otherwise</returns>
        public static bool RestoreAppData(cAppData appData)
        {
            // Uses the same busy flag as SaveAppData, so the two never run at the same time.
            if (Interlocked.CompareExchange(ref isBusy, 1, 0) == 1)
            {
                return false;
            }

            var xmlSerializer = new XmlSerializer(typeof(cAppData));

            StringWriter writeApp = new StringWriter();

            try
            {
                if (cAppDataLogin.Instance.LastValidUser == null)
                {
                    cAppDataLogin.Instance.CopyData(LoadAppDataLogin());
                }
                // Serializing before the delete means a serialization failure leaves the existing
                // settings file in place.
                xmlSerializer.Serialize(writeApp, appData);

                // Data only flows outward here: the file the platform reports as current is
                // deleted, the given instance is written to UserFiles/settings.xml, and nothing is
                // read back.
                string lastFilePath = DependencyService.Get<ISaveAndLoad>().GetSettingsPath();
                DependencyService.Get<ISaveAndLoad>().DeleteSettings(lastFilePath);

                DependencyService.Get<ISaveAndLoad>().SaveSettings(Path.Combine("UserFiles", @"settings.xml"), writeApp.ToString());

                cLogger.TraceIt("RestoreAppData", "Appdata restored correctly!", cLogger.enLoggingType.InfoLogging, Utils.GetCurrentTime());

            }
            catch (Exception ex)
            {
                cLogger.TraceIt("RestoreAppData", "Exception while restoring AppData!", cLogger.enLoggingType.ErrorLogging, Utils.GetCurrentTime(), ex);

                isBusy = 0;
                return false;
            }

            isBusy = 0;

            return true;
        }

        /// <summary>
        /// Load AppDataLogin
        /// </summary>
        /// <returns>AppDataLogin</returns>
        private static cAppDataLogin LoadAppDataLogin()
        {
            // Stays true unless loading finishes, so any exception leads to the reset further
            // down.
            bool cleanData = true;
            try
            {  
                var xmlSerializer = new XmlSerializer(typeof(cAppDataLogin));
                 // An empty path means no stored login, and the defaults are used without touching
                 // any file.
                 var loginPath = DependencyService.Get<ISaveAndLoad>().GetLoginPath();
                if (!string.IsNullOrEmpty(loginPath))
                {
                        cLogger.TraceIt("LoadAppDataLogin", "Loading appDataLogin from " + loginPath, cLogger.enLoggingType.InfoLogging, Utils.GetCurrentTime());

                        TextReader readFileApp = new StringReader(DependencyService.Get<ISaveAndLoad>().LoadSettings(loginPath));
                        // Deserializes into a separate object and copies its values into the
                        // singleton, so existing references to cAppDataLogin.Instance see the
                        // loaded data.
                        cAppDataLogin.Instance.CopyData((cAppDataLogin)xmlSerializer.Deserialize(readFileApp));
                }
                else
                {
                    GetDefaultAppDataLogin();
                }
                cleanData = false;
            }
            catch (Exception ex)
            {
                cLogger.TraceIt("Login.LoadAppDataLogin", "Exception while loading login data, clean!", cLogger.enLoggingType.ErrorLogging, Utils.GetCurrentTime(), ex);
            }

            // After a failed load, the login file is deleted and the singleton's user, password
            // and last valid user are emptied; a failure during this reset is only logged.
            if (cleanData)
            {
                try
                {
                    string lastFilePath = DependencyService.Get<ISaveAndLoad>().GetLoginPath();
                    DependencyService.Get<ISaveAndLoad>().DeleteSettings(lastFilePath);
                    GetDefaultAppDataLogin();
                }
                catch (Exception ex)
                {
                    cLogger.TraceIt("Login.LoadAppDataLogin", "Exception while reset login data!", cLogger.enLoggingType.ErrorLogging, Utils.GetCurrentTime(), ex);
                }
            }

            // Every path returns the singleton, whether it was loaded or reset.
            return cAppDataLogin.Instance;
        }

        /// <summary>
        /// Empties only User, Password and LastValidUser on the singleton, and setting User raises
        /// UserNameChanged. LastValidPassword, RememberLogin and the other fields keep their
        /// values.
        /// </summary>
        private static cAppDataLogin GetDefaultAppDataLogin()
        {
            cAppDataLogin result = cAppDataLogin.Instance;
            result.User = "";
            result.Password = "";
            result.LastValidUser = "";
            return result;
        }
        #endregion
    }
}
