namespace Galsarel.App.LibPages.Localization {
    using System;
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AppResources_it {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AppResources_it() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.Equals(null, resourceMan)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Galsarel.App.LibPages.Localization.AppResources.it", typeof(AppResources_it).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string ACCEPT_LP {
            get {
                return ResourceManager.GetString("ACCEPT_LP", resourceCulture);
            }
        }

        public static string ACCEPTCONDITION {
            get {
                return ResourceManager.GetString("ACCEPTCONDITION", resourceCulture);
            }
        }

        public static string ACCOUNT_CHANGE_PWD {
            get {
                return ResourceManager.GetString("ACCOUNT_CHANGE_PWD", resourceCulture);
            }
        }

        public static string ACCOUNT_DEL_ACCOUNT {
            get {
                return ResourceManager.GetString("ACCOUNT_DEL_ACCOUNT", resourceCulture);
            }
        }

        public static string ACCOUNT_INFO {
            get {
                return ResourceManager.GetString("ACCOUNT_INFO", resourceCulture);
            }
        }

        public static string ADDRESS {
            get {
                return ResourceManager.GetString("ADDRESS", resourceCulture);
            }
        }
        
        public static string ADDRESS_NOT_VALID {
            get {
                return ResourceManager.GetString("ADDRESS_NOT_VALID", resourceCulture);
            }
        }

        public static string ADD_THERMOSTAT {
            get {
                return ResourceManager.GetString("ADD_THERMOSTAT", resourceCulture);
            }
        }

        public static string ADVANCED_SETTINGS {
            get {
                return ResourceManager.GetString("ADVANCED_SETTINGS", resourceCulture);
            }
        }

        public static string ALERT_GIVE_GEOLOCALIZATION_CONSENT {
            get {
                return ResourceManager.GetString("ALERT_GIVE_GEOLOCALIZATION_CONSENT", resourceCulture);
            }
        }

        public static string ALERT_WARNING_LP {
            get {
                return ResourceManager.GetString("ALERT_WARNING_LP", resourceCulture);
            }
        }

        public static string ALLHOUSE_CANCEL_DONE {
            get {
                return ResourceManager.GetString("ALLHOUSE_CANCEL_DONE", resourceCulture);
            }
        }

        public static string APPLYING_ALLHOUSE_CONFIG {
            get {
                return ResourceManager.GetString("APPLYING_ALLHOUSE_CONFIG", resourceCulture);
            }
        }

        public static string APPLYING_NEW_PASSWORD {
            get {
                return ResourceManager.GetString("APPLYING_NEW_PASSWORD", resourceCulture);
            }
        }
        
        public static string ASSOCIATION {
            get {
                return ResourceManager.GetString("ASSOCIATION", resourceCulture);
            }
        }
        
        public static string ASSOCIATION_RETRY {
            get {
                return ResourceManager.GetString("ASSOCIATION_RETRY", resourceCulture);
            }
        }

        public static string AT_HOME_MODE {
            get {
                return ResourceManager.GetString("AT_HOME_MODE", resourceCulture);
            }
        }

        public static string AUTO {
            get {
                return ResourceManager.GetString("AUTO", resourceCulture);
            }
        }

        public static string BACK {
            get {
                return ResourceManager.GetString("BACK", resourceCulture);
            }
        }

        public static string BACKLIGHT_LEVEL {
            get {
                return ResourceManager.GetString("BACKLIGHT_LEVEL", resourceCulture);
            }
        }

        public static string BACKLIGHT_LEVEL_AUTOMATIC_WITHOUT_OFF {
            get {
                return ResourceManager.GetString("BACKLIGHT_LEVEL_AUTOMATIC_WITHOUT_OFF", resourceCulture);
            }
        }

        public static string BACKLIGHT_LEVEL_AUTOMATIC_WITH_OFF {
            get {
                return ResourceManager.GetString("BACKLIGHT_LEVEL_AUTOMATIC_WITH_OFF", resourceCulture);
            }
        }

        public static string BACKLIGHT_LEVEL_CUSTOM {
            get {
                return ResourceManager.GetString("BACKLIGHT_LEVEL_CUSTOM", resourceCulture);
            }
        }

        public static string BACKLIGHT_LEVEL_OFF {
            get {
                return ResourceManager.GetString("BACKLIGHT_LEVEL_OFF", resourceCulture);
            }
        }

        public static string BACK_BUTTON_MESSAGE {
            get {
                return ResourceManager.GetString("BACK_BUTTON_MESSAGE", resourceCulture);
            }
        }

        public static string BEEP_STATUS {
            get {
                return ResourceManager.GetString("BEEP_STATUS", resourceCulture);
            }
        }

        public static string BIRTHDAY {
            get {
                return ResourceManager.GetString("BIRTHDAY", resourceCulture);
            }
        }

        public static string BOOST_MINUTES {
            get {
                return ResourceManager.GetString("BOOST_MINUTES", resourceCulture);
            }
        }
        
        public static string broken_clouds {
            get {
                return ResourceManager.GetString("broken_clouds", resourceCulture);
            }
        }
        
        public static string Busy_interface {
            get {
                return ResourceManager.GetString("Busy_interface", resourceCulture);
            }
        }

        public static string BUTTON_DEVICE_UPGRADE_LP {
            get {
                return ResourceManager.GetString("BUTTON_DEVICE_UPGRADE_LP", resourceCulture);
            }
        }

        public static string CALIBRATED {
            get {
                return ResourceManager.GetString("CALIBRATED", resourceCulture);
            }
        }

        public static string CALIBRATE_TEMPERATURE {
            get {
                return ResourceManager.GetString("CALIBRATE_TEMPERATURE", resourceCulture);
            }
        }

        public static string CALIBRATION_TEMPERATURE {
            get {
                return ResourceManager.GetString("CALIBRATION_TEMPERATURE", resourceCulture);
            }
        }
        
        public static string calm {
            get {
                return ResourceManager.GetString("calm", resourceCulture);
            }
        }

        public static string CANCEL {
            get {
                return ResourceManager.GetString("CANCEL", resourceCulture);
            }
        }

        public static string CELSIUS {
            get {
                return ResourceManager.GetString("CELSIUS", resourceCulture);
            }
        }

        public static string CHANGEPWDKO {
            get {
                return ResourceManager.GetString("CHANGEPWDKO", resourceCulture);
            }
        }

        public static string CHANGEPWDOK {
            get {
                return ResourceManager.GetString("CHANGEPWDOK", resourceCulture);
            }
        }

        public static string CHANGEPWD_CURRENT_WRONG {
            get {
                return ResourceManager.GetString("CHANGEPWD_CURRENT_WRONG", resourceCulture);
            }
        }

        public static string CHANGEPWD_WRONG {
            get {
                return ResourceManager.GetString("CHANGEPWD_WRONG", resourceCulture);
            }
        }

        public static string CHANGE_MODE_QUESTION {
            get {
                return ResourceManager.GetString("CHANGE_MODE_QUESTION", resourceCulture);
            }
        }

        public static string CHANGE_PWD {
            get {
                return ResourceManager.GetString("CHANGE_PWD", resourceCulture);
            }
        }

        public static string CHECKING_CONF {
            get {
                return ResourceManager.GetString("CHECKING_CONF", resourceCulture);
            }
        }

        public static string CHECKING_DEVICE {
            get {
                return ResourceManager.GetString("CHECKING_DEVICE", resourceCulture);
            }
        }

        public static string CHECK_FW_LP {
            get {
                return ResourceManager.GetString("CHECK_FW_LP", resourceCulture);
            }
        }

        public static string CHECK_MOBILE_DATA {
            get {
                return ResourceManager.GetString("CHECK_MOBILE_DATA", resourceCulture);
            }
        }

        public static string CHOOSE_NAME_DEVICE {
            get {
                return ResourceManager.GetString("CHOOSE_NAME_DEVICE", resourceCulture);
            }
        }

        public static string CITY {
            get {
                return ResourceManager.GetString("CITY", resourceCulture);
            }
        }
        
        public static string clear_sky {
            get {
                return ResourceManager.GetString("clear_sky", resourceCulture);
            }
        }
        
        public static string cold {
            get {
                return ResourceManager.GetString("cold", resourceCulture);
            }
        }

        public static string COMISSIONING_ERROR_EMPTY_USERORPASSWORD {
            get {
                return ResourceManager.GetString("COMISSIONING_ERROR_EMPTY_USERORPASSWORD", resourceCulture);
            }
        }

        public static string COMMISSIONING_ABORT {
            get {
                return ResourceManager.GetString("COMMISSIONING_ABORT", resourceCulture);
            }
        }

        public static string COMMISSIONING_CHOOSE_HOME {
            get {
                return ResourceManager.GetString("COMMISSIONING_CHOOSE_HOME", resourceCulture);
            }
        }

        public static string COMMISSIONING_CHOOSE_HOME_INFO {
            get {
                return ResourceManager.GetString("COMMISSIONING_CHOOSE_HOME_INFO", resourceCulture);
            }
        }

        public static string COMMISSIONING_CONNECT_TO_NETWORK {
            get {
                return ResourceManager.GetString("COMMISSIONING_CONNECT_TO_NETWORK", resourceCulture);
            }
        }

        public static string COMMISSIONING_ERROR {
            get {
                return ResourceManager.GetString("COMMISSIONING_ERROR", resourceCulture);
            }
        }

        public static string COMMISSIONING_ERROR_CONNECTION_UNAVAILABLE {
            get {
                return ResourceManager.GetString("COMMISSIONING_ERROR_CONNECTION_UNAVAILABLE", resourceCulture);
            }
        }

        public static string COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED {
            get {
                return ResourceManager.GetString("COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED", resourceCulture);
            }
        }

        public static string COMMISSIONING_ERROR_PORTAL_UNAVAILABLE {
            get {
                return ResourceManager.GetString("COMMISSIONING_ERROR_PORTAL_UNAVAILABLE", resourceCulture);
            }
        }

        public static string COMMISSIONING_FINAL_ERROR {
            get {
                return ResourceManager.GetString("COMMISSIONING_FINAL_ERROR", resourceCulture);
            }
        }

        public static string COMMISSIONING_FINDING_DEVICE {
            get {
                return ResourceManager.GetString("COMMISSIONING_FINDING_DEVICE", resourceCulture);
            }
        }

        public static string COMMISSIONING_FINDING_WIFI {
            get {
                return ResourceManager.GetString("COMMISSIONING_FINDING_WIFI", resourceCulture);
            }
        }

        public static string COMMISSIONING_FINISH {
            get {
                return ResourceManager.GetString("COMMISSIONING_FINISH", resourceCulture);
            }
        }

        public static string COMMISSIONING_INTERRUPTED {
            get {
                return ResourceManager.GetString("COMMISSIONING_INTERRUPTED", resourceCulture);
            }
        }

        public static string COMMISSIONING_MAKE_ASSOCIATION {
            get {
                return ResourceManager.GetString("COMMISSIONING_MAKE_ASSOCIATION", resourceCulture);
            }
        }

        public static string COMMISSIONING_NO_SERVER {
            get {
                return ResourceManager.GetString("COMMISSIONING_NO_SERVER", resourceCulture);
            }
        }

        public static string COMMISSIONING_REFRESH_LIST {
            get {
                return ResourceManager.GetString("COMMISSIONING_REFRESH_LIST", resourceCulture);
            }
        }

        public static string COMMISSIONING_SELECTDEVICE_WPS {
            get {
                return ResourceManager.GetString("COMMISSIONING_SELECTDEVICE_WPS", resourceCulture);
            }
        }

        public static string COMMISSIONING_SELECT_MODE_INFO1 {
            get {
                return ResourceManager.GetString("COMMISSIONING_SELECT_MODE_INFO1", resourceCulture);
            }
        }

        public static string COMMISSIONING_SELECT_MODE_MANUAL {
            get {
                return ResourceManager.GetString("COMMISSIONING_SELECT_MODE_MANUAL", resourceCulture);
            }
        }

        public static string COMMISSIONING_SELECT_MODE_TITLE {
            get {
                return ResourceManager.GetString("COMMISSIONING_SELECT_MODE_TITLE", resourceCulture);
            }
        }

        public static string COMMISSIONING_SELECT_MODE_WPS {
            get {
                return ResourceManager.GetString("COMMISSIONING_SELECT_MODE_WPS", resourceCulture);
            }
        }

        public static string COMMISSIONING_WRONG_WIFI {
            get {
                return ResourceManager.GetString("COMMISSIONING_WRONG_WIFI", resourceCulture);
            }
        }

        public static string CONFIGURATION_COMPLETED {
            get {
                return ResourceManager.GetString("CONFIGURATION_COMPLETED", resourceCulture);
            }
        }

        public static string CONFIRM_DELETE {
            get {
                return ResourceManager.GetString("CONFIRM_DELETE", resourceCulture);
            }
        }

        public static string CONFIRM_DELETE_ACCOUNT {
            get {
                return ResourceManager.GetString("CONFIRM_DELETE_ACCOUNT", resourceCulture);
            }
        }

        public static string CONFIRM_DELETE_GATEWAY {
            get {
                return ResourceManager.GetString("CONFIRM_DELETE_GATEWAY", resourceCulture);
            }
        }

        public static string CONFIRM_DELETE_GATEWAY_QUESTION {
            get {
                return ResourceManager.GetString("CONFIRM_DELETE_GATEWAY_QUESTION", resourceCulture);
            }
        }

        public static string CONFIRM_GEOLOCDISABLED {
            get {
                return ResourceManager.GetString("CONFIRM_GEOLOCDISABLED", resourceCulture);
            }
        }

        public static string CONFIRM_NEW_PWD {
            get {
                return ResourceManager.GetString("CONFIRM_NEW_PWD", resourceCulture);
            }
        }

        public static string CONFIRM_PWD {
            get {
                return ResourceManager.GetString("CONFIRM_PWD", resourceCulture);
            }
        }

        public static string CONFIRM_REGISTER {
            get {
                return ResourceManager.GetString("CONFIRM_REGISTER", resourceCulture);
            }
        }

        public static string CONFIRM_WIFI_CHANGE_LP {
            get {
                return ResourceManager.GetString("CONFIRM_WIFI_CHANGE_LP", resourceCulture);
            }
        }

        public static string CONFIRM_WIFI_CHANGE_MESSAGE_LP {
            get {
                return ResourceManager.GetString("CONFIRM_WIFI_CHANGE_MESSAGE_LP", resourceCulture);
            }
        }

        public static string CONNECTED_APPLICATIONS_LINK_TEXT {
            get {
                return ResourceManager.GetString("CONNECTED_APPLICATIONS_LINK_TEXT", resourceCulture);
            }
        }

        public static string CONNECTING_TO_DEVICE {
            get {
                return ResourceManager.GetString("CONNECTING_TO_DEVICE", resourceCulture);
            }
        }

        public static string CONNECTION_ATTEMPT {
            get {
                return ResourceManager.GetString("CONNECTION_ATTEMPT", resourceCulture);
            }
        }
        
        public static string CONNECTION_LOST_RESTORE {
            get {
                return ResourceManager.GetString("CONNECTION_LOST_RESTORE", resourceCulture);
            }
        }
        
        public static string CONTINUE {
            get {
                return ResourceManager.GetString("CONTINUE", resourceCulture);
            }
        }
        
        public static string CONTRACT_EXPIRED_LP {
            get {
                return ResourceManager.GetString("CONTRACT_EXPIRED_LP", resourceCulture);
            }
        }

        public static string COOLING_PROTECTION_TEMPERATURE {
            get {
                return ResourceManager.GetString("COOLING_PROTECTION_TEMPERATURE", resourceCulture);
            }
        }

        public static string COOLING_SYSTEM_TYPE {
            get {
                return ResourceManager.GetString("COOLING_SYSTEM_TYPE", resourceCulture);
            }
        }

        public static string COPY {
            get {
                return ResourceManager.GetString("COPY", resourceCulture);
            }
        }

        public static string COUNTRY {
            get {
                return ResourceManager.GetString("COUNTRY", resourceCulture);
            }
        }

        public static string COUNTRY_AD {
            get {
                return ResourceManager.GetString("COUNTRY_AD", resourceCulture);
            }
        }

        public static string COUNTRY_AE {
            get {
                return ResourceManager.GetString("COUNTRY_AE", resourceCulture);
            }
        }

        public static string COUNTRY_AF {
            get {
                return ResourceManager.GetString("COUNTRY_AF", resourceCulture);
            }
        }

        public static string COUNTRY_AG {
            get {
                return ResourceManager.GetString("COUNTRY_AG", resourceCulture);
            }
        }

        public static string COUNTRY_AI {
            get {
                return ResourceManager.GetString("COUNTRY_AI", resourceCulture);
            }
        }

        public static string COUNTRY_AL {
            get {
                return ResourceManager.GetString("COUNTRY_AL", resourceCulture);
            }
        }

        public static string COUNTRY_AM {
            get {
                return ResourceManager.GetString("COUNTRY_AM", resourceCulture);
            }
        }

        public static string COUNTRY_AN {
            get {
                return ResourceManager.GetString("COUNTRY_AN", resourceCulture);
            }
        }

        public static string COUNTRY_AO {
            get {
                return ResourceManager.GetString("COUNTRY_AO", resourceCulture);
            }
        }

        public static string COUNTRY_AQ {
            get {
                return ResourceManager.GetString("COUNTRY_AQ", resourceCulture);
            }
        }

        public static string COUNTRY_AR {
            get {
                return ResourceManager.GetString("COUNTRY_AR", resourceCulture);
            }
        }

        public static string COUNTRY_AS {
            get {
                return ResourceManager.GetString("COUNTRY_AS", resourceCulture);
            }
        }

        public static string COUNTRY_AT {
            get {
                return ResourceManager.GetString("COUNTRY_AT", resourceCulture);
            }
        }

        public static string COUNTRY_AU {
            get {
                return ResourceManager.GetString("COUNTRY_AU", resourceCulture);
            }
        }

        public static string COUNTRY_AW {
            get {
                return ResourceManager.GetString("COUNTRY_AW", resourceCulture);
            }
        }

        public static string COUNTRY_AX {
            get {
                return ResourceManager.GetString("COUNTRY_AX", resourceCulture);
            }
        }

        public static string COUNTRY_AZ {
            get {
                return ResourceManager.GetString("COUNTRY_AZ", resourceCulture);
            }
        }

        public static string COUNTRY_BA {
            get {
                return ResourceManager.GetString("COUNTRY_BA", resourceCulture);
            }
        }

        public static string COUNTRY_BB {
            get {
                return ResourceManager.GetString("COUNTRY_BB", resourceCulture);
            }
        }

        public static string COUNTRY_BD {
            get {
                return ResourceManager.GetString("COUNTRY_BD", resourceCulture);
            }
        }

        public static string COUNTRY_BE {
            get {
                return ResourceManager.GetString("COUNTRY_BE", resourceCulture);
            }
        }

        public static string COUNTRY_BF {
            get {
                return ResourceManager.GetString("COUNTRY_BF", resourceCulture);
            }
        }

        public static string COUNTRY_BG {
            get {
                return ResourceManager.GetString("COUNTRY_BG", resourceCulture);
            }
        }

        public static string COUNTRY_BH {
            get {
                return ResourceManager.GetString("COUNTRY_BH", resourceCulture);
            }
        }

        public static string COUNTRY_BI {
            get {
                return ResourceManager.GetString("COUNTRY_BI", resourceCulture);
            }
        }

        public static string COUNTRY_BJ {
            get {
                return ResourceManager.GetString("COUNTRY_BJ", resourceCulture);
            }
        }

        public static string COUNTRY_BL {
            get {
                return ResourceManager.GetString("COUNTRY_BL", resourceCulture);
            }
        }

        public static string COUNTRY_BM {
            get {
                return ResourceManager.GetString("COUNTRY_BM", resourceCulture);
            }
        }

        public static string COUNTRY_BN {
            get {
                return ResourceManager.GetString("COUNTRY_BN", resourceCulture);
            }
        }

        public static string COUNTRY_BO {
            get {
                return ResourceManager.GetString("COUNTRY_BO", resourceCulture);
            }
        }

