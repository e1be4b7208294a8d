/*
 * Performs the user manager's session calls against the REST service: login with saving of the
 * last valid credentials, logout, and removal of push registrations. It also raises the NotifyApp
 * and LogIt events. Every call builds its own client with InitClientRest from a project string, a
 * token and the culture, and frees it with CleanUpClientRest. A login result decides the token in
 * the shared app data: stored on success, emptied otherwise. Logout and unsubscribe log in again
 * when no token is held, and after an unauthorized reply they log in once more and repeat the call
 * once.
 */
using System;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json;
using Galsarel.App.Common;
using RESTsrv.Client;
using System.Collections.Generic;
using Xamarin.Forms;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.UserManager.Helpers;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Localization;
using static Galsarel.App.Common.cLogger;
using Galsarel.App.LibPages.Commons.Controls.PopUps;

namespace Galsarel.App.UserManager
{
    public partial class cUserManager
    {
        #region Events

        public event NotifyAppEventHandler NotifyApp;

        /// <summary>
        /// Params is passed by ref so a handler can hand back a different dictionary; with no
        /// subscriber nothing happens.
        /// </summary>
        private void OnNotifyApp(enNotifyApp notifyAppType, ref Dictionary<string, object> Params)
        {
            NotifyApp?.Invoke(notifyAppType, ref Params);
        }

        public event LogItEventHandler LogIt;

        private void OnLogIt(enLoggingType loggingType, string message)
        {
            LogIt?.Invoke(loggingType, message);
        }
        #endregion


        /// <summary>
        /// Returns the service's result code, or InternalServerError for any exception, including
        /// one from building the client. The client is freed on every path.
        /// </summary>
        public async Task<cSendOutThresholdResult.enResultCode> SendOutThresholdRest(int plantId, string deviceName,string devRegistrationId, bool isOutStatus)
        {
            cClientREST myClientRest = null;

            try
            {
                // Uses the stored project key and token, while the login and logout calls below
                // use the fixed project string.
                myClientRest = InitClientRest(cAppData.Instance.ProjectKey, cAppData.Instance.Token, cAppData.Instance.CurrentCulture);

                cSendOutThresholdResult.enResultCode sendOutThresholdRest = (await myClientRest.SendOutThresholdRest(plantId,deviceName, devRegistrationId, isOutStatus)).ResultCode;
                return sendOutThresholdRest;
            }
            catch (Exception)
            {
                return cSendOutThresholdResult.enResultCode.InternalServerError;
            }
            finally
            {
                CleanUpClientRest(ref myClientRest);
            }
        }

        /// <summary>
        /// On success the typed pair is saved as the last valid user and password. TryLogout,
        /// UnsubscribeDeviceFromPush and the offline checks rely on that pair. A failure saves
        /// nothing here.
        /// </summary>
        public async Task<cLoginResult.enResultCode> TryLogin(string user, string password, bool logout = false)
        {
            cLoginResult loginResult;

            loginResult = await SendLoginRest(user, password, logout);

            //save copy on device
            if (loginResult.ResultCode == cLoginResult.enResultCode.success)
            {
                cAppDataLogin.Instance.LastValidUser = user;
                cAppDataLogin.Instance.LastValidPassword = password;
                cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
            }

            return loginResult.ResultCode;
        }

        public async Task<cLoginResult> SendLoginRest(string user, string password, bool logout = false, bool isLocation = false)
        {
            // Starts as ServiceUnAvailable so that any exception still returns a result with that
            // code. The inner catch empties the token when the call throws; the outer one only
            // makes sure a result is returned.
            cLoginResult result = new cLoginResult() { ResultCode = cLoginResult.enResultCode.ServiceUnAvailable };

            try
            {
                cClientREST myClientRest = null;
                try
                {
                    //init REST client
                    myClientRest = InitClientRest("CRO", string.Empty, _lcAppData.CurrentCulture);

                    //exec rest call
                    result = await _loginUserHelper.TryLoginUser(user, password, myClientRest, !logout && !isLocation, isUnauthorized =>
                    {
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await new SyncFusionAlert(string.Empty, 
                            isUnauthorized ? 
                                AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED :
                                AppResources.PWD_CHANGED,
                            AppResources.OK, null).ShowAsync();

                            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.ShowContent.ToString(), enPagesType.ReportLanding);
                        });
                    });

