/*
 * Holds the app's shared configuration and state as static members, read and written from anywhere
 * in the process. Setting resolves the four address properties on every read, so a non-empty
 * environment variable hides whatever the setter stored. Per-environment sign-in and consent
 * values are consts, and the matching static fields stay null until code assigns one set to them.
 * The mutable fields below keep the current plant, page and progress flags shared by all callers,
 * and are written without any synchronization.
 */
using System;

namespace Galsarel.App.Common.Thermostat
{
    /// <summary>
    /// App-wide constants: the portal's addresses and sign-in values set by
    /// Utils.SetApiUrlsAndConstants, keys of stored values, and the thermostat's enums.
    /// The base addresses can be overridden by a setting of the run (an environment variable),
    /// which then wins over the portal's own address.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// enCompileModeType starts at Store and keeps that value until it is reassigned.
        /// </summary>
        public enum enCompileMode { Store, integration, developer, Dev, SERVER_MODE, MH_CLIENT_MODE, air_release_Distance, enDebug, DISP }
        public static enCompileMode enCompileModeType = enCompileMode.Store;

        public enum enPortal
        {
            /// <summary>
            /// The four environments have the underlying values 0 to 3.
            /// </summary>
            Production, Stage, Dev_stable, Dev_unstable,
            /// <summary>
            /// Each name on this row repeats one of the values above, so parsing either name gives
            /// the same environment and the two compare equal.
            /// </summary>
            galsarel = Production, dravemex = Stage, belsavo = Dev_stable, thermo20 = Dev_unstable,
        }

        public enum enCheckConnection { InternetUnavailable, InternetOk }
        // The first name of a value is its ToString, which 014 sends as the device's "function".
        public enum enFunction { HEATING, COOLING, Heating = HEATING, HEAT = HEATING, heating = HEATING, Cooling = COOLING, COOL = COOLING }
        /// <summary>
        /// None is 0 and AUTOMATIC is 5. PROGRAM and WeekProgram equal AUTOMATIC, and Modality
        /// equals OFF (1). A switch therefore cannot hold case labels for both an alias and the
        /// value it repeats, because the compiler rejects them as duplicates.
        /// </summary>
        public enum enMode { None, OFF, ANTIFREEZE, BOOST, MANUAL, AUTOMATIC, Manual = MANUAL, PROGRAM = AUTOMATIC, WeekProgram = AUTOMATIC, Modality = OFF }
        public enum enLoadState { INACTIVE, ACTIVE, ON = ACTIVE }
        /// <summary>
        /// Only Valid shares the value 1 with TRUE; invalid, Unused and Valid_until_further_notice
        /// all equal FALSE (0), so (enValidity)1 is TRUE and any of those aliases tests equal to
        /// FALSE.
        /// </summary>
        public enum enValidity { FALSE, TRUE, invalid = FALSE, Valid = TRUE, Unused = FALSE, Valid_until_further_notice = FALSE }
        /// <summary>
        /// The upper-case names let case-sensitive parsing of either spelling succeed, since both
        /// spellings map to the same value.
        /// </summary>
        public enum enUnitOfMeasure { Celsius, Fahrenheit, CELSIUS = Celsius, FAHRENHEIT = Fahrenheit }
        public enum enWeather { Sunny, Cloudy, Rainy, Snowy }
        /// <summary>
        /// enable_automatic_daylight equals DAYLIGHT_ENABLE_ON (1).
        /// </summary>
        public enum enDaylightState { DAYLIGHT_ENABLE_OFF, DAYLIGHT_ENABLE_ON, enable_automatic_daylight = DAYLIGHT_ENABLE_ON }
        /// <summary>
        /// enable_location equals GEOLOCATION_FROM_GPS (1), not the network source.
        /// </summary>
        public enum enGeolocationState { GEOLOCATION_FROM_NETWORK, GEOLOCATION_FROM_GPS, enable_location = GEOLOCATION_FROM_GPS }
        // The dashboard's connection state (009 DashboardView).
        public enum enConnectionStatus { Disconnected, Connected }
        // The filled buttons' green (009 ButtonLibPages): the palette's green, opaque.
        public static class Colors { public const string GreenButton = "#77AE4D"; }
        // A device's NACK code (its Code parameter) by the AppResources key of the error shown for it.
        public enum enNack { GENERIC_ERROR }
        /// <summary>
        /// Enum.IsDefined checks the int against the declared values. GENERIC_ERROR is the only one
        /// (0), so code 0 maps to it and any other code, such as 7, falls back to it too.
        /// </summary>
        public static enNack nackDescriFromCode(int code) => Enum.IsDefined(typeof(enNack), code) ? (enNack)code : enNack.GENERIC_ERROR;