        public static string COUNTRY_BQ {
            get {
                return ResourceManager.GetString("COUNTRY_BQ", resourceCulture);
            }
        }

        public static string COUNTRY_BR {
            get {
                return ResourceManager.GetString("COUNTRY_BR", resourceCulture);
            }
        }

        public static string COUNTRY_BS {
            get {
                return ResourceManager.GetString("COUNTRY_BS", resourceCulture);
            }
        }

        public static string COUNTRY_BT {
            get {
                return ResourceManager.GetString("COUNTRY_BT", resourceCulture);
            }
        }

        public static string COUNTRY_BV {
            get {
                return ResourceManager.GetString("COUNTRY_BV", resourceCulture);
            }
        }

        public static string COUNTRY_BW {
            get {
                return ResourceManager.GetString("COUNTRY_BW", resourceCulture);
            }
        }

        public static string COUNTRY_BY {
            get {
                return ResourceManager.GetString("COUNTRY_BY", resourceCulture);
            }
        }

        public static string COUNTRY_BZ {
            get {
                return ResourceManager.GetString("COUNTRY_BZ", resourceCulture);
            }
        }

        public static string COUNTRY_CA {
            get {
                return ResourceManager.GetString("COUNTRY_CA", resourceCulture);
            }
        }

        public static string COUNTRY_CC {
            get {
                return ResourceManager.GetString("COUNTRY_CC", resourceCulture);
            }
        }

        public static string COUNTRY_CD {
            get {
                return ResourceManager.GetString("COUNTRY_CD", resourceCulture);
            }
        }

        public static string COUNTRY_CF {
            get {
                return ResourceManager.GetString("COUNTRY_CF", resourceCulture);
            }
        }

        public static string COUNTRY_CG {
            get {
                return ResourceManager.GetString("COUNTRY_CG", resourceCulture);
            }
        }

        public static string COUNTRY_CH {
            get {
                return ResourceManager.GetString("COUNTRY_CH", resourceCulture);
            }
        }

        public static string COUNTRY_CI {
            get {
                return ResourceManager.GetString("COUNTRY_CI", resourceCulture);
            }
        }

        public static string COUNTRY_CK {
            get {
                return ResourceManager.GetString("COUNTRY_CK", resourceCulture);
            }
        }

        public static string COUNTRY_CL {
            get {
                return ResourceManager.GetString("COUNTRY_CL", resourceCulture);
            }
        }

        public static string COUNTRY_CM {
            get {
                return ResourceManager.GetString("COUNTRY_CM", resourceCulture);
            }
        }

        public static string COUNTRY_CN {
            get {
                return ResourceManager.GetString("COUNTRY_CN", resourceCulture);
            }
        }

        public static string COUNTRY_CO {
            get {
                return ResourceManager.GetString("COUNTRY_CO", resourceCulture);
            }
        }

        public static string COUNTRY_CR {
            get {
                return ResourceManager.GetString("COUNTRY_CR", resourceCulture);
            }
        }

        public static string COUNTRY_CU {
            get {
                return ResourceManager.GetString("COUNTRY_CU", resourceCulture);
            }
        }

        public static string COUNTRY_CV {
            get {
                return ResourceManager.GetString("COUNTRY_CV", resourceCulture);
            }
        }

        public static string COUNTRY_CW {
            get {
                return ResourceManager.GetString("COUNTRY_CW", resourceCulture);
            }
        }

        public static string COUNTRY_CX {
            get {
                return ResourceManager.GetString("COUNTRY_CX", resourceCulture);
            }
        }

        public static string COUNTRY_CY {
            get {
                return ResourceManager.GetString("COUNTRY_CY", resourceCulture);
            }
        }

        public static string COUNTRY_CZ {
            get {
                return ResourceManager.GetString("COUNTRY_CZ", resourceCulture);
            }
        }

        public static string COUNTRY_DE {
            get {
                return ResourceManager.GetString("COUNTRY_DE", resourceCulture);
            }
        }

        public static string COUNTRY_DJ {
            get {
                return ResourceManager.GetString("COUNTRY_DJ", resourceCulture);
            }
        }

        public static string COUNTRY_DK {
            get {
                return ResourceManager.GetString("COUNTRY_DK", resourceCulture);
            }
        }

        public static string COUNTRY_DM {
            get {
                return ResourceManager.GetString("COUNTRY_DM", resourceCulture);
            }
        }

        public static string COUNTRY_DO {
            get {
                return ResourceManager.GetString("COUNTRY_DO", resourceCulture);
            }
        }

        public static string COUNTRY_DZ {
            get {
                return ResourceManager.GetString("COUNTRY_DZ", resourceCulture);
            }
        }

        public static string COUNTRY_EC {
            get {
                return ResourceManager.GetString("COUNTRY_EC", resourceCulture);
            }
        }

        public static string COUNTRY_EE {
            get {
                return ResourceManager.GetString("COUNTRY_EE", resourceCulture);
            }
        }

        public static string COUNTRY_EG {
            get {
                return ResourceManager.GetString("COUNTRY_EG", resourceCulture);
            }
        }

        public static string COUNTRY_EH {
            get {
                return ResourceManager.GetString("COUNTRY_EH", resourceCulture);
            }
        }

        public static string COUNTRY_ER {
            get {
                return ResourceManager.GetString("COUNTRY_ER", resourceCulture);
            }
        }

        public static string COUNTRY_ES {
            get {
                return ResourceManager.GetString("COUNTRY_ES", resourceCulture);
            }
        }

        public static string COUNTRY_ET {
            get {
                return ResourceManager.GetString("COUNTRY_ET", resourceCulture);
            }
        }

        public static string COUNTRY_FI {
            get {
                return ResourceManager.GetString("COUNTRY_FI", resourceCulture);
            }
        }

        public static string COUNTRY_FJ {
            get {
                return ResourceManager.GetString("COUNTRY_FJ", resourceCulture);
            }
        }

        public static string COUNTRY_FK {
            get {
                return ResourceManager.GetString("COUNTRY_FK", resourceCulture);
            }
        }

        public static string COUNTRY_FM {
            get {
                return ResourceManager.GetString("COUNTRY_FM", resourceCulture);
            }
        }

        public static string COUNTRY_FO {
            get {
                return ResourceManager.GetString("COUNTRY_FO", resourceCulture);
            }
        }

        public static string COUNTRY_FR {
            get {
                return ResourceManager.GetString("COUNTRY_FR", resourceCulture);
            }
        }

        public static string COUNTRY_GA {
            get {
                return ResourceManager.GetString("COUNTRY_GA", resourceCulture);
            }
        }

        public static string COUNTRY_GB {
            get {
                return ResourceManager.GetString("COUNTRY_GB", resourceCulture);
            }
        }

        public static string COUNTRY_GD {
            get {
                return ResourceManager.GetString("COUNTRY_GD", resourceCulture);
            }
        }

        public static string COUNTRY_GE {
            get {
                return ResourceManager.GetString("COUNTRY_GE", resourceCulture);
            }
        }

        public static string COUNTRY_GF {
            get {
                return ResourceManager.GetString("COUNTRY_GF", resourceCulture);
            }
        }

        public static string COUNTRY_GG {
            get {
                return ResourceManager.GetString("COUNTRY_GG", resourceCulture);
            }
        }

        public static string COUNTRY_GH {
            get {
                return ResourceManager.GetString("COUNTRY_GH", resourceCulture);
            }
        }

        public static string COUNTRY_GI {
            get {
                return ResourceManager.GetString("COUNTRY_GI", resourceCulture);
            }
        }

        public static string COUNTRY_GL {
            get {
                return ResourceManager.GetString("COUNTRY_GL", resourceCulture);
            }
        }

        public static string COUNTRY_GM {
            get {
                return ResourceManager.GetString("COUNTRY_GM", resourceCulture);
            }
        }

        public static string COUNTRY_GN {
            get {
                return ResourceManager.GetString("COUNTRY_GN", resourceCulture);
            }
        }

        public static string COUNTRY_GP {
            get {
                return ResourceManager.GetString("COUNTRY_GP", resourceCulture);
            }
        }

        public static string COUNTRY_GQ {
            get {
                return ResourceManager.GetString("COUNTRY_GQ", resourceCulture);
            }
        }

        public static string COUNTRY_GR {
            get {
                return ResourceManager.GetString("COUNTRY_GR", resourceCulture);
            }
        }

        public static string COUNTRY_GS {
            get {
                return ResourceManager.GetString("COUNTRY_GS", resourceCulture);
            }
        }

        public static string COUNTRY_GT {
            get {
                return ResourceManager.GetString("COUNTRY_GT", resourceCulture);
            }
        }

        public static string COUNTRY_GU {
            get {
                return ResourceManager.GetString("COUNTRY_GU", resourceCulture);
            }
        }

        public static string COUNTRY_GW {
            get {
                return ResourceManager.GetString("COUNTRY_GW", resourceCulture);
            }
        }

        public static string COUNTRY_GY {
            get {
                return ResourceManager.GetString("COUNTRY_GY", resourceCulture);
            }
        }

        public static string COUNTRY_HK {
            get {
                return ResourceManager.GetString("COUNTRY_HK", resourceCulture);
            }
        }

        public static string COUNTRY_HM {
            get {
                return ResourceManager.GetString("COUNTRY_HM", resourceCulture);
            }
        }

        public static string COUNTRY_HN {
            get {
                return ResourceManager.GetString("COUNTRY_HN", resourceCulture);
            }
        }

        public static string COUNTRY_HR {
            get {
                return ResourceManager.GetString("COUNTRY_HR", resourceCulture);
            }
        }

        public static string COUNTRY_HT {
            get {
                return ResourceManager.GetString("COUNTRY_HT", resourceCulture);
            }
        }

        public static string COUNTRY_HU {
            get {
                return ResourceManager.GetString("COUNTRY_HU", resourceCulture);
            }
        }

        public static string COUNTRY_ID {
            get {
                return ResourceManager.GetString("COUNTRY_ID", resourceCulture);
            }
        }

        public static string COUNTRY_IE {
            get {
                return ResourceManager.GetString("COUNTRY_IE", resourceCulture);
            }
        }

        public static string COUNTRY_IL {
            get {
                return ResourceManager.GetString("COUNTRY_IL", resourceCulture);
            }
        }

        public static string COUNTRY_IM {
            get {
                return ResourceManager.GetString("COUNTRY_IM", resourceCulture);
            }
        }

        public static string COUNTRY_IN {
            get {
                return ResourceManager.GetString("COUNTRY_IN", resourceCulture);
            }
        }

        public static string COUNTRY_IO {
            get {
                return ResourceManager.GetString("COUNTRY_IO", resourceCulture);
            }
        }

        public static string COUNTRY_IQ {
            get {
                return ResourceManager.GetString("COUNTRY_IQ", resourceCulture);
            }
        }

        public static string COUNTRY_IR {
            get {
                return ResourceManager.GetString("COUNTRY_IR", resourceCulture);
            }
        }

        public static string COUNTRY_IS {
            get {
                return ResourceManager.GetString("COUNTRY_IS", resourceCulture);
            }
        }

        public static string COUNTRY_IT {
            get {
                return ResourceManager.GetString("COUNTRY_IT", resourceCulture);
            }
        }

        public static string COUNTRY_JE {
            get {
                return ResourceManager.GetString("COUNTRY_JE", resourceCulture);
            }
        }

        public static string COUNTRY_JM {
            get {
                return ResourceManager.GetString("COUNTRY_JM", resourceCulture);
            }
        }

        public static string COUNTRY_JO {
            get {
                return ResourceManager.GetString("COUNTRY_JO", resourceCulture);
            }
        }

        public static string COUNTRY_JP {
            get {
                return ResourceManager.GetString("COUNTRY_JP", resourceCulture);
            }
        }

        public static string COUNTRY_KE {
            get {
                return ResourceManager.GetString("COUNTRY_KE", resourceCulture);
            }
        }

        public static string COUNTRY_KG {
            get {
                return ResourceManager.GetString("COUNTRY_KG", resourceCulture);
            }
        }

        public static string COUNTRY_KH {
            get {
                return ResourceManager.GetString("COUNTRY_KH", resourceCulture);
            }
        }

        public static string COUNTRY_KI {
            get {
                return ResourceManager.GetString("COUNTRY_KI", resourceCulture);
            }
        }

        public static string COUNTRY_KM {
            get {
                return ResourceManager.GetString("COUNTRY_KM", resourceCulture);
            }
        }

        public static string COUNTRY_KN {
            get {
                return ResourceManager.GetString("COUNTRY_KN", resourceCulture);
            }
        }

        public static string COUNTRY_KP {
            get {
                return ResourceManager.GetString("COUNTRY_KP", resourceCulture);
            }
        }

        public static string COUNTRY_KR {
            get {
                return ResourceManager.GetString("COUNTRY_KR", resourceCulture);
            }
        }

        public static string COUNTRY_KW {
            get {
                return ResourceManager.GetString("COUNTRY_KW", resourceCulture);
            }
        }

        public static string COUNTRY_KY {
            get {
                return ResourceManager.GetString("COUNTRY_KY", resourceCulture);
            }
        }

        public static string COUNTRY_KZ {
            get {
                return ResourceManager.GetString("COUNTRY_KZ", resourceCulture);
            }
        }

        public static string COUNTRY_LA {
            get {
                return ResourceManager.GetString("COUNTRY_LA", resourceCulture);
            }
        }

        public static string COUNTRY_LB {
            get {
                return ResourceManager.GetString("COUNTRY_LB", resourceCulture);
            }
        }

        public static string COUNTRY_LC {
            get {
                return ResourceManager.GetString("COUNTRY_LC", resourceCulture);
            }
        }

        public static string COUNTRY_LI {
            get {
                return ResourceManager.GetString("COUNTRY_LI", resourceCulture);
            }
        }

        public static string COUNTRY_LK {
            get {
                return ResourceManager.GetString("COUNTRY_LK", resourceCulture);
            }
        }

        public static string COUNTRY_LR {
            get {
                return ResourceManager.GetString("COUNTRY_LR", resourceCulture);
            }
        }

        public static string COUNTRY_LS {
            get {
                return ResourceManager.GetString("COUNTRY_LS", resourceCulture);
            }
        }

        public static string COUNTRY_LT {
            get {
                return ResourceManager.GetString("COUNTRY_LT", resourceCulture);
            }
        }

        public static string COUNTRY_LU {
            get {
                return ResourceManager.GetString("COUNTRY_LU", resourceCulture);
            }
        }

        public static string COUNTRY_LV {
            get {
                return ResourceManager.GetString("COUNTRY_LV", resourceCulture);
            }
        }

        public static string COUNTRY_LY {
            get {
                return ResourceManager.GetString("COUNTRY_LY", resourceCulture);
            }
        }

        public static string COUNTRY_MA {
            get {
                return ResourceManager.GetString("COUNTRY_MA", resourceCulture);
            }
        }

        public static string COUNTRY_MC {
            get {
                return ResourceManager.GetString("COUNTRY_MC", resourceCulture);
            }
        }

        public static string COUNTRY_MD {
            get {
                return ResourceManager.GetString("COUNTRY_MD", resourceCulture);
            }
        }

        public static string COUNTRY_ME {
            get {
                return ResourceManager.GetString("COUNTRY_ME", resourceCulture);
            }
        }

        public static string COUNTRY_MF {
            get {
                return ResourceManager.GetString("COUNTRY_MF", resourceCulture);
            }
        }

        public static string COUNTRY_MG {
            get {
                return ResourceManager.GetString("COUNTRY_MG", resourceCulture);
            }
        }

        public static string COUNTRY_MH {
            get {
                return ResourceManager.GetString("COUNTRY_MH", resourceCulture);
            }
        }

        public static string COUNTRY_MK {
            get {
                return ResourceManager.GetString("COUNTRY_MK", resourceCulture);
            }
        }

        public static string COUNTRY_ML {
            get {
                return ResourceManager.GetString("COUNTRY_ML", resourceCulture);
            }
        }

        public static string COUNTRY_MM {
            get {
                return ResourceManager.GetString("COUNTRY_MM", resourceCulture);
            }
        }

        public static string COUNTRY_MN {
            get {
                return ResourceManager.GetString("COUNTRY_MN", resourceCulture);
            }
        }

        public static string COUNTRY_MO {
            get {
                return ResourceManager.GetString("COUNTRY_MO", resourceCulture);
            }
        }

        public static string COUNTRY_MP {
            get {
                return ResourceManager.GetString("COUNTRY_MP", resourceCulture);
            }
        }

        public static string COUNTRY_MQ {
            get {
                return ResourceManager.GetString("COUNTRY_MQ", resourceCulture);
            }
        }

        public static string COUNTRY_MR {
            get {
                return ResourceManager.GetString("COUNTRY_MR", resourceCulture);
            }
        }

        public static string COUNTRY_MS {
            get {
                return ResourceManager.GetString("COUNTRY_MS", resourceCulture);
            }
        }

        public static string COUNTRY_MT {
            get {
                return ResourceManager.GetString("COUNTRY_MT", resourceCulture);
            }
        }

        public static string COUNTRY_MU {
            get {
                return ResourceManager.GetString("COUNTRY_MU", resourceCulture);
            }
        }

        public static string COUNTRY_MV {
            get {
                return ResourceManager.GetString("COUNTRY_MV", resourceCulture);
            }
        }

        public static string COUNTRY_MW {
            get {
                return ResourceManager.GetString("COUNTRY_MW", resourceCulture);
            }
        }

        public static string COUNTRY_MX {
            get {
                return ResourceManager.GetString("COUNTRY_MX", resourceCulture);
            }
        }

        public static string COUNTRY_MY {
            get {
                return ResourceManager.GetString("COUNTRY_MY", resourceCulture);
            }
        }

        public static string COUNTRY_MZ {
            get {
                return ResourceManager.GetString("COUNTRY_MZ", resourceCulture);
            }
        }

        public static string COUNTRY_NA {
            get {
                return ResourceManager.GetString("COUNTRY_NA", resourceCulture);
            }
        }

        public static string COUNTRY_NC {
            get {
                return ResourceManager.GetString("COUNTRY_NC", resourceCulture);
            }
        }

        public static string COUNTRY_NE {
            get {
                return ResourceManager.GetString("COUNTRY_NE", resourceCulture);
            }
        }

        public static string COUNTRY_NF {
            get {
                return ResourceManager.GetString("COUNTRY_NF", resourceCulture);
            }
        }

        public static string COUNTRY_NG {
            get {
                return ResourceManager.GetString("COUNTRY_NG", resourceCulture);
            }
        }

        public static string COUNTRY_NI {
            get {
                return ResourceManager.GetString("COUNTRY_NI", resourceCulture);
            }
        }

        public static string COUNTRY_NL {
            get {
                return ResourceManager.GetString("COUNTRY_NL", resourceCulture);
            }
        }

        public static string COUNTRY_NO {
            get {
                return ResourceManager.GetString("COUNTRY_NO", resourceCulture);
            }
        }

        public static string COUNTRY_NP {
            get {
                return ResourceManager.GetString("COUNTRY_NP", resourceCulture);
            }
        }

        public static string COUNTRY_NR {
            get {
                return ResourceManager.GetString("COUNTRY_NR", resourceCulture);
            }
        }

        public static string COUNTRY_NU {
            get {
                return ResourceManager.GetString("COUNTRY_NU", resourceCulture);
            }
        }

        public static string COUNTRY_NZ {
            get {
                return ResourceManager.GetString("COUNTRY_NZ", resourceCulture);
            }
        }

        public static string COUNTRY_OM {
            get {
                return ResourceManager.GetString("COUNTRY_OM", resourceCulture);
            }
        }

        public static string COUNTRY_PA {
            get {
                return ResourceManager.GetString("COUNTRY_PA", resourceCulture);
            }
        }

        public static string COUNTRY_PE {
            get {
                return ResourceManager.GetString("COUNTRY_PE", resourceCulture);
            }
        }

        public static string COUNTRY_PF {
            get {
                return ResourceManager.GetString("COUNTRY_PF", resourceCulture);
            }
        }