                    //if logout don't change tokens
                    if (logout && result.ResultCode != cLoginResult.enResultCode.success)
                    {
                       return result;
                    }

                    //if exec rest then save user data preferences
                    if (result.ResultCode == cLoginResult.enResultCode.success)
                    {
                        // Success clears LoginRequired and stores the token; any other result
                        // empties the token but leaves LoginRequired alone.
                        _lcAppData.LoginRequired = false;
                        _lcAppData.Token = result.Token;
                    }
                    else
                    {
                       _lcAppData.Token = string.Empty;
                    }

                    // Saved on both outcomes, so an emptied token is persisted too.
                    cAppData.SaveAppData(cAppData.Instance);

                    return result;
                }
                catch
                {
                    _lcAppData.Token = string.Empty;
                }
                finally
                {
                   CleanUpClientRest(ref myClientRest);
                }

                return result;
            }
            catch
            {
                return result;
            }
        }
        /// <summary>
        /// Shows a logging-out spinner when the current page is a cPageMasterTypeContent and stops
        /// it in finally on every path. Returns true only when a logout call, either the first or
        /// the one after a relogin, reports success.
        /// </summary>
        public async Task<bool> TryLogout()
        {
            cClientREST myClientRest = null;
            cPageMasterTypeContent page = _lcCurrentPage as cPageMasterTypeContent;
            page?.ShowSpinningOperation(AppResources.LOGING_OUT);
            try
            {
                // With no token, a relogin in logout mode from the last valid pair comes first. If
                // it fails, the token stays empty and the calls below go without one.
                if (string.IsNullOrEmpty(_lcAppData.Token))
                {
                       await TryLogin(cAppDataLogin.Instance.LastValidUser, cAppDataLogin.Instance.LastValidPassword, true);                 
                }

                //perform logout  and PushNotifications remove
                myClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);

                // Each plant's geolocated entry for this device is deleted before the logout call.
                // An exception in any of them ends the whole logout with false.
                foreach (var plant in cAppData.Instance.PlantGatewaysInfo)
                {
                    await myClientRest.DeleteCurrentDeviceGeolocalized(plant.ID, NotManagedFields.DeviceName);
                }

                var logoutRes = await myClientRest.LogoutUser();
                switch (logoutRes)
                {
                    // Only success empties the stored token.
                    case cClientREST.enLogoutUserResult.success:                    
                        cAppData.Instance.Token = string.Empty;
                        return true;
                    // Unauthorized triggers one relogin. On success, a new client with the new
                    // token retries the logout once and its outcome is returned.
                    case cClientREST.enLogoutUserResult.unauthorized:
                        switch (await TryLogin(cAppDataLogin.Instance.LastValidUser, cAppDataLogin.Instance.LastValidPassword, true))
                        {
                            case cLoginResult.enResultCode.success:
                                CleanUpClientRest(ref myClientRest);
                                myClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                logoutRes = await myClientRest.LogoutUser();
                                return logoutRes == cClientREST.enLogoutUserResult.success;
                            // A rejected password clears the saved and last valid passwords, so no
                            // later automatic relogin uses them, and shows a logout error for two
                            // seconds. Every other relogin result also returns false.
                            case cLoginResult.enResultCode.uservalidationfailed:
                                cAppDataLogin.Instance.Password = string.Empty;
                                cAppDataLogin.Instance.LastValidPassword = string.Empty;
                                (_lcCurrentPage as cPageMasterTypeContent)?.ShowError(AppResources.LOGOUT_FAIL, 2000);
                                break;
                        }

                        return false;
                }
            }
            catch
            {
                return false;
            }
            finally
            {
                CleanUpClientRest(ref myClientRest);
                page?.StopSpinningOperation();
            }

            return false;
        }

        /// <summary>
        /// Returns true only if every plant's push registration was removed. A failed plant sets
        /// the result false, but the loop goes on to the next one.
        /// </summary>
        public async Task<bool> UnsubscribeDeviceFromPush()
        {
            //unsubsribe device for None RestrictedMode plants
            bool result = true;
            try
            {
                var deviceName = NotManagedFields.DeviceName;

                TraceIt("UnsubscribeDeviceFromPush", "Unsubscribing current device from push notifications...", enLoggingType.Debug);

                // No token: a relogin in logout mode from the last valid pair comes first.
                if (string.IsNullOrEmpty(cAppData.Instance.Token))
                {
                    await TryLogin(cAppDataLogin.Instance.LastValidUser, cAppDataLogin.Instance.LastValidPassword, true);
                }

                cClientREST clientRest = InitClientRest(cAppData.Instance.ProjectKey, cAppData.Instance.Token, cAppData.Instance.CurrentCulture);

                // A null plant list skips the loop and leaves the result true.
                if (cAppData.Instance.PlantGatewaysInfo != null)
                {
                    foreach (PlantGWsInfo plant in cAppData.Instance.PlantGatewaysInfo)
                    {
                        TraceIt("UnsubscribeDeviceFromPush", $"Unsubscribing plant ID:{plant.ID} from push notifications...", enLoggingType.Debug);

                        cClientREST.enDeletePushNotifyResult unsubscribeStatus = await clientRest.DeletePushNotify(plant.ID, plant.PushNotifyId);
                        switch (unsubscribeStatus)
                        {
                            case cClientREST.enDeletePushNotifyResult.success:
                                TraceIt("UnsubscribeDeviceFromPush", $"PlantID:{plant.ID} with ResourceID:{plant.PushNotifyId} has been correctly unsubscribed from push notifications for DeviceName: {deviceName} with RegistrationID:{cAppData.Instance.StorePushToken}", enLoggingType.Debug);
                                // The plant's PushNotifyId becomes -1 once its registration is
                                // removed.
                                plant.PushNotifyId = -1;
                                break;
                            case cClientREST.enDeletePushNotifyResult.unauthorized:
                                // Unauthorized gets one relogin, a new client and a single retry
                                // for this plant; a failed relogin or retry marks the result
                                // false. The new client is then used for the following plants too.
                                if (await TryLogin(cAppDataLogin.Instance.LastValidUser, cAppDataLogin.Instance.LastValidPassword, true) == cLoginResult.enResultCode.success)
                                {
                                    CleanUpClientRest(ref clientRest);
                                    clientRest = InitClientRest(cAppData.Instance.ProjectKey, cAppData.Instance.Token, cAppData.Instance.CurrentCulture);
                                    unsubscribeStatus = await clientRest.DeletePushNotify(plant.ID, plant.PushNotifyId);
                                    if (unsubscribeStatus == cClientREST.enDeletePushNotifyResult.success)
                                        plant.PushNotifyId = -1;
                                    else
                                        result = false;
                                }
                                else
                                    result = false;
                                break;
                            default:
                                TraceIt("UnsubscribeDeviceFromPush", $"Unable to unsubscribe PlantID:{plant.ID}  with ResourceID:{plant.PushNotifyId} from push notifications for DeviceName:{deviceName} with RegistrationID:{cAppData.Instance.StorePushToken}!", enLoggingType.Error);
                                result = false;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception ends the loop, so later plants are not tried, and the call returns
                // false.
                TraceIt("UnsubscribeDeviceFromPush", $"Exception occurred", enLoggingType.Error, ex);
                result = false;
            }


            return result;
        }

        
    }
}