        /// <summary>
        /// Returns the named environment variable when it is set and non-empty, and otherwise the
        /// value passed in; nothing is cached, so each property read looks the variable up again.
        /// </summary>
        static string Setting(string name, string value)
        {
            string configured = Environment.GetEnvironmentVariable(name);
            // An empty variable counts as unset, so setting it to "" restores the stored value.
            return string.IsNullOrEmpty(configured) ? value : configured;
        }

        /// <summary>
        /// These stay null until their setters run; with no environment variable set either, the
        /// getters return null.
        /// </summary>
        static string _ApiUrl, _ApiUrlMQTT, _UrlOutOfService, _ConsentBaseURL;
        /// <summary>
        /// After ApiUrl is assigned, a non-empty GALSAREL_API_URL is still returned in its place;
        /// the assigned value only shows once that variable is empty or absent.
        /// </summary>
        public static string ApiUrl { get => Setting("GALSAREL_API_URL", _ApiUrl); set => _ApiUrl = value; }
        public static string ApiUrlMQTT { get => Setting("GALSAREL_MQTT_URL", _ApiUrlMQTT); set => _ApiUrlMQTT = value; }
        public static string UrlOutOfService { get => Setting("GALSAREL_OUTOFSERVICE_URL", _UrlOutOfService); set => _UrlOutOfService = value; }
        public static string ConsentBaseURL { get => Setting("GALSAREL_CONSENT_URL", _ConsentBaseURL); set => _ConsentBaseURL = value; }
        // The current-weather service the dashboard's weather comes from (OpenWeatherMap's, credited on the About page).
        public static string WeatherUrl => Setting("GALSAREL_WEATHER_URL", "https://api.openweathermap.org/data/2.5/weather");
        // The geocoding service homes are located by (005 cUtils: address to position and back).
        public static string GeocodeUrl => Setting("GALSAREL_GEOCODE_URL", "https://maps.googleapis.com/maps/api/geocode/json");

        /// <summary>
        /// These are plain static fields, so any assignment is seen by every later reader in the
        /// process.
        /// </summary>
        public static string AppVersion = "1.0";
        public static string ProjectNumber = "YOUR_GCM_PROJECT_NUMBER";
        public static string GoogleApiKey = "YOUR_GOOGLE_API_KEY";
        /// <summary>
        /// The time zone id is captured once, when the class is first used; a later change of the
        /// device's zone is not reflected here.
        /// </summary>
        public static string LocalTimeZone = TimeZoneInfo.Local.Id;
        public static string SessionGUIDforMQTT;
        public static string LastReqPage;
        public static string current_plant_id;
        /// <summary>
        /// PlantSelectedID starts at 0 and current_plant_id at null until a plant is chosen.
        /// </summary>
        public static int PlantSelectedID;
        /// <summary>
        /// All these flags start false.
        /// </summary>
        public static bool PlantChanged, DashBarInconsistent, RetrievedPlants, RetrievingPlants, _IsStatusPageRequestProcessing;

        // Keys of values kept in dictionaries and in the app's stored properties.
        public const string Address = "Address";
        public const string Latitude = "Latitude";
        public const string Longitude = "Longitude";
        public const string Portal = "Portal";
        public const string FirstAppInstall = "FirstAppInstall";
        public const string LastRatingDate = "LastRatingDate";
        public const string LastRatingValue = "LastRatingValue";
        public const string LocalTitle = "LocalTitle";
        public const string LocalMsgIsMultiline = "LocalMsgIsMultiline";

        // The id_message of a push that a plant's geofence threshold was crossed (019's FCM service).
        public const string PushThresholdId = "THRESHOLD";