        public static string COUNTRY_PG {
            get {
                return ResourceManager.GetString("COUNTRY_PG", resourceCulture);
            }
        }

        public static string COUNTRY_PH {
            get {
                return ResourceManager.GetString("COUNTRY_PH", resourceCulture);
            }
        }

        public static string COUNTRY_PK {
            get {
                return ResourceManager.GetString("COUNTRY_PK", resourceCulture);
            }
        }

        public static string COUNTRY_PL {
            get {
                return ResourceManager.GetString("COUNTRY_PL", resourceCulture);
            }
        }

        public static string COUNTRY_PM {
            get {
                return ResourceManager.GetString("COUNTRY_PM", resourceCulture);
            }
        }

        public static string COUNTRY_PN {
            get {
                return ResourceManager.GetString("COUNTRY_PN", resourceCulture);
            }
        }

        public static string COUNTRY_PR {
            get {
                return ResourceManager.GetString("COUNTRY_PR", resourceCulture);
            }
        }

        public static string COUNTRY_PS {
            get {
                return ResourceManager.GetString("COUNTRY_PS", resourceCulture);
            }
        }

        public static string COUNTRY_PT {
            get {
                return ResourceManager.GetString("COUNTRY_PT", resourceCulture);
            }
        }

        public static string COUNTRY_PW {
            get {
                return ResourceManager.GetString("COUNTRY_PW", resourceCulture);
            }
        }

        public static string COUNTRY_PY {
            get {
                return ResourceManager.GetString("COUNTRY_PY", resourceCulture);
            }
        }

        public static string COUNTRY_QA {
            get {
                return ResourceManager.GetString("COUNTRY_QA", resourceCulture);
            }
        }

        public static string COUNTRY_RE {
            get {
                return ResourceManager.GetString("COUNTRY_RE", resourceCulture);
            }
        }

        public static string COUNTRY_RO {
            get {
                return ResourceManager.GetString("COUNTRY_RO", resourceCulture);
            }
        }

        public static string COUNTRY_RS {
            get {
                return ResourceManager.GetString("COUNTRY_RS", resourceCulture);
            }
        }

        public static string COUNTRY_RU {
            get {
                return ResourceManager.GetString("COUNTRY_RU", resourceCulture);
            }
        }

        public static string COUNTRY_RW {
            get {
                return ResourceManager.GetString("COUNTRY_RW", resourceCulture);
            }
        }

        public static string COUNTRY_SA {
            get {
                return ResourceManager.GetString("COUNTRY_SA", resourceCulture);
            }
        }

        public static string COUNTRY_SB {
            get {
                return ResourceManager.GetString("COUNTRY_SB", resourceCulture);
            }
        }

        public static string COUNTRY_SC {
            get {
                return ResourceManager.GetString("COUNTRY_SC", resourceCulture);
            }
        }

        public static string COUNTRY_SD {
            get {
                return ResourceManager.GetString("COUNTRY_SD", resourceCulture);
            }
        }

        public static string COUNTRY_SE {
            get {
                return ResourceManager.GetString("COUNTRY_SE", resourceCulture);
            }
        }

        public static string COUNTRY_SG {
            get {
                return ResourceManager.GetString("COUNTRY_SG", resourceCulture);
            }
        }

        public static string COUNTRY_SH {
            get {
                return ResourceManager.GetString("COUNTRY_SH", resourceCulture);
            }
        }

        public static string COUNTRY_SI {
            get {
                return ResourceManager.GetString("COUNTRY_SI", resourceCulture);
            }
        }

        public static string COUNTRY_SJ {
            get {
                return ResourceManager.GetString("COUNTRY_SJ", resourceCulture);
            }
        }

        public static string COUNTRY_SK {
            get {
                return ResourceManager.GetString("COUNTRY_SK", resourceCulture);
            }
        }

        public static string COUNTRY_SL {
            get {
                return ResourceManager.GetString("COUNTRY_SL", resourceCulture);
            }
        }

        public static string COUNTRY_SM {
            get {
                return ResourceManager.GetString("COUNTRY_SM", resourceCulture);
            }
        }

        public static string COUNTRY_SN {
            get {
                return ResourceManager.GetString("COUNTRY_SN", resourceCulture);
            }
        }

        public static string COUNTRY_SO {
            get {
                return ResourceManager.GetString("COUNTRY_SO", resourceCulture);
            }
        }

        public static string COUNTRY_SR {
            get {
                return ResourceManager.GetString("COUNTRY_SR", resourceCulture);
            }
        }

        public static string COUNTRY_SS {
            get {
                return ResourceManager.GetString("COUNTRY_SS", resourceCulture);
            }
        }

        public static string COUNTRY_ST {
            get {
                return ResourceManager.GetString("COUNTRY_ST", resourceCulture);
            }
        }

        public static string COUNTRY_SV {
            get {
                return ResourceManager.GetString("COUNTRY_SV", resourceCulture);
            }
        }

        public static string COUNTRY_SX {
            get {
                return ResourceManager.GetString("COUNTRY_SX", resourceCulture);
            }
        }

        public static string COUNTRY_SY {
            get {
                return ResourceManager.GetString("COUNTRY_SY", resourceCulture);
            }
        }

        public static string COUNTRY_SZ {
            get {
                return ResourceManager.GetString("COUNTRY_SZ", resourceCulture);
            }
        }

        public static string COUNTRY_TC {
            get {
                return ResourceManager.GetString("COUNTRY_TC", resourceCulture);
            }
        }

        public static string COUNTRY_TD {
            get {
                return ResourceManager.GetString("COUNTRY_TD", resourceCulture);
            }
        }

        public static string COUNTRY_TF {
            get {
                return ResourceManager.GetString("COUNTRY_TF", resourceCulture);
            }
        }

        public static string COUNTRY_TG {
            get {
                return ResourceManager.GetString("COUNTRY_TG", resourceCulture);
            }
        }

        public static string COUNTRY_TH {
            get {
                return ResourceManager.GetString("COUNTRY_TH", resourceCulture);
            }
        }

        public static string COUNTRY_TJ {
            get {
                return ResourceManager.GetString("COUNTRY_TJ", resourceCulture);
            }
        }

        public static string COUNTRY_TK {
            get {
                return ResourceManager.GetString("COUNTRY_TK", resourceCulture);
            }
        }

        public static string COUNTRY_TL {
            get {
                return ResourceManager.GetString("COUNTRY_TL", resourceCulture);
            }
        }

        public static string COUNTRY_TM {
            get {
                return ResourceManager.GetString("COUNTRY_TM", resourceCulture);
            }
        }

        public static string COUNTRY_TN {
            get {
                return ResourceManager.GetString("COUNTRY_TN", resourceCulture);
            }
        }

        public static string COUNTRY_TO {
            get {
                return ResourceManager.GetString("COUNTRY_TO", resourceCulture);
            }
        }

        public static string COUNTRY_TR {
            get {
                return ResourceManager.GetString("COUNTRY_TR", resourceCulture);
            }
        }

        public static string COUNTRY_TT {
            get {
                return ResourceManager.GetString("COUNTRY_TT", resourceCulture);
            }
        }

        public static string COUNTRY_TV {
            get {
                return ResourceManager.GetString("COUNTRY_TV", resourceCulture);
            }
        }

        public static string COUNTRY_TW {
            get {
                return ResourceManager.GetString("COUNTRY_TW", resourceCulture);
            }
        }

        public static string COUNTRY_TZ {
            get {
                return ResourceManager.GetString("COUNTRY_TZ", resourceCulture);
            }
        }

        public static string COUNTRY_UA {
            get {
                return ResourceManager.GetString("COUNTRY_UA", resourceCulture);
            }
        }

        public static string COUNTRY_UG {
            get {
                return ResourceManager.GetString("COUNTRY_UG", resourceCulture);
            }
        }

        public static string COUNTRY_UM {
            get {
                return ResourceManager.GetString("COUNTRY_UM", resourceCulture);
            }
        }

        public static string COUNTRY_US {
            get {
                return ResourceManager.GetString("COUNTRY_US", resourceCulture);
            }
        }

        public static string COUNTRY_UY {
            get {
                return ResourceManager.GetString("COUNTRY_UY", resourceCulture);
            }
        }

        public static string COUNTRY_UZ {
            get {
                return ResourceManager.GetString("COUNTRY_UZ", resourceCulture);
            }
        }

        public static string COUNTRY_VA {
            get {
                return ResourceManager.GetString("COUNTRY_VA", resourceCulture);
            }
        }

        public static string COUNTRY_VC {
            get {
                return ResourceManager.GetString("COUNTRY_VC", resourceCulture);
            }
        }

        public static string COUNTRY_VE {
            get {
                return ResourceManager.GetString("COUNTRY_VE", resourceCulture);
            }
        }

        public static string COUNTRY_VG {
            get {
                return ResourceManager.GetString("COUNTRY_VG", resourceCulture);
            }
        }

        public static string COUNTRY_VI {
            get {
                return ResourceManager.GetString("COUNTRY_VI", resourceCulture);
            }
        }

        public static string COUNTRY_VN {
            get {
                return ResourceManager.GetString("COUNTRY_VN", resourceCulture);
            }
        }

        public static string COUNTRY_VU {
            get {
                return ResourceManager.GetString("COUNTRY_VU", resourceCulture);
            }
        }

        public static string COUNTRY_WF {
            get {
                return ResourceManager.GetString("COUNTRY_WF", resourceCulture);
            }
        }

        public static string COUNTRY_WS {
            get {
                return ResourceManager.GetString("COUNTRY_WS", resourceCulture);
            }
        }

        public static string COUNTRY_YE {
            get {
                return ResourceManager.GetString("COUNTRY_YE", resourceCulture);
            }
        }

        public static string COUNTRY_YT {
            get {
                return ResourceManager.GetString("COUNTRY_YT", resourceCulture);
            }
        }

        public static string COUNTRY_ZA {
            get {
                return ResourceManager.GetString("COUNTRY_ZA", resourceCulture);
            }
        }

        public static string COUNTRY_ZM {
            get {
                return ResourceManager.GetString("COUNTRY_ZM", resourceCulture);
            }
        }

        public static string COUNTRY_ZW {
            get {
                return ResourceManager.GetString("COUNTRY_ZW", resourceCulture);
            }
        }

        public static string CREATEUSERKO {
            get {
                return ResourceManager.GetString("CREATEUSERKO", resourceCulture);
            }
        }

        public static string CREATEUSEROK {
            get {
                return ResourceManager.GetString("CREATEUSEROK", resourceCulture);
            }
        }

        public static string CREATE_ACCOUNT {
            get {
                return ResourceManager.GetString("CREATE_ACCOUNT", resourceCulture);
            }
        }

        public static string CREATE_USER {
            get {
                return ResourceManager.GetString("CREATE_USER", resourceCulture);
            }
        }

        public static string CREATION_GATEWAY {
            get {
                return ResourceManager.GetString("CREATION_GATEWAY", resourceCulture);
            }
        }

        public static string CREATION_PLANT {
            get {
                return ResourceManager.GetString("CREATION_PLANT", resourceCulture);
            }
        }

        public static string DASHBOARD_ALL_HOUSE_ACTION {
            get {
                return ResourceManager.GetString("DASHBOARD_ALL_HOUSE_ACTION", resourceCulture);
            }
        }

        public static string DATA_PERMISSION {
            get {
                return ResourceManager.GetString("DATA_PERMISSION", resourceCulture);
            }
        }

        public static string DATA_PERMISSION_SETTINGS {
            get {
                return ResourceManager.GetString("DATA_PERMISSION_SETTINGS", resourceCulture);
            }
        }

        public static string DATA_SYNC {
            get {
                return ResourceManager.GetString("DATA_SYNC", resourceCulture);
            }
        }

        public static string DATE_AND_TIME {
            get {
                return ResourceManager.GetString("DATE_AND_TIME", resourceCulture);
            }
        }

        public static string DECLINE_LP {
            get {
                return ResourceManager.GetString("DECLINE_LP", resourceCulture);
            }
        }

        public static string DEFAULT_NAME_DEVICE {
            get {
                return ResourceManager.GetString("DEFAULT_NAME_DEVICE", resourceCulture);
            }
        }

        public static string DEFAULT_NAME_PROGRAM {
            get {
                return ResourceManager.GetString("DEFAULT_NAME_PROGRAM", resourceCulture);
            }
        }

        public static string DEFINE_NAME {
            get {
                return ResourceManager.GetString("DEFINE_NAME", resourceCulture);
            }
        }

        public static string DEFINE_NAME_PLANT {
            get {
                return ResourceManager.GetString("DEFINE_NAME_PLANT", resourceCulture);
            }
        }

        public static string DELACCOUNTFINAL {
            get {
                return ResourceManager.GetString("DELACCOUNTFINAL", resourceCulture);
            }
        }

        public static string DELACCOUNTWARNING {
            get {
                return ResourceManager.GetString("DELACCOUNTWARNING", resourceCulture);
            }
        }

        public static string DELETEACCOUNT {
            get {
                return ResourceManager.GetString("DELETEACCOUNT", resourceCulture);
            }
        }

        public static string DELETE_FEDERATION_WARNING {
            get {
                return ResourceManager.GetString("DELETE_FEDERATION_WARNING", resourceCulture);
            }
        }

        public static string DELETE_PROGRAM_QUESTION {
            get {
                return ResourceManager.GetString("DELETE_PROGRAM_QUESTION", resourceCulture);
            }
        }

        public static string DELETE_USER {
            get {
                return ResourceManager.GetString("DELETE_USER", resourceCulture);
            }
        }

        public static string DELETE_warning_user_interface_enable {
            get {
                return ResourceManager.GetString("DELETE_warning_user_interface_enable", resourceCulture);
            }
        }

        public static string DELUSERKO {
            get {
                return ResourceManager.GetString("DELUSERKO", resourceCulture);
            }
        }

        public static string DELUSEROK {
            get {
                return ResourceManager.GetString("DELUSEROK", resourceCulture);
            }
        }

        public static string DEVICE {
            get {
                return ResourceManager.GetString("DEVICE", resourceCulture);
            }
        }

        public static string DEVICE_NOT_ANSWER {
            get {
                return ResourceManager.GetString("DEVICE_NOT_ANSWER", resourceCulture);
            }
        }
        
        public static string DEVICE_NOT_CONNECTED {
            get {
                return ResourceManager.GetString("DEVICE_NOT_CONNECTED", resourceCulture);
            }
        }

        public static string DISCONNECT {
            get {
                return ResourceManager.GetString("DISCONNECT", resourceCulture);
            }
        }

        public static string DONT_LOCALIZE_PLANT {
            get {
                return ResourceManager.GetString("DONT_LOCALIZE_PLANT", resourceCulture);
            }
        }
        
        public static string drizzle {
            get {
                return ResourceManager.GetString("drizzle", resourceCulture);
            }
        }
        
        public static string drizzle_rain {
            get {
                return ResourceManager.GetString("drizzle_rain", resourceCulture);
            }
        }
        
        public static string dust {
            get {
                return ResourceManager.GetString("dust", resourceCulture);
            }
        }

        public static string EDIT_LOCATION {
            get {
                return ResourceManager.GetString("EDIT_LOCATION", resourceCulture);
            }
        }

        public static string EMAIL_LP {
            get {
                return ResourceManager.GetString("EMAIL_LP", resourceCulture);
            }
        }

        public static string EMAILADDR {
            get {
                return ResourceManager.GetString("EMAILADDR", resourceCulture);
            }
        }
        
        public static string EMAIL_ALREADY_USED {
            get {
                return ResourceManager.GetString("EMAIL_ALREADY_USED", resourceCulture);
            }
        }
        
        public static string EMPTY_ADDRESS_ERROR {
            get {
                return ResourceManager.GetString("EMPTY_ADDRESS_ERROR", resourceCulture);
            }
        }
        
        public static string EMPTY_PLANT_NAME_ERROR {
            get {
                return ResourceManager.GetString("EMPTY_PLANT_NAME_ERROR", resourceCulture);
            }
        }

        public static string ENABLE_TOUCH_INTERFACE {
            get {
                return ResourceManager.GetString("ENABLE_TOUCH_INTERFACE", resourceCulture);
            }
        }

        public static string END {
            get {
                return ResourceManager.GetString("END", resourceCulture);
            }
        }

        public static string ERROR_EMPTY_ADDRESS_LOCATIONSERVICES_ENABLED {
            get {
                return ResourceManager.GetString("ERROR_EMPTY_ADDRESS_LOCATIONSERVICES_ENABLED", resourceCulture);
            }
        }

        public static string ERROR_RENAME {
            get {
                return ResourceManager.GetString("ERROR_RENAME", resourceCulture);
            }
        }

        public static string ERR_SELECT_HOME {
            get {
                return ResourceManager.GetString("ERR_SELECT_HOME", resourceCulture);
            }
        }

        public static string EXIT_LP {
            get {
                return ResourceManager.GetString("EXIT_LP", resourceCulture);
            }
        }

        public static string EXPORT_LOG {
            get {
                return ResourceManager.GetString("EXPORT_LOG", resourceCulture);
            }
        }
        
        public static string extreme_rain {
            get {
                return ResourceManager.GetString("extreme_rain", resourceCulture);
            }
        }

        public static string FAHRENHEIT {
            get {
                return ResourceManager.GetString("FAHRENHEIT", resourceCulture);
            }
        }

        public static string FANCOILS {
            get {
                return ResourceManager.GetString("FANCOILS", resourceCulture);
            }
        }

        public static string FEDERATION_ACCOUNT_ALREADY_FEDERATED {
            get {
                return ResourceManager.GetString("FEDERATION_ACCOUNT_ALREADY_FEDERATED", resourceCulture);
            }
        }

        public static string FEDERATION_ACCOUNT_NOT_CONNECTED {
            get {
                return ResourceManager.GetString("FEDERATION_ACCOUNT_NOT_CONNECTED", resourceCulture);
            }
        }

        public static string FEDERATION_ERROR_RETRY {
            get {
                return ResourceManager.GetString("FEDERATION_ERROR_RETRY", resourceCulture);
            }
        }

        public static string FEDERATION_POST_ERROR {
            get {
                return ResourceManager.GetString("FEDERATION_POST_ERROR", resourceCulture);
            }
        }
        
        public static string few_clouds {
            get {
                return ResourceManager.GetString("few_clouds", resourceCulture);
            }
        }
        
        public static string fog {
            get {
                return ResourceManager.GetString("fog", resourceCulture);
            }
        }

        public static string FORGOT_PWD {
            get {
                return ResourceManager.GetString("FORGOT_PWD", resourceCulture);
            }
        }
        
        public static string freezing_rain {
            get {
                return ResourceManager.GetString("freezing_rain", resourceCulture);
            }
        }
        
        public static string fresh_breeze {
            get {
                return ResourceManager.GetString("fresh_breeze", resourceCulture);
            }
        }
        
        public static string Friday {
            get {
                return ResourceManager.GetString("Friday", resourceCulture);
            }
        }
        
        public static string Friday_short {
            get {
                return ResourceManager.GetString("Friday_short", resourceCulture);
            }
        }

        public static string FW_UPDATE_AVAILABLE {
            get {
                return ResourceManager.GetString("FW_UPDATE_AVAILABLE", resourceCulture);
            }
        }
        
        public static string gale {
            get {
                return ResourceManager.GetString("gale", resourceCulture);
            }
        }

        public static string GENERIC_ERROR {
            get {
                return ResourceManager.GetString("GENERIC_ERROR", resourceCulture);
            }
        }

        public static string gentle_breeze {
            get {
                return ResourceManager.GetString("gentle_breeze", resourceCulture);
            }
        }

        public static string GEOLOCALIZATION_IMPOSSIBLE {
            get {
                return ResourceManager.GetString("GEOLOCALIZATION_IMPOSSIBLE", resourceCulture);
            }
        }

        public static string GEOLOCATION_ERROR {
            get {
                return ResourceManager.GetString("GEOLOCATION_ERROR", resourceCulture);
            }
        }

        public static string GETUSERDATAKO {
            get {
                return ResourceManager.GetString("GETUSERDATAKO", resourceCulture);
            }
        }

