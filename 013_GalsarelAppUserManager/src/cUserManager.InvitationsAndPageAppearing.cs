/*
 * Handles the page-appearing hook, invitation handling, REST client setup and teardown, device log
 * requests, the geolocation flag for the user's own phone device, and comparison of plant/gateway
 * lists. MyPage_PageAppearing stores the shown page in _lcCurrentPage, and later callbacks
 * (timers, CallReloadPlants, ShowError, StopSpinningOperation) act on whatever page is stored
 * there when they run. REST calls are made on clients built by InitClientRest with project, token
 * and language headers. On an unauthorized answer, the code logs in again and retries once, either
 * through TryLogin or through LoginUser followed by RESTClientUpdateToken. The static error
 * strings are queued for the login page and cleared once shown, and the accept path of
 * ManageInvitation waits on MreOperationInProgress before it reloads plants.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using RESTsrv.Client;

using System.Net.NetworkInformation;
using Galsarel.App.DeviceManager;
using System.Threading;
using Device = Xamarin.Forms.Device;
using System.Security.Cryptography;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using System.Collections.Generic;
using System.Linq;
using Galsarel.App.LibPages.Invitation;
using System.Diagnostics;
using System.Collections.ObjectModel;
using Galsarel.App.LibPages.Service;
using Galsarel.App.Common.Thermostat;
using System.Collections.Concurrent;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Enums;
using CheckConnectivity;

namespace Galsarel.App.UserManager
{
    public partial class cUserManager
    {

        /// <summary>
        /// Error text queued for the login page; it is shown and cleared the next time that page
        /// appears, but only outside Android. An empty value means nothing is shown.
        /// </summary>
        static string _currentErrString = "";
        /// <summary>
        /// Second text shown with _currentErrString. It is used only when the error string is also
        /// non-empty, and is cleared after display.
        /// </summary>
        static string _currentTimeoutMessage = "";

        /// <summary>
        /// Asks a gateway to send the device log identified by guidForDev. MQTT is tried first;
        /// Wi-Fi to a local gateway is the fallback. All exceptions are logged through TraceIt and
        /// none reach the caller.
        /// </summary>
        private void SendDeviceLogReq(string guidForDev)
        {
            // The same one-entry parameter map is used by both the MQTT path and the local path.
            var parameters = new Dictionary<string, string>
            {
                { "DeviceLogGuid", guidForDev}
            };

            try
            {
                // The ?. on the dictionary yields a nullable KeyValuePair, so gwConnection?.Value
                // is null both when GatewayConnections is null and when no entry has
                // MQTTConnection set.
                var gwConnection = _connectionService.GatewayConnections?.FirstOrDefault(gwC => gwC.Value != null && gwC.Value.MQTTConnection);
                // MQTT is used only when such a gateway exists and the device manager also reports
                // a live MQTT connection. The cast to cDeviceManager throws for any other
                // implementation, and that exception is caught by the outer handler.
                if (gwConnection?.Value != null && ((cDeviceManager)_connectionService.DeviceManager).StatusConnectionMQTT)
                {
                    try
                    {
                        // The topic is the gateway's main MQTT topic with "device_send_log/set"
                        // appended, so the main topic must already end with whatever separator the
                        // broker expects.
                        string commandData = _connectionService.DeviceManager.BuildMessage(enCommandContent.SEND_DEV_LOG, parameters, "", "", "", "");
                        ((cDeviceManager)_connectionService.DeviceManager).PublishMQTT(commandData, gwConnection?.Value.MQTT_MainTopic + "device_send_log/set");
                    }
                    catch (Exception ex)
                    {
                        TraceIt("SendDeviceLogReq", ex.Message, cLogger.enLoggingType.Error, ex);
                    }
                    // This return runs whether or not the publish threw, so a failed MQTT attempt
                    // never falls through to the local path.
                    return;
                }

                // Without Wi-Fi the request is dropped with no log entry.
                cCheckConnectivity checkConn = DependencyService.Get<cCheckConnectivity>();
                if (checkConn.isWifiConnected())
                {
                    //Send command
                    try
                    {
                        var gwLocal = _connectionService.GatewayConnections?.FirstOrDefault(gwC => gwC.Value != null && gwC.Value.LocalConnection);
                        // The first gateway flagged LocalConnection receives the request; with
                        // none, the method ends quietly.
                        if (gwLocal?.Value == null) return;
                        gwLocal?.Value.DeviceManager.SetLogReq(parameters);
                    }
                    catch (Exception ex)
                    {
                        TraceIt("SendDeviceLogReq", ex.Message, cLogger.enLoggingType.Error, ex);
                    }
                }
            }
            catch (Exception ex)
            {
                TraceIt("SendDeviceLogReq", ex.Message, cLogger.enLoggingType.Error, ex);
            }
        }

        /// <summary>
        /// Called when a page appears. async void means callers cannot await it, and any exception
        /// thrown after an await is not seen by them. Later steps depend on the type of the page
        /// just stored in _lcCurrentPage.
        /// </summary>
        public async void MyPage_PageAppearing(enPagesType pagesType, Page currentPage)
        {
            _lcCurrentPage = currentPage;
            ICustomApp customData = DependencyService.Get<ICustomApp>();

            if (_lcCurrentPage is LibPages.cLogin loginPage)
            {

                loginPage.EnableLoginButton();

                // Any false value in the returned permission map marks location as missing; a null
                // map counts as nothing missing.
                var missingPermissions = DependencyService.Get<ICustomApp>().AreLocationPermissionsGranted();
                bool checkAllPermissions = false;
                var shouldShowRequestPermissionRationaleF = false;
                if (missingPermissions != null)
                {
                    foreach (var permission in missingPermissions)
                    {
                        if (permission.Value == false)
                        {
                            checkAllPermissions = true;
                        }
                    }
                }
                // When the platform reports that a rationale should be shown, the message that
                // points to settings is used and the shared flag is set, so the final step opens
                // settings instead of requesting.
                if (checkAllPermissions)
                {
                    var shouldShowRequestPermissionRationale = customData.ShouldShowRequestPermissionRationale(enPhonePermissionTypes.Location);
                    if (shouldShowRequestPermissionRationale)
                    {
                        shouldShowRequestPermissionRationaleF = true;
                    }
                    var textRequest = shouldShowRequestPermissionRationale ? AppResources.PHONE_LOCATION_PERMISSION_SETTINGS_NEW : AppResources.PHONE_LOCATION_PERMISSION_NEW;
                    await _lcCurrentPage.DisplayAlert(AppResources.PHONE_PERMISSION_TITLE, textRequest, AppResources.OK);
                }

                // checkAllPermissions and shouldShowRequestPermissionRationaleF collect results
                // from the location, phone and data checks, so one final action covers them all.
                // Outside Android a missing location permission only shows the alert, with no
                // request or settings step.
                if (Device.RuntimePlatform.Equals(Device.Android))
                {
                    //PHONE permission on Android only
                    if (!customData.IsPhonePermissionGranted())
                    {
                        checkAllPermissions = true;
                        var shouldShowRequestPermissionRationale = customData.ShouldShowRequestPermissionRationale(enPhonePermissionTypes.ReadPhoneState);
                        if (shouldShowRequestPermissionRationale)
                        {
                            shouldShowRequestPermissionRationaleF = true;
                        }
                        var textRequest = shouldShowRequestPermissionRationale ? AppResources.PHONE_PERMISSION_SETTINGS : AppResources.PHONE_PERMISSION;
                        await _lcCurrentPage.DisplayAlert(AppResources.PHONE_PERMISSION_TITLE, textRequest, AppResources.OK);
                    }
                    //READDATA permission on Android only
                    if (!customData.IsDataPermissionGranted())
                    {
                        checkAllPermissions = true;
                        var shouldShowRequestPermissionRationale = customData.ShouldShowRequestPermissionRationale(enPhonePermissionTypes.ReadData);
                        if (shouldShowRequestPermissionRationale)
                        {
                            shouldShowRequestPermissionRationaleF = true;
                        }
                        var textRequest = shouldShowRequestPermissionRationale ? AppResources.DATA_PERMISSION_SETTINGS : AppResources.DATA_PERMISSION;
                        await _lcCurrentPage.DisplayAlert(AppResources.PHONE_PERMISSION_TITLE, textRequest, AppResources.OK);
                    }

                    // If even one of the three checks asked for a rationale, the settings screen
                    // is opened for all of them; otherwise the phone permission request is made.
                    if (checkAllPermissions)
                    {
                        if (shouldShowRequestPermissionRationaleF)
                        {
                            customData.OpenPermissionSettings();
                        }
                        else
                        {
                            customData.RequestPhonePermission();
                        }
                    }
                }
                else
                {
                    // Outside Android the queued error is shown here; on Android this branch is
                    // skipped and the static strings are left as they are.
                    if (!string.IsNullOrEmpty(_currentErrString))
                    {
                        if (!string.IsNullOrEmpty(_currentTimeoutMessage))
                        {
                            // Both strings are cleared after use so the message appears only once.
                            loginPage.SetlblOpe(_currentErrString, _currentTimeoutMessage);
                            _currentTimeoutMessage = "";
                        }
                        else
                        {
                            loginPage.SetlblOpe(_currentErrString);

                        }
                        _currentErrString = "";


                    }
                }

            }

            // Stops the spinner on the last account-creation step and, when possible, reloads
            // plant info in the background.
            if (_lcCurrentPage is LibPages.cCreateUserStep3 createUserStep3Page)
            {
                createUserStep3Page.StopSpinningOperation();

                //Request All Plants Info to be sure that there is at least one active plant with device in the list ----> Reload Gw Install in CA finalize
                if (cAppData.Instance.PlantGatewaysInfo != null && cAppData.Instance.PlantGatewaysInfo.Count() > 0 &&
                    !string.IsNullOrEmpty(cAppData.Instance.Token))
                {
                    // Fire-and-forget: the task is not awaited, so the page hook returns at once
                    // and failures inside GetAllPlantsInfos are not seen here.
                    Task.Run(async () => {
                        await GetAllPlantsInfos(true);
                    });
                }
            }

            // Runs on every page appearance, whatever the page type.
            customData.RequestIgnoreBatteryPermission();
            if (_lcCurrentPage is LibPages.cUserInfo || _lcCurrentPage is LibPages.Invitation.cInvitationReceived)
            {
                // One-shot timer, since returning false stops it after the first tick. It reads
                // _lcCurrentPage when it fires, so if another page appeared within the 300 ms,
                // that page is the one told to stop spinning.
                Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                {
                    (_lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();
                    return false;
                });
            }
        }

        /// <summary>
        /// Init clientREST
        /// </summary>
        /// <param name="projectKey"></param>
        /// <param name="token"></param>
        /// <param name="acceptLanguage"></param>
        /// <returns></returns>
        private cClientREST InitClientRest(string projectKey, string token, string acceptLanguage)
        {
            // Header entries are added only for non-empty arguments, so an empty token gives a
            // client with no auth_token. Any exception is logged and null is returned.
            try
            {
                Dictionary<string, object> myHeaderParam = new Dictionary<string, object>();
                if (!string.IsNullOrEmpty(projectKey))
                {
                    myHeaderParam.Add("prj_name", projectKey);
                }
                if (!string.IsNullOrEmpty(token))
                {
                    myHeaderParam.Add("auth_token", token);
                }
                if (!string.IsNullOrEmpty(acceptLanguage))
                {
                    myHeaderParam.Add("Accept-Language", acceptLanguage);
                }
                cClientREST client = new cClientREST();
                // Routes the client's log messages into this manager's logger. CleanUpClientRest
                // removes this subscription.
                client.LoggingActivity += MyClientREST_LoggingActivity;
                // Relies on the numeric order of the logging enum: a configured level at or below
                // Info gives info logging, and anything above gives error-only logging.
                client.Logging = _loggingLevel <= cLogger.enLoggingType.Info ? cClientREST.enLogging.InfoLogging : cClientREST.enLogging.ErrorLogging;
                client.SetLogging();
                client.SetHeaderParam(myHeaderParam);
                return client;

            }
            catch (Exception ex)
            {
                TraceIt("SetClientRest", ex.Message, cLogger.enLoggingType.Error, ex);
                return null;
            }
        }

        /// <summary>
        /// Set header param for REST Client
        /// </summary>
        /// <param name="ClientREST">Client REST object to modify</param>
        /// <param name="myHeaderParam">Header tag list</param>
        /// <returns>true successfful otherwis false</returns>
        private bool ClintRestSetHeaderParam(ref cClientREST ClientREST, Dictionary<string, object> myHeaderParam)
        {
            // A null client is a no-op that still returns true. False comes only from an exception
            // in SetHeaderParam. The ref argument is never reassigned.
            try
            {
                ClientREST?.SetHeaderParam(myHeaderParam);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts or declines an invitation and then pops the invitation modal. It works on
        /// Detail, or on MainPage when Detail is null. Nothing happens unless at least one modal
        /// page is on that navigation stack.
        /// </summary>
        protected void ManageInvitation(cViewUsersInvitation currentInvitation, bool accept, bool isRememberMeInvitation = false)
        {
            bool isAutologin = false;

            Page detailPage = Detail;
            if (detailPage == null)
            {
                isAutologin = true;
                detailPage = Application.Current.MainPage;
            }

            int totModal = detailPage.Navigation.ModalStack.Count;
            if (detailPage.Navigation.ModalStack.Count > 0)
            {
                TraceIt("cUserManager.AcceptInvitation", "Managing invitation (accept = " + accept.ToString() + ")...", cLogger.enLoggingType.Info);

                // A fresh unsignaled event replaces any earlier one. The accept continuation below
                // blocks until some code calls Set on this instance.
                MreOperationInProgress = new ManualResetEvent(false);
                MreOperationInProgress.Reset();

                if (accept)
                {
                    // StartNew with an async lambda returns a task of a task. ContinueWith fires
                    // when the outer task ends, which is when AcceptInvite first yields, not when
                    // it finishes. Waiting on MreOperationInProgress is what orders the plant
                    // reload after the accept.
                    Task.Factory.StartNew<Task<cClientREST.enAcceptInvitation>>(async () =>
                    {
                        return await AcceptInvite(currentInvitation);
                    })
                    .ContinueWith(task =>
                    {
                        MreOperationInProgress?.WaitOne();
                        // Blocks the continuation's thread until the plant reload finishes, then
                        // hides the modal.
                        GetAllPlantsInfos(true).Wait();
                        HideInvitationPage(detailPage);
                    });
                }
                else
                {                   
                    // Remember-me invitations are only removed from the local
                    // InvitationDataHandler list with no server call; others are declined through
                    // the REST call. Both paths then pop the modal.
                    Task.Factory.StartNew<Task>(async () =>
                    {
                        if (!isRememberMeInvitation)
                        {
                            cClientREST.enDeclineInvitation result = await DeclineInvitation(currentInvitation);
                        }
                        else
                        {
                            InvitationDataHandler.Instance.RemoveInvitation(currentInvitation.InvitationId);
                        }
                        HideInvitationPage(detailPage);
                    });

                }

            }
        }

        /// <summary>
        /// Logs in again with the stored credentials. On success it raises
        /// NotifyRetrieveGatewayLoginFINISH with an empty tag list. Failures other than an
        /// unrecognized token or an unauthorized login show LOGIN_KO_RELOAD_PLANT on the current
        /// page. The spinner is stopped in every case.
        /// </summary>
        public async Task CallReloadPlants(string method)
        {
            var result = await TryLogin(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, false);
            if (result == cLoginResult.enResultCode.CLI_RES_OK)
            {
                Dictionary<string, object> tagList = new Dictionary<string, object>();
                OnNotifyApp(enNotifyApp.NotifyRetrieveGatewayLoginFINISH, ref tagList);
            }
            else if (result != cLoginResult.enResultCode.PORTAL_RES_TOKEN_NOT_RECOGNIZED
                  && result != cLoginResult.enResultCode.IDM_RES_LOGIN_NOT_AUTHORIZED)
            {
                (_lcCurrentPage as cPageMasterTypeContent)?.ShowError(AppResources.LOGIN_KO_RELOAD_PLANT, 2000);
            }

            (_lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();
        }

        /// <summary>
        /// Pops the top modal page on the main thread. On Android it returns at once. On iOS it
        /// then blocks the calling thread for two seconds, which the callers in this file do from
        /// background tasks. On other platforms nothing is popped.
        /// </summary>
        protected void HideInvitationPage(Page detailPage)
        {
            TraceIt("cUserManager.HideInvitationPage", "Invitation managed successfully!", cLogger.enLoggingType.Info);

            if (Device.OS.Equals(TargetPlatform.Android))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    detailPage.Navigation.PopModalAsync();
                });
            }
            else if (Device.OS.Equals(TargetPlatform.iOS))
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    detailPage.Navigation.PopModalAsync();
                });



                TraceIt("cUserManager.HideInvitationPage", "Waiting for Invitation PopAsync", cLogger.enLoggingType.Info);


                // A synchronous two-second wait after queuing the pop, so the caller resumes only
                // after that time has passed.
                Task.Delay(2000).Wait();


                TraceIt("cUserManager.HideInvitationPage", "Invitation managed successfully!", cLogger.enLoggingType.Info);


            }
        }

        /// <summary>
        /// Skips everything when the local list already holds a team agreement. Otherwise it
        /// fetches pending invitations from the server, opens the team lobby if one was already
        /// accepted, and may present the locally stored invitations.
        /// </summary>
        public async Task RetrieveAndPresentInvitations()
        {
            var invitesData = InvitationDataHandler.Instance.GetInvitationList();
            bool isTeamInvitation = invitesData.Any(x => x.IsTeamAgreement);

            //if there are no asynchronous invitations, try retrieve invitations from server
            if (!isTeamInvitation)
            {
                
                // RetrievePendingInvitation always returns a collection, empty on failure, so the
                // Any calls below do not need a null check.
                ObservableCollection<cViewUsersInvitation> allInvitation = await RetrievePendingInvitation();

                //check if there is an accepted invitation
                if (allInvitation.Any(x => x.ResultCode == cViewUsersInvitationsResult.enResultCode.CLI_RES_TEAM_INVITATION_ACCEPTED))
                {
                    //Goto team main page
                    Detail = new TeamOperationLobby();
                    // This cast requires MainPage to be a NavigationPage at this point.
                    await ((NavigationPage)Application.Current.MainPage).PushAsync(Detail);

                    //wait until transition ends
                    await Task.Delay(100);
                }



                // Recomputed from the server list. Invitations are shown only when that list is
                // non-empty and has no team agreement.
                isTeamInvitation = allInvitation.Any(x => x.IsTeamAgreement);

                if (allInvitation.Count > 0 && !isTeamInvitation)
                {
                    // Android waits two seconds first. On any platform the code then polls once
                    // per second until MainPage is set, which can wait indefinitely if it never
                    // is.
                    if (Device.OS.Equals(TargetPlatform.Android))
                        await Task.Delay(2 * 1000);
                    if (Xamarin.Forms.Application.Current.MainPage == null)
                    {
                        while (Xamarin.Forms.Application.Current.MainPage == null)
                        {
                            await Task.Delay(1000);
                        }
                    }

                    // Requires MainPage to be a MasterDetailPage whose Detail is a NavigationPage;
                    // another layout throws here. Invitations are pushed only when user info or an
                    // invitation lobby/accepted page is on top.
                    if (((NavigationPage)(((MasterDetailPage)Xamarin.Forms.Application.Current.MainPage).Detail as NavigationPage)).CurrentPage is LibPages.cUserInfo ||
                        ((NavigationPage)(((MasterDetailPage)Xamarin.Forms.Application.Current.MainPage).Detail as NavigationPage)).CurrentPage is LibPages.Invitation.cInvitationAccepted ||
                        ((NavigationPage)(((MasterDetailPage)Xamarin.Forms.Application.Current.MainPage).Detail as NavigationPage)).CurrentPage is LibPages.Invitation.cInvitationBaseLobby)
                    {
                        await Task.Delay(100);

                        ObservableCollection<cViewUsersInvitation> invitationsByObservableCollection =
                            InvitationDataHandler.Instance.GetInvitationList();

                        // Iterates the local InvitationDataHandler list, not the server results.
                        // The pushes are not awaited and are spaced 100 ms apart.
                        foreach (var invitation in invitationsByObservableCollection)
                        {
                            await Task.Delay(100);

                            cInvitationReceived inviteReceivedPage =
                                new cInvitationReceived(enPagesType.InvitationReceived);
                            // isRememberMeInvitation true means a later decline in
                            // ManageInvitation only removes the entry locally.
                            inviteReceivedPage.SetInvitation(invitation, isRememberMeInvitation: true);
                            ((NavigationPage)((MasterDetailPage)Application.Current.MainPage).Detail).PushAsync(inviteReceivedPage);
                        }
                    }
                }
            }
            
        }

        /// <summary>
        /// Call the RetrievePendingInvitation REST API
        /// </summary>
        /// <returns></returns>
        protected async Task<ObservableCollection<cViewUsersInvitation>> RetrievePendingInvitation()
        {
            string methodName = "RetrievePendingInvitation";
            ObservableCollection<cViewUsersInvitation> results = new ObservableCollection<cViewUsersInvitation>();
            
            // Without a stored user and password no request is made and an empty collection is
            // returned. Every path below also returns a non-null collection.
            if (string.IsNullOrEmpty(cAppDataLogin.Instance.User) || string.IsNullOrEmpty(cAppDataLogin.Instance.Password))
            {
                TraceIt(methodName, "User or password are null or empty!", cLogger.enLoggingType.Info);
                return results;
            }
            cClientREST client = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
            cViewUsersInvitationsResult viewResult = await client.ViewUserInvitation();

            switch (viewResult.ResultCode)
            {
                case cViewUsersInvitationsResult.enResultCode.CLI_RES_OK:
                    results = new ObservableCollection<cViewUsersInvitation>(viewResult.InvitaitonData);
                    break;
                // On either of these two codes, the method logs in once and retries once. Any
                // other non-OK code returns the empty collection without logging.
                case cViewUsersInvitationsResult.enResultCode.IDM_API_RES_UNAUTHORIZED:
                case cViewUsersInvitationsResult.enResultCode.IDM_API_RES_INVALID_FORMAT:
                    TraceIt(methodName, "Trying to login", cLogger.enLoggingType.Info);
                    // This initial value is overwritten by the TryLogin result on the next line.
                    cLoginResult.enResultCode resultLogin = cLoginResult.enResultCode.IDM_API_RES_INVALID_FORMAT;
                    resultLogin = await TryLogin(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, false);

                    // A rejected login clears the stored password and last valid password and
                    // saves them. The empty collection is then returned without retrying.
                    if (resultLogin.Equals(cLoginResult.enResultCode.IDM_RES_LOGIN_NOT_AUTHORIZED) || resultLogin.Equals(cLoginResult.enResultCode.PORTAL_RES_TOKEN_NOT_RECOGNIZED))
                    {
                        TraceIt(methodName, "Can't login because unauthorized or invalid password, clean!", cLogger.enLoggingType.Info);
                        cAppDataLogin.Instance.Password = "";
                        cAppDataLogin.Instance.LastValidPassword = "";
                        cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                        break;
                    }

                    // A new client is built so the retry reads _lcAppData.Token again instead of
                    // reusing the first client's headers.
                    client = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                    viewResult = await client.ViewUserInvitation();
                    if (viewResult.ResultCode == cViewUsersInvitationsResult.enResultCode.CLI_RES_OK)
                        results = new ObservableCollection<cViewUsersInvitation>(viewResult.InvitaitonData);
                    else
                        TraceIt(methodName, string.Format("Can't perform RetrievePendingInvitation, answer:{0}", viewResult.ResultCode), cLogger.enLoggingType.Info);
                    break;
            }

            return results;
        }

        /// <summary>
        /// Clean up client REST
        /// </summary>
        /// <param name="ClientREST">Client REST object to clean up</param>
        /// <returns></returns>
        private bool CleanUpClientRest(ref cClientREST ClientREST)
        {
            // Detaches the logging handler, switches logging off, disposes the client and sets the
            // caller's variable to null through ref. A null input returns true. If a step throws,
            // false is returned and the reference may still be non-null.
            try
            {
                if (ClientREST != null)
                {
                    ClientREST.LoggingActivity -= MyClientREST_LoggingActivity;
                    ClientREST.Logging = cClientREST.enLogging.Off;
                    ClientREST.SetLogging();
                    ClientREST.Dispose();
                    ClientREST = null;
                }
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Propagate a loggin request from the client
        /// </summary>
        /// <param name="loggingType"></param>
        /// <param name="message"></param>
        private void MyClientREST_LoggingActivity(cClientREST.enLogging loggingType, string message)
        {
            // Only ErrorLogging maps to Error; every other client level, including Off, is logged
            // as Info.
            OnLogIt(loggingType == cClientREST.enLogging.ErrorLogging ? cLogger.enLoggingType.Error : cLogger.enLoggingType.Info, message);
        }

        /// <summary>
        /// Scans every device of every plant for entries owned by the stored user with Enable equal
        /// to "1". With no match the result stays true, and a null PlantGatewaysInfo throws at the
        /// loop, is caught, and also returns true. In check mode a match sets false then true, so
        /// the result is true. In disable mode each match is sent to the server, and the last match
        /// decides the result.
        /// </summary>
        private async Task<bool> IsPhoneEnabledForGeoloc(bool setPhoneDisabled = false)
        {
            bool currentDeviceIsPresentAndEnable = true;

            try
            {
                foreach (PlantGWsInfo plant in cAppData.Instance.PlantGatewaysInfo)
                {
                    foreach (var device in plant.Devices)
                    {
                        if (device.UserName == cAppDataLogin.Instance.User && device.Enable == "1")
                        {
                            currentDeviceIsPresentAndEnable = false;
                            if (setPhoneDisabled)
                            {
                                cClientREST client = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                                // Uses .Result, so this async method blocks synchronously here.
                                // Enum.Parse throws when Provider is not an enProvider name; the
                                // outer catch then returns false, because the flag was set false
                                // just before.
                                cSaveUserGeolocalizedResult saveGeoLocRes = client.SaveUserGeolocalizedRest(plant.ID,
                                            device.DeviceName,
                                            device.DeviceDescription,
                                            device.RegistrationId,
                                            device.InOut,
                                            0,
                                            (cClientREST.enProvider)Enum.Parse(typeof(cClientREST.enProvider), device.Provider),
                                            true).Result;

                                switch (saveGeoLocRes.ResultCode)
                                {
                                    case cSaveUserGeolocalizedResult.enResultCode.CLI_RES_OK:
                                        currentDeviceIsPresentAndEnable = true;
                                        break;
                                    case cSaveUserGeolocalizedResult.enResultCode.IDM_API_RES_UNAUTHORIZED:
                                        // Token expired - Relogin
                                        TraceIt("cUserManager.IsPhoneEnabledForGeoloc", "Unauthorized result received! Retry with a new token...", cLogger.enLoggingType.Info);
                                        // An expired token triggers a direct LoginUser call. Its
                                        // token is stored in cAppData and pushed into this
                                        // client's headers before a single retry.
                                        cLoginResult login = await client.LoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, cAppData.Instance.CurrentPushToken);

                                        if (login.ResultCode.Equals(cLoginResult.enResultCode.CLI_RES_OK))
                                        {
                                            cAppData.Instance.Token = login.Token;

                                            // Update client Token
                                            RESTClientUpdateToken(client, cAppData.Instance.Token);

                                            // Re-try
                                            saveGeoLocRes = client.SaveUserGeolocalizedRest(plant.ID,
                                                device.DeviceName,
                                                device.DeviceDescription,
                                                device.RegistrationId,
                                                device.InOut,
                                                0,
                                                (cClientREST.enProvider)Enum.Parse(typeof(cClientREST.enProvider), device.Provider),
                                                true).Result;

                                            currentDeviceIsPresentAndEnable = saveGeoLocRes.ResultCode.Equals(cSaveUserGeolocalizedResult.enResultCode.CLI_RES_OK);
                                        }

                                        // A failed login or a failed retry throws. The outer catch
                                        // logs it and returns false, so later plants are not
                                        // processed.
                                        if (!currentDeviceIsPresentAndEnable) throw new Exception("Can't set disable geoloc state for the device!");
                                        break;
                                    default:
                                        currentDeviceIsPresentAndEnable = false;
                                        throw new Exception("Can't set disable geoloc state for the device!");
                                }
                            }
                            else
                            {
                                currentDeviceIsPresentAndEnable = true;
                            }
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                TraceIt("cUserManager.IsPhoneEnabledForGeoloc", "Exception raised while checking/modifying geoloc state for the device!", cLogger.enLoggingType.Error, ex);
            }

            return currentDeviceIsPresentAndEnable;
        }

        private void RESTClientUpdateToken(cClientREST client, string newToken)
        {
            // Replaces the header set with the project key, culture and new token. Unlike
            // InitClientRest, entries are added even when a value is empty.
            Dictionary<string, object> myHeaderParam = new Dictionary<string, object>
            {
                {"prj_name", cAppData.Instance.ProjectKey },
                { "Accept-Language", cAppData.Instance.CurrentCulture },
                {"auth_token", newToken }
            };
            client.SetHeaderParam(myHeaderParam);
        }

        private bool SetPhoneDisabledForGeoloc()
        {
            // Blocks on the async check with .Result while running it in disable mode.
            return IsPhoneEnabledForGeoloc(true).Result;
        }



        public void TraceIt(string sender, string message,
            cLogger.enLoggingType TracingType = cLogger.enLoggingType.Info, Exception e = null)
        {
            // Always prefixes "cUserManager.", so a sender such as
            // "cUserManager.HideInvitationPage" is logged as
            // "cUserManager.cUserManager.HideInvitationPage".
            cLogger.TraceIt("cUserManager." + sender,
                message, TracingType, Utils.GetCurrentTime(), e);
        }

        /// <summary>
        /// Lists are equal when they have the same plant count and, for each new plant, the old
        /// plant with the same ID has the same gateway count and contains every new gateway ID;
        /// order is ignored. A null list, or a new plant ID absent from the old list, throws inside
        /// Find and returns false. Containment is checked one way only: old {A,B} versus new {A,A}
        /// returns true, but old {A,A} versus new {A,B} returns false.
        /// </summary>
        protected bool IsEqualPlantGws(List<PlantGWsInfo> oldPlnGws, List<PlantGWsInfo> newPlnGws)
        {
            try
            {
                if (oldPlnGws.Count == newPlnGws.Count)
                {
                    foreach (var plt in newPlnGws)
                    {
                        if (plt.Gateways.Count == oldPlnGws.Find((p_) => p_.ID == plt.ID).Gateways.Count)
                        {
                            foreach (var gw in plt.Gateways)
                            {
                                if (oldPlnGws.Find((p) => p.ID == plt.ID).Gateways.Find((g) => g.ID == gw.ID) == null)
                                    return false;
                            }
                        }
                        else
                            return false;
                    }
                }
                else
                    return false;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