        // Keys of the thermostat status and device values 019 keeps in the shared preferences.
        public const string Ambient_temperature_value = "Ambient_temperature_value", Mode = "Mode", LoadStateCooling = "LoadStateCooling",
            LoadStateHeating = "LoadStateHeating", Function = "Function", HouseName = "HouseName", Relative_humidity_value = "Relative_humidity_value",
            Program_number = "Program_number", TempExt = "TempExt", TempSetpoint = "TempSetpoint", ThermostatName = "ThermostatName", TsConf = "TsConf",
            IsDeviceDateAndTimeValid = "IsDeviceDateAndTimeValid", IsAmbientTemperatureValid = "IsAmbientTemperatureValid",
            IsRelativeHumidityValid = "IsRelativeHumidityValid", UseDateAndTimeValidity = "UseDateAndTimeValidity", TsStatus = "TsStatus",
            TsTimedOff = "TsTimedOff", TsTimedOn = "TsTimedOn", Uom = "Uom", Weather = "Weather", IpAddress = "IpAddress",
            WeatherIsValid = "WeatherIsValid", WeatherTstamp = "WeatherTstamp", WeatherDescri = "WeatherDescri", WeatherIcon = "WeatherIcon",
            DeviceID = "DeviceID", DeviceName = "DeviceName", DeviceDescri = "DeviceDescri", DisabledUserTstamp = "DisabledUserTstamp",
            DisabledUserMail = "DisabledUserMail";

        public const string BaseProjectID = "CRO";
        public const string EVVITO_CONSUMER_CA_ID = "EVVITO";
        public const string XCLOUD_NA_SERVICE_CODE = "XCLOUD_NA";
        public const string DEVICE_SETUP_GUID = "6f1c2a4e-8d3b-4e5f-9a7c-0b1d2e3f4a5b";
        public const string SmallDisconnectedSpinnerImage = "small_disconnected_spinner.png";
        public const string PrivacyPolicyConsent = "PrivacyPolicy";
        public const string ResetPassErrorCode = "AADB2C90118";

        // Sign-in (federation) values per environment.
        public const string ClientId = "00000000-0000-0000-0000-000000000000";
        public const string ApplicationGroupName = "group.it.calravia.thermostat";
        /// <summary>
        /// These are null until one environment's constants below are copied into them.
        /// </summary>
        public static string Tenant, TenantId, PolicySignUpSignIn, PolicyResetPass, OptOutLink;
        /// <summary>
        /// Sign-in values come in three sets, Production, QA and Development, with one constant per
        /// set on each row.
        /// </summary>
        public const string ProductionTenant = "tenant.example", QATenant = "tenant-qa.example", DevelopmentTenant = "tenant-dev.example";
        public const string ProductionTenantId = "production-tenant-id", QATenantId = "qa-tenant-id", DevelopmentTenantId = "development-tenant-id";
        public const string ProductionPolicySignUpSignIn = "B2C_1_SignUpSignIn", QAPolicySignUpSignIn = "B2C_1_SignUpSignIn_QA", DevelopmentPolicySignUpSignIn = "B2C_1_SignUpSignIn_Dev";
        public const string ProductionPolicyResetPass = "B2C_1_ResetPass", QAPolicyResetPass = "B2C_1_ResetPass_QA", DevelopmentPolicyResetPass = "B2C_1_ResetPass_Dev";
        public const string ProductionOptOutLink = "https://optout.example", QAOptOutLink = "https://optout-qa.example", DevelopmentOptOutLink = "https://optout-dev.example";

        // Consent service values per environment.
        public static string ConsentSubscriptionKey, ConsentApplicationID, ConsentAudienceId, ConsentTenantId, ConsentSecret;
        /// <summary>
        /// The consent values use a different trio of environments, Production, PreProd and QA, so
        /// there is no Development set on these rows.
        /// </summary>
        public const string ProductionConsentBaseURL = "https://consent.example/consents", PreProdConsentBaseURL = "https://consent-preprod.example/consents", QAConsentBaseURL = "https://consent-qa.example/consents";
        /// <summary>
        /// Each row below supplies the same three environments for one of the static consent fields
        /// declared above.
        /// </summary>
        public const string ProductionConsentSubscriptionKey = "production-subscription-key", PreProdConsentSubscriptionKey = "preprod-subscription-key", QAConsentSubscriptionKey = "qa-subscription-key";
        public const string ProductionConsentApplicationID = "production-application-id", PreProdConsentApplicationID = "preprod-application-id", QAConsentApplicationID = "qa-application-id";
        public const string ProductionConsentAudienceId = "production-audience-id", PreProdConsentAudienceId = "preprod-audience-id", QAConsentAudienceId = "qa-audience-id";
        public const string ProductionConsentTenantId = "production-consent-tenant", PreProdConsentTenantId = "preprod-consent-tenant", QAConsentTenantId = "qa-consent-tenant";
        public const string ProductionConsentSecret = "production-consent-secret", PreProdConsentSecret = "preprod-consent-secret", QAConsentSecret = "qa-consent-secret";
    }
}