        public static string GETUSERDATAOK {
            get {
                return ResourceManager.GetString("GETUSERDATAOK", resourceCulture);
            }
        }
        
        public static string GETUSERPLANTS_ERROR {
            get {
                return ResourceManager.GetString("GETUSERPLANTS_ERROR", resourceCulture);
            }
        }
        
        public static string GETUSERPLANTS_LOGINERROR {
            get {
                return ResourceManager.GetString("GETUSERPLANTS_LOGINERROR", resourceCulture);
            }
        }

        public static string GIVE_CONSENT {
            get {
                return ResourceManager.GetString("GIVE_CONSENT", resourceCulture);
            }
        }

        public static string GOTIT {
            get {
                return ResourceManager.GetString("GOTIT", resourceCulture);
            }
        }

        public static string GPS_ADDRESS_RESOLUTION_ERROR {
            get {
                return ResourceManager.GetString("GPS_ADDRESS_RESOLUTION_ERROR", resourceCulture);
            }
        }
        
        public static string hail {
            get {
                return ResourceManager.GetString("hail", resourceCulture);
            }
        }
        
        public static string haze {
            get {
                return ResourceManager.GetString("haze", resourceCulture);
            }
        }

        public static string HEATING_PROTECTION_TEMPERATURE {
            get {
                return ResourceManager.GetString("HEATING_PROTECTION_TEMPERATURE", resourceCulture);
            }
        }

        public static string HEATING_SYSTEM_TYPE {
            get {
                return ResourceManager.GetString("HEATING_SYSTEM_TYPE", resourceCulture);
            }
        }
        
        public static string heavy_intensity_drizzle {
            get {
                return ResourceManager.GetString("heavy_intensity_drizzle", resourceCulture);
            }
        }
        
        public static string heavy_intensity_drizzle_rain {
            get {
                return ResourceManager.GetString("heavy_intensity_drizzle_rain", resourceCulture);
            }
        }
        
        public static string heavy_intensity_rain {
            get {
                return ResourceManager.GetString("heavy_intensity_rain", resourceCulture);
            }
        }
        
        public static string heavy_intensity_shower_rain {
            get {
                return ResourceManager.GetString("heavy_intensity_shower_rain", resourceCulture);
            }
        }
        
        public static string heavy_shower_rain_and_drizzle {
            get {
                return ResourceManager.GetString("heavy_shower_rain_and_drizzle", resourceCulture);
            }
        }
        
        public static string heavy_shower_snow {
            get {
                return ResourceManager.GetString("heavy_shower_snow", resourceCulture);
            }
        }
        
        public static string heavy_snow {
            get {
                return ResourceManager.GetString("heavy_snow", resourceCulture);
            }
        }
        
        public static string heavy_thunderstorm {
            get {
                return ResourceManager.GetString("heavy_thunderstorm", resourceCulture);
            }
        }
        
        public static string HelpCustomerService {
            get {
                return ResourceManager.GetString("HelpCustomerService", resourceCulture);
            }
        }
        
        public static string HelpReportProblem {
            get {
                return ResourceManager.GetString("HelpReportProblem", resourceCulture);
            }
        }
        
        public static string high_wind_near_gale {
            get {
                return ResourceManager.GetString("high_wind_near_gale", resourceCulture);
            }
        }

        public static string HOME_NUMBER {
            get {
                return ResourceManager.GetString("HOME_NUMBER", resourceCulture);
            }
        }

        public static string HOME_THERMOSTAT {
            get {
                return ResourceManager.GetString("HOME_THERMOSTAT", resourceCulture);
            }
        }
        
        public static string hot {
            get {
                return ResourceManager.GetString("hot", resourceCulture);
            }
        }

        public static string HOUSE_NAME {
            get {
                return ResourceManager.GetString("HOUSE_NAME", resourceCulture);
            }
        }
        
        public static string hurricane_additional {
            get {
                return ResourceManager.GetString("hurricane_additional", resourceCulture);
            }
        }
        
        public static string hurricane_extreme {
            get {
                return ResourceManager.GetString("hurricane_extreme", resourceCulture);
            }
        }

        public static string INFO1 {
            get {
                return ResourceManager.GetString("INFO1", resourceCulture);
            }
        }

        public static string INFO2 {
            get {
                return ResourceManager.GetString("INFO2", resourceCulture);
            }
        }

        public static string INFO3 {
            get {
                return ResourceManager.GetString("INFO3", resourceCulture);
            }
        }

        public static string INFO4 {
            get {
                return ResourceManager.GetString("INFO4", resourceCulture);
            }
        }

        public static string INFO_BOOST {
            get {
                return ResourceManager.GetString("INFO_BOOST", resourceCulture);
            }
        }

        public static string INFO_START_COMMISSIONING {
            get {
                return ResourceManager.GetString("INFO_START_COMMISSIONING", resourceCulture);
            }
        }

        public static string INSERTEMAILINFO {
            get {
                return ResourceManager.GetString("INSERTEMAILINFO", resourceCulture);
            }
        }

        public static string INSERTVALIDDATE {
            get {
                return ResourceManager.GetString("INSERTVALIDDATE", resourceCulture);
            }
        }

        public static string INSERTVALIDEMAIL {
            get {
                return ResourceManager.GetString("INSERTVALIDEMAIL", resourceCulture);
            }
        }

        public static string INVITATION_ACCEPTED {
            get {
                return ResourceManager.GetString("INVITATION_ACCEPTED", resourceCulture);
            }
        }

        public static string INVITATION_DECLINED {
            get {
                return ResourceManager.GetString("INVITATION_DECLINED", resourceCulture);
            }
        }

        public static string INVITATION_DESCRIPTION {
            get {
                return ResourceManager.GetString("INVITATION_DESCRIPTION", resourceCulture);
            }
        }

        public static string INVITATION_GETPLANTS_ERROR {
            get {
                return ResourceManager.GetString("INVITATION_GETPLANTS_ERROR", resourceCulture);
            }
        }

        public static string INVITATION_RECEIVED {
            get {
                return ResourceManager.GetString("INVITATION_RECEIVED", resourceCulture);
            }
        }

        public static string INVITATION_TOOMANY_PLANTS {
            get {
                return ResourceManager.GetString("INVITATION_TOOMANY_PLANTS", resourceCulture);
            }
        }

        public static string IP_ADDRESS {
            get {
                return ResourceManager.GetString("IP_ADDRESS", resourceCulture);
            }
        }
        
        public static string km {
            get {
                return ResourceManager.GetString("km", resourceCulture);
            }
        }

        public static string KOREMOTECONN {
            get {
                return ResourceManager.GetString("KOREMOTECONN", resourceCulture);
            }
        }

        public static string KOREMOTECONN_NOINFO {
            get {
                return ResourceManager.GetString("KOREMOTECONN_NOINFO", resourceCulture);
            }
        }
        
        public static string light_breeze {
            get {
                return ResourceManager.GetString("light_breeze", resourceCulture);
            }
        }
        
        public static string light_intensity_drizzle {
            get {
                return ResourceManager.GetString("light_intensity_drizzle", resourceCulture);
            }
        }
        
        public static string light_intensity_drizzle_rain {
            get {
                return ResourceManager.GetString("light_intensity_drizzle_rain", resourceCulture);
            }
        }
        
        public static string light_intensity_shower_rain {
            get {
                return ResourceManager.GetString("light_intensity_shower_rain", resourceCulture);
            }
        }
        
        public static string light_rain {
            get {
                return ResourceManager.GetString("light_rain", resourceCulture);
            }
        }
        
        public static string light_rain_and_snow {
            get {
                return ResourceManager.GetString("light_rain_and_snow", resourceCulture);
            }
        }
        
        public static string light_shower_snow {
            get {
                return ResourceManager.GetString("light_shower_snow", resourceCulture);
            }
        }
        
        public static string light_snow {
            get {
                return ResourceManager.GetString("light_snow", resourceCulture);
            }
        }
        
        public static string light_thunderstorm {
            get {
                return ResourceManager.GetString("light_thunderstorm", resourceCulture);
            }
        }

        public static string LOADING {
            get {
                return ResourceManager.GetString("LOADING", resourceCulture);
            }
        }

        public static string LOCATION {
            get {
                return ResourceManager.GetString("LOCATION", resourceCulture);
            }
        }

        public static string LOCATION_DISTANCE_THRESHOLD {
            get {
                return ResourceManager.GetString("LOCATION_DISTANCE_THRESHOLD", resourceCulture);
            }
        }

        public static string LOCATION_RIGHTS {
            get {
                return ResourceManager.GetString("LOCATION_RIGHTS", resourceCulture);
            }
        }

        public static string LOCATION_SERVICES {
            get {
                return ResourceManager.GetString("LOCATION_SERVICES", resourceCulture);
            }
        }

        public static string LOCATION_SERVICES_DESCRIPTION {
            get {
                return ResourceManager.GetString("LOCATION_SERVICES_DESCRIPTION", resourceCulture);
            }
        }

        public static string LOCATION_SERVICES_FOR {
            get {
                return ResourceManager.GetString("LOCATION_SERVICES_FOR", resourceCulture);
            }
        }

        public static string LOCATION_SERVICE_INFORMATION {
            get {
                return ResourceManager.GetString("LOCATION_SERVICE_INFORMATION", resourceCulture);
            }
        }

        public static string LOCATION_SERVICE_STRING {
            get {
                return ResourceManager.GetString("LOCATION_SERVICE_STRING", resourceCulture);
            }
        }
        
        public static string LOCK_TOUCH_INTERFACE {
            get {
                return ResourceManager.GetString("LOCK_TOUCH_INTERFACE", resourceCulture);
            }
        }

        public static string Login {
            get {
                return ResourceManager.GetString("Login", resourceCulture);
            }
        }

        public static string LOGING_OUT {
            get {
                return ResourceManager.GetString("LOGING_OUT", resourceCulture);
            }
        }

        public static string LOGIN_KO {
            get {
                return ResourceManager.GetString("LOGIN_KO", resourceCulture);
            }
        }

        public static string LOGIN_KO_ConnectionUnavailable {
            get {
                return ResourceManager.GetString("LOGIN_KO_ConnectionUnavailable", resourceCulture);
            }
        }

        public static string LOGIN_KO_ConnectionUnavailable_no3g {
            get {
                return ResourceManager.GetString("LOGIN_KO_ConnectionUnavailable_no3g", resourceCulture);
            }
        }

        public static string LOGIN_KO_InternalServerError {
            get {
                return ResourceManager.GetString("LOGIN_KO_InternalServerError", resourceCulture);
            }
        }

        public static string LOGIN_KO_InvalidPassword {
            get {
                return ResourceManager.GetString("LOGIN_KO_InvalidPassword", resourceCulture);
            }
        }

        public static string LOGIN_KO_RELOAD_PLANT {
            get {
                return ResourceManager.GetString("LOGIN_KO_RELOAD_PLANT", resourceCulture);
            }
        }

        public static string LOGIN_KO_ServiceUnavailable {
            get {
                return ResourceManager.GetString("LOGIN_KO_ServiceUnavailable", resourceCulture);
            }
        }

        public static string LOGIN_KO_Unauthourized {
            get {
                return ResourceManager.GetString("LOGIN_KO_Unauthourized", resourceCulture);
            }
        }

        public static string LOGIN_KO_UserDisabled {
            get {
                return ResourceManager.GetString("LOGIN_KO_UserDisabled", resourceCulture);
            }
        }

        public static string LOGIN_KO_WifiConnectionUnavailable {
            get {
                return ResourceManager.GetString("LOGIN_KO_WifiConnectionUnavailable", resourceCulture);
            }
        }

        public static string LOGIN_OK {
            get {
                return ResourceManager.GetString("LOGIN_OK", resourceCulture);
            }
        }

        public static string LOGIN_PORTAL {
            get {
                return ResourceManager.GetString("LOGIN_PORTAL", resourceCulture);
            }
        }

        public static string LOGOUTKO {
            get {
                return ResourceManager.GetString("LOGOUTKO", resourceCulture);
            }
        }

        public static string LOGOUTOK {
            get {
                return ResourceManager.GetString("LOGOUTOK", resourceCulture);
            }
        }

        public static string LOGOUT_AND_LOGIN {
            get {
                return ResourceManager.GetString("LOGOUT_AND_LOGIN", resourceCulture);
            }
        }

        public static string LOGOUT_FAIL {
            get {
                return ResourceManager.GetString("LOGOUT_FAIL", resourceCulture);
            }
        }

        public static string LOGOUT_WARNING {
            get {
                return ResourceManager.GetString("LOGOUT_WARNING", resourceCulture);
            }
        }

        public static string LOG_IN_NEW_PASSWORD {
            get {
                return ResourceManager.GetString("LOG_IN_NEW_PASSWORD", resourceCulture);
            }
        }

        public static string MANAGE_DEVICES {
            get {
                return ResourceManager.GetString("MANAGE_DEVICES", resourceCulture);
            }
        }

        public static string MANDATARYFIELDS {
            get {
                return ResourceManager.GetString("MANDATARYFIELDS", resourceCulture);
            }
        }
        
        public static string MANUAL {
            get {
                return ResourceManager.GetString("MANUAL", resourceCulture);
            }
        }
        
        public static string MANUAL_COMMISSIONING {
            get {
                return ResourceManager.GetString("MANUAL_COMMISSIONING", resourceCulture);
            }
        }

        public static string MANUAL_CONFIGURATION {
            get {
                return ResourceManager.GetString("MANUAL_CONFIGURATION", resourceCulture);
            }
        }

        public static string MANUAL_CONFIGURATION_PAGE1_INFO1 {
            get {
                return ResourceManager.GetString("MANUAL_CONFIGURATION_PAGE1_INFO1", resourceCulture);
            }
        }

        public static string MANUAL_CONNECTION {
            get {
                return ResourceManager.GetString("MANUAL_CONNECTION", resourceCulture);
            }
        }

        public static string MANUAL_CONNECTION_PAGE1_INFO1 {
            get {
                return ResourceManager.GetString("MANUAL_CONNECTION_PAGE1_INFO1", resourceCulture);
            }
        }

        public static string MANUAL_CONNECTION_PAGE2_INFO1 {
            get {
                return ResourceManager.GetString("MANUAL_CONNECTION_PAGE2_INFO1", resourceCulture);
            }
        }

        public static string MANUAL_CONNECTION_PAGE3_INFO1 {
            get {
                return ResourceManager.GetString("MANUAL_CONNECTION_PAGE3_INFO1", resourceCulture);
            }
        }

        public static string MANUAL_CONNECTION_WIFILIST_INFO1 {
            get {
                return ResourceManager.GetString("MANUAL_CONNECTION_WIFILIST_INFO1", resourceCulture);
            }
        }

        public static string MANUAL_CONNECTION_WIFILIST_INFO2 {
            get {
                return ResourceManager.GetString("MANUAL_CONNECTION_WIFILIST_INFO2", resourceCulture);
            }
        }

        public static string MANUAL_CONNECTION_WIFIPWD_INFO1 {
            get {
                return ResourceManager.GetString("MANUAL_CONNECTION_WIFIPWD_INFO1", resourceCulture);
            }
        }

        public static string MEASURED {
            get {
                return ResourceManager.GetString("MEASURED", resourceCulture);
            }
        }
        
        public static string mist {
            get {
                return ResourceManager.GetString("mist", resourceCulture);
            }
        }

        public static string MOBILE {
            get {
                return ResourceManager.GetString("MOBILE", resourceCulture);
            }
        }
        
        public static string moderate_breeze {
            get {
                return ResourceManager.GetString("moderate_breeze", resourceCulture);
            }
        }
        
        public static string moderate_rain {
            get {
                return ResourceManager.GetString("moderate_rain", resourceCulture);
            }
        }

        public static string MODE_COMMISSIONING_INFO2 {
            get {
                return ResourceManager.GetString("MODE_COMMISSIONING_INFO2", resourceCulture);
            }
        }

        public static string MODE_COMMISSIONING_INFO3 {
            get {
                return ResourceManager.GetString("MODE_COMMISSIONING_INFO3", resourceCulture);
            }
        }

        public static string MODE_COMMISSIONING_INFO4 {
            get {
                return ResourceManager.GetString("MODE_COMMISSIONING_INFO4", resourceCulture);
            }
        }

        public static string MODIFICATIONS_ON_PLANT {
            get {
                return ResourceManager.GetString("MODIFICATIONS_ON_PLANT", resourceCulture);
            }
        }

        public static string MODIFYUSERKO {
            get {
                return ResourceManager.GetString("MODIFYUSERKO", resourceCulture);
            }
        }

        public static string MODIFYUSEROK {
            get {
                return ResourceManager.GetString("MODIFYUSEROK", resourceCulture);
            }
        }

        public static string MODIFY_WELCOME {
            get {
                return ResourceManager.GetString("MODIFY_WELCOME", resourceCulture);
            }
        }
        
        public static string Monday {
            get {
                return ResourceManager.GetString("Monday", resourceCulture);
            }
        }
        
        public static string Monday_short {
            get {
                return ResourceManager.GetString("Monday_short", resourceCulture);
            }
        }

        public static string MQTT_CONNECTED {
            get {
                return ResourceManager.GetString("MQTT_CONNECTED", resourceCulture);
            }
        }

        public static string NAME {
            get {
                return ResourceManager.GetString("NAME", resourceCulture);
            }
        }

        public static string NAME_DEVICE {
            get {
                return ResourceManager.GetString("NAME_DEVICE", resourceCulture);
            }
        }
        
        public static string nd {
            get {
                return ResourceManager.GetString("nd", resourceCulture);
            }
        }

        public static string NEW_FW_VER_TOAST {
            get {
                return ResourceManager.GetString("NEW_FW_VER_TOAST", resourceCulture);
            }
        }

        public static string NEW_HOME {
            get {
                return ResourceManager.GetString("NEW_HOME", resourceCulture);
            }
        }

        public static string NEW_PLANT_NAME_ALREADY_PRESENT {
            get {
                return ResourceManager.GetString("NEW_PLANT_NAME_ALREADY_PRESENT", resourceCulture);
            }
        }

        public static string NEW_PROGRAM_INFO {
            get {
                return ResourceManager.GetString("NEW_PROGRAM_INFO", resourceCulture);
            }
        }

        public static string NEW_PROGRAM_INFO_2 {
            get {
                return ResourceManager.GetString("NEW_PROGRAM_INFO_2", resourceCulture);
            }
        }

        public static string NEW_PWD {
            get {
                return ResourceManager.GetString("NEW_PWD", resourceCulture);
            }
        }

        public static string NEXT {
            get {
                return ResourceManager.GetString("NEXT", resourceCulture);
            }
        }

        public static string NIGHT_MODE {
            get {
                return ResourceManager.GetString("NIGHT_MODE", resourceCulture);
            }
        }

        public static string NO_LP {
            get {
                return ResourceManager.GetString("NO_LP", resourceCulture);
            }
        }

        public static string NOTGIVE_CONSENT {
            get {
                return ResourceManager.GetString("NOTGIVE_CONSENT", resourceCulture);
            }
        }

        public static string NOT_YET {
            get {
                return ResourceManager.GetString("NOT_YET", resourceCulture);
            }
        }

        public static string NO_CONNECTION {
            get {
                return ResourceManager.GetString("NO_CONNECTION", resourceCulture);
            }
        }

        public static string OFF_MODE {
            get {
                return ResourceManager.GetString("OFF_MODE", resourceCulture);
            }
        }

