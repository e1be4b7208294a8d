/*
 * Handles every action request raised by the user-manager pages in one method, switching first on
 * the page type and then on the request type. Each branch runs the REST calls it needs and keeps
 * the session token in the shared app data. It answers through SetFunctionResult, SetlblOpe or
 * ShowError on the current page, cast to the class it expects, or by raising NotifyApp. Most
 * server branches follow one pattern: build a client, log in again when a fresh token is needed,
 * store or empty the token, save, and free the client in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using RESTsrv.Client;
using static RESTsrv.Client.cClientREST;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.LibPages.UserManager.View;
using Galsarel.App.DeviceManager;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Federation.Views;
using Galsarel.App.LibPages.Help.Views;

namespace Galsarel.App.UserManager
{
    public partial class cUserManager
    {
        #region "Event handlers"
        /// <summary>
        /// Async void, so the caller cannot await it or see its exceptions; everything runs inside
        /// the outer try, whose catch logs the exception and hands it to the app. A page cast that
        /// fails yields null, and the ?. calls then do nothing, so a request from a page that is no
        /// longer current is dropped silently. Params is an ordinary parameter, so replacing it
        /// below changes only this call's copy.
        /// </summary>
        public async void MyPage_ActRequest(enPagesType pagesType, enPageRequestType requestType, Dictionary<string, Object> Params)
        {
            try
            {
                switch (pagesType)
                {
                    // Portal page: log sending and logout are passed to the app as notifications,
                    // and CheckLogin opens the login page. Every other request type falls into the
                    // default and starts the home page.
                    case enPagesType.PortalPage_CRO:
                        switch (requestType)
                        {
                            case enPageRequestType.SendLog:
                                OnNotifyApp(enNotifyApp.SendLog, ref Params);
                                break;
                            case enPageRequestType.Logout:
                                OnNotifyApp(enNotifyApp.CheckLogout, ref Params);
                                break;
                            case enPageRequestType.CheckLogin:
                                // The login page opens when the saved password differs from the
                                // last one that logged in, or when no login has succeeded yet. For
                                // example, a saved password emptied after a rejected relogin, next
                                // to a non-empty last valid one, differs and opens it. The push is
                                // started and not awaited.
                                if ((cAppDataLogin.Instance.LastValidPassword != cAppDataLogin.Instance.Password) || string.IsNullOrEmpty(cAppDataLogin.Instance.LastValidPassword))
                                {
                                    Page loginPage = null;
                                    if (GetPage(enPagesType.Login, ref loginPage, null))
                                        Detail.Navigation.PushAsync(loginPage);
                                }
                                break;
                            default: //Go to HOME
                                // The API urls and constants are set from the portal setting
                                // first, so the server check and the home page start that follow
                                // use them.
                                Common.Thermostat.Utils.SetApiUrlsAndConstants(NotManagedFields.portal.ToString());
                                OnNotifyApp(enNotifyApp.CheckServerStatus, ref Params);
                                OnNotifyApp(enNotifyApp.InitHomePage, ref Params);
                                break;
                        }
                        break;

                    case enPagesType.HomePage_CRO:
                        // Confirm from the splash is the automatic login at start. Phone and data
                        // permissions are checked before anything else. If either is missing, the
                        // token is emptied, the error key is cleared and the splash goes to the
                        // start and login page without any server call.
                        if (requestType == enPageRequestType.Confirm) //USER PROC LOGIN
                        {
                            bool isPhonePermissionGranted = DependencyService.Get<ICustomApp>().IsPhonePermissionGranted();
                            bool isDataPermissionGranted = DependencyService.Get<ICustomApp>().IsDataPermissionGranted();
                            if (!isPhonePermissionGranted)
                            {
                                _lcAppData.Token = string.Empty;
                                cUserManager._currentErrString = "";
                                // _currentErrString is cleared, so no earlier error key carries
                                // over to the login page.
                                TraceIt("MyPage_ActRequest", "Phone permission is missing. Login KO!", cLogger.enLoggingType.Warning);
                                (cUserManager._lcCurrentPage as cSplash)?.SetFunctionResult(enPageFunctionResult.GoToStartAndLoginPage);
                            }
                            else if (!isDataPermissionGranted)
                            {
                                _lcAppData.Token = string.Empty;
                                cUserManager._currentErrString = "";
                                TraceIt("MyPage_ActRequest", "Data permission is missing. Login KO!", cLogger.enLoggingType.Warning);
                                (cUserManager._lcCurrentPage as cSplash)?.SetFunctionResult(enPageFunctionResult.GoToStartAndLoginPage);
                            }
                            else
                            {
                                // Set false on entry, and nothing in this branch sets it true, so
                                // a start through this path records the last login as not
                                // successful.
                                _lcAppData.LastLoginResult = false;

                                cClientREST ClientRest = null;

                                string sUserLogin = string.Empty;
                                string sPwdLogin = string.Empty;

                                try
                                {
                                    // A missing key leaves that credential empty, which can still
                                    // equal an empty last valid value in the offline check below.
                                    if (Params.ContainsKey("UserLogin"))
                                        sUserLogin = Params["UserLogin"].ToString();
                                    if (Params.ContainsKey("PwdLogin"))
                                        sPwdLogin = Params["PwdLogin"].ToString();

                                    // The login page is needed when remember-me is off or its
                                    // password is empty, and the app was not forced to background
                                    // while holding a saved password. Tracing it: remember-me 0
                                    // without forced background shows login. Remember-me 1 with a
                                    // saved password goes to the offline check, and so does
                                    // remember-me 0 with forced background and a saved password.
                                    if (((cAppDataLogin.Instance.RememberLogin != 1) || ((cAppDataLogin.Instance.RememberLogin == 1) && string.IsNullOrEmpty(cAppDataLogin.Instance.Password))) &&
                                        (!_lcAppData.IsForcedBackground || (_lcAppData.IsForcedBackground && (string.IsNullOrEmpty(cAppDataLogin.Instance.Password)))))
                                    {
                                        // The forced-background flag is reset in both branches, so
                                        // it counts for this one start only.
                                        _lcAppData.IsForcedBackground = false;
                                        if (cAppDataLogin.Instance.RememberLogin != 1)
                                        {
                                            TraceIt("MyPage_ActRequest", "Show Login page (Remember me=false)", cLogger.enLoggingType.Warning);
                                        }
                                        else if ((cAppDataLogin.Instance.RememberLogin == 1) && (cAppDataLogin.Instance.Password == string.Empty))
                                        {
                                            TraceIt("MyPage_ActRequest", "Show Login page (Remember me=true, but password is empty)", cLogger.enLoggingType.Warning);
                                        }

                                        var mypage = cUserManager._lcCurrentPage as cSplash;
                                        if (mypage != null)
                                        {
                                            //If Login is required user will have to accept terms and conditions since both are grouped on firing the event
                                            mypage.OnFunctionResult(enPagesType.HomePage_CRO, enPageFunctionResult.GoToTermsAndConditions, null);
                                        }
                                    }
                                    else
                                    {
                                        _lcAppData.IsForcedBackground = false;

                                        var splash = cUserManager._lcCurrentPage as cSplash;

                                        // Offline check: the typed user and password must both
                                        // equal the last valid pair, and either no login is
                                        // required or plants are already stored. With the right
                                        // pair but LoginRequired true and an empty plant list, the
                                        // user goes back to the login page. The token is emptied
                                        // on both outcomes, so home opens without a server
                                        // session.
                                        if ((sUserLogin.Equals(cAppDataLogin.Instance.LastValidUser)) &&
                                        (sPwdLogin.Equals(cAppDataLogin.Instance.LastValidPassword)) && (!_lcAppData.LoginRequired || cAppData.Instance.PlantGatewaysInfo.Count > 0))
                                        {
                                            _lcAppData.Token = string.Empty;
                                            // Saved right away so the emptied token is persisted
                                            // before the splash moves on.
                                            cAppData.SaveAppData(cAppData.Instance);
                                            TraceIt("MyPage_ActRequest", "Valid offline credentials found. Login OK.", cLogger.enLoggingType.Warning);
                                            splash?.SetFunctionResult(enPageFunctionResult.GoToHome);
                                        }
                                        else
                                        {
                                            _lcAppData.Token = string.Empty;
                                            // The error key stays set for the login page, which
                                            // the splash opens next.
                                            cUserManager._currentErrString = "LOGIN_KO_ConnectionUnavailable";
                                            TraceIt("MyPage_ActRequest", "Valid offline credentials not found. Login KO!", cLogger.enLoggingType.Warning);
                                            splash?.SetFunctionResult(enPageFunctionResult.GoToStartAndLoginPage);
                                        }
                                        // The connection is started in both outcomes with the
                                        // gateways of the selected plant. It gets null when there
                                        // is no plant list or no plant with that id.
                                        _connectionService.StartConnection(cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(plant => plant.ID == cAppData.Instance.PlantID)?.Gateways, false);
                                    }
                                }
                                catch (Exception)
                                {
                                    // An exception still lets the user in when remember-me is on,
                                    // the saved user matches the typed one ignoring case and the
                                    // saved password matches exactly. Otherwise the splash shows
                                    // the service-unavailable key with the fixed code 1000, the
                                    // code every catch here uses, and returns to the login page.
                                    bool bForceLoginServFail = false;
                                    if ((cAppDataLogin.Instance.RememberLogin == 1) &&
                                        (string.Equals(cAppDataLogin.Instance.User, sUserLogin, StringComparison.CurrentCultureIgnoreCase)) &&
                                        (cAppDataLogin.Instance.Password == sPwdLogin))
                                        bForceLoginServFail = true;
                                    _lcAppData.Token = string.Empty;
                                    var splash = cUserManager._lcCurrentPage as cSplash;
                                    if (!bForceLoginServFail)
                                    {
                                        splash?.SetlblOpe("LOGIN_KO_ServiceUnavailable", string.Format(" [code:{0}]", 1000));
                                        splash?.SetFunctionResult(enPageFunctionResult.GoToStartAndLoginPage);
                                    }
                                    else
                                        splash?.SetFunctionResult(enPageFunctionResult.GoToHome);
                                }
                                finally
                                {
                                    CleanUpClientRest(ref ClientRest);
                                }
                            }
                        }
                        // Outside the Confirm test, so every HomePage_CRO request ends by stopping
                        // a spinner on the current page if that page supports one.
                        var mypage_ = cUserManager._lcCurrentPage as cPageMasterTypeContent;
                        mypage_?.StopSpinningOperation();
                        break;

                    case enPagesType.Login:
                        // Interactive login from the login page; a spinner runs until one of the
                        // result cases or the catch stops it.
                        if (requestType == enPageRequestType.Login) //USER PROC LOGIN
                        {
                            cLogin UserPage = cUserManager._lcCurrentPage as cLogin;
                            UserPage?.ShowSpinningOperation(AppResources.ResourceManager.GetString("Login") + "...");
                            cClientREST ClientRestLogin = null;

                            string sUserLogin_ = string.Empty;
                            string sPwdLogin_ = string.Empty;
                            // Set by every case that has already reported a failure to the page,
                            // so the catch does not report it a second time if a later step
                            // throws.
                            bool bForceLoginLogin = false;

                            try
                            {
                                if (Params.ContainsKey("UserLogin"))
                                    sUserLogin_ = Params["UserLogin"].ToString();
                                if (Params.ContainsKey("PwdLogin"))
                                    sPwdLogin_ = Params["PwdLogin"].ToString();

                                // The remember-me choice is read before any cleanup so it can be
                                // restored after CleanData.
                                int iRememberMe = cAppDataLogin.Instance.RememberLogin;

                                // A user other than the last valid one, when there was one, wipes
                                // both data stores and deletes the saved login settings file. The
                                // app is then asked to handle image storage and delete its cache.
                                // The new user and password are put in place right after the wipe.
                                // A failure in this cleanup is only logged, and the login goes on.
                                if ((sUserLogin_ != cAppDataLogin.Instance.LastValidUser) && (cAppDataLogin.Instance.LastValidUser != string.Empty))
                                {
                                    try
                                    {
                                        TraceIt("MyPage_ActRequest", "LoginUser (requested login for different user) clean old data...", cLogger.enLoggingType.Warning);
                                        cAppDataLogin.Instance.CleanData();
                                        cAppData.Instance.CleanData();
                                        cAppDataLogin.Instance.RememberLogin = iRememberMe; //Datasource must be read (since I deleted the file) but it should not be altered
                                        cAppDataLogin.Instance.User = sUserLogin_;
                                        cAppDataLogin.Instance.Password = sPwdLogin_;

                                        string sDestLoginPath = DependencyService.Get<ISaveAndLoad>().GetLoginPath();
                                        DependencyService.Get<ISaveAndLoad>().DeleteSettings(sDestLoginPath);

                                        var parameters = new Dictionary<string, Object>();
                                        OnNotifyApp(enNotifyApp.HandleImageStorage, ref parameters);
                                        OnNotifyApp(enNotifyApp.DeleteCache, ref parameters);
                                    }
                                    catch (Exception e_)
                                    {
                                        TraceIt("MyPage_ActRequest", "LoginUser error cleaning old data: " + e_.Message, cLogger.enLoggingType.Error);
                                    }
                                }

                                // The login client carries the fixed project string and an empty
                                // token, so no earlier session is sent with the credentials.
                                ClientRestLogin = InitClientRest("CRO", string.Empty, _lcAppData.CurrentCulture);
                                cLoginResult res = await _loginUserHelper.TryLoginUser(sUserLogin_, sPwdLogin_, ClientRestLogin);

                                TraceIt("MyPage_ActRequest", "LoginUser (Remember me=false) REST returned code: " + (int)res.ResultCode, cLogger.enLoggingType.Warning);

                                switch (res.ResultCode)
                                {
                                    //SERVICE UNAVAILABLE
                                    case cLoginResult.enResultCode.ServiceUnAvailable:
                                        // When the service is unavailable, the user still gets in
                                        // with the last valid pair, or when SkipLogin is set,
                                        // keeping whatever token the result holds.
                                        UserPage?.StopSpinningOperation();
                                        if ((sUserLogin_ == cAppDataLogin.Instance.LastValidUser && sPwdLogin_ == cAppDataLogin.Instance.LastValidPassword) ||
                                            _lcAppData.SkipLogin)
                                        {
                                            _lcAppData.Token = res.Token;
                                            UserPage?.SetFunctionResult(enPageFunctionResult.GoToHome);
                                        }
                                        else
                                        {
                                            // A pair that differs from the last valid one, without
                                            // SkipLogin, goes back to the login page with the
                                            // error key and the numeric result code, such as
                                            // [code:N]. It is marked as already reported.
                                            bForceLoginLogin = true;
                                            _lcAppData.Token = string.Empty;
                                            UserPage?.SetlblOpe("LOGIN_KO_ServiceUnavailable", string.Format(" [code:{0}]", (int)res.ResultCode));
                                            UserPage?.SetFunctionResult(enPageFunctionResult.GoToStartAndLoginPage);
                                        }
                                        break;
                                    //CONNECTION_FAILURE
                                    case cLoginResult.enResultCode.CONNECTION_FAILURE:
                                        UserPage?.StopSpinningOperation();
                                        if ((sUserLogin_ == cAppDataLogin.Instance.LastValidUser && sPwdLogin_ == cAppDataLogin.Instance.LastValidPassword) ||
                                            _lcAppData.SkipLogin)
                                        {
                                            _lcAppData.Token = res.Token;
                                            // Unlike the service-unavailable case, a connection
                                            // failure with a known pair also writes the typed user
                                            // and password as the saved ones.
                                            cAppDataLogin.Instance.User = sUserLogin_;
                                            cAppDataLogin.Instance.Password = sPwdLogin_;
                                            UserPage?.SetFunctionResult(enPageFunctionResult.GoToHome);
                                        }
                                        else
                                        {
                                            bForceLoginLogin = true;
                                            _lcAppData.Token = string.Empty;
                                            UserPage?.SetlblOpe("LOGIN_KO_ConnectionUnavailable", string.Format(" [code:{0}]", (int)res.ResultCode));
                                            UserPage?.SetFunctionResult(enPageFunctionResult.GoToStartAndLoginPage);
                                        }
                                        break;
                                    case cLoginResult.enResultCode.INTERNAL_SERVER_ERROR:
                                        // The returned token is kept, yet the page always returns
                                        // to start and login with the error and code;
                                        // bForceLoginLogin stays false here.
                                        _lcAppData.Token = res.Token;
                                        UserPage?.StopSpinningOperation();
                                        UserPage?.SetlblOpe("LOGIN_KO_InternalServerError", string.Format(" [code:{0}]", (int)res.ResultCode));
                                        UserPage?.SetFunctionResult(enPageFunctionResult.GoToStartAndLoginPage);
                                        break;
                                    case cLoginResult.enResultCode.OK:
                                        // OK with a user other than the last valid one clears the
                                        // login data, saves the new pair as last valid and
                                        // rebuilds the plants' location state. A failure in the
                                        // rebuild is logged but does not stop the login. The
                                        // location service is fetched once and then kept in the
                                        // field. The same user only refreshes the last valid pair
                                        // in memory.
                                        if (!cAppDataLogin.Instance.LastValidUser.Equals(sUserLogin_))
                                        {
                                            cAppDataLogin.Instance.CleanData();
                                            cAppDataLogin.Instance.LastValidUser = sUserLogin_;
                                            cAppDataLogin.Instance.LastValidPassword = sPwdLogin_;
                                            cAppDataLogin.SaveAppData(cAppDataLogin.Instance);

                                            try
                                            {
                                                if (_locationService == null)
                                                    _locationService = DependencyService.Get<Common.Helpers.ILocationService>();

                                                await _locationService.CreatePlantsListLocState();
                                            }
                                            catch (Exception e)
                                            {
                                                TraceIt("MyPage_ActRequest", "Exception occurred while trying to start CreatePlantsListLocState.", cLogger.enLoggingType.Error, e);
                                            }

                                            TraceIt("MyPage_ActRequest", "Logged user is different from last one (\"" + cAppDataLogin.Instance.LastValidUser + "\")! Cleaning lcAppData", cLogger.enLoggingType.Warning);
                                        }
                                        else
                                        {
                                            cAppDataLogin.Instance.LastValidUser = sUserLogin_;
                                            cAppDataLogin.Instance.LastValidPassword = sPwdLogin_;
                                        }

                                        // The connection to the selected plant's gateways starts
                                        // before the session is stored; with no matching plant it
                                        // gets null.
                                        _connectionService.StartConnection(cAppData.Instance.PlantGatewaysInfo?
                                                                               .FirstOrDefault(plant => plant.ID == cAppData.Instance.PlantID)?.Gateways, false);

                                        // The remember-me value read at the start is written back,
                                        // so whatever CleanData left in it is replaced by the
                                        // user's choice.
                                        cAppDataLogin.Instance.RememberLogin = iRememberMe;
                                        _lcAppData.LoginRequired = false;
                                        _lcAppData.Token = res.Token;
                                        cAppDataLogin.Instance.User = sUserLogin_;
                                        cAppDataLogin.Instance.Password = sPwdLogin_;
                                        // LastLoginResult becomes true only here, for a successful
                                        // interactive login.
                                        _lcAppData.LastLoginResult = true;
                                        // Both stores are written after every field is set, so the
                                        // saved files hold the whole new session.
                                        cAppData.SaveAppData(cAppData.Instance);
                                        cAppDataLogin.SaveAppData(cAppDataLogin.Instance);

                                        // Each pending invitation is sent to the page as its own
                                        // enInvitationReceived result, with a fresh dictionary
                                        // holding the item under DeviceListUser. For example, two
                                        // invitations give two such calls and then GoToHome.
                                        var requestsList = await RetrievePendingInvitation();
                                        if (requestsList.Count > 0)
                                        {
                                            foreach (var item in requestsList)
                                            {
                                                var parameters = new Dictionary<string, Object>();
                                                parameters.Add("DeviceListUser", item);
                                                Params = parameters;
                                                UserPage?.SetFunctionResult(enPageFunctionResult.enInvitationReceived, Params);
                                            }
                                        }
                                        // GoToHome is always the last result of a successful
                                        // login, whether or not invitations were reported.
                                        UserPage?.SetFunctionResult(enPageFunctionResult.GoToHome);
                                        break;
                                    case cLoginResult.enResultCode.PASSWORD_EXPIRED:
                                        // An expired password keeps the returned token and the
                                        // typed pair and sets the last valid user, but not the
                                        // last valid password. The page can then move to the
                                        // password-expired step with the original Params.
                                        _lcAppData.Token = res.Token;
                                        cAppDataLogin.Instance.User = sUserLogin_;
                                        cAppDataLogin.Instance.Password = sPwdLogin_;
                                        cAppDataLogin.Instance.LastValidUser = sUserLogin_;
                                        UserPage?.StopSpinningOperation();
                                        bForceLoginLogin = true;
                                        UserPage?.SetFunctionResult(enPageFunctionResult.ToPasswordExpired, Params);
                                        break;
                                    case cLoginResult.enResultCode.INVALID_PASSWORD:
                                        // Invalid password and unauthorized both empty the token
                                        // and end on the invalid-credentials result, each with its
                                        // own error key and the numeric code.
                                        bForceLoginLogin = true;
                                        _lcAppData.Token = string.Empty;
                                        UserPage?.StopSpinningOperation();
                                        UserPage?.SetlblOpe("LOGIN_KO_InvalidPassword", string.Format(" [code:{0}]", (int)res.ResultCode));
                                        UserPage?.SetFunctionResult(enPageFunctionResult.ToInvalidCredentials);
                                        break;
                                    case cLoginResult.enResultCode.UnAuthorized:
                                        bForceLoginLogin = true;
                                        _lcAppData.Token = string.Empty;
                                        UserPage?.StopSpinningOperation();
                                        UserPage?.SetlblOpe("LOGIN_KO_Unauthourized", string.Format(" [code:{0}]", (int)res.ResultCode));
                                        UserPage?.SetFunctionResult(enPageFunctionResult.ToInvalidCredentials);
                                        break;
                                    case cLoginResult.enResultCode.USER_DISABLED:
                                        // The result's Message is read as JSON, and its
                                        // RemainingMinutes is shown after the code; with
                                        // RemainingMinutes 15 the values read code:N,15, N being
                                        // the numeric result code. A Message that is not JSON
                                        // throws before bForceLoginLogin is set, so the catch
                                        // below reports the failure.
                                        JToken remainingMinutes = JsonConvert.DeserializeObject<JObject>(res.Message)["RemainingMinutes"];
                                        bForceLoginLogin = true;
                                        _lcAppData.Token = string.Empty;
                                        UserPage?.StopSpinningOperation();
                                        UserPage?.SetlblOpe("LOGIN_KO_UserDisabled", string.Format("code:{0}," + remainingMinutes?.ToString(), (int)res.ResultCode));
                                        UserPage?.SetFunctionResult(enPageFunctionResult.GoToStartAndLoginPage);
                                        break;
                                    case cLoginResult.enResultCode.CONTRACT_EXPIRED:
                                        // An expired contract keeps the token and the typed pair
                                        // so the page can move on to the contract step with the
                                        // original Params.
                                        _lcAppData.Token = res.Token;
                                        cAppDataLogin.Instance.User = sUserLogin_;
                                        cAppDataLogin.Instance.Password = sPwdLogin_;
                                        bForceLoginLogin = true;
                                        UserPage?.StopSpinningOperation();
                                        UserPage?.SetFunctionResult(enPageFunctionResult.ToContractExpired, Params);
                                        break;
                                    default:
                                        // Any other code empties the token and returns to start
                                        // and login with the generic key and the code.
                                        _lcAppData.Token = string.Empty;
                                        UserPage?.StopSpinningOperation();
                                        UserPage?.SetlblOpe("LOGIN_KO", string.Format(" [code:{0}]", (int)res.ResultCode));
                                        UserPage?.SetFunctionResult(enPageFunctionResult.GoToStartAndLoginPage);
                                        break;
                                }
                                res = null;
                            }
                            catch (Exception)
                            {
                                UserPage?.StopSpinningOperation();
                                // Runs only when no case already reported a result. That covers
                                // exceptions thrown before the switch, such as from the login
                                // call, and from the OK case's later steps. The same remember-me
                                // rule as the splash then chooses between home and the login page
                                // with code 1000.
                                if (!bForceLoginLogin)
                                {
                                    bool bForceLoginServFail = false;
                                    if ((cAppDataLogin.Instance.RememberLogin == 1) &&
                                        (string.Equals(cAppDataLogin.Instance.User, sUserLogin_, StringComparison.CurrentCultureIgnoreCase)) &&
                                        (cAppDataLogin.Instance.Password == sPwdLogin_))
                                        bForceLoginServFail = true;
                                    _lcAppData.Token = string.Empty;
                                    if (!bForceLoginServFail)
                                    {
                                        UserPage?.SetlblOpe("LOGIN_KO_ServiceUnavailable", string.Format(" [code:{0}]", 1000));
                                        UserPage?.SetFunctionResult(enPageFunctionResult.GoToStartAndLoginPage);
                                    }
                                    else
                                        UserPage?.SetFunctionResult(enPageFunctionResult.GoToHome);
                                }
                            }
                            finally
                            {
                                CleanUpClientRest(ref ClientRestLogin);
                            }
                            UserPage = null;
                            ClientRestLogin = null;
                            sUserLogin_ = null;
                            sPwdLogin_ = null;
                        }
                        break;

                    case enPagesType.ChangePwd:
                        // Password change from the change-password page. A client with the current
                        // token is built first. All further work, including the relogin after a
                        // successful change, runs only when the current page is a cChangePwd.
                        if (requestType == enPageRequestType.UpdateProfile)
                        {
                            cClientREST ClientRestUpdatePwd = null;
                            string newpwd = string.Empty;
                            enUpdateDataUserResult enRes = enUpdateDataUserResult.ServiceUnAvailable;

                            ClientRestUpdatePwd = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                            cChangePwd mypage = cUserManager._lcCurrentPage as cChangePwd;
                            if (mypage != null)
                            {
                                try
                                {
                                    // Without a NewPassword key, an empty string is sent as the
                                    // new password.
                                    if (Params.ContainsKey("NewPassword"))
                                        newpwd = Params["NewPassword"].ToString();

                                    enRes = await ClientRestUpdatePwd.ChangePwd(newpwd);
                                    switch (enRes)
                                    {
                                        case enUpdateDataUserResult.OK:
                                            // The new password becomes both the saved and the last
                                            // valid one at once, since the relogin below logs in
                                            // with the saved pair.
                                            cAppDataLogin.Instance.Password = newpwd;
                                            cAppDataLogin.Instance.LastValidPassword = newpwd;
                                            break;
                                        case enUpdateDataUserResult.InvalidPassword:
                                            mypage.ShowError(AppResources.PASSWORD_NOT_VALID, 2000);
                                            // An invalid new password shows its message and
                                            // reports the change as failed; a connection failure
                                            // only shows a message, with no function result.
                                            mypage.SetFunctionResult(enPageFunctionResult.ToChangePwdFailed);
                                            break;
                                        case enUpdateDataUserResult.CONNECTION_FAILURE:
                                            mypage.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 2000);
                                            break;
                                        case enUpdateDataUserResult.UnAuthorized:
                                            // Unauthorized: log in again with the saved user and
                                            // password on the same client, passing the page's
                                            // unauthorized callback. On OK the change is tried
                                            // once more. Every other login result leaves enRes
                                            // unauthorized, so the relogin after a change never
                                            // follows.
                                            cLoginResult ResLogin = await _loginUserHelper.TryLoginUser
                                                (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, ClientRestUpdatePwd, true,
                                                OnUnauthorizedTryingLogin(mypage));
                                            mypage.StopSpinningOperation();

                                            switch (ResLogin.ResultCode)
                                            {
                                                case cLoginResult.enResultCode.OK:
                                                    // The fresh token is stored and saved before the
                                                    // retry, so the new client is built with it.
                                                    _lcAppData.LoginRequired = false;
                                                    _lcAppData.Token = ResLogin.Token;
                                                    cAppData.SaveAppData(cAppData.Instance);

                                                    ClientRestUpdatePwd = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                                    enRes = await ClientRestUpdatePwd.ChangePwd(newpwd);
                                                    switch (enRes)
                                                    {
                                                        case enUpdateDataUserResult.OK:
                                                            cAppDataLogin.Instance.Password = newpwd;
                                                            cAppDataLogin.Instance.LastValidPassword = newpwd;
                                                            break;
                                                        case enUpdateDataUserResult.InvalidPassword:
                                                            mypage.ShowError(AppResources.PASSWORD_NOT_VALID, 2000);
                                                            mypage.SetFunctionResult(enPageFunctionResult.ToChangePwdFailed);
                                                            break;
                                                        default:
                                                            mypage.ShowError(AppResources.CHANGEPWDKO, 2000);
                                                            mypage.SetFunctionResult(enPageFunctionResult.ToChangePwdFailed);
                                                            break;
                                                    }
                                                    break;
                                                // An expired contract shows the expired and renew
                                                // texts on two lines. The page is then sent on as a
                                                // contract-expired result through
                                                // MyPage_FunctionResult with empty arguments.
                                                case cLoginResult.enResultCode.CONTRACT_EXPIRED:
                                                    _lcAppData.Token = string.Empty;
                                                    string resp = string.Format("{0}{1}{2}", AppResources.CONTRACT_EXPIRED_LP, Environment.NewLine, AppResources.RENEW_CONTRACT);
                                                    mypage.SetlblOpe(resp, "");
                                                    var args = new Dictionary<string, object>();
                                                    MyPage_FunctionResult(pagesType, enPageFunctionResult.ToContractExpired, args);
                                                    break;
                                                // An expired password, and below it an unauthorized
                                                // or invalid login, empty the token and both saved
                                                // passwords and save both stores. Neither the
                                                // offline check nor an automatic relogin will then
                                                // use that password.
                                                case cLoginResult.enResultCode.PASSWORD_EXPIRED:
                                                    cAppData.Instance.Token = string.Empty;
                                                    cAppDataLogin.Instance.Password = string.Empty;
                                                    cAppDataLogin.Instance.LastValidPassword = string.Empty;
                                                    cAppData.SaveAppData(cAppData.Instance);
                                                    cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                                                    mypage.ShowError(AppResources.PASSWORD_NOT_VALID, 2000);
                                                    break;
                                                case cLoginResult.enResultCode.UnAuthorized:
                                                case cLoginResult.enResultCode.INVALID_PASSWORD:
                                                    cAppData.Instance.Token = string.Empty;
                                                    cAppDataLogin.Instance.Password = string.Empty;
                                                    cAppDataLogin.Instance.LastValidPassword = string.Empty;
                                                    cAppData.SaveAppData(cAppData.Instance);
                                                    cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                                                    break;
                                                case cLoginResult.enResultCode.USER_DISABLED:
                                                    cAppData.Instance.Token = string.Empty;
                                                    // Same JSON read of RemainingMinutes as in the login
                                                    // branch. The minutes also fill the disabled
                                                    // message, shown for two seconds before the page is
                                                    // sent to login failed.
                                                    JToken remainingMinutes = JsonConvert.DeserializeObject<JObject>(ResLogin.Message)["RemainingMinutes"];
                                                    string values_ = string.Format("code:{0}," + remainingMinutes?.ToString(), (int)ResLogin.ResultCode);
                                                    mypage.SetlblOpe("LOGIN_KO_UserDisabled", values_);
                                                    var arg = new Dictionary<string, object>();
                                                    mypage.ShowError(string.Format(AppResources.LOGIN_KO_UserDisabled, remainingMinutes), 2000);
                                                    MyPage_FunctionResult(pagesType, enPageFunctionResult.ToLoginFailed, arg);
                                                    break;
                                                default:
                                                    _lcAppData.Token = string.Empty;
                                                    mypage.SetlblOpe("LOGIN_KO", "");
                                                    break;
                                            }

                                            break;
                                        default:
                                            mypage.ShowError(AppResources.CHANGEPWDKO, 2000);
                                            mypage.SetFunctionResult(enPageFunctionResult.ToChangePwdFailed);
                                            break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    TraceIt("MyPage_ActRequest", "Exception occurred while trying to change user password.", cLogger.enLoggingType.Error, e);
                                    mypage.ShowError(AppResources.CHANGEPWDKO, 2000);
                                    mypage.SetFunctionResult(enPageFunctionResult.ToChangePwdFailed);
                                }
                                finally
                                {
                                    mypage.StopSpinningOperation();
                                    CleanUpClientRest(ref ClientRestUpdatePwd);
                                }

                                // Reached with OK from the first try or from the retry. A new
                                // login with the saved user and the new password gets a fresh
                                // session for the changed credentials.
                                if (enRes == enUpdateDataUserResult.OK)
                                {
                                    // Starts as ServiceUnAvailable, so an exception in the login
                                    // leaves the success steps below skipped.
                                    cLoginResult resLoginAfterUpdate = new cLoginResult { ResultCode = cLoginResult.enResultCode.ServiceUnAvailable };
                                    try
                                    {
                                        // The client has an empty token, so the login itself
                                        // creates the new session.
                                        ClientRestUpdatePwd = InitClientRest("CRO", string.Empty, _lcAppData.CurrentCulture);
                                        resLoginAfterUpdate = await _loginUserHelper.TryLoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, ClientRestUpdatePwd);
                                        TraceIt("MyPage_ActRequest", "Login after user update returned: " + (int)resLoginAfterUpdate.ResultCode, cLogger.enLoggingType.Warning);
                                        var argsAfterUpdate = new Dictionary<string, object>();
                                        switch (resLoginAfterUpdate.ResultCode)
                                        {
                                            // OK stores the token, marks the login as done and
                                            // saves both stores; the navigation happens after the
                                            // try.
                                            case cLoginResult.enResultCode.OK:
                                                _lcAppData.LoginRequired = false;
                                                _lcAppData.LastLoginResult = true;
                                                _lcAppData.Token = resLoginAfterUpdate.Token;
                                                cAppData.SaveAppData(cAppData.Instance);
                                                cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                                                break;
                                            // An expired password or contract right after the
                                            // change empties the token and moves the page on
                                            // through MyPage_FunctionResult.
                                            case cLoginResult.enResultCode.PASSWORD_EXPIRED:
                                                _lcAppData.Token = string.Empty;
                                                mypage.SetlblOpe("PASSWORD_EXPIRED", "");
                                                MyPage_FunctionResult(pagesType, enPageFunctionResult.ToPasswordExpired, argsAfterUpdate);
                                                break;
                                            case cLoginResult.enResultCode.CONTRACT_EXPIRED:
                                                _lcAppData.Token = string.Empty;
                                                mypage.SetlblOpe("CONTRACT_EXPIRED", "");
                                                MyPage_FunctionResult(pagesType, enPageFunctionResult.ToContractExpired, argsAfterUpdate);
                                                break;
                                            // Service unavailable sets the label twice, first by
                                            // key and then with the unavailable text plus a line
                                            // asking to log in with the new password. It then lets
                                            // the app start the home page with the request's
                                            // Params.
                                            case cLoginResult.enResultCode.ServiceUnAvailable:
                                                _lcAppData.Token = string.Empty;
                                                mypage.SetlblOpe("LOGIN_KO_ServiceUnavailable", "");
                                                mypage.SetlblOpe(AppResources.LOGIN_KO_ServiceUnavailable + "\n" + AppResources.LOG_IN_NEW_PASSWORD, "");
                                                OnNotifyApp(enNotifyApp.InitHomePage, ref Params);
                                                break;
                                            // A connection failure starts the home page too, but
                                            // with an empty dictionary instead of Params.
                                            case cLoginResult.enResultCode.CONNECTION_FAILURE:
                                                _lcAppData.Token = string.Empty;
                                                mypage.SetlblOpe("LOGIN_KO_ConnectionUnavailable", "");
                                                OnNotifyApp(enNotifyApp.InitHomePage, ref argsAfterUpdate);
                                                break;
                                            case cLoginResult.enResultCode.INVALID_PASSWORD:
                                                _lcAppData.Token = string.Empty;
                                                mypage.SetlblOpe("LOGIN_KO_Unauthourized", "");
                                                break;
                                            default:
                                                _lcAppData.Token = string.Empty;
                                                mypage.SetlblOpe("LOGIN_KO", "");
                                                break;
                                        }
                                    }
                                    catch
                                    {
                                        // Any exception during the relogin empties the token and
                                        // sets the generic key with code 1000.
                                        _lcAppData.Token = string.Empty;
                                        mypage.SetlblOpe("LOGIN_KO", string.Format(" [code:{0}]", 1000));
                                    }
                                    finally
                                    {
                                        CleanUpClientRest(ref ClientRestUpdatePwd);
                                    }

                                    // Only a successful relogin goes on. Each pending invitation
                                    // is then passed to the page as a pending-request result, or,
                                    // with none, the change is reported as successful.
                                    if (resLoginAfterUpdate.ResultCode == cLoginResult.enResultCode.OK)
                                    {
                                        _lcAppData.LoginRequired = false;
                                        cAppData.SaveAppData(cAppData.Instance);

                                        var requestsList = await RetrievePendingInvitation();
                                        if (requestsList.Count > 0)
                                        {
                                            foreach (var item in requestsList)
                                            {
                                                var parameters = new Dictionary<string, Object>();
                                                parameters.Add("DeviceListUser", item);
                                                Params = parameters;
                                                mypage.SetFunctionResult(enPageFunctionResult.ToPendingRequestPage, Params);
                                            }
                                        }
                                        else
                                        {
                                            mypage?.SetFunctionResult(enPageFunctionResult.ToChangePwdSuccessful);
                                        }
                                    }
                                }
                            }
                        }
                        break;

                    case enPagesType.DelUserStep1:
                        // Account deletion. The typed email and password are first checked by a
                        // login on a client without a token.
                        if (requestType == enPageRequestType.Close)
                        {
                            string usrMail = string.Empty;
                            string pwd = string.Empty;

                            // Missing keys send empty credentials to the login.
                            if (Params.ContainsKey("UserLogin"))
                                usrMail = Params["UserLogin"].ToString();
                            if (Params.ContainsKey("PwdLogin"))
                                pwd = Params["PwdLogin"].ToString();

                            cClientREST ClientRestDeleteUserStep2 = null;

                            try
                            {
                                ClientRestDeleteUserStep2 = InitClientRest("CRO", string.Empty, _lcAppData.CurrentCulture);
                                cLoginResult ResLogin = await _loginUserHelper.TryLoginUser(usrMail, pwd, ClientRestDeleteUserStep2, true,
                                        OnUnauthorizedDeleteUserLogin);
                                // The page is looked up after the login returns, so it is whatever
                                // page is current at that moment.
                                cDelUserStep2 deluserpage = cUserManager._lcCurrentPage as cDelUserStep2;

                                switch (ResLogin.ResultCode)
                                {
                                    // OK stores and saves the new token, which the token check
                                    // below then lets through to the delete.
                                    case cLoginResult.enResultCode.OK:
                                        _lcAppData.LoginRequired = false;
                                        _lcAppData.Token = ResLogin.Token;
                                        cAppData.SaveAppData(cAppData.Instance);
                                        break;
                                    // An expired password empties the token and, on the main
                                    // thread, shows an alert with the expired and account-deletion
                                    // texts. That alert then opens the change-password page when
                                    // the user manager provides one.
                                    case cLoginResult.enResultCode.PASSWORD_EXPIRED:
                                        _lcAppData.Token = string.Empty;
                                        string sMessage = string.Format("{0}{1}{2}", AppResources.PASSWORD_EXPIRED_LP, Environment.NewLine, AppResources.PWD_EXPIRED_DELETE_ACCOUNT);
                                        Device.BeginInvokeOnMainThread(delegate
                                        {
                                            cGoToPwdAlert gotopwd = new cGoToPwdAlert(this, sMessage);
                                            gotopwd.ShowAsync();
                                        });
                                        break;
                                    case cLoginResult.enResultCode.CONNECTION_FAILURE:
                                        deluserpage?.SetlblOpe("LOGIN_KO_ConnectionUnavailable");
                                        break;
                                    case cLoginResult.enResultCode.CONTRACT_EXPIRED:
                                        _lcAppData.Token = string.Empty;
                                        string resp = string.Format("{0}{1}{2}", AppResources.CONTRACT_EXPIRED_LP, Environment.NewLine, AppResources.RENEW_CONTRACT);
                                        deluserpage?.SetlblOpe(resp);
                                        var args = new Dictionary<string, object>();
                                        MyPage_FunctionResult(pagesType, enPageFunctionResult.ToContractExpired, args);
                                        break;
                                    // A disabled user stops the spinner and shows the disabled
                                    // alert on the main thread; neither alert task in this branch
                                    // is awaited.
                                    case cLoginResult.enResultCode.USER_DISABLED:
                                        _lcAppData.Token = string.Empty;
                                        deluserpage?.StopSpinningOperation();
                                        Device.BeginInvokeOnMainThread(delegate
                                        {
                                            cGoToDisabled goToDisabled = new cGoToDisabled(this);
                                            goToDisabled.ShowAsync();
                                        });
                                        break;
                                    case cLoginResult.enResultCode.UnAuthorized:
                                    case cLoginResult.enResultCode.INVALID_PASSWORD:
                                        _lcAppData.Token = string.Empty;
                                        deluserpage?.StopSpinningOperation();
                                        break;
                                    default:
                                        _lcAppData.Token = string.Empty;
                                        deluserpage?.SetlblOpe("LOGIN_KO");
                                        break;
                                }
                            }
                            catch
                            {
                                // Any exception empties the token and sends the page to start and
                                // login with code 1000; the empty token then skips the delete.
                                _lcAppData.Token = string.Empty;
                                cDelUserStep2 deluserpage = cUserManager._lcCurrentPage as cDelUserStep2;
                                deluserpage?.SetlblOpe("LOGIN_KO", string.Format(" [code:{0}]", 1000));
                                deluserpage?.SetFunctionResult(enPageFunctionResult.GoToStartAndLoginPage);
                            }
                            finally
                            {
                                CleanUpClientRest(ref ClientRestDeleteUserStep2);
                            }

                            // Only a non-empty token reaches the delete call; each case above that
                            // empties the token stops here.
                            if (!string.IsNullOrEmpty(_lcAppData.Token))
                            {
                                enDeleteUserResult enRes = enDeleteUserResult.ServiceUnAvailable;
                                try
                                {
                                    // A new client carries the token the check just produced.
                                    ClientRestDeleteUserStep2 = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                    enRes = await ClientRestDeleteUserStep2.DeleteUser();
                                    // Local data is wiped and saved only when the deleted account
                                    // is the device's last valid user; deleting another account
                                    // leaves this device's data as it was.
                                    if (enRes == enDeleteUserResult.OK && usrMail == cAppDataLogin.Instance.LastValidUser)
                                    {
                                        cAppData.Instance.CleanData();
                                        cAppDataLogin.Instance.CleanData();
                                        cAppData.SaveAppData(cAppData.Instance);
                                        cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                                    }

                                    var page = cUserManager._lcCurrentPage as cDelUserStep2;
                                    switch (enRes)
                                    {
                                        // OK shows success for two seconds and moves to the
                                        // deletion-done step; other results only set a message.
                                        case enDeleteUserResult.OK:
                                            page?.ShowSuccess(AppResources.OPERATION_COMPLETED, 2000);
                                            page?.SetFunctionResult(enPageFunctionResult.DeletionOk);
                                            break;
                                        case enDeleteUserResult.CONNECTION_FAILURE:
                                            page?.ShowSuccess(AppResources.LOGIN_KO_ConnectionUnavailable, 2000);
                                            break;
                                        default:
                                            page?.SetlblOpe("DELUSERKO");
                                            break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    (cUserManager._lcCurrentPage as cDelUserStep2)?.SetlblOpe("DELUSERKO", string.Format(" [code:{0}]", 1000));
                                    TraceIt("MyPage_ActRequest", "Exception occurred while trying to delete an account.", cLogger.enLoggingType.Error, e);
                                }
                                finally
                                {
                                    CleanUpClientRest(ref ClientRestDeleteUserStep2);
                                }
                            }
                            usrMail = null;
                            pwd = null;
                        }
                        break;

                    case enPagesType.LogOut:
                        // Logout from the logout page. The client has an empty culture, unlike the
                        // other calls. OK empties the token and reports success; any other result
                        // keeps the token and shows the numeric result code.
                        if (requestType == enPageRequestType.Login)
                        {
                            cClientREST ClientRestLogout = null;
                            try
                            {
                                ClientRestLogout = InitClientRest("CRO", _lcAppData.Token, string.Empty);
                                enLogoutUserResult enRes = await ClientRestLogout.LogoutUser();
                                cLogOut page = cUserManager._lcCurrentPage as cLogOut;
                                if (enRes == enLogoutUserResult.OK)
                                {
                                    _lcAppData.Token = string.Empty;
                                    page?.SetFunctionResult(enPageFunctionResult.LogoutOk);
                                }
                                else
                                {
                                    page?.SetlblOpe("LOGOUTKO", string.Format(" [code:{0}]", (int)enRes));
                                    page?.SetFunctionResult(enPageFunctionResult.LogoutKo);
                                }
                            }
                            catch
                            {
                                cLogOut page = cUserManager._lcCurrentPage as cLogOut;
                                page?.SetlblOpe("LOGOUTKO", string.Format(" [code:{0}]", 1000));
                                page?.SetFunctionResult(enPageFunctionResult.LogoutKo);
                            }
                            finally
                            {
                                CleanUpClientRest(ref ClientRestLogout);
                            }
                            ClientRestLogout = null;
                        }
                        break;

                    case enPagesType.ResetPwd:
                        // Password reset needs no session, so the client has an empty token;
                        // without a User2ResetPwd key an empty user is sent.
                        if (requestType == enPageRequestType.ResetPwd)
                        {
                            cClientREST ClientRestRestPwd = null;
                            try
                            {
                                string user = string.Empty;
                                if (Params.ContainsKey("User2ResetPwd"))
                                    user = Params["User2ResetPwd"].ToString();

                                ClientRestRestPwd = InitClientRest("CRO", string.Empty, _lcAppData.CurrentCulture);
                                enResetPwdResult enRes = await ClientRestRestPwd.ResetPwd(user);
                                cResetPwd page = cUserManager._lcCurrentPage as cResetPwd;
                                // The spinner stops before the result is shown. Only OK and an
                                // exception set a function result; connection failure and other
                                // codes just set a label.
                                page?.StopSpinningOperation();

                                switch (enRes)
                                {
                                    case enResetPwdResult.OK:
                                        page?.SetFunctionResult(enPageFunctionResult.PwdResetOk);
                                        break;
                                    case enResetPwdResult.CONNECTION_FAILURE:
                                        page?.SetlblOpe("LOGIN_KO_ConnectionUnavailable", string.Empty);
                                        break;
                                    default:
                                        page?.SetlblOpe("RESETPWDKO", string.Empty);
                                        break;
                                }
                            }
                            catch
                            {
                                cResetPwd page = cUserManager._lcCurrentPage as cResetPwd;
                                page?.StopSpinningOperation();
                                page?.SetlblOpe("RESETPWDKO", string.Format(" [code:{0}]", 1000));
                                page?.SetFunctionResult(enPageFunctionResult.PwdResetKo);
                            }
                            finally
                            {
                                CleanUpClientRest(ref ClientRestRestPwd);
                            }
                            ClientRestRestPwd = null;
                        }
                        break;

                    // Session management reads or changes the profile with the stored token as is,
                    // with no relogin. A failure shows the result code and sends the matching Ko
                    // result.
                    case enPagesType.SesMng:
                        switch (requestType)
                        {
                            case enPageRequestType.GetUserData:
                                cClientREST ClientRestGetUserData = null;
                                try
                                {
                                    ClientRestGetUserData = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                    cGetUserInfoResult userInfo = await ClientRestGetUserData.GetUserInfo();
                                    cUserInfo page = cUserManager._lcCurrentPage as cUserInfo;
                                    // OK sends the function result first and then hands the page
                                    // the user data.
                                    if (userInfo.ResultCode == cGetUserInfoResult.enResultCode.OK)
                                    {
                                        page?.SetFunctionResult(enPageFunctionResult.GetUserDataOk);
                                        page?.SetUserData(userInfo.UserData);
                                    }
                                    else
                                    {
                                        page?.SetlblOpe("GETUSERDATAKO", string.Format(" [code:{0}]", (int)userInfo.ResultCode));
                                        page?.SetFunctionResult(enPageFunctionResult.GetUserDataKo);
                                    }
                                }
                                catch
                                {
                                    cUserInfo page = cUserManager._lcCurrentPage as cUserInfo;
                                    page?.SetlblOpe("GETUSERDATAKO", string.Format(" [code:{0}]", 1000));
                                    page?.SetFunctionResult(enPageFunctionResult.GetUserDataKo);
                                }
                                finally
                                {
                                    CleanUpClientRest(ref ClientRestGetUserData);
                                }
                                ClientRestGetUserData = null;
                                break;

                            case enPageRequestType.ModifyUser:
                                cClientREST ClientRestModifyUser = null;
                                try
                                {
                                    cUser user_ = new cUser();
                                    // Without UserClass an empty cUser is sent. A value that is
                                    // not a cUser throws at the cast and ends in the catch with
                                    // code 1000.
                                    if (Params.ContainsKey("UserClass"))
                                        user_ = (cUser)Params["UserClass"];

                                    ClientRestModifyUser = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                    enUpdateDataUserResult enRes = await ClientRestModifyUser.ModifyUser(user_);
                                    cUserInfo page = cUserManager._lcCurrentPage as cUserInfo;
                                    if (enRes == enUpdateDataUserResult.OK)
                                    {
                                        page?.SetFunctionResult(enPageFunctionResult.ModifyUserDataOk);
                                    }
                                    else
                                    {
                                        page?.SetlblOpe("MODIFYUSERKO", string.Format(" [code:{0}]", (int)enRes));
                                        page?.SetFunctionResult(enPageFunctionResult.ModifyUserDataKo);
                                    }
                                }
                                catch
                                {
                                    cUserInfo page = cUserManager._lcCurrentPage as cUserInfo;
                                    page?.SetlblOpe("MODIFYUSERKO", string.Format(" [code:{0}]", 1000));
                                    page?.SetFunctionResult(enPageFunctionResult.ModifyUserDataKo);
                                }
                                finally
                                {
                                    CleanUpClientRest(ref ClientRestModifyUser);
                                }
                                ClientRestModifyUser = null;
                                break;
                        }
                        break;

                    // Registration step two. The four open requests choose terms or conditions and
                    // online or offline through two flags. GetUserProfile hands the page the held
                    // user, and SaveValue creates the account.
                    case enPagesType.RegUserStep2:
                        switch (requestType)
                        {
                            case enPageRequestType.OpenTermsOnline:
                                // The first flag is true for terms and the second for online, as
                                // the four cases pair them.
                                await OpenBrowserForTermsAndConditions(true, true);
                                break;
                            case enPageRequestType.OpenCondOnline:
                                await OpenBrowserForTermsAndConditions(false, true);
                                break;
                            case enPageRequestType.OpenTermsOffline:
                                await OpenBrowserForTermsAndConditions(true, false);
                                break;
                            case enPageRequestType.OpenCondOffline:
                                await OpenBrowserForTermsAndConditions(false, false);
                                break;
                            // Hands over the user object already held in _lcUser, without any
                            // server call.
                            case enPageRequestType.GetUserProfile:
                                (cUserManager._lcCurrentPage as cCreateUserStep2)?.SetUser(_lcUser);
                                break;
                            case enPageRequestType.SaveValue:
                                if (Params.ContainsKey("UserClass"))
                                {
                                    // SaveValue does nothing unless Params holds UserClass.
                                    cClientREST ClientRestCreateUser = null;
                                    try
                                    {
                                        cCreateUserStep2 mypageCreateUserStep2 = cUserManager._lcCurrentPage as cCreateUserStep2;
                                        cUser _user = new cUser();
                                        if (Params.ContainsKey("UserClass"))
                                            _user = (cUser)Params["UserClass"];

                                        ClientRestCreateUser = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                        // Created moves to the next step, and an email already
                                        // used gets its own message. Any other result shows the
                                        // create error followed by its code, such as [code:N].
                                        enCreateUserResult CreateResult = await ClientRestCreateUser.CreateUser(_user);
                                        switch (CreateResult)
                                        {
                                            case enCreateUserResult.Created:
                                                mypageCreateUserStep2?.SetFunctionResult(enPageFunctionResult.CreateUserOk);
                                                break;
                                            case enCreateUserResult.EmailAlreadyUsed:
                                                mypageCreateUserStep2?.ShowError(AppResources.EMAIL_ALREADY_USED, 2000);
                                                break;
                                            default:
                                                string sRes = AppResources.CREATEUSERKO + " - " + string.Format(" [code:{0}]", (int)CreateResult);
                                                mypageCreateUserStep2?.ShowError(sRes, 2000);
                                                break;
                                        }
                                    }
                                    catch
                                    {
                                        // An exception shows the same create error with code 1000.
                                        cCreateUserStep2 mypageCreateUserStep2 = cUserManager._lcCurrentPage as cCreateUserStep2;
                                        string sRes = AppResources.CREATEUSERKO + " - " + string.Format(" [code:{0}]", 1000);
                                        mypageCreateUserStep2?.ShowError(sRes, 2000);
                                    }
                                    finally
                                    {
                                        CleanUpClientRest(ref ClientRestCreateUser);
                                    }
                                    ClientRestCreateUser = null;
                                }
                                break;
                        }
                        break;

                    case enPagesType.RegUserStep3:
                        (cUserManager._lcCurrentPage as cCreateUserStep3)?.SetFunctionResult(enPageFunctionResult.CreateUserStep3Ok);
                        break;

                    // Forgot-password step one offers the same open and profile requests as
                    // registration. Its SaveValue changes an existing account after checking the
                    // saved credentials.
                    case enPagesType.ForgotPwdStep1:
                        switch (requestType)
                        {
                            case enPageRequestType.OpenTermsOnline:
                                await OpenBrowserForTermsAndConditions(true, true);
                                break;
                            case enPageRequestType.OpenCondOnline:
                                await OpenBrowserForTermsAndConditions(false, true);
                                break;
                            case enPageRequestType.OpenTermsOffline:
                                await OpenBrowserForTermsAndConditions(true, false);
                                break;
                            case enPageRequestType.OpenCondOffline:
                                await OpenBrowserForTermsAndConditions(false, false);
                                break;
                            case enPageRequestType.GetUserProfile:
                                // GetUserProfileAsync is started on a thread-pool thread and
                                // awaited, so this handler resumes only after it ends.
                                await Task.Run(GetUserProfileAsync);
                                break;
                            case enPageRequestType.SaveValue:
                                if (Params.ContainsKey("UserClass"))
                                {
                                    // The page is captured before any await, so every result goes
                                    // to the page that made the request even if another becomes
                                    // current.
                                    cCreateUserStep2 myPage = cUserManager._lcCurrentPage as cCreateUserStep2;
                                    cClientREST ClientRestModifyUser = null;
                                    try
                                    {
                                        ClientRestModifyUser = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                        // The saved credentials are checked by a login on a client
                                        // with the current token. OK puts the new token into the
                                        // same client's headers. Every other result empties it, so
                                        // the update below is skipped.
                                        cLoginResult ResLogin = await _loginUserHelper.TryLoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, ClientRestModifyUser, true,
                                            OnUnauthorizedModifyUserLogin(myPage));
                                        switch (ResLogin.ResultCode)
                                        {
                                            case cLoginResult.enResultCode.OK:
                                                (cUserManager._lcCurrentPage as cPageMasterTypeContent)?.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);
                                                _lcAppData.LoginRequired = false;
                                                _lcAppData.Token = ResLogin.Token;
                                                cAppData.SaveAppData(cAppData.Instance);
                                                // Header values for the next calls on this client:
                                                // the project string, the fresh token under
                                                // auth_token and the culture under Accept-Language.
                                                var _headerParams = new Dictionary<string, object>{
                            {"prj_name", "CRO"},
                            {"auth_token", _lcAppData.Token},
                            {"Accept-Language", _lcAppData.CurrentCulture}};
                                                ClientRestModifyUser.SetHeaderParam(_headerParams);
                                                break;
                                            // An expired password or contract, or a disabled user,
                                            // move the page on through MyPage_FunctionResult with
                                            // empty arguments; unauthorized or invalid only stop
                                            // the spinner.
                                            case cLoginResult.enResultCode.PASSWORD_EXPIRED:
                                                _lcAppData.Token = string.Empty;
                                                var argsPwd = new Dictionary<string, object>();
                                                MyPage_FunctionResult(pagesType, enPageFunctionResult.ToPasswordExpired, argsPwd);
                                                break;
                                            case cLoginResult.enResultCode.CONTRACT_EXPIRED:
                                                _lcAppData.Token = string.Empty;
                                                var argsContract = new Dictionary<string, object>();
                                                MyPage_FunctionResult(pagesType, enPageFunctionResult.ToContractExpired, argsContract);
                                                break;
                                            case cLoginResult.enResultCode.UnAuthorized:
                                            case cLoginResult.enResultCode.INVALID_PASSWORD:
                                                _lcAppData.Token = string.Empty;
                                                myPage?.StopSpinningOperation();
                                                break;
                                            case cLoginResult.enResultCode.USER_DISABLED:
                                                _lcAppData.Token = string.Empty;
                                                var args = new Dictionary<string, object>();
                                                MyPage_FunctionResult(pagesType, enPageFunctionResult.ToLoginFailed, args);
                                                break;
                                            case cLoginResult.enResultCode.INTERNAL_SERVER_ERROR:
                                                _lcAppData.Token = string.Empty;
                                                break;
                                            // Connection failure, service unavailable and other
                                            // codes show an error with the numeric code; the
                                            // default also sends the page to login failed.
                                            case cLoginResult.enResultCode.CONNECTION_FAILURE:
                                                _lcAppData.Token = string.Empty;
                                                string sRes = AppResources.LOGIN_KO_ConnectionUnavailable + " - " + string.Format(" [code:{0}]", (int)ResLogin.ResultCode);
                                                myPage?.ShowError(sRes, 2000);
                                                break;
                                            case cLoginResult.enResultCode.ServiceUnAvailable:
                                                _lcAppData.Token = string.Empty;
                                                string sRes1 = AppResources.LOGIN_KO_ServiceUnavailable + " - " + string.Format(" [code:{0}]", (int)ResLogin.ResultCode);
                                                myPage?.ShowError(sRes1, 2000);
                                                break;
                                            default:
                                                _lcAppData.Token = string.Empty;
                                                string sRes2 = AppResources.LOGIN_KO + " - " + string.Format(" [code:{0}]", (int)ResLogin.ResultCode);
                                                myPage?.ShowError(sRes2, 2000);
                                                var _arg = new Dictionary<string, object>();
                                                MyPage_FunctionResult(pagesType, enPageFunctionResult.ToLoginFailed, _arg);
                                                break;
                                        }
                                    }
                                    catch
                                    {
                                        // An exception shows the login error with code 1000 and
                                        // then waits until a warning alert is closed.
                                        string sRes = AppResources.LOGIN_KO + " - " + string.Format(" [code:{0}]", 1000);
                                        myPage?.ShowError(sRes, 2000);
                                        await new SyncFusionAlert("ALERT_WARNING", "INTERNET_NOT_AVAILABLE", "ALERT_ACCEPT", null).ShowAsync();
                                    }
                                    finally
                                    {
                                        CleanUpClientRest(ref ClientRestModifyUser);
                                    }

                                    // The account is modified only when a token is left after the
                                    // check.
                                    if (!string.IsNullOrEmpty(_lcAppData.Token))
                                    {
                                        try
                                        {
                                            cUser _user = new cUser();
                                            if (Params.ContainsKey("UserClass"))
                                                _user = (cUser)Params["UserClass"];

                                            ClientRestModifyUser = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                            // OK moves to the modified step. Any other result, or
                                            // an exception with code 1000, shows the modify error
                                            // and sends the Ko result.
                                            enUpdateDataUserResult ModifyResult = await ClientRestModifyUser.ModifyUser(_user);
                                            if (ModifyResult == enUpdateDataUserResult.OK)
                                            {
                                                myPage?.SetFunctionResult(enPageFunctionResult.ModifyUserDataOk);
                                            }
                                            else
                                            {
                                                string sRes = AppResources.MODIFYUSERKO + " - " + string.Format(" [code:{0}]", (int)ModifyResult);
                                                myPage?.ShowError(sRes, 2000);
                                                myPage?.SetFunctionResult(enPageFunctionResult.ModifyUserDataKo);
                                            }
                                        }
                                        catch
                                        {
                                            string sRes = AppResources.MODIFYUSERKO + " - " + string.Format(" [code:{0}]", 1000);
                                            myPage?.ShowError(sRes, 2000);
                                            myPage?.SetFunctionResult(enPageFunctionResult.ModifyUserDataKo);
                                        }
                                        finally
                                        {
                                            CleanUpClientRest(ref ClientRestModifyUser);
                                        }
                                    }
                                }
                                break;
                        }
                        break;

                    case enPagesType.ForgotPwdStep2:
                        (cUserManager._lcCurrentPage as cCreateUserStep3)?.SetFunctionResult(enPageFunctionResult.ModifyUserDataOk);
                        break;

                    // Account activation: SaveValue records the latest contract revision on the
                    // user and then logs in again. The open and profile requests mirror the other
                    // steps, but the online openings run in the background.
                    case enPagesType.ActivateAccount:
                        switch (requestType)
                        {
                            case enPageRequestType.SaveValue:
                                if (Params.ContainsKey("UserClass"))
                                {
                                    cCreateUserStep2 mypageCreateUserStep2 = cUserManager._lcCurrentPage as cCreateUserStep2;
                                    cClientREST ClientRestModifyUser = null;
                                    try
                                    {
                                        cUser _user = new cUser();
                                        if (Params.ContainsKey("UserClass"))
                                            _user = (cUser)Params["UserClass"];

                                        _loggingLevel = cLogger.enLoggingType.Warning;
                                        ClientRestModifyUser = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                        // A login is made only when there is no token. OK, an
                                        // expired password and an expired contract all keep the
                                        // returned token, so the contract update can still run
                                        // when the login reports an expired contract. Other
                                        // results report Ko, and the token stays empty.
                                        if (string.IsNullOrEmpty(_lcAppData.Token))
                                        {
                                            cLoginResult ResLogin = await _loginUserHelper.TryLoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, ClientRestModifyUser, true,
                                            OnUnauthorizedUpdateUserStep2Login(mypageCreateUserStep2));
                                            switch (ResLogin.ResultCode)
                                            {
                                                case cLoginResult.enResultCode.OK:
                                                case cLoginResult.enResultCode.PASSWORD_EXPIRED:
                                                case cLoginResult.enResultCode.CONTRACT_EXPIRED:
                                                    _lcAppData.Token = ResLogin.Token;
                                                    cAppData.SaveAppData(cAppData.Instance);
                                                    ClientRestModifyUser = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                                    break;
                                                default:
                                                    mypageCreateUserStep2.SetFunctionResult(enPageFunctionResult.ModifyUserDataKo);
                                                    break;
                                            }
                                        }
                                        // Compared with the empty string, so the update runs
                                        // whenever a token is now present.
                                        if (_lcAppData.Token != string.Empty)
                                        {
                                            (cUserManager._lcCurrentPage as cPageMasterTypeContent)?.ShowSpinningOperation(AppResources.SCAN_USER_INFO);
                                            // The profile request calls this same handler without
                                            // awaiting it; as async void it runs until its first
                                            // await, and this flow then carries on. Its null
                                            // Params is not read by the GetUserProfile branch.
                                            MyPage_ActRequest(enPagesType.ActivateAccount, enPageRequestType.GetUserProfile, null);

                                            ClientRestModifyUser = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);

                                            // The user is stamped with the last contract revision
                                            // held in _lastContractV before the update is sent.
                                            _user.ContractRev = _lastContractV;

                                            enUpdateDataUserResult ModifyResult = await ClientRestModifyUser.UpdateUserContract(_user);
                                            switch (ModifyResult)
                                            {
                                                // After the contract is accepted, the token is
                                                // dropped and a fresh login is made with the saved
                                                // credentials on a client without a token. OK stores
                                                // the new session and reports success. Any other
                                                // result asks the user to log out and in again and
                                                // shows the code.
                                                case enUpdateDataUserResult.OK:
                                                    _lcAppData.Token = string.Empty;
                                                    ClientRestModifyUser = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                                    cLoginResult resLogin = await _loginUserHelper.TryLoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, ClientRestModifyUser);
                                                    if (resLogin.ResultCode == cLoginResult.enResultCode.OK)
                                                    {
                                                        _lcAppData.LoginRequired = false;
                                                        _lcAppData.Token = resLogin.Token;
                                                        cAppData.SaveAppData(cAppData.Instance);
                                                        mypageCreateUserStep2?.SetFunctionResult(enPageFunctionResult.ModifyUserDataOk);
                                                    }
                                                    else
                                                    {
                                                        string sRes = AppResources.MODIFYUSERKO + " - " +
                                                                   string.Format(" [code:{0}]", (int)resLogin.ResultCode);
                                                        mypageCreateUserStep2?.ShowError(sRes + AppResources.LOGOUT_AND_LOGIN, 2000);
                                                        mypageCreateUserStep2?.SetFunctionResult(enPageFunctionResult.ModifyUserDataKo);
                                                    }
                                                    break;

                                                // Unauthorized: one relogin. Wrong credentials only
                                                // stop the spinner. OK or an expired contract put
                                                // the new token into the client's headers and retry
                                                // the update once, then make the same fresh login as
                                                // the OK case. Any other relogin result does nothing
                                                // more.
                                                case enUpdateDataUserResult.UnAuthorized:
                                                    cLoginResult res = await _loginUserHelper.TryLoginUser
                                                        (cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, ClientRestModifyUser, true,
                                                        OnUnauthorizedModifyUserLogin(mypageCreateUserStep2));
                                                    if (res.ResultCode.Equals(cLoginResult.enResultCode.UnAuthorized) ||
                                                        res.ResultCode.Equals(cLoginResult.enResultCode.INVALID_PASSWORD)
                                                        )
                                                    {
                                                        mypageCreateUserStep2?.StopSpinningOperation();
                                                    }
                                                    else if (res.ResultCode == cLoginResult.enResultCode.OK ||
                                                        res.ResultCode == cLoginResult.enResultCode.CONTRACT_EXPIRED)
                                                    {
                                                        _lcAppData.Token = res.Token;
                                                        cAppData.SaveAppData(cAppData.Instance);
                                                        ClientRestModifyUser.SetHeaderParam(new Dictionary<string, object>{
                                                            {"prj_name", "CRO"},
                                                            {"auth_token", _lcAppData.Token},
                                                            {"Accept-Language", _lcAppData.CurrentCulture}});
                                                        ModifyResult = await ClientRestModifyUser.UpdateUserContract(_user);
                                                        if (ModifyResult == enUpdateDataUserResult.OK)
                                                        {
                                                            _lcAppData.Token = string.Empty;
                                                            ClientRestModifyUser = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                                            cLoginResult resLoginRetry = await _loginUserHelper.TryLoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, ClientRestModifyUser);
                                                            if (resLoginRetry.ResultCode == cLoginResult.enResultCode.OK)
                                                            {
                                                                _lcAppData.LoginRequired = false;
                                                                _lcAppData.Token = resLoginRetry.Token;
                                                                cAppData.SaveAppData(cAppData.Instance);
                                                                mypageCreateUserStep2?.SetFunctionResult(enPageFunctionResult.ModifyUserDataOk);
                                                            }
                                                            else
                                                            {
                                                                string sRes = AppResources.MODIFYUSERKO + " - " +
                                                                           string.Format(" [code:{0}]", (int)resLoginRetry.ResultCode);
                                                                mypageCreateUserStep2?.ShowError(sRes + AppResources.LOGOUT_AND_LOGIN, 2000);
                                                                mypageCreateUserStep2?.SetFunctionResult(enPageFunctionResult.ModifyUserDataKo);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            string sRes = AppResources.MODIFYUSERKO + " - " +
                                                                           string.Format(" [code:{0}]",
                                                                                         (int)ModifyResult);
                                                            mypageCreateUserStep2?.ShowError(sRes, 2000);
                                                            mypageCreateUserStep2?.SetFunctionResult(enPageFunctionResult.ModifyUserDataKo);
                                                        }
                                                    }
                                                    break;
                                                default:
                                                    string sRes1 = AppResources.MODIFYUSERKO + " - " +
                                                                  string.Format(" [code:{0}]",
                                                                                (int)ModifyResult);
                                                    mypageCreateUserStep2?.ShowError(sRes1, 2000);
                                                    mypageCreateUserStep2?.SetFunctionResult(enPageFunctionResult.ModifyUserDataKo);
                                                    break;
                                            }
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // An exception anywhere in the activation shows the modify
                                        // error with code 1000 and reports Ko.
                                        string sRes = AppResources.MODIFYUSERKO + " - " +
                                                                          string.Format(" [code:{0}]", 1000);
                                        mypageCreateUserStep2?.ShowError(sRes, 2000);
                                        mypageCreateUserStep2?.SetFunctionResult(enPageFunctionResult.ModifyUserDataKo);
                                    }
                                    finally
                                    {
                                        CleanUpClientRest(ref ClientRestModifyUser);
                                    }
                                }
                                break;
                            case enPageRequestType.OpenCondOffline:
                                await OpenBrowserForTermsAndConditions(false, false);
                                break;
                            case enPageRequestType.GetUserProfile:
                                // The same background profile fetch as in the forgot-password
                                // step.
                                await Task.Run(GetUserProfileAsync);
                                break;
                            case enPageRequestType.OpenTermsOnline:
                                (cUserManager._lcCurrentPage as cPageMasterTypeContent)?.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);
                                // Runs in the background without awaiting, so this handler returns
                                // at once. The continuation then stops the spinner on whatever
                                // page is current by then.
                                Task.Factory.StartNew(() => OpenBrowserForTermsAndConditions(true, true)).ContinueWith((task) =>
                                {
                                    (cUserManager._lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();
                                });
                                break;
                            case enPageRequestType.OpenCondOnline:
                                (cUserManager._lcCurrentPage as cPageMasterTypeContent)?.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);
                                Task.Factory.StartNew(() => OpenBrowserForTermsAndConditions(false, true)).ContinueWith((task) =>
                                {
                                    (cUserManager._lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();
                                });
                                break;
                            case enPageRequestType.OpenTermsOffline:
                                await OpenBrowserForTermsAndConditions(true, false);
                                break;
                        }
                        break;

                    case enPagesType.cContract:
                        // Every request from the contract page, whatever its type, sends the
                        // contract version.
                        await SendContractVersion(true);
                        break;

                    // Account page: AccountInfo and None refresh the session with a login and then
                    // fetch the user info. The other requests only forward a navigation result to
                    // the page.
                    case enPagesType.Account:
                    case enPagesType.AccountPage_CRO:
                        switch (requestType)
                        {
                            case enPageRequestType.AccountInfo:
                            case enPageRequestType.None:
                                // Starts as UnAuthorized so that an exception before the login
                                // leaves the info fetch below skipped.
                                cLoginResult ResLogin = new cLoginResult { ResultCode = cLoginResult.enResultCode.UnAuthorized };
                                cClientREST ClientRestGetUserInfo = null;
                                AccountView accountpage = null;

                                try
                                {
                                    accountpage = cUserManager._lcCurrentPage as AccountView;
                                    // When the page is not an AccountView, the ?? awaits a
                                    // completed task instead, so a null task is never awaited.
                                    await (accountpage?.ShowSpinningOperationAsync(AppResources.SCAN_USER_INFO) ?? Task.CompletedTask);

                                    ClientRestGetUserInfo = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                    // The saved user and password are logged in again on a client
                                    // with the current token, passing the page's unauthorized
                                    // callback.
                                    ResLogin = await _loginUserHelper.TryLoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, ClientRestGetUserInfo, true,
                                    OnUnauthorizedUserInfoLogin(accountpage));

                                    // On OK the spinner keeps turning, since the info fetch below
                                    // stops it in its finally.
                                    if (ResLogin.ResultCode != cLoginResult.enResultCode.OK)
                                        await (accountpage?.StopSpinningOperationAsync() ?? Task.CompletedTask);

                                    switch (ResLogin.ResultCode)
                                    {
                                        // OK stores and saves the fresh token and writes it into
                                        // this client's header values.
                                        case cLoginResult.enResultCode.OK:
                                            _lcAppData.LoginRequired = false;
                                            _lcAppData.Token = ResLogin.Token;
                                            cAppData.SaveAppData(cAppData.Instance);
                                            var _headerParams = new Dictionary<string, object>{
                            {"prj_name", "CRO"},
                            {"auth_token", _lcAppData.Token},
                            {"Accept-Language", _lcAppData.CurrentCulture}};
                                            ClientRestGetUserInfo.SetHeaderParam(_headerParams);
                                            break;
                                        // Expired password or contract empty the token, show the
                                        // key with the code and move the page on through
                                        // MyPage_FunctionResult.
                                        case cLoginResult.enResultCode.PASSWORD_EXPIRED:
                                            _lcAppData.Token = string.Empty;
                                            var args_ = new Dictionary<string, object>();
                                            accountpage?.SetlblOpe("PASSWORD_EXPIRED", string.Format(" [code:{0}]", (int)ResLogin.ResultCode));
                                            MyPage_FunctionResult(pagesType, enPageFunctionResult.ToPasswordExpired, args_);
                                            break;
                                        case cLoginResult.enResultCode.CONTRACT_EXPIRED:
                                            _lcAppData.Token = string.Empty;
                                            var args = new Dictionary<string, object>();
                                            accountpage?.SetlblOpe("CONTRACT_EXPIRED", string.Format(" [code:{0}]", (int)ResLogin.ResultCode));
                                            MyPage_FunctionResult(pagesType, enPageFunctionResult.ToContractExpired, args);
                                            break;
                                        // Unauthorized or invalid wipe the token and both saved
                                        // passwords, save both stores and return at once. The
                                        // finally still cleans up the client, and the info fetch
                                        // never runs.
                                        case cLoginResult.enResultCode.UnAuthorized:
                                        case cLoginResult.enResultCode.INVALID_PASSWORD:
                                            cAppData.Instance.Token = string.Empty;
                                            cAppDataLogin.Instance.Password = string.Empty;
                                            cAppDataLogin.Instance.LastValidPassword = string.Empty;
                                            cAppData.SaveAppData(cAppData.Instance);
                                            cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                                            return;
                                        // Same RemainingMinutes read as elsewhere; a Message that
                                        // is not JSON throws into the catch below.
                                        case cLoginResult.enResultCode.USER_DISABLED:
                                            _lcAppData.Token = string.Empty;

                                            JToken remainingMinutes = JsonConvert.DeserializeObject<JObject>(ResLogin.Message)["RemainingMinutes"];
                                            string values_ = string.Format("code:{0}," + remainingMinutes?.ToString(), (int)ResLogin.ResultCode);
                                            accountpage?.SetlblOpe("LOGIN_KO_UserDisabled", values_);

                                            var arg = new Dictionary<string, object>();
                                            accountpage?.ShowError(string.Format(AppResources.LOGIN_KO_UserDisabled, remainingMinutes), 2000);
                                            MyPage_FunctionResult(pagesType, enPageFunctionResult.ToLoginFailed, arg);
                                            break;
                                        // Internal error, connection failure and service
                                        // unavailable only empty the token and set the label with
                                        // the code; the default also sends the page to login
                                        // failed.
                                        case cLoginResult.enResultCode.INTERNAL_SERVER_ERROR:
                                            _lcAppData.Token = string.Empty;
                                            accountpage?.SetlblOpe("LOGIN_KO", string.Format(" [code:{0}]", (int)ResLogin.ResultCode));
                                            break;
                                        case cLoginResult.enResultCode.CONNECTION_FAILURE:
                                            _lcAppData.Token = string.Empty;
                                            accountpage?.SetlblOpe("LOGIN_KO_ConnectionUnavailable", string.Format(" [code:{0}]", (int)ResLogin.ResultCode));
                                            break;
                                        case cLoginResult.enResultCode.ServiceUnAvailable:
                                            _lcAppData.Token = string.Empty;
                                            accountpage?.SetlblOpe("LOGIN_KO_ServiceUnavailable", string.Format(" [code:{0}]", (int)ResLogin.ResultCode));
                                            break;
                                        default:
                                            _lcAppData.Token = string.Empty;
                                            accountpage?.SetlblOpe("LOGIN_KO", string.Format(" [code:{0}]", (int)ResLogin.ResultCode));
                                            var _arg = new Dictionary<string, object>();
                                            MyPage_FunctionResult(pagesType, enPageFunctionResult.ToLoginFailed, _arg);
                                            break;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // The exception is logged, and the page shows the generic key
                                    // with code 1000. ResLogin keeps its last value, so the fetch
                                    // below runs only if the login had already returned OK.
                                    TraceIt("MyPage_ActRequest", "Exception occurred in Account page!", cLogger.enLoggingType.Error, e);
                                    accountpage = cUserManager._lcCurrentPage as AccountView;
                                    accountpage?.StopSpinningOperation();
                                    accountpage?.SetlblOpe("LOGIN_KO", string.Format(" [code:{0}]", 1000));
                                }
                                finally
                                {
                                    CleanUpClientRest(ref ClientRestGetUserInfo);
                                }

                                // Starts as ServiceUnAvailable so the page is sent on only when
                                // the fetch ran and returned OK.
                                cGetUserInfoResult ClientResult = new cGetUserInfoResult { ResultCode = cGetUserInfoResult.enResultCode.ServiceUnAvailable };

                                if (ResLogin.ResultCode == cLoginResult.enResultCode.OK)
                                {
                                    try
                                    {
                                        // LoginRequired is cleared and saved again before the
                                        // fetch.
                                        _lcAppData.LoginRequired = false;
                                        cAppData.SaveAppData(cAppData.Instance);
                                        ClientRestGetUserInfo = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                        ClientResult = await ClientRestGetUserInfo.GetUserInfo();
                                        // A failed fetch shows its code; an exception shows code
                                        // 1000.
                                        if (ClientResult.ResultCode != cGetUserInfoResult.enResultCode.OK)
                                        {
                                            accountpage = cUserManager._lcCurrentPage as AccountView;
                                            accountpage?.SetlblOpe("GETUSERDATAKO", string.Format(" [code:{0}]", (int)ClientResult.ResultCode));
                                        }
                                    }
                                    catch
                                    {
                                        accountpage = cUserManager._lcCurrentPage as AccountView;
                                        accountpage?.SetlblOpe("GETUSERDATAKO", string.Format(" [code:{0}]", 1000));
                                    }
                                    finally
                                    {
                                        // The page is read again from _lcCurrentPage at each step,
                                        // so the stop and the result go to whatever page is
                                        // current after the awaits.
                                        accountpage = cUserManager._lcCurrentPage as AccountView;
                                        await (accountpage?.StopSpinningOperationAsync() ?? Task.CompletedTask);
                                        CleanUpClientRest(ref ClientRestGetUserInfo);
                                    }
                                }

                                // On success the page gets the user data under UserClass with the
                                // ToLoginUser result.
                                if (ClientResult.ResultCode == cGetUserInfoResult.enResultCode.OK)
                                {
                                    var userArgs = new Dictionary<string, object>
                                        {
                                            { "UserClass", ClientResult.UserData }
                                        };
                                    accountpage = cUserManager._lcCurrentPage as AccountView;
                                    accountpage?.SetFunctionResult(enPageFunctionResult.ToLoginUser, userArgs);
                                }

                                ClientRestGetUserInfo = null;
                                break;
                            // The remaining account requests only forward a result to the account
                            // page; only UserInvitationsResponse passes Params along.
                            case enPageRequestType.PendingRequests:
                                (cUserManager._lcCurrentPage as AccountView)?.SetFunctionResult(enPageFunctionResult.PendingPage, null);
                                break;
                            case enPageRequestType.e_user_DeleteAccountPage:
                            case enPageRequestType.DeleteAccount:
                                (cUserManager._lcCurrentPage as AccountView)?.SetFunctionResult(enPageFunctionResult.ToDeleteAccountPage, null);
                                break;
                            case enPageRequestType.UserInvitationsRequest:
                                (cUserManager._lcCurrentPage as AccountView)?.SetFunctionResult(enPageFunctionResult.UserInvitationsRequest, null);
                                break;
                            case enPageRequestType.UserInvitationsResponse:
                                (cUserManager._lcCurrentPage as AccountView)?.SetFunctionResult(enPageFunctionResult.UserInvitationsResponse, Params);
                                break;
                            case enPageRequestType.e_user_AccountInfoThirdPartyConnected:
                            case enPageRequestType.e_user_AccountInfoThirdPartyDisconnected:
                                // The account's link with an external identity: the page of the linked account, or the one that links it.
                                Page federationPage = null;
                                // GetPage reports through its return value whether it filled the
                                // page; on false nothing is pushed. The push itself runs on the
                                // main thread.
                                if ((requestType == enPageRequestType.e_user_AccountInfoThirdPartyConnected && GetPage(enPagesType.AccountFederated, ref federationPage, Params)) ||
                                    (requestType == enPageRequestType.e_user_AccountInfoThirdPartyDisconnected && GetPage(enPagesType.AccountNotFederated, ref federationPage, Params)))
                                    Device.BeginInvokeOnMainThread(() => Detail.Navigation.PushAsync(federationPage));
                                break;
                            case enPageRequestType.ChangeCurrentPasswordFromMyAccount:
                            case enPageRequestType.ChangePwd:
                                (cUserManager._lcCurrentPage as AccountView)?.SetFunctionResult(enPageFunctionResult.ToChangePwdPage, null);
                                break;
                        }
                        break;

                    // Federation choices and accepted terms are forwarded to the current page as
                    // function results, with Params passed through unchanged.
                    case enPagesType.UserNotFederatedPage_CRO:
                        switch (requestType)
                        {
                            case enPageRequestType.Federate:
                                (cUserManager._lcCurrentPage as UserNotFederatedView)?.SetFunctionResult(enPageFunctionResult.ToFederation, Params);
                                break;
                            case enPageRequestType.SkipFederation:
                                (cUserManager._lcCurrentPage as UserNotFederatedView)?.SetFunctionResult(enPageFunctionResult.ToSkipFederation, Params);
                                break;
                        }
                        break;

                    case enPagesType.FederationTermsPage_CRO:
                        if (requestType == enPageRequestType.AcceptTerms)
                            (cUserManager._lcCurrentPage as TermsAndCondView)?.SetFunctionResult(enPageFunctionResult.TermsAccepted, Params);
                        break;

                    // These pages are handled as if the request came from the Account page, so its
                    // change-password navigation is reused.
                    case enPagesType.AccountFederated:
                    case enPagesType.AccountNotFederated:
                    case enPagesType.TermsAndCond:
                        // An expired password met by the federation's calls: the account's change of password.
                        if (requestType == enPageRequestType.GoChangePassword)
                            MyPage_FunctionResult(enPagesType.Account, enPageFunctionResult.ToChangePwdPage, Params);
                        break;

                    // Web view navigation, weather credits and About's save are left to the app
                    // through NotifyApp, with Params as given.
                    case enPagesType.FEDERATION_ACCEPT_TERMS_AND_COND:
                        if (requestType == enPageRequestType.NAVIGATE_TO_WEB_VIEW)
                            OnNotifyApp(enNotifyApp.BrowserStartRequest, ref Params);
                        break;

                    case enPagesType.About:
                        if (requestType == enPageRequestType.WeatherCredits)
                            OnNotifyApp(enNotifyApp.BrowserStartRequest, ref Params);
                        else if (requestType == enPageRequestType.Save)
                            OnNotifyApp(enNotifyApp.SavePortal, ref Params);
                        break;

                    // Logout from the body page goes to the same CheckLogout notification as from
                    // the portal page.
                    case enPagesType.Body_CRO:
                        if (requestType == enPageRequestType.Logout)
                            OnNotifyApp(enNotifyApp.CheckLogout, ref Params);
                        break;

                    case enPagesType.HelpPage_CRO:
                        if (requestType == enPageRequestType.OpenHelp)
                            (cUserManager._lcCurrentPage as HelpView)?.SetFunctionResult(enPageFunctionResult.ShowHelp, null);
                        break;

                    case enPagesType.DeviceLogPage_CRO:
                        // A new GUID names this log send. It is added to Params for the app's
                        // SendLog and given to SendDeviceLogReq on a background task that is not
                        // awaited, so both refer to the same id. Params.Add throws if
                        // DeviceLogGuid is already present, and the outer catch then reports it.
                        if (requestType == enPageRequestType.SendLog)
                        {
                            string DeviceGuidForLog = Guid.NewGuid().ToString();
                            Params.Add("DeviceLogGuid", DeviceGuidForLog);
                            Task.Factory.StartNew(() =>
                            {
                                SendDeviceLogReq(DeviceGuidForLog);
                            });
                            OnNotifyApp(enNotifyApp.SendLog, ref Params);
                        }
                        break;
                }
            }
            catch (Exception e)
            {
                // Any exception that escapes a branch is logged with its message and passed to the
                // app under Exception_Parameter as HandleMethodException.
                TraceIt("MyPage_ActRequest", e.Message, cLogger.enLoggingType.Error, e);
                var parameters = new Dictionary<string, Object>();
                parameters.Add("Exception_Parameter", e);
                NotifyApp.Invoke(enNotifyApp.HandleMethodException, ref parameters);
            }
        }
        #endregion
    }
}
