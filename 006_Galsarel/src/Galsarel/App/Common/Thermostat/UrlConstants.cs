/*
 * Keeps the portal's sign-in authority and API addresses as static strings shared by the whole
 * app. The authority values are computed on every read from AuthorityBase and the tenant and
 * policy settings, so they follow any later change to those. The API addresses are plain fields
 * that stay null until ReloadStaticUrls runs, which must happen after Constants.ApiUrl is set and
 * again whenever it changes; the client then fills their placeholders with string.Format.
 */
namespace Galsarel.App.Common.Thermostat
{
    /// <summary>
    /// The portal's addresses. ReloadStaticUrls builds every URL_* from Constants.ApiUrl;
    /// {0} and {1} are filled by the client with string.Format.
    /// </summary>
    public static class UrlConstants
    {
        /// <summary>
        /// Not set in this class; Authority and AuthorityReset read it each time, so it must hold a
        /// base before either is used.
        /// </summary>
        public static string AuthorityBase;
        public const string ProductionAuthorityBase = "https://login.example/tfp/";
        public const string QAAuthorityBase = "https://login-qa.example/tfp/";
        public const string DevelopmentAuthorityBase = "https://login-dev.example/tfp/";
        /// <summary>
        /// For tenant t and policy p this gives the base followed by "t/p", so the base must end in
        /// a slash, as the three constants above do.
        /// </summary>
        public static string Authority => AuthorityBase + Constants.Tenant + "/" + Constants.PolicySignUpSignIn;
        public static string AuthorityReset => AuthorityBase + Constants.Tenant + "/" + Constants.PolicyResetPass;
        /// <summary>
        /// Builds a new one-element array on every read, so a caller that changes it does not
        /// affect other callers.
        /// </summary>
        public static string[] Scopes => new[] { "https://" + Constants.Tenant + "/api/read" };

        public const string CalraviaHelpUrl = "https://help.calravia.example";
        public const string CalberixHelpUrl = "https://help.calberix.example";
        /// <summary>
        /// The market: URI opens the store app on Android, while the https link opens the same page
        /// in a browser.
        /// </summary>
        public const string AndroidStoreUriBRAVETRA = "market://details?id=it.calravia.thermostat";
        public const string AndroidStoreLinkBRAVETRA = "https://play.example/store/apps/details?id=it.calravia.thermostat";
        public const string IosStoreLinkBRAVETRA = "https://apps.example/app/thermostat";
        public const string AndroidStoreUriVELVERO = "market://details?id=it.calberix.thermostat";
        public const string AndroidStoreLinkVELVERO = "https://play.example/store/apps/details?id=it.calberix.thermostat";
        public const string IosStoreLinkVELVERO = "https://apps.example/app/calberix-thermostat";

        public static string URL_LoginUser, URL_LogoutUser, URL_CreateUser, URL_ModifyUserInfo, URL_DeleteUser,
            URL_ChangeUserPassword, URL_PwdReset, URL_CreateUserURL1, URL_CreateUserURL2, URL_CreateUserURL_version,
            URL_ViewUsersInvitations, URL_GetUsersPlants, URL_PlantCreation, URL_GetPlantsGws, URL_Geoloc_PlantsDevices,
            URL_GetPlantData, URL_PushPlantData, URL_GetDevices, URL_SetDeviceGeolocated, URL_DeleteDeviceGeolocalized,
            URL_GetPlantsUserInformation, URL_GetUserDisassociate, URL_CreateInvitaionCode, URL_ViewPlantsInvitations,
            URL_AcceptInvitation, URL_DeclineInvitation, URL_CreateGateway, URL_GetAllGatewayByPlant, URL_GetGatewayInfo,
            URL_DeleteGateway, URL_CheckPushNotify, URL_PushNotify, URL_EmailNotify, URL_Federation;

        public static void ReloadStaticUrls()
        {
            string api = Constants.ApiUrl;
            URL_LoginUser = api + "/user/login";
            URL_LogoutUser = api + "/user/logout";
            // Create, modify and delete user share one address, as do several plant, invitation
            // and gateway pairs below, so a URL alone does not tell these operations apart.
            URL_CreateUser = api + "/user";
            URL_ModifyUserInfo = api + "/user";
            URL_DeleteUser = api + "/user";
            URL_ChangeUserPassword = api + "/user/password";
            URL_PwdReset = api + "/user/password/reset";
            URL_ViewUsersInvitations = api + "/user/invitations";
            URL_CreateUserURL1 = api + "/contract/{0}/terms";
            URL_CreateUserURL2 = api + "/contract/{0}/privacy";
            URL_CreateUserURL_version = api + "/contract/{0}/version";
            URL_Federation = api + "/federation";
            URL_GetUsersPlants = api + "/plants";
            URL_PlantCreation = api + "/plants";
            URL_GetPlantsGws = api + "/plants/gateways";
            URL_Geoloc_PlantsDevices = api + "/plants/devices";
            URL_GetPlantData = api + "/plants/{0}";
            URL_PushPlantData = api + "/plants/{0}";
            URL_GetDevices = api + "/plants/{0}/devices";
            URL_SetDeviceGeolocated = api + "/plants/{0}/devices/threshold";
            // Two placeholders: {0} is the plant and {1} the device, matching the path; every
            // two-placeholder URL here follows the same plant-then-item order.
            URL_DeleteDeviceGeolocalized = api + "/plants/{0}/devices/{1}";
            URL_GetPlantsUserInformation = api + "/plants/{0}/users";
            URL_GetUserDisassociate = api + "/plants/{0}/users/{1}";
            URL_CreateInvitaionCode = api + "/plants/{0}/invitations";
            URL_ViewPlantsInvitations = api + "/plants/{0}/invitations";
            URL_AcceptInvitation = api + "/plants/{0}/invitations/{1}";
            URL_DeclineInvitation = api + "/plants/{0}/invitations/{1}";
            URL_CreateGateway = api + "/plants/{0}/gateways";
            URL_GetAllGatewayByPlant = api + "/plants/{0}/gateways";
            URL_GetGatewayInfo = api + "/plants/{0}/gateways/{1}";
            URL_DeleteGateway = api + "/plants/{0}/gateways/{1}";
            URL_CheckPushNotify = api + "/plants/{0}/push";
            URL_PushNotify = api + "/plants/{0}/push/{1}";
            URL_EmailNotify = api + "/plants/{0}/email";
        }
    }
}