        public static string OFF_UNTIL {
            get {
                return ResourceManager.GetString("OFF_UNTIL", resourceCulture);
            }
        }

        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }

        public static string OKREMOTECONN {
            get {
                return ResourceManager.GetString("OKREMOTECONN", resourceCulture);
            }
        }

        public static string OLD_PWD {
            get {
                return ResourceManager.GetString("OLD_PWD", resourceCulture);
            }
        }

        public static string ON_MODE {
            get {
                return ResourceManager.GetString("ON_MODE", resourceCulture);
            }
        }

        public static string OPENWEATHERMAP_CREDITS {
            get {
                return ResourceManager.GetString("OPENWEATHERMAP_CREDITS", resourceCulture);
            }
        }

        public static string OPERATION_COMPLETED {
            get {
                return ResourceManager.GetString("OPERATION_COMPLETED", resourceCulture);
            }
        }

        public static string OPERATION_FAILED {
            get {
                return ResourceManager.GetString("OPERATION_FAILED", resourceCulture);
            }
        }

        public static string OPERATION_IN_PROGRESS {
            get {
                return ResourceManager.GetString("OPERATION_IN_PROGRESS", resourceCulture);
            }
        }

        public static string OPT_TERM_CONDITION_1 {
            get {
                return ResourceManager.GetString("OPT_TERM_CONDITION_1", resourceCulture);
            }
        }

        public static string OPT_TERM_CONDITION_2 {
            get {
                return ResourceManager.GetString("OPT_TERM_CONDITION_2", resourceCulture);
            }
        }

        public static string OUT_MODE {
            get {
                return ResourceManager.GetString("OUT_MODE", resourceCulture);
            }
        }
        
        public static string overcast_clouds {
            get {
                return ResourceManager.GetString("overcast_clouds", resourceCulture);
            }
        }

        public static string PAGENAME_ACCOUNT {
            get {
                return ResourceManager.GetString("PAGENAME_ACCOUNT", resourceCulture);
            }
        }

        public static string PAGENAME_ACCOUNTDATA {
            get {
                return ResourceManager.GetString("PAGENAME_ACCOUNTDATA", resourceCulture);
            }
        }

        public static string PAGENAME_CHANGEPWD {
            get {
                return ResourceManager.GetString("PAGENAME_CHANGEPWD", resourceCulture);
            }
        }
        
        public static string PAGENAME_COMMISSIONING {
            get {
                return ResourceManager.GetString("PAGENAME_COMMISSIONING", resourceCulture);
            }
        }

        public static string PAGENAME_CREATEUSER_STEP2 {
            get {
                return ResourceManager.GetString("PAGENAME_CREATEUSER_STEP2", resourceCulture);
            }
        }

        public static string PAGENAME_CREATEUSER_STEP3 {
            get {
                return ResourceManager.GetString("PAGENAME_CREATEUSER_STEP3", resourceCulture);
            }
        }

        public static string PAGENAME_DELUSER {
            get {
                return ResourceManager.GetString("PAGENAME_DELUSER", resourceCulture);
            }
        }

        public static string PAGENAME_LOGIN {
            get {
                return ResourceManager.GetString("PAGENAME_LOGIN", resourceCulture);
            }
        }

        public static string PAGENAME_MODIFYUSER_STEP3 {
            get {
                return ResourceManager.GetString("PAGENAME_MODIFYUSER_STEP3", resourceCulture);
            }
        }

        public static string PAGENAME_RESETPWD {
            get {
                return ResourceManager.GetString("PAGENAME_RESETPWD", resourceCulture);
            }
        }

        public static string PAGENAME_SPLASH {
            get {
                return ResourceManager.GetString("PAGENAME_SPLASH", resourceCulture);
            }
        }

        public static string PAGENAME_STATUS {
            get {
                return ResourceManager.GetString("PAGENAME_STATUS", resourceCulture);
            }
        }

        public static string PASSWORD {
            get {
                return ResourceManager.GetString("PASSWORD", resourceCulture);
            }
        }

        public static string PASSWORD_ALREADY_USED {
            get {
                return ResourceManager.GetString("PASSWORD_ALREADY_USED", resourceCulture);
            }
        }
        
        public static string PASSWORD_EMPTY_ERROR {
            get {
                return ResourceManager.GetString("PASSWORD_EMPTY_ERROR", resourceCulture);
            }
        }
        
        public static string PASSWORD_EXPIRED_LP {
            get {
                return ResourceManager.GetString("PASSWORD_EXPIRED_LP", resourceCulture);
            }
        }
        
        public static string PASSWORD_NOT_VALID {
            get {
                return ResourceManager.GetString("PASSWORD_NOT_VALID", resourceCulture);
            }
        }

        public static string PHONE_LOCATION_PERMISSION {
            get {
                return ResourceManager.GetString("PHONE_LOCATION_PERMISSION", resourceCulture);
            }
        }

        public static string PHONE_LOCATION_PERMISSION_SETTINGS {
            get {
                return ResourceManager.GetString("PHONE_LOCATION_PERMISSION_SETTINGS", resourceCulture);
            }
        }

        public static string PHONE_PERMISSION {
            get {
                return ResourceManager.GetString("PHONE_PERMISSION", resourceCulture);
            }
        }

        public static string PHONE_PERMISSION_SETTINGS {
            get {
                return ResourceManager.GetString("PHONE_PERMISSION_SETTINGS", resourceCulture);
            }
        }

        public static string PHONE_PERMISSION_TITLE {
            get {
                return ResourceManager.GetString("PHONE_PERMISSION_TITLE", resourceCulture);
            }
        }

        public static string PLANT_INFORMATION_ERROR {
            get {
                return ResourceManager.GetString("PLANT_INFORMATION_ERROR", resourceCulture);
            }
        }

        public static string PROGRAM_MANUALLY {
            get {
                return ResourceManager.GetString("PROGRAM_MANUALLY", resourceCulture);
            }
        }

        public static string PUSH_NOTIFICATIONS {
            get {
                return ResourceManager.GetString("PUSH_NOTIFICATIONS", resourceCulture);
            }
        }

        public static string PWD_CHANGED {
            get {
                return ResourceManager.GetString("PWD_CHANGED", resourceCulture);
            }
        }

        public static string PWD_NOT_EQUAL {
            get {
                return ResourceManager.GetString("PWD_NOT_EQUAL", resourceCulture);
            }
        }
        
        public static string RADIATORS {
            get {
                return ResourceManager.GetString("RADIATORS", resourceCulture);
            }
        }
        
        public static string ragged_shower_rain {
            get {
                return ResourceManager.GetString("ragged_shower_rain", resourceCulture);
            }
        }
        
        public static string ragged_thunderstorm {
            get {
                return ResourceManager.GetString("ragged_thunderstorm", resourceCulture);
            }
        }
        
        public static string rain_and_snow {
            get {
                return ResourceManager.GetString("rain_and_snow", resourceCulture);
            }
        }

        public static string RECONNECT {
            get {
                return ResourceManager.GetString("RECONNECT", resourceCulture);
            }
        }

        public static string REFRESH_UPNP {
            get {
                return ResourceManager.GetString("REFRESH_UPNP", resourceCulture);
            }
        }

        public static string REGISTERPUSH_ERROR {
            get {
                return ResourceManager.GetString("REGISTERPUSH_ERROR", resourceCulture);
            }
        }

        public static string REGISTER_WELCOME {
            get {
                return ResourceManager.GetString("REGISTER_WELCOME", resourceCulture);
            }
        }

        public static string REGISTER_WELCOME_CONDITION {
            get {
                return ResourceManager.GetString("REGISTER_WELCOME_CONDITION", resourceCulture);
            }
        }

        public static string REMEMBER {
            get {
                return ResourceManager.GetString("REMEMBER", resourceCulture);
            }
        }

        public static string RENEW_CONTRACT {
            get {
                return ResourceManager.GetString("RENEW_CONTRACT", resourceCulture);
            }
        }
        
        public static string ReportProblemError {
            get {
                return ResourceManager.GetString("ReportProblemError", resourceCulture);
            }
        }
        
        public static string ReportProblemInfo {
            get {
                return ResourceManager.GetString("ReportProblemInfo", resourceCulture);
            }
        }
        
        public static string ReportProblemPlaceholder {
            get {
                return ResourceManager.GetString("ReportProblemPlaceholder", resourceCulture);
            }
        }
        
        public static string ReportProblemSupport {
            get {
                return ResourceManager.GetString("ReportProblemSupport", resourceCulture);
            }
        }
        
        public static string REQUESTING_CONF {
            get {
                return ResourceManager.GetString("REQUESTING_CONF", resourceCulture);
            }
        }

        public static string RESETPWDKO {
            get {
                return ResourceManager.GetString("RESETPWDKO", resourceCulture);
            }
        }

        public static string RESETPWDOK {
            get {
                return ResourceManager.GetString("RESETPWDOK", resourceCulture);
            }
        }

        public static string RESET_PWD {
            get {
                return ResourceManager.GetString("RESET_PWD", resourceCulture);
            }
        }

        public static string RESET_TEMPERATURE {
            get {
                return ResourceManager.GetString("RESET_TEMPERATURE", resourceCulture);
            }
        }

        public static string RESET_TEMPERATURE_UNTIL {
            get {
                return ResourceManager.GetString("RESET_TEMPERATURE_UNTIL", resourceCulture);
            }
        }

        public static string RETRY {
            get {
                return ResourceManager.GetString("RETRY", resourceCulture);
            }
        }

        public static string RETRY_SEND_COMMAND {
            get {
                return ResourceManager.GetString("RETRY_SEND_COMMAND", resourceCulture);
            }
        }

        public static string RULE_PWD {
            get {
                return ResourceManager.GetString("RULE_PWD", resourceCulture);
            }
        }

        public static string sand {
            get {
                return ResourceManager.GetString("sand", resourceCulture);
            }
        }
        
        public static string sand_dust_whirls {
            get {
                return ResourceManager.GetString("sand_dust_whirls", resourceCulture);
            }
        }
        
        public static string Saturday {
            get {
                return ResourceManager.GetString("Saturday", resourceCulture);
            }
        }
        
        public static string Saturday_short {
            get {
                return ResourceManager.GetString("Saturday_short", resourceCulture);
            }
        }

        public static string SAVE_COORDONATES_ERROR {
            get {
                return ResourceManager.GetString("SAVE_COORDONATES_ERROR", resourceCulture);
            }
        }

        public static string SAVING {
            get {
                return ResourceManager.GetString("SAVING", resourceCulture);
            }
        }

        public static string SCAN_PLANT_DATA_LP {
            get {
                return ResourceManager.GetString("SCAN_PLANT_DATA_LP", resourceCulture);
            }
        }

        public static string SCAN_PLANT_USER_LP {
            get {
                return ResourceManager.GetString("SCAN_PLANT_USER_LP", resourceCulture);
            }
        }

        public static string SCAN_USER_INFO {
            get {
                return ResourceManager.GetString("SCAN_USER_INFO", resourceCulture);
            }
        }
        
        public static string SCAN_WIFI_LIST {
            get {
                return ResourceManager.GetString("SCAN_WIFI_LIST", resourceCulture);
            }
        }
        
        public static string scattered_clouds {
            get {
                return ResourceManager.GetString("scattered_clouds", resourceCulture);
            }
        }

        public static string SELECT_HOME {
            get {
                return ResourceManager.GetString("SELECT_HOME", resourceCulture);
            }
        }

        public static string SEND {
            get {
                return ResourceManager.GetString("SEND", resourceCulture);
            }
        }

        public static string SENDING_ACTIVE_PROGRAM {
            get {
                return ResourceManager.GetString("SENDING_ACTIVE_PROGRAM", resourceCulture);
            }
        }

        public static string SENDING_CONF {
            get {
                return ResourceManager.GetString("SENDING_CONF", resourceCulture);
            }
        }

        public static string SENDING_CONFIRM_LP {
            get {
                return ResourceManager.GetString("SENDING_CONFIRM_LP", resourceCulture);
            }
        }

        public static string SENDING_CONF_PORTAL {
            get {
                return ResourceManager.GetString("SENDING_CONF_PORTAL", resourceCulture);
            }
        }

        public static string SENDING_MESSAGE {
            get {
                return ResourceManager.GetString("SENDING_MESSAGE", resourceCulture);
            }
        }

        public static string SENDING_PROFILE {
            get {
                return ResourceManager.GetString("SENDING_PROFILE", resourceCulture);
            }
        }

        public static string SEND_COMMAND {
            get {
                return ResourceManager.GetString("SEND_COMMAND", resourceCulture);
            }
        }

        public static string SEND_PROFILE_KO_RETRY {
            get {
                return ResourceManager.GetString("SEND_PROFILE_KO_RETRY", resourceCulture);
            }
        }

        public static string SEND_PROFILE_OK {
            get {
                return ResourceManager.GetString("SEND_PROFILE_OK", resourceCulture);
            }
        }

        public static string SETTINGS_THERMOSTAT_NAME {
            get {
                return ResourceManager.GetString("SETTINGS_THERMOSTAT_NAME", resourceCulture);
            }
        }

        public static string SET_NET_THERMOSTAT {
            get {
                return ResourceManager.GetString("SET_NET_THERMOSTAT", resourceCulture);
            }
        }
        
        public static string severe_gale {
            get {
                return ResourceManager.GetString("severe_gale", resourceCulture);
            }
        }
        
        public static string shower_drizzle {
            get {
                return ResourceManager.GetString("shower_drizzle", resourceCulture);
            }
        }
        
        public static string shower_rain {
            get {
                return ResourceManager.GetString("shower_rain", resourceCulture);
            }
        }
        
        public static string shower_rain_and_drizzle {
            get {
                return ResourceManager.GetString("shower_rain_and_drizzle", resourceCulture);
            }
        }
        
        public static string shower_sleet {
            get {
                return ResourceManager.GetString("shower_sleet", resourceCulture);
            }
        }
        
        public static string shower_snow {
            get {
                return ResourceManager.GetString("shower_snow", resourceCulture);
            }
        }

        public static string SHOW_PWD {
            get {
                return ResourceManager.GetString("SHOW_PWD", resourceCulture);
            }
        }
        
        public static string sleet {
            get {
                return ResourceManager.GetString("sleet", resourceCulture);
            }
        }

        public static string SMART_START {
            get {
                return ResourceManager.GetString("SMART_START", resourceCulture);
            }
        }

        public static string SMART_START_INFO {
            get {
                return ResourceManager.GetString("SMART_START_INFO", resourceCulture);
            }
        }
        
        public static string smoke {
            get {
                return ResourceManager.GetString("smoke", resourceCulture);
            }
        }
        
        public static string snow {
            get {
                return ResourceManager.GetString("snow", resourceCulture);
            }
        }
        
        public static string squalls {
            get {
                return ResourceManager.GetString("squalls", resourceCulture);
            }
        }

        public static string START {
            get {
                return ResourceManager.GetString("START", resourceCulture);
            }
        }

        public static string START_CONFIGURATION {
            get {
                return ResourceManager.GetString("START_CONFIGURATION", resourceCulture);
            }
        }

        public static string START_WIZARD {
            get {
                return ResourceManager.GetString("START_WIZARD", resourceCulture);
            }
        }

        public static string START_WIZARD_INFO {
            get {
                return ResourceManager.GetString("START_WIZARD_INFO", resourceCulture);
            }
        }
        
        public static string storm {
            get {
                return ResourceManager.GetString("storm", resourceCulture);
            }
        }
        
        public static string String1 {
            get {
                return ResourceManager.GetString("String1", resourceCulture);
            }
        }
        
        public static string strong_breeze {
            get {
                return ResourceManager.GetString("strong_breeze", resourceCulture);
            }
        }

        public static string Sunday {
            get {
                return ResourceManager.GetString("Sunday", resourceCulture);
            }
        }
        
        public static string Sunday_short {
            get {
                return ResourceManager.GetString("Sunday_short", resourceCulture);
            }
        }

        public static string SURNAME {
            get {
                return ResourceManager.GetString("SURNAME", resourceCulture);
            }
        }

        public static string SWIPEMENU_ABOUT {
            get {
                return ResourceManager.GetString("SWIPEMENU_ABOUT", resourceCulture);
            }
        }

        public static string SWIPEMENU_COMMISSIONING {
            get {
                return ResourceManager.GetString("SWIPEMENU_COMMISSIONING", resourceCulture);
            }
        }

        public static string SWIPEMENU_CONSUMPTIONS {
            get {
                return ResourceManager.GetString("SWIPEMENU_CONSUMPTIONS", resourceCulture);
            }
        }

        public static string SWIPEMENU_DEVICE {
            get {
                return ResourceManager.GetString("SWIPEMENU_DEVICE", resourceCulture);
            }
        }

        public static string SWIPEMENU_HELP {
            get {
                return ResourceManager.GetString("SWIPEMENU_HELP", resourceCulture);
            }
        }

        public static string SWIPEMENU_HOME {
            get {
                return ResourceManager.GetString("SWIPEMENU_HOME", resourceCulture);
            }
        }

        public static string SWIPEMENU_LOGIN {
            get {
                return ResourceManager.GetString("SWIPEMENU_LOGIN", resourceCulture);
            }
        }

        public static string SWIPEMENU_LOGOUT {
            get {
                return ResourceManager.GetString("SWIPEMENU_LOGOUT", resourceCulture);
            }
        }

        public static string SWIPEMENU_PROGRAM {
            get {
                return ResourceManager.GetString("SWIPEMENU_PROGRAM", resourceCulture);
            }
        }

        public static string SWIPEMENU_SECTION_ACCOUNTMANAGER {
            get {
                return ResourceManager.GetString("SWIPEMENU_SECTION_ACCOUNTMANAGER", resourceCulture);
            }
        }

        public static string SWIPEMENU_SECTION_PROGRAMS {
            get {
                return ResourceManager.GetString("SWIPEMENU_SECTION_PROGRAMS", resourceCulture);
            }
        }

        public static string SWIPEMENU_SETTINGS {
            get {
                return ResourceManager.GetString("SWIPEMENU_SETTINGS", resourceCulture);
            }
        }

        public static string SWIPEMENU_STARTWIZARD {
            get {
                return ResourceManager.GetString("SWIPEMENU_STARTWIZARD", resourceCulture);
            }
        }

        public static string SWIPEMENU_THERMOSTAT {
            get {
                return ResourceManager.GetString("SWIPEMENU_THERMOSTAT", resourceCulture);
            }
        }

        public static string SWIPEMENU_USERINFO {
            get {
                return ResourceManager.GetString("SWIPEMENU_USERINFO", resourceCulture);
            }
        }

        public static string SWIPEMENU_USERS {
            get {
                return ResourceManager.GetString("SWIPEMENU_USERS", resourceCulture);
            }
        }

        public static string TELEPHONE {
            get {
                return ResourceManager.GetString("TELEPHONE", resourceCulture);
            }
        }
        
        public static string TEMPERATURE_FORMAT {
            get {
                return ResourceManager.GetString("TEMPERATURE_FORMAT", resourceCulture);
            }
        }

        public static string TERMCOND1 {
            get {
                return ResourceManager.GetString("TERMCOND1", resourceCulture);
            }
        }

        public static string TERMCOND2 {
            get {
                return ResourceManager.GetString("TERMCOND2", resourceCulture);
            }
        }

        public static string TERMS_AND_CONDITIONS {
            get {
                return ResourceManager.GetString("TERMS_AND_CONDITIONS", resourceCulture);
            }
        }

        public static string TERMS_AND_COND_FED_INFO1 {
            get {
                return ResourceManager.GetString("TERMS_AND_COND_FED_INFO1", resourceCulture);
            }
        }

        public static string TERMS_AND_COND_FED_INFO2 {
            get {
                return ResourceManager.GetString("TERMS_AND_COND_FED_INFO2", resourceCulture);
            }
        }

        public static string TERMS_AND_COND_FED_INFO3 {
            get {
                return ResourceManager.GetString("TERMS_AND_COND_FED_INFO3", resourceCulture);
            }
        }

        public static string TERMS_AND_COND_FED_TEXT1 {
            get {
                return ResourceManager.GetString("TERMS_AND_COND_FED_TEXT1", resourceCulture);
            }
        }

        public static string TERMS_AND_COND_FED_TEXT2 {
            get {
                return ResourceManager.GetString("TERMS_AND_COND_FED_TEXT2", resourceCulture);
            }
        }

        public static string TERM_CONDITION_1 {
            get {
                return ResourceManager.GetString("TERM_CONDITION_1", resourceCulture);
            }
        }

        public static string TERM_CONDITION_2 {
            get {
                return ResourceManager.GetString("TERM_CONDITION_2", resourceCulture);
            }
        }

        public static string THERMOSTAT_DISCONNECTED {
            get {
                return ResourceManager.GetString("THERMOSTAT_DISCONNECTED", resourceCulture);
            }
        }

        public static string THERMOSTAT_DISPLAY {
            get {
                return ResourceManager.GetString("THERMOSTAT_DISPLAY", resourceCulture);
            }
        }

        public static string THERMOSTAT_FOREVER {
            get {
                return ResourceManager.GetString("THERMOSTAT_FOREVER", resourceCulture);
            }
        }

        public static string THERMOSTAT_FOREVER_LOWERCASE {
            get {
                return ResourceManager.GetString("THERMOSTAT_FOREVER_LOWERCASE", resourceCulture);
            }
        }

        public static string THERMOSTAT_NET_ERROR {
            get {
                return ResourceManager.GetString("THERMOSTAT_NET_ERROR", resourceCulture);
            }
        }

        public static string THERMOSTAT_NUMBER {
            get {
                return ResourceManager.GetString("THERMOSTAT_NUMBER", resourceCulture);
            }
        }

        public static string THERMOSTAT_TODAY {
            get {
                return ResourceManager.GetString("THERMOSTAT_TODAY", resourceCulture);
            }
        }

        public static string THERMOSTAT_TOMORROW {
            get {
                return ResourceManager.GetString("THERMOSTAT_TOMORROW", resourceCulture);
            }
        }

        public static string THERMOSTAT_WORKING_MODE {
            get {
                return ResourceManager.GetString("THERMOSTAT_WORKING_MODE", resourceCulture);
            }
        }

        public static string THERMOSTAT_WORKING_MODE_INFO {
            get {
                return ResourceManager.GetString("THERMOSTAT_WORKING_MODE_INFO", resourceCulture);
            }
        }

        public static string THERMO_AND {
            get {
                return ResourceManager.GetString("THERMO_AND", resourceCulture);
            }
        }

        public static string THERMO_DAY {
            get {
                return ResourceManager.GetString("THERMO_DAY", resourceCulture);
            }
        }

        public static string THERMO_DAYS {
            get {
                return ResourceManager.GetString("THERMO_DAYS", resourceCulture);
            }
        }

        public static string THERMO_HOUR {
            get {
                return ResourceManager.GetString("THERMO_HOUR", resourceCulture);
            }
        }

        public static string THERMO_HOURS {
            get {
                return ResourceManager.GetString("THERMO_HOURS", resourceCulture);
            }
        }

        public static string THERMO_LEFT {
            get {
                return ResourceManager.GetString("THERMO_LEFT", resourceCulture);
            }
        }

        public static string THERMO_MINUTE {
            get {
                return ResourceManager.GetString("THERMO_MINUTE", resourceCulture);
            }
        }

        public static string THERMO_MINUTES {
            get {
                return ResourceManager.GetString("THERMO_MINUTES", resourceCulture);
            }
        }

        public static string THERMO_REMAINING {
            get {
                return ResourceManager.GetString("THERMO_REMAINING", resourceCulture);
            }
        }

        public static string THERMO_REMAINING_LESS_MINUTE {
            get {
                return ResourceManager.GetString("THERMO_REMAINING_LESS_MINUTE", resourceCulture);
            }
        }
        
        public static string THERMO_REMAINING_PL {
            get {
                return ResourceManager.GetString("THERMO_REMAINING_PL", resourceCulture);
            }
        }

        public static string THERMO_TIMELINE_TODAY {
            get {
                return ResourceManager.GetString("THERMO_TIMELINE_TODAY", resourceCulture);
            }
        }

        public static string THERMO_TIMELINE_TOMORROW {
            get {
                return ResourceManager.GetString("THERMO_TIMELINE_TOMORROW", resourceCulture);
            }
        }

        public static string THIRD_PARTIES_ACCESS {
            get {
                return ResourceManager.GetString("THIRD_PARTIES_ACCESS", resourceCulture);
            }
        }

        public static string THIRD_PARTIES_CONNECTION_ERROR {
            get {
                return ResourceManager.GetString("THIRD_PARTIES_CONNECTION_ERROR", resourceCulture);
            }
        }

        public static string THIRD_PARTIES_USER_NOT_FEDERATED_INFO {
            get {
                return ResourceManager.GetString("THIRD_PARTIES_USER_NOT_FEDERATED_INFO", resourceCulture);
            }
        }
        
        public static string thunderstorm {
            get {
                return ResourceManager.GetString("thunderstorm", resourceCulture);
            }
        }
        
        public static string thunderstorm_with_drizzle {
            get {
                return ResourceManager.GetString("thunderstorm_with_drizzle", resourceCulture);
            }
        }
        
        public static string thunderstorm_with_heavy_drizzle {
            get {
                return ResourceManager.GetString("thunderstorm_with_heavy_drizzle", resourceCulture);
            }
        }
        
        public static string thunderstorm_with_heavy_rain {
            get {
                return ResourceManager.GetString("thunderstorm_with_heavy_rain", resourceCulture);
            }
        }
        
        public static string thunderstorm_with_light_drizzle {
            get {
                return ResourceManager.GetString("thunderstorm_with_light_drizzle", resourceCulture);
            }
        }
        
        public static string thunderstorm_with_light_rain {
            get {
                return ResourceManager.GetString("thunderstorm_with_light_rain", resourceCulture);
            }
        }
        
        public static string thunderstorm_with_rain {
            get {
                return ResourceManager.GetString("thunderstorm_with_rain", resourceCulture);
            }
        }
        
        public static string Thursday {
            get {
                return ResourceManager.GetString("Thursday", resourceCulture);
            }
        }
        
        public static string Thursday_short {
            get {
                return ResourceManager.GetString("Thursday_short", resourceCulture);
            }
        }

        public static string TIMELINE_NOW {
            get {
                return ResourceManager.GetString("TIMELINE_NOW", resourceCulture);
            }
        }

        public static string TITLE_ACCOUNT_CREATED {
            get {
                return ResourceManager.GetString("TITLE_ACCOUNT_CREATED", resourceCulture);
            }
        }

        public static string TITLE_AIR_GALSAREL {
            get {
                return ResourceManager.GetString("TITLE_AIR_GALSAREL", resourceCulture);
            }
        }

        public static string TITLE_ALLHOUSE_AWAY {
            get {
                return ResourceManager.GetString("TITLE_ALLHOUSE_AWAY", resourceCulture);
            }
        }

        public static string TITLE_ALLHOUSE_BOOST {
            get {
                return ResourceManager.GetString("TITLE_ALLHOUSE_BOOST", resourceCulture);
            }
        }

        public static string TITLE_ALLHOUSE_TURN_OFF {
            get {
                return ResourceManager.GetString("TITLE_ALLHOUSE_TURN_OFF", resourceCulture);
            }
        }

        public static string TITLE_BOOST {
            get {
                return ResourceManager.GetString("TITLE_BOOST", resourceCulture);
            }
        }

        public static string TITLE_DELACCOUNT {
            get {
                return ResourceManager.GetString("TITLE_DELACCOUNT", resourceCulture);
            }
        }

        public static string TITLE_LOCATION_SERVICES {
            get {
                return ResourceManager.GetString("TITLE_LOCATION_SERVICES", resourceCulture);
            }
        }

        public static string TITLE_LOGIN {
            get {
                return ResourceManager.GetString("TITLE_LOGIN", resourceCulture);
            }
        }

        public static string TITLE_PROGRAM_WIZARD {
            get {
                return ResourceManager.GetString("TITLE_PROGRAM_WIZARD", resourceCulture);
            }
        }

        public static string TITLE_REGISTRATION {
            get {
                return ResourceManager.GetString("TITLE_REGISTRATION", resourceCulture);
            }
        }

        public static string TITLE_RESETPWD {
            get {
                return ResourceManager.GetString("TITLE_RESETPWD", resourceCulture);
            }
        }

        public static string TITLE_RESET_COOLING_TEMPERATURE {
            get {
                return ResourceManager.GetString("TITLE_RESET_COOLING_TEMPERATURE", resourceCulture);
            }
        }

        public static string TITLE_RESET_HEATING_TEMPERATURE {
            get {
                return ResourceManager.GetString("TITLE_RESET_HEATING_TEMPERATURE", resourceCulture);
            }
        }

        public static string TITLE_STARTCOMMISSIONING {
            get {
                return ResourceManager.GetString("TITLE_STARTCOMMISSIONING", resourceCulture);
            }
        }

        public static string TITLE_START_WIZARD {
            get {
                return ResourceManager.GetString("TITLE_START_WIZARD", resourceCulture);
            }
        }

        public static string TITLE_THERMOSTAT_GO {
            get {
                return ResourceManager.GetString("TITLE_THERMOSTAT_GO", resourceCulture);
            }
        }

        public static string TITLE_THERMOSTAT_MANUAL {
            get {
                return ResourceManager.GetString("TITLE_THERMOSTAT_MANUAL", resourceCulture);
            }
        }

        public static string TITLE_THERMOSTAT_OFF {
            get {
                return ResourceManager.GetString("TITLE_THERMOSTAT_OFF", resourceCulture);
            }
        }

        public static string TITLE_THERMOSTAT_TURN_OFF {
            get {
                return ResourceManager.GetString("TITLE_THERMOSTAT_TURN_OFF", resourceCulture);
            }
        }

        public static string TITLE_USER_DATA {
            get {
                return ResourceManager.GetString("TITLE_USER_DATA", resourceCulture);
            }
        }

        public static string TITLE_WELCOME {
            get {
                return ResourceManager.GetString("TITLE_WELCOME", resourceCulture);
            }
        }

        public static string TITLE_WELL_DONE {
            get {
                return ResourceManager.GetString("TITLE_WELL_DONE", resourceCulture);
            }
        }

        public static string TITLE_WIZARD_SET {
            get {
                return ResourceManager.GetString("TITLE_WIZARD_SET", resourceCulture);
            }
        }

        public static string TITLE_WIZARD_SETTEMPERATURE {
            get {
                return ResourceManager.GetString("TITLE_WIZARD_SETTEMPERATURE", resourceCulture);
            }
        }

        public static string TITLE_WIZARD_SETTIME {
            get {
                return ResourceManager.GetString("TITLE_WIZARD_SETTIME", resourceCulture);
            }
        }
        
        public static string tornado_athmosphere {
            get {
                return ResourceManager.GetString("tornado_athmosphere", resourceCulture);
            }
        }
        
        public static string tornado_extreme {
            get {
                return ResourceManager.GetString("tornado_extreme", resourceCulture);
            }
        }
        
        public static string tropical_storm {
            get {
                return ResourceManager.GetString("tropical_storm", resourceCulture);
            }
        }

        public static string TRYLOCALCONNECTION {
            get {
                return ResourceManager.GetString("TRYLOCALCONNECTION", resourceCulture);
            }
        }

        public static string TRYREMOTECONN {
            get {
                return ResourceManager.GetString("TRYREMOTECONN", resourceCulture);
            }
        }

        public static string TRY_AGAIN {
            get {
                return ResourceManager.GetString("TRY_AGAIN", resourceCulture);
            }
        }

        public static string TRY_LATER {
            get {
                return ResourceManager.GetString("TRY_LATER", resourceCulture);
            }
        }

        public static string Tuesday {
            get {
                return ResourceManager.GetString("Tuesday", resourceCulture);
            }
        }
        
        public static string Tuesday_short {
            get {
                return ResourceManager.GetString("Tuesday_short", resourceCulture);
            }
        }

        public static string UNABLE_TO_CONNECT_TO_DEVICE {
            get {
                return ResourceManager.GetString("UNABLE_TO_CONNECT_TO_DEVICE", resourceCulture);
            }
        }

        public static string UNABLE_TO_SEND_COMMAND_TO_GWS {
            get {
                return ResourceManager.GetString("UNABLE_TO_SEND_COMMAND_TO_GWS", resourceCulture);
            }
        }

        public static string UNDERFLOOR {
            get {
                return ResourceManager.GetString("UNDERFLOOR", resourceCulture);
            }
        }

        public static string UPDATE_USER {
            get {
                return ResourceManager.GetString("UPDATE_USER", resourceCulture);
            }
        }

        public static string USERDATAERROR {
            get {
                return ResourceManager.GetString("USERDATAERROR", resourceCulture);
            }
        }
        
        public static string very_heavy_rain {
            get {
                return ResourceManager.GetString("very_heavy_rain", resourceCulture);
            }
        }

        public static string VIBRATION_STATUS {
            get {
                return ResourceManager.GetString("VIBRATION_STATUS", resourceCulture);
            }
        }

        public static string VIEW_TERMS_AND_CONDITIONS {
            get {
                return ResourceManager.GetString("VIEW_TERMS_AND_CONDITIONS", resourceCulture);
            }
        }
        
        public static string violent_storm {
            get {
                return ResourceManager.GetString("violent_storm", resourceCulture);
            }
        }
        
        public static string volcanic_ash {
            get {
                return ResourceManager.GetString("volcanic_ash", resourceCulture);
            }
        }

        public static string WARNING_5GHZ {
            get {
                return ResourceManager.GetString("WARNING_5GHZ", resourceCulture);
            }
        }
        
        public static string Wednesday {
            get {
                return ResourceManager.GetString("Wednesday", resourceCulture);
            }
        }
        
        public static string Wednesday_short {
            get {
                return ResourceManager.GetString("Wednesday_short", resourceCulture);
            }
        }

        public static string WEEKLY_PROGRAM {
            get {
                return ResourceManager.GetString("WEEKLY_PROGRAM", resourceCulture);
            }
        }
        
        public static string WELCOME_TEXT {
            get {
                return ResourceManager.GetString("WELCOME_TEXT", resourceCulture);
            }
        }

        public static string WI_FI_SETTINGS {
            get {
                return ResourceManager.GetString("WI-FI_SETTINGS", resourceCulture);
            }
        }

        public static string WIFI_COMMISSIONING_ERROR {
            get {
                return ResourceManager.GetString("WIFI_COMMISSIONING_ERROR", resourceCulture);
            }
        }

        public static string WIFI_SETTINGS {
            get {
                return ResourceManager.GetString("WIFI_SETTINGS", resourceCulture);
            }
        }
        
        public static string windy {
            get {
                return ResourceManager.GetString("windy", resourceCulture);
            }
        }

        public static string WIZARD_ADD_PRESET_ALREADY_EXISTS {
            get {
                return ResourceManager.GetString("WIZARD_ADD_PRESET_ALREADY_EXISTS", resourceCulture);
            }
        }

        public static string WIZARD_ADD_PROGRAMS_COUNT_ERROR {
            get {
                return ResourceManager.GetString("WIZARD_ADD_PROGRAMS_COUNT_ERROR", resourceCulture);
            }
        }

        public static string WIZARD_ADD_TIMESLOT_COUNT_ERROR {
            get {
                return ResourceManager.GetString("WIZARD_ADD_TIMESLOT_COUNT_ERROR", resourceCulture);
            }
        }

        public static string WIZARD_COPY_PROGRAM {
            get {
                return ResourceManager.GetString("WIZARD_COPY_PROGRAM", resourceCulture);
            }
        }

        public static string WIZARD_DAILY_ENDTIME_GREATER_THAN_STARTTIME {
            get {
                return ResourceManager.GetString("WIZARD_DAILY_ENDTIME_GREATER_THAN_STARTTIME", resourceCulture);
            }
        }

        public static string WIZARD_DAILY_LABEL {
            get {
                return ResourceManager.GetString("WIZARD_DAILY_LABEL", resourceCulture);
            }
        }

        public static string WIZARD_DAILY_RETURN_GREATER_THAN_GOBED {
            get {
                return ResourceManager.GetString("WIZARD_DAILY_RETURN_GREATER_THAN_GOBED", resourceCulture);
            }
        }

        public static string WIZARD_DAILY_RETURN_GREATER_THAN_LEAVE {
            get {
                return ResourceManager.GetString("WIZARD_DAILY_RETURN_GREATER_THAN_LEAVE", resourceCulture);
            }
        }

        public static string WIZARD_DAILY_TIMELINE {
            get {
                return ResourceManager.GetString("WIZARD_DAILY_TIMELINE", resourceCulture);
            }
        }

        public static string WIZARD_DAILY_WAKEUP_GREATER_THAN_GOBED {
            get {
                return ResourceManager.GetString("WIZARD_DAILY_WAKEUP_GREATER_THAN_GOBED", resourceCulture);
            }
        }

        public static string WIZARD_DAILY_WAKEUP_GREATER_THAN_LEAVE {
            get {
                return ResourceManager.GetString("WIZARD_DAILY_WAKEUP_GREATER_THAN_LEAVE", resourceCulture);
            }
        }

        public static string WIZARD_DELETE_LAST_TIMESLOT_ERROR {
            get {
                return ResourceManager.GetString("WIZARD_DELETE_LAST_TIMESLOT_ERROR", resourceCulture);
            }
        }

        public static string WIZARD_END_HOME_LOCATION {
            get {
                return ResourceManager.GetString("WIZARD_END_HOME_LOCATION", resourceCulture);
            }
        }

        public static string WIZARD_END_HOME_NAME {
            get {
                return ResourceManager.GetString("WIZARD_END_HOME_NAME", resourceCulture);
            }
        }

        public static string WIZARD_END_THERMOSTAT_NAME {
            get {
                return ResourceManager.GetString("WIZARD_END_THERMOSTAT_NAME", resourceCulture);
            }
        }

        public static string WIZARD_PROGRAMEDIT_ADDTIMESLOT {
            get {
                return ResourceManager.GetString("WIZARD_PROGRAMEDIT_ADDTIMESLOT", resourceCulture);
            }
        }

        public static string WIZARD_PROGRAMNAME_REQUIRED {
            get {
                return ResourceManager.GetString("WIZARD_PROGRAMNAME_REQUIRED", resourceCulture);
            }
        }

        public static string WIZARD_PROGRAMNAME_TOOLONG {
            get {
                return ResourceManager.GetString("WIZARD_PROGRAMNAME_TOOLONG", resourceCulture);
            }
        }

        public static string WIZARD_PROGRAM_EDIT_DAILY {
            get {
                return ResourceManager.GetString("WIZARD_PROGRAM_EDIT_DAILY", resourceCulture);
            }
        }

        public static string WIZARD_PROGRAM_EDIT_TITLE {
            get {
                return ResourceManager.GetString("WIZARD_PROGRAM_EDIT_TITLE", resourceCulture);
            }
        }

        public static string WIZARD_PROGRAM_TYPE {
            get {
                return ResourceManager.GetString("WIZARD_PROGRAM_TYPE", resourceCulture);
            }
        }

        public static string WIZARD_PROGRAM_TYPE_DAILY {
            get {
                return ResourceManager.GetString("WIZARD_PROGRAM_TYPE_DAILY", resourceCulture);
            }
        }

        public static string WIZARD_PROGRAM_TYPE_WEEKLY {
            get {
                return ResourceManager.GetString("WIZARD_PROGRAM_TYPE_WEEKLY", resourceCulture);
            }
        }

        public static string WIZARD_QUESTION_ARE_YOU_HOME {
            get {
                return ResourceManager.GetString("WIZARD_QUESTION_ARE_YOU_HOME", resourceCulture);
            }
        }

        public static string WIZARD_SETDAYS_HOME {
            get {
                return ResourceManager.GetString("WIZARD_SETDAYS_HOME", resourceCulture);
            }
        }

        public static string WIZARD_SETTEMPERATURE_PROGRAM {
            get {
                return ResourceManager.GetString("WIZARD_SETTEMPERATURE_PROGRAM", resourceCulture);
            }
        }

        public static string WIZARD_SETTEMPERATURE_PROGRAM_AWAY {
            get {
                return ResourceManager.GetString("WIZARD_SETTEMPERATURE_PROGRAM_AWAY", resourceCulture);
            }
        }

        public static string WIZARD_SETTEMPERATURE_PROGRAM_COOLING {
            get {
                return ResourceManager.GetString("WIZARD_SETTEMPERATURE_PROGRAM_COOLING", resourceCulture);
            }
        }

        public static string WIZARD_SETTEMPERATURE_PROGRAM_HEATING {
            get {
                return ResourceManager.GetString("WIZARD_SETTEMPERATURE_PROGRAM_HEATING", resourceCulture);
            }
        }

        public static string WIZARD_SETTEMPERATURE_PROGRAM_HOME {
            get {
                return ResourceManager.GetString("WIZARD_SETTEMPERATURE_PROGRAM_HOME", resourceCulture);
            }
        }

        public static string WIZARD_SETTEMPERATURE_PROGRAM_NIGHT {
            get {
                return ResourceManager.GetString("WIZARD_SETTEMPERATURE_PROGRAM_NIGHT", resourceCulture);
            }
        }

        public static string WIZARD_SETTIME_END_AWAY {
            get {
                return ResourceManager.GetString("WIZARD_SETTIME_END_AWAY", resourceCulture);
            }
        }

        public static string WIZARD_SETTIME_GO_TO_BAD {
            get {
                return ResourceManager.GetString("WIZARD_SETTIME_GO_TO_BAD", resourceCulture);
            }
        }

        public static string WIZARD_SETTIME_START_AWAY {
            get {
                return ResourceManager.GetString("WIZARD_SETTIME_START_AWAY", resourceCulture);
            }
        }

        public static string WIZARD_SETTIME_WAKEUP {
            get {
                return ResourceManager.GetString("WIZARD_SETTIME_WAKEUP", resourceCulture);
            }
        }

        public static string WIZARD_THERMOSTAT_PROGRAMS {
            get {
                return ResourceManager.GetString("WIZARD_THERMOSTAT_PROGRAMS", resourceCulture);
            }
        }

        public static string WIZARD_TITLE_ADD_TIME_SLOT {
            get {
                return ResourceManager.GetString("WIZARD_TITLE_ADD_TIME_SLOT", resourceCulture);
            }
        }

        public static string WIZARD_TITLE_DELETE_TIME_SLOT {
            get {
                return ResourceManager.GetString("WIZARD_TITLE_DELETE_TIME_SLOT", resourceCulture);
            }
        }

        public static string WIZARD_TITLE_EDITDAY {
            get {
                return ResourceManager.GetString("WIZARD_TITLE_EDITDAY", resourceCulture);
            }
        }

        public static string WIZARD_TITLE_EDITPROGRAM {
            get {
                return ResourceManager.GetString("WIZARD_TITLE_EDITPROGRAM", resourceCulture);
            }
        }

        public static string WIZARD_WEEKEND_LABEL {
            get {
                return ResourceManager.GetString("WIZARD_WEEKEND_LABEL", resourceCulture);
            }
        }

        public static string WIZARD_WEEKLY_LABEL {
            get {
                return ResourceManager.GetString("WIZARD_WEEKLY_LABEL", resourceCulture);
            }
        }

        public static string WIZARD_WELL_DONE_DESCRIPTION {
            get {
                return ResourceManager.GetString("WIZARD_WELL_DONE_DESCRIPTION", resourceCulture);
            }
        }

        public static string WIZARD_WORKING_DAYS_TIMELINE {
            get {
                return ResourceManager.GetString("WIZARD_WORKING_DAYS_TIMELINE", resourceCulture);
            }
        }

        public static string WIZZARD_EVERY_DAY_LABEL {
            get {
                return ResourceManager.GetString("WIZZARD_EVERY_DAY_LABEL", resourceCulture);
            }
        }

        public static string WIZZARD_SUMMARY_DESCRIPTION {
            get {
                return ResourceManager.GetString("WIZZARD_SUMMARY_DESCRIPTION", resourceCulture);
            }
        }

        public static string WIZZARD_TITLE_COPY_PROGRAM {
            get {
                return ResourceManager.GetString("WIZZARD_TITLE_COPY_PROGRAM", resourceCulture);
            }
        }

        public static string WIZZARD_TITLE_SUMMARY {
            get {
                return ResourceManager.GetString("WIZZARD_TITLE_SUMMARY", resourceCulture);
            }
        }

        public static string WPSBUTTON {
            get {
                return ResourceManager.GetString("WPSBUTTON", resourceCulture);
            }
        }

        public static string WPS_CONNECTION {
            get {
                return ResourceManager.GetString("WPS_CONNECTION", resourceCulture);
            }
        }

        public static string WPS_CONNECTION_PAGE1_INFO1 {
            get {
                return ResourceManager.GetString("WPS_CONNECTION_PAGE1_INFO1", resourceCulture);
            }
        }

        public static string WPS_CONNECTION_PAGE2_INFO1 {
            get {
                return ResourceManager.GetString("WPS_CONNECTION_PAGE2_INFO1", resourceCulture);
            }
        }

        public static string YES_LP {
            get {
                return ResourceManager.GetString("YES_LP", resourceCulture);
            }
        }

        public static string YOUR_ACCOUNT_IS_CONNECTED {
            get {
                return ResourceManager.GetString("YOUR_ACCOUNT_IS_CONNECTED", resourceCulture);
            }
        }
        
        public static string ZIP_CODE {
            get {
                return ResourceManager.GetString("ZIP_CODE", resourceCulture);
            }
        }
        
        public static string CHECKING_CONNECTION {
            get {
                return ResourceManager.GetString("CHECKING_CONNECTION", resourceCulture);
            }
        }
        
        public static string DELETE_GATEWAY {
            get {
                return ResourceManager.GetString("DELETE_GATEWAY", resourceCulture);
            }
        }
        
        public static string DEVICE_NOT_ANSWER_ALLHOUSE {
            get {
                return ResourceManager.GetString("DEVICE_NOT_ANSWER_ALLHOUSE", resourceCulture);
            }
        }
        
        public static string ERROR_ON_DELETING_DEVICE {
            get {
                return ResourceManager.GetString("ERROR_ON_DELETING_DEVICE", resourceCulture);
            }
        }
        
        public static string LOCATION_SERVICE_KM {
            get {
                return ResourceManager.GetString("LOCATION_SERVICE_KM", resourceCulture);
            }
        }
        
        public static string LOGIN_AFTER_DELETE_DEVICE {
            get {
                return ResourceManager.GetString("LOGIN_AFTER_DELETE_DEVICE", resourceCulture);
            }
        }
        
        public static string THRESHOLD_NULL {
            get {
                return ResourceManager.GetString("THRESHOLD_NULL", resourceCulture);
            }
        }
        
        public static string ADDRESS_NULL {
            get {
                return ResourceManager.GetString("ADDRESS_NULL", resourceCulture);
            }
        }
        
        public static string PAGENAME_ABOUT_LP {
            get {
                return ResourceManager.GetString("PAGENAME_ABOUT_LP", resourceCulture);
            }
        }
        
        public static string PORTALE {
            get {
                return ResourceManager.GetString("PORTALE", resourceCulture);
            }
        }
        
        public static string APP_VERSION_LP {
            get {
                return ResourceManager.GetString("APP_VERSION_LP", resourceCulture);
            }
        }

        public static string DEVICE_OS_LP {
            get {
                return ResourceManager.GetString("DEVICE_OS_LP", resourceCulture);
            }
        }
        
        public static string DELETE_DEVICE_WARNING {
            get {
                return ResourceManager.GetString("DELETE_DEVICE_WARNING", resourceCulture);
            }
        }
        
        public static string SWIPEMENU_START {
            get {
                return ResourceManager.GetString("SWIPEMENU_START", resourceCulture);
            }
        }
        
        public static string SCANNING_NETWORK {
            get {
                return ResourceManager.GetString("SCANNING_NETWORK", resourceCulture);
            }
        }
        
        public static string EMPTY_DEVICE_NAME_ERROR {
            get {
                return ResourceManager.GetString("EMPTY_DEVICE_NAME_ERROR", resourceCulture);
            }
        }
        
        public static string HOSE_LOCATION_INFO {
            get {
                return ResourceManager.GetString("HOSE_LOCATION_INFO", resourceCulture);
            }
        }
        
        public static string PWD_EXPIRED_DELETE_ACCOUNT {
            get {
                return ResourceManager.GetString("PWD_EXPIRED_DELETE_ACCOUNT", resourceCulture);
            }
        }

        public static string EMPTY_PASSWORD_ERROR {
            get {
                return ResourceManager.GetString("EMPTY_PASSWORD_ERROR", resourceCulture);
            }
        }
        
        public static string Cooling_Hysteresis {
            get {
                return ResourceManager.GetString("Cooling_Hysteresis", resourceCulture);
            }
        }
        
        public static string Heating_Hysteresis {
            get {
                return ResourceManager.GetString("Heating_Hysteresis", resourceCulture);
            }
        }
        
        public static string LOCALIZATION_WARNING_THRESHOLD {
            get {
                return ResourceManager.GetString("LOCALIZATION_WARNING_THRESHOLD", resourceCulture);
            }
        }
        
        public static string REBOOTING_THERMOSTAT {
            get {
                return ResourceManager.GetString("REBOOTING_THERMOSTAT", resourceCulture);
            }
        }
        
        public static string CONNECTING_TO_NETWORK {
            get {
                return ResourceManager.GetString("CONNECTING_TO_NETWORK", resourceCulture);
            }
        }
        
        public static string CHECK_SOFTAP {
            get {
                return ResourceManager.GetString("CHECK_SOFTAP", resourceCulture);
            }
        }
        
        public static string CHECK_NETWORK_KO {
            get {
                return ResourceManager.GetString("CHECK_NETWORK_KO", resourceCulture);
            }
        }
        
        public static string OPERATION_WAIT {
            get {
                return ResourceManager.GetString("OPERATION_WAIT", resourceCulture);
            }
        }
        
        public static string SEARCHING_THERMOSTAT {
            get {
                return ResourceManager.GetString("SEARCHING_THERMOSTAT", resourceCulture);
            }
        }

        public static string IP_ADDRESS_NOT_VALID {
            get {
                return ResourceManager.GetString("IP_ADDRESS_NOT_VALID", resourceCulture);
            }
        }
        
        public static string VALUE_NOT_EMPTY {
            get {
                return ResourceManager.GetString("VALUE_NOT_EMPTY", resourceCulture);
            }
        }
        
        public static string REMOVE_THERMOSTAT {
            get {
                return ResourceManager.GetString("REMOVE_THERMOSTAT", resourceCulture);
            }
        }
        
        public static string RULE_PWD_2018_part1 {
            get {
                return ResourceManager.GetString("RULE_PWD_2018_part1", resourceCulture);
            }
        }
        
        public static string RULE_PWD_2018_part2 {
            get {
                return ResourceManager.GetString("RULE_PWD_2018_part2", resourceCulture);
            }
        }
        
        public static string GPS_DISABLED {
            get {
                return ResourceManager.GetString("GPS_DISABLED", resourceCulture);
            }
        }
        
        public static string PHONE_LOCATION_PERMISSION_SETTINGS_NEW {
            get {
                return ResourceManager.GetString("PHONE_LOCATION_PERMISSION_SETTINGS_NEW", resourceCulture);
            }
        }
        
        public static string CONTRACT_VERSION {
            get {
                return ResourceManager.GetString("CONTRACT_VERSION", resourceCulture);
            }
        }
        
        public static string CONSENT_PRIVACY_MARKETING {
            get {
                return ResourceManager.GetString("CONSENT_PRIVACY_MARKETING", resourceCulture);
            }
        }
        
        public static string CONSENT_PRIVACY_PROFILING {
            get {
                return ResourceManager.GetString("CONSENT_PRIVACY_PROFILING", resourceCulture);
            }
        }
        
        public static string CONSENT_PRIVACY_INTRODUCION {
            get {
                return ResourceManager.GetString("CONSENT_PRIVACY_INTRODUCION", resourceCulture);
            }
        }
        
        public static string GIVE_CONSENT_OFFICIAL {
            get {
                return ResourceManager.GetString("GIVE_CONSENT_OFFICIAL", resourceCulture);
            }
        }
        
        public static string NOTGIVE_CONSENT_OFFICIAL {
            get {
                return ResourceManager.GetString("NOTGIVE_CONSENT_OFFICIAL", resourceCulture);
            }
        }
        
        public static string OPT_TERM_CONDITION_1_OFFICIAL {
            get {
                return ResourceManager.GetString("OPT_TERM_CONDITION_1_OFFICIAL", resourceCulture);
            }
        }
        
        public static string OPT_TERM_CONDITION_2_OFFICIAL {
            get {
                return ResourceManager.GetString("OPT_TERM_CONDITION_2_OFFICIAL", resourceCulture);
            }
        }
        
        public static string TERMCOND1_OFFICIAL {
            get {
                return ResourceManager.GetString("TERMCOND1_OFFICIAL", resourceCulture);
            }
        }
        
        public static string TERMCOND2_OFFICIAL {
            get {
                return ResourceManager.GetString("TERMCOND2_OFFICIAL", resourceCulture);
            }
        }
        
        public static string OPT_CONTRACT_APPROVE_OFFICIAL {
            get {
                return ResourceManager.GetString("OPT_CONTRACT_APPROVE_OFFICIAL", resourceCulture);
            }
        }
        
        public static string ACCEPT_OFFICIAL {
            get {
                return ResourceManager.GetString("ACCEPT_OFFICIAL", resourceCulture);
            }
        }
        
        public static string UNOFFICIAL_LINK {
            get {
                return ResourceManager.GetString("UNOFFICIAL_LINK", resourceCulture);
            }
        }
        
        public static string TRANSLATION_NOT_PRESENT {
            get {
                return ResourceManager.GetString("TRANSLATION_NOT_PRESENT", resourceCulture);
            }
        }
        
        public static string ALERT_GIVE_GEOLOCALIZATION_CONSENT_NO_CONTRACT {
            get {
                return ResourceManager.GetString("ALERT_GIVE_GEOLOCALIZATION_CONSENT_NO_CONTRACT", resourceCulture);
            }
        }
        
        public static string CHECK_MOBILE_DATA_NO_SOFTAP {
            get {
                return ResourceManager.GetString("CHECK_MOBILE_DATA_NO_SOFTAP", resourceCulture);
            }
        }
        
        public static string ACCOUNT_ERROR {
            get {
                return ResourceManager.GetString("ACCOUNT_ERROR", resourceCulture);
            }
        }
        
        public static string ALERT_ACCEPT {
            get {
                return ResourceManager.GetString("ALERT_ACCEPT", resourceCulture);
            }
        }
        
        public static string ALERT_BACK_OFF {
            get {
                return ResourceManager.GetString("ALERT_BACK_OFF", resourceCulture);
            }
        }
        
        public static string ALERT_BACK_ON {
            get {
                return ResourceManager.GetString("ALERT_BACK_ON", resourceCulture);
            }
        }
        
        public static string ALERT_CANCEL {
            get {
                return ResourceManager.GetString("ALERT_CANCEL", resourceCulture);
            }
        }
        
        public static string BUTTON_DEVICE_DEVICE {
            get {
                return ResourceManager.GetString("BUTTON_DEVICE_DEVICE", resourceCulture);
            }
        }
        
        public static string BUTTON_DEVICE_REPLACE {
            get {
                return ResourceManager.GetString("BUTTON_DEVICE_REPLACE", resourceCulture);
            }
        }
        
        public static string BUTTON_DEVICE_RESET {
            get {
                return ResourceManager.GetString("BUTTON_DEVICE_RESET", resourceCulture);
            }
        }
        
        public static string BUTTON_DEVICE_SETTINGS {
            get {
                return ResourceManager.GetString("BUTTON_DEVICE_SETTINGS", resourceCulture);
            }
        }
        
        public static string BUTTON_DEVICE_USERS {
            get {
                return ResourceManager.GetString("BUTTON_DEVICE_USERS", resourceCulture);
            }
        }
        
        public static string CHECK_NETWORK_FW_UPDATE {
            get {
                return ResourceManager.GetString("CHECK_NETWORK_FW_UPDATE", resourceCulture);
            }
        }
        
        public static string CMD_CONTINUE {
            get {
                return ResourceManager.GetString("CMD_CONTINUE", resourceCulture);
            }
        }
        
        public static string CMD_REPLACE_DEVICE {
            get {
                return ResourceManager.GetString("CMD_REPLACE_DEVICE", resourceCulture);
            }
        }
        
        public static string CMD_RESET_DEVICE {
            get {
                return ResourceManager.GetString("CMD_RESET_DEVICE", resourceCulture);
            }
        }
        
        public static string CONFIG_DEVICE_ERROR {
            get {
                return ResourceManager.GetString("CONFIG_DEVICE_ERROR", resourceCulture);
            }
        }
        
        public static string CONFIRM_DELETE_DEVICE {
            get {
                return ResourceManager.GetString("CONFIRM_DELETE_DEVICE", resourceCulture);
            }
        }
        
        public static string CONFIRM_DEVICE_SETTINGS {
            get {
                return ResourceManager.GetString("CONFIRM_DEVICE_SETTINGS", resourceCulture);
            }
        }
        
        public static string CONFIRM_EMAIL {
            get {
                return ResourceManager.GetString("CONFIRM_EMAIL", resourceCulture);
            }
        }
        
        public static string DELETE_DEVICE {
            get {
                return ResourceManager.GetString("DELETE_DEVICE", resourceCulture);
            }
        }
        
        public static string DEVICE_LANGUAGE {
            get {
                return ResourceManager.GetString("DEVICE_LANGUAGE", resourceCulture);
            }
        }
        
        public static string DEVICE_NAME {
            get {
                return ResourceManager.GetString("DEVICE_NAME", resourceCulture);
            }
        }
        
        public static string DEVICE_REPLACE {
            get {
                return ResourceManager.GetString("DEVICE_REPLACE", resourceCulture);
            }
        }
        
        public static string DEVICE_REPLACE_START_LABEL1 {
            get {
                return ResourceManager.GetString("DEVICE_REPLACE_START_LABEL1", resourceCulture);
            }
        }
        
        public static string DEVICE_RESET {
            get {
                return ResourceManager.GetString("DEVICE_RESET", resourceCulture);
            }
        }
        
        public static string DEVICE_RESET_START_LABEL1 {
            get {
                return ResourceManager.GetString("DEVICE_RESET_START_LABEL1", resourceCulture);
            }
        }
        
        public static string DEVICE_SETTING_NAME_ERROR {
            get {
                return ResourceManager.GetString("DEVICE_SETTING_NAME_ERROR", resourceCulture);
            }
        }
        
        public static string DEVICE_USERS_LABEL1 {
            get {
                return ResourceManager.GetString("DEVICE_USERS_LABEL1", resourceCulture);
            }
        }
        
        public static string DEVICE_USERS_LABEL2 {
            get {
                return ResourceManager.GetString("DEVICE_USERS_LABEL2", resourceCulture);
            }
        }
        
        public static string EMAIL_NOTIFY {
            get {
                return ResourceManager.GetString("EMAIL_NOTIFY", resourceCulture);
            }
        }
        
        public static string ERROR_CREATE_INVITE {
            get {
                return ResourceManager.GetString("ERROR_CREATE_INVITE", resourceCulture);
            }
        }
        
        public static string ERROR_DELETE_INVITE {
            get {
                return ResourceManager.GetString("ERROR_DELETE_INVITE", resourceCulture);
            }
        }
        
        public static string ERROR_EMAIL_INVITE {
            get {
                return ResourceManager.GetString("ERROR_EMAIL_INVITE", resourceCulture);
            }
        }
        
        public static string ERROR_EMAIL_NOTIFY_SET {
            get {
                return ResourceManager.GetString("ERROR_EMAIL_NOTIFY_SET", resourceCulture);
            }
        }
        
        public static string ERROR_EMAIL_WRONG {
            get {
                return ResourceManager.GetString("ERROR_EMAIL_WRONG", resourceCulture);
            }
        }
        
        public static string ERROR_LIST_USER_INVITE {
            get {
                return ResourceManager.GetString("ERROR_LIST_USER_INVITE", resourceCulture);
            }
        }
        
        public static string ERROR_READ_EVENTS {
            get {
                return ResourceManager.GetString("ERROR_READ_EVENTS", resourceCulture);
            }
        }
        
        public static string ERROR_RENAME_PLANT {
            get {
                return ResourceManager.GetString("ERROR_RENAME_PLANT", resourceCulture);
            }
        }
        
        public static string EVENTS_LIST {
            get {
                return ResourceManager.GetString("EVENTS_LIST", resourceCulture);
            }
        }
        
        public static string FUNCTION_NOT_AVAILABLE {
            get {
                return ResourceManager.GetString("FUNCTION_NOT_AVAILABLE", resourceCulture);
            }
        }
        
        public static string INTERNET_NOT_AVAILABLE {
            get {
                return ResourceManager.GetString("INTERNET_NOT_AVAILABLE", resourceCulture);
            }
        }
        
        public static string INVITE {
            get {
                return ResourceManager.GetString("INVITE", resourceCulture);
            }
        }
        
        public static string MORE_EVENTS {
            get {
                return ResourceManager.GetString("MORE_EVENTS", resourceCulture);
            }
        }
        
        public static string NAME_UPDATE_ERROR {
            get {
                return ResourceManager.GetString("NAME_UPDATE_ERROR", resourceCulture);
            }
        }
        
        public static string NEW_INVITE_FOUND {
            get {
                return ResourceManager.GetString("NEW_INVITE_FOUND", resourceCulture);
            }
        }
        
        public static string NEW_INVITE_LABEL1 {
            get {
                return ResourceManager.GetString("NEW_INVITE_LABEL1", resourceCulture);
            }
        }
        
        public static string NEW_INVITE_RESULT_LABEL1 {
            get {
                return ResourceManager.GetString("NEW_INVITE_RESULT_LABEL1", resourceCulture);
            }
        }
        
        public static string NEW_INVITE_RESULT_TITLE {
            get {
                return ResourceManager.GetString("NEW_INVITE_RESULT_TITLE", resourceCulture);
            }
        }
        
        public static string NOT_AVAILABLE {
            get {
                return ResourceManager.GetString("NOT_AVAILABLE", resourceCulture);
            }
        }
        
        public static string PAGENAME_DEVICE_DEVICE {
            get {
                return ResourceManager.GetString("PAGENAME_DEVICE_DEVICE", resourceCulture);
            }
        }
        
        public static string PAGENAME_DEVICE_SETTING {
            get {
                return ResourceManager.GetString("PAGENAME_DEVICE_SETTING", resourceCulture);
            }
        }
        
        public static string PAGENAME_DEVICE_USERS {
            get {
                return ResourceManager.GetString("PAGENAME_DEVICE_USERS", resourceCulture);
            }
        }
        
        public static string PAGENAME_INVITE {
            get {
                return ResourceManager.GetString("PAGENAME_INVITE", resourceCulture);
            }
        }
        
        public static string PAGENAME_REPLACE_DEVICE {
            get {
                return ResourceManager.GetString("PAGENAME_REPLACE_DEVICE", resourceCulture);
            }
        }
        
        public static string PAGENAME_RESET_DEVICE {
            get {
                return ResourceManager.GetString("PAGENAME_RESET_DEVICE", resourceCulture);
            }
        }
        
        public static string PAGENAME_UPGRADE_DEVICE {
            get {
                return ResourceManager.GetString("PAGENAME_UPGRADE_DEVICE", resourceCulture);
            }
        }
        
        public static string PAGE_DEVICES {
            get {
                return ResourceManager.GetString("PAGE_DEVICES", resourceCulture);
            }
        }
        
        public static string PORTAL_NOT_AVAILABLE {
            get {
                return ResourceManager.GetString("PORTAL_NOT_AVAILABLE", resourceCulture);
            }
        }
        
        public static string POWER_GALSAREL {
            get {
                return ResourceManager.GetString("POWER_GALSAREL", resourceCulture);
            }
        }
        
        public static string POWER_OFF {
            get {
                return ResourceManager.GetString("POWER_OFF", resourceCulture);
            }
        }
        
        public static string POWER_ON {
            get {
                return ResourceManager.GetString("POWER_ON", resourceCulture);
            }
        }
        
        public static string QUERY_DELETE_INVITEUSER {
            get {
                return ResourceManager.GetString("QUERY_DELETE_INVITEUSER", resourceCulture);
            }
        }
        
        public static string QUERY_DELETE_SELFUSER {
            get {
                return ResourceManager.GetString("QUERY_DELETE_SELFUSER", resourceCulture);
            }
        }
        
        public static string QUERY_DELETE_SINGLEUSER {
            get {
                return ResourceManager.GetString("QUERY_DELETE_SINGLEUSER", resourceCulture);
            }
        }
        
        public static string RELEASE_NOTE {
            get {
                return ResourceManager.GetString("RELEASE_NOTE", resourceCulture);
            }
        }
        
        public static string REPLACE_DEVICE_LABEL1 {
            get {
                return ResourceManager.GetString("REPLACE_DEVICE_LABEL1", resourceCulture);
            }
        }
        
        public static string RESET_DEVICE {
            get {
                return ResourceManager.GetString("RESET_DEVICE", resourceCulture);
            }
        }
        
        public static string RESET_DEVICE_LABEL1 {
            get {
                return ResourceManager.GetString("RESET_DEVICE_LABEL1", resourceCulture);
            }
        }
        
        public static string SEND_INVITE {
            get {
                return ResourceManager.GetString("SEND_INVITE", resourceCulture);
            }
        }
        
        public static string STRMENU_ABOUT {
            get {
                return ResourceManager.GetString("STRMENU_ABOUT", resourceCulture);
            }
        }
        
        public static string STRMENU_ACCOUNT {
            get {
                return ResourceManager.GetString("STRMENU_ACCOUNT", resourceCulture);
            }
        }
        
        public static string STRMENU_CHANGEPWD {
            get {
                return ResourceManager.GetString("STRMENU_CHANGEPWD", resourceCulture);
            }
        }
        
        public static string STRMENU_CREATEUSER {
            get {
                return ResourceManager.GetString("STRMENU_CREATEUSER", resourceCulture);
            }
        }
        
        public static string STRMENU_DELUSER {
            get {
                return ResourceManager.GetString("STRMENU_DELUSER", resourceCulture);
            }
        }
        
        public static string STRMENU_DEVICES {
            get {
                return ResourceManager.GetString("STRMENU_DEVICES", resourceCulture);
            }
        }
        
        public static string STRMENU_EVENTS {
            get {
                return ResourceManager.GetString("STRMENU_EVENTS", resourceCulture);
            }
        }
        
        public static string STRMENU_HELP {
            get {
                return ResourceManager.GetString("STRMENU_HELP", resourceCulture);
            }
        }
        
        public static string STRMENU_LOGIN {
            get {
                return ResourceManager.GetString("STRMENU_LOGIN", resourceCulture);
            }
        }
        
        public static string STRMENU_LOGOUT {
            get {
                return ResourceManager.GetString("STRMENU_LOGOUT", resourceCulture);
            }
        }
        
        public static string STRMENU_MENU {
            get {
                return ResourceManager.GetString("STRMENU_MENU", resourceCulture);
            }
        }
        
        public static string STRMENU_RESETPWD {
            get {
                return ResourceManager.GetString("STRMENU_RESETPWD", resourceCulture);
            }
        }
        
        public static string TIME_ZONE {
            get {
                return ResourceManager.GetString("TIME_ZONE", resourceCulture);
            }
        }
        
        public static string UPGRADE_DEVICE_UPDATE {
            get {
                return ResourceManager.GetString("UPGRADE_DEVICE_UPDATE", resourceCulture);
            }
        }
        
        public static string UPGRADE_DWN_ACTION {
            get {
                return ResourceManager.GetString("UPGRADE_DWN_ACTION", resourceCulture);
            }
        }
        
        public static string UPGRADE_DWN_ACTION_INFO {
            get {
                return ResourceManager.GetString("UPGRADE_DWN_ACTION_INFO", resourceCulture);
            }
        }
        
        public static string UPGRADE_DWN_FRW {
            get {
                return ResourceManager.GetString("UPGRADE_DWN_FRW", resourceCulture);
            }
        }
        
        public static string UPGRADE_ERROR_DISCONNECT {
            get {
                return ResourceManager.GetString("UPGRADE_ERROR_DISCONNECT", resourceCulture);
            }
        }
        
        public static string UPGRADE_ERROR_DURING_INSTALL {
            get {
                return ResourceManager.GetString("UPGRADE_ERROR_DURING_INSTALL", resourceCulture);
            }
        }
        
        public static string UPGRADE_ERROR_DWN_ERROR {
            get {
                return ResourceManager.GetString("UPGRADE_ERROR_DWN_ERROR", resourceCulture);
            }
        }
        
        public static string UPGRADE_ERROR_NOTFOUND {
            get {
                return ResourceManager.GetString("UPGRADE_ERROR_NOTFOUND", resourceCulture);
            }
        }
        
        public static string UPGRADE_ERROR_NOT_DWN {
            get {
                return ResourceManager.GetString("UPGRADE_ERROR_NOT_DWN", resourceCulture);
            }
        }
        
        public static string UPGRADE_FRW_DOWNLOADED {
            get {
                return ResourceManager.GetString("UPGRADE_FRW_DOWNLOADED", resourceCulture);
            }
        }
        
        public static string UPGRADE_FRW_DOWNLOADED_INFO {
            get {
                return ResourceManager.GetString("UPGRADE_FRW_DOWNLOADED_INFO", resourceCulture);
            }
        }
        
        public static string UPGRADE_FRW_KO {
            get {
                return ResourceManager.GetString("UPGRADE_FRW_KO", resourceCulture);
            }
        }
        
        public static string UPGRADE_FRW_OK {
            get {
                return ResourceManager.GetString("UPGRADE_FRW_OK", resourceCulture);
            }
        }
        
        public static string UPGRADE_FRW_OK_INFO1 {
            get {
                return ResourceManager.GetString("UPGRADE_FRW_OK_INFO1", resourceCulture);
            }
        }
        
        public static string UPGRADE_INSTALL_INFO1 {
            get {
                return ResourceManager.GetString("UPGRADE_INSTALL_INFO1", resourceCulture);
            }
        }
        
        public static string UPGRADE_INSTALL_INFO2 {
            get {
                return ResourceManager.GetString("UPGRADE_INSTALL_INFO2", resourceCulture);
            }
        }
        
        public static string UPGRADE_LAST_CHECK {
            get {
                return ResourceManager.GetString("UPGRADE_LAST_CHECK", resourceCulture);
            }
        }
        
        public static string UPGRADE_NEW_FRW {
            get {
                return ResourceManager.GetString("UPGRADE_NEW_FRW", resourceCulture);
            }
        }
        
        public static string UPGRADE_NEW_FRW_INFO {
            get {
                return ResourceManager.GetString("UPGRADE_NEW_FRW_INFO", resourceCulture);
            }
        }
        
        public static string UPGRADE_NOT_POSSIBLE {
            get {
                return ResourceManager.GetString("UPGRADE_NOT_POSSIBLE", resourceCulture);
            }
        }
        
        public static string UPGRADE_UPDATE {
            get {
                return ResourceManager.GetString("UPGRADE_UPDATE", resourceCulture);
            }
        }
        
        public static string UPGRADE_UPDATE_FRW {
            get {
                return ResourceManager.GetString("UPGRADE_UPDATE_FRW", resourceCulture);
            }
        }
        
        public static string USER_ALREADY_CONNECTED {
            get {
                return ResourceManager.GetString("USER_ALREADY_CONNECTED", resourceCulture);
            }
        }
        
        public static string WARNING_ACCOUNT_ERROR {
            get {
                return ResourceManager.GetString("WARNING_ACCOUNT_ERROR", resourceCulture);
            }
        }
        
        public static string WARNING_CONTRACT_EXPIRED {
            get {
                return ResourceManager.GetString("WARNING_CONTRACT_EXPIRED", resourceCulture);
            }
        }
        
        public static string WARNING_PWD_EXPIRED {
            get {
                return ResourceManager.GetString("WARNING_PWD_EXPIRED", resourceCulture);
            }
        }
        
        public static string WARNING_OPTOUT {
            get {
                return ResourceManager.GetString("WARNING_OPTOUT", resourceCulture);
            }
        }
        
        public static string ACCEPT {
            get {
                return ResourceManager.GetString("ACCEPT", resourceCulture);
            }
        }
        
        public static string ALERT_WARNING {
            get {
                return ResourceManager.GetString("ALERT_WARNING", resourceCulture);
            }
        }
        
        public static string APP_VERSION {
            get {
                return ResourceManager.GetString("APP_VERSION", resourceCulture);
            }
        }
        
        public static string BUTTON_DEVICE_UPGRADE {
            get {
                return ResourceManager.GetString("BUTTON_DEVICE_UPGRADE", resourceCulture);
            }
        }
        
        public static string CHECK_FW {
            get {
                return ResourceManager.GetString("CHECK_FW", resourceCulture);
            }
        }
        
        public static string CONFIRM_WIFI_CHANGE {
            get {
                return ResourceManager.GetString("CONFIRM_WIFI_CHANGE", resourceCulture);
            }
        }
        
        public static string CONFIRM_WIFI_CHANGE_MESSAGE {
            get {
                return ResourceManager.GetString("CONFIRM_WIFI_CHANGE_MESSAGE", resourceCulture);
            }
        }
        
        public static string CONTRACT_EXPIRED {
            get {
                return ResourceManager.GetString("CONTRACT_EXPIRED", resourceCulture);
            }
        }
        
        public static string DECLINE {
            get {
                return ResourceManager.GetString("DECLINE", resourceCulture);
            }
        }
        
        public static string DEVICE_OS {
            get {
                return ResourceManager.GetString("DEVICE_OS", resourceCulture);
            }
        }
        
        public static string EMAIL {
            get {
                return ResourceManager.GetString("EMAIL", resourceCulture);
            }
        }
        
        public static string EXIT {
            get {
                return ResourceManager.GetString("EXIT", resourceCulture);
            }
        }
        
        public static string NO {
            get {
                return ResourceManager.GetString("NO", resourceCulture);
            }
        }
        
        public static string PAGENAME_ABOUT {
            get {
                return ResourceManager.GetString("PAGENAME_ABOUT", resourceCulture);
            }
        }
        
        public static string PASSWORD_EXPIRED {
            get {
                return ResourceManager.GetString("PASSWORD_EXPIRED", resourceCulture);
            }
        }
        
        public static string SCAN_PLANT_DATA {
            get {
                return ResourceManager.GetString("SCAN_PLANT_DATA", resourceCulture);
            }
        }
        
        public static string SCAN_PLANT_USER {
            get {
                return ResourceManager.GetString("SCAN_PLANT_USER", resourceCulture);
            }
        }
        
        public static string SENDING_CONFIRM {
            get {
                return ResourceManager.GetString("SENDING_CONFIRM", resourceCulture);
            }
        }
        
        public static string YES {
            get {
                return ResourceManager.GetString("YES", resourceCulture);
            }
        }
        
        public static string SELECT_COUNTRY {
            get {
                return ResourceManager.GetString("SELECT_COUNTRY", resourceCulture);
            }
        }
        
        public static string TIME_PICKER_TITLE {
            get {
                return ResourceManager.GetString("TIME_PICKER_TITLE", resourceCulture);
            }
        }
        
        public static string DAY_PICKER_TITLE {
            get {
                return ResourceManager.GetString("DAY_PICKER_TITLE", resourceCulture);
            }
        }
        
        public static string CONNECTION_PROBLEMS {
            get {
                return ResourceManager.GetString("CONNECTION_PROBLEMS", resourceCulture);
            }
        }
        
        public static string DISCONNECTED_DESCRIPTION {
            get {
                return ResourceManager.GetString("DISCONNECTED_DESCRIPTION", resourceCulture);
            }
        }
        
        public static string NoConnection {
            get {
                return ResourceManager.GetString("NoConnection", resourceCulture);
            }
        }
        
        public static string NoGatewayID {
            get {
                return ResourceManager.GetString("NoGatewayID", resourceCulture);
            }
        }
        
        public static string Unknown {
            get {
                return ResourceManager.GetString("Unknown", resourceCulture);
            }
        }
        
        public static string Malformed_Xml {
            get {
                return ResourceManager.GetString("Malformed_Xml", resourceCulture);
            }
        }
        
        public static string Invalid_parameters {
            get {
                return ResourceManager.GetString("Invalid_parameters", resourceCulture);
            }
        }
        
        public static string RATE_CTG_DESIGN {
            get {
                return ResourceManager.GetString("RATE_CTG_DESIGN", resourceCulture);
            }
        }
        
        public static string RATE_CTG_ENERGY_LOSS {
            get {
                return ResourceManager.GetString("RATE_CTG_ENERGY_LOSS", resourceCulture);
            }
        }
        
        public static string RATE_CTG_GEOLOCATION {
            get {
                return ResourceManager.GetString("RATE_CTG_GEOLOCATION", resourceCulture);
            }
        }
        
        public static string RATE_CTG_INSTALLATION {
            get {
                return ResourceManager.GetString("RATE_CTG_INSTALLATION", resourceCulture);
            }
        }
        
        public static string RATE_CTG_MISSING_FEATURES {
            get {
                return ResourceManager.GetString("RATE_CTG_MISSING_FEATURES", resourceCulture);
            }
        }
        
        public static string RATE_CTG_NOTIFICATIONS {
            get {
                return ResourceManager.GetString("RATE_CTG_NOTIFICATIONS", resourceCulture);
            }
        }
        
        public static string RATE_CTG_PROGRAMMING {
            get {
                return ResourceManager.GetString("RATE_CTG_PROGRAMMING", resourceCulture);
            }
        }
        
        public static string RATE_CTG_RADIO_SIGNAL {
            get {
                return ResourceManager.GetString("RATE_CTG_RADIO_SIGNAL", resourceCulture);
            }
        }
        
        public static string RATE_CTG_SETTINGS {
            get {
                return ResourceManager.GetString("RATE_CTG_SETTINGS", resourceCulture);
            }
        }
        
        public static string RATE_CTG_STABILITY {
            get {
                return ResourceManager.GetString("RATE_CTG_STABILITY", resourceCulture);
            }
        }
        
        public static string RATE_CTG_TEMPERATURE_REGULATIONS {
            get {
                return ResourceManager.GetString("RATE_CTG_TEMPERATURE_REGULATIONS", resourceCulture);
            }
        }
        
        public static string RATE_GO_TO_STORE {
            get {
                return ResourceManager.GetString("RATE_GO_TO_STORE", resourceCulture);
            }
        }
        
        public static string RATE_HIGHRATE_THANKS {
            get {
                return ResourceManager.GetString("RATE_HIGHRATE_THANKS", resourceCulture);
            }
        }
        
        public static string RATE_LOWRATE_INFO {
            get {
                return ResourceManager.GetString("RATE_LOWRATE_INFO", resourceCulture);
            }
        }
        
        public static string RATE_LOWRATE_THANKS {
            get {
                return ResourceManager.GetString("RATE_LOWRATE_THANKS", resourceCulture);
            }
        }
        
        public static string RATE_PRODUCT_QUESTION {
            get {
                return ResourceManager.GetString("RATE_PRODUCT_QUESTION", resourceCulture);
            }
        }
        
        public static string FINISH {
            get {
                return ResourceManager.GetString("FINISH", resourceCulture);
            }
        }
        
        public static string COMMISSIONING_WRONG_APP {
            get {
                return ResourceManager.GetString("COMMISSIONING_WRONG_APP", resourceCulture);
            }
        }
        
        public static string COMMISSIONING_WIFI_SIGN_COLOR {
            get {
                return ResourceManager.GetString("COMMISSIONING_WIFI_SIGN_COLOR", resourceCulture);
            }
        }
        
        public static string COMMISSIONING_WIFI_SIGN_WHITE {
            get {
                return ResourceManager.GetString("COMMISSIONING_WIFI_SIGN_WHITE", resourceCulture);
            }
        }
        
        public static string COMMISSIONING_WIFI_SIGN_BLUE {
            get {
                return ResourceManager.GetString("COMMISSIONING_WIFI_SIGN_BLUE", resourceCulture);
            }
        }
    }
}
