/*
 * Sends account requests to the REST server and applies their results to the app: plant and device
 * data, login, logout, invitation lists, profile updates, account deletion, password reset, user
 * info and sign-up. Every method creates a cClientREST through InitClientRest("CRO", token,
 * culture) when it reaches a server call, and releases it in a finally block through
 * CleanUpClientRest. Login, UpdateUser and CreateUser are step sequences. Their progress is kept
 * in the fields _enSequenceStep, _enUpdateUserSequenceStep and _enCreateUserSequenceStep, so each
 * call starts at whatever step the field holds. Successful results replace _lcAppData.Connection.
 * Most exceptions are logged with TraceIt and not rethrown, and the async void methods cannot be
 * awaited by their callers.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using Xamarin.Forms;

using RESTsrv.Client;

using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.DeviceManager;
using Galsarel.App.Common.Thermostat;

namespace Galsarel.App.UserManager
{
    public partial class cUserManager
    {
        /// <summary>
        /// Gets the geolocated plant and device data and returns the server's result code. Only on
        /// Success200 is the data merged into local app data through UpdAppData. CreateUser's Step1
        /// calls this before showing the sign-up form.
        /// </summary>
        public async Task<cGetPlantsDevicesGeolcalizedDataResult.enResultCode> GetPlantsDevicesGeolocalizedDataRest()
        {
            // Every path assigns this before the return: the server result, the inner catch or the
            // outer catch.
            cGetPlantsDevicesGeolcalizedDataResult.enResultCode localResultCode;
            try
            {
                cClientREST localClientRest = null;

                // The inner try/finally makes CleanUpClientRest run even when the request throws.
                // The outer catch covers anything thrown from the inner catch or finally blocks
                // themselves.
                try
                {
                    localClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                    cGetPlantsDevicesGeolcalizedDataResult localResult = await localClientRest.GetPlantsDevicesGeolocalizedData();
                    // Non-success codes leave local data untouched and are handed back unchanged,
                    // so the caller decides what to do with them.
                    if (localResult.ResultCode == cGetPlantsDevicesGeolcalizedDataResult.enResultCode.Success200)
                        // Update local data of Device/Model/... etc
                        UpdAppData(localResult);
                    localResultCode = localResult.ResultCode;
                }
                catch (Exception ex)
                {
                    TraceIt("GetPlantsDevicesRest", ex.Message, cLogger.enLoggingType.Error, ex);
                    // A thrown exception becomes UnknownError503, so callers always receive a
                    // result code instead of an exception.
                    localResultCode = cGetPlantsDevicesGeolcalizedDataResult.enResultCode.UnknownError503;
                }
                finally
                {
                    CleanUpClientRest(ref localClientRest);
                }
            }
            catch (Exception e)
            {
                TraceIt("GetPlantsDevicesRest", e.Message, cLogger.enLoggingType.Error, e);
                localResultCode = cGetPlantsDevicesGeolcalizedDataResult.enResultCode.UnknownError503;
            }

            return localResultCode;
        }

        /// <summary>
        /// Login sequence driven by _enSequenceStep. Step1 shows the login form and waits on
        /// cLogin.Treat, and a cancel ends the call. Step2 authenticates the entered email and
        /// password. On success it stores the connection and moves to Step3; on failure it sets an
        /// error on the form and returns to Step1. Step3 refreshes local data and picks the next
        /// page. Because the steps are checked in order within one call, a successful login runs
        /// Step1 to Step3 in a single call.
        /// </summary>
        public async void Login(enPagesType pagesType, enPageRequestType requestType, Dictionary<string, object> Params)
        {
            cLogin localLogin = null;
            bool continueTreatment = true;
            cClientREST localClientRest = null;

            try
            {
                localLogin = new cLogin(pagesType);
                localClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);

                #region "_enSequenceStep = enSequenceStep.Step1"
                // The body either clears continueTreatment or moves to Step2, so this loop runs at
                // most once per call.
                while (_enSequenceStep == enSequenceStep.Step1 && continueTreatment)
                {
                    // The page is selected before Treat so the login form is on screen while
                    // cLogin waits for input.
                    App.MasterFlyout.SetPageSelected(pagesType, requestType, null);
                    enLoginStatus e = await localLogin.Treat();
                    if (e == enLoginStatus.CancelByUser)
                        // We stop here
                        continueTreatment = false;
                    else
                        _enSequenceStep = enSequenceStep.Step2;
                }
                #endregion "_enSequenceStep = enSequenceStep.Step1"

                #region "_enSequenceStep = enSequenceStep.Step2"
                if (_enSequenceStep == enSequenceStep.Step2 && continueTreatment)
                {
                    cLoginResult localLoginResult = null;
                    var taskpool = System.Threading.Tasks.Task.Factory.StartNew(async () =>
                        {
                            localLoginResult = await localClientRest.LoginUser(localLogin.Email, localLogin.Password, _lcAppData.CurrentPushToken);
                        }
                    );
                    taskpool.Wait();
                    localLoginResult = await localClientRest.LoginUser(localLogin.Email, localLogin.Password, _lcAppData.CurrentPushToken);

                    // On ConnectionSuccess200 the new connection combines the email and password
                    // typed in the form with the user, devices, plant states and containers
                    // returned by the server.
                    if (localLoginResult.ResultCode == cLoginResult.enResultCode.ConnectionSuccess200)
                    {
                        _lcAppData.Connection = new cPageAppDataConnection
                            (
                            localLogin.Email,
                            localLogin.Password,
                            localLoginResult.User,
                            localLoginResult.Devices,
                            localLoginResult.PlantsStates,
                            localLoginResult.Containers
                        );
                        _enSequenceStep = enSequenceStep.Step3;
                    }
                    else
                    {
                        // The message key is the prefix with the result code's enum name appended,
                        // so each failure code can map to its own text. Returning to Step1 makes
                        // the next Login call show the form again, and Step3 is skipped in this
                        // call.
                        localLogin.SetState(string.Concat("Login_Authenticate_Error", localLoginResult.ResultCode.ToString()), 0);
                        _enSequenceStep = enSequenceStep.Step1;
                    }
                }
                #endregion "_enSequenceStep = enSequenceStep.Step2"

                #region "_enSequenceStep = enSequenceStep.Step3"
                // Runs only after a successful Step2 in this call, or when the field already held
                // Step3 on entry.
                if (_enSequenceStep == enSequenceStep.Step3 && continueTreatment)
                {
                    // Update local data of Device/Model/... etc
                    cPageAppData localAppData = _lcAppData.UpdateAppData(localLogin.Email);

                    // Goes to the Users page when the user has any sent or received invitations
                    // and the current page is not already "Users" in Users mode. For example, with
                    // 2 sent, 0 received and the current page "MainMenu", Users opens and the
                    // message gets @NbInvitationsSent=2 and @NbInvitationsReceived=0.
                    if (((_lcAppData.Connection.User.InvitationsSent.Count > 0) ||
                        (_lcAppData.Connection.User.InvitationsReceived.Count > 0)) &&
                        ((string.Compare(App.MasterFlyout.GetCurrentPage(), "Users") != 0) ||
                        (App.MasterFlyout.CurrentPageFullInfo.ShortDescription.UsersPageType != enUsersPageType.Users)))
                    {
                        // User exist - Switch to "Users" page
                        App.MasterFlyout.SetPageSelected(enPagesType.Users, enPageRequestType.Create, new Dictionary<string, object>() { { "UsersPageType", enUsersPageType.Users } });
                        // Tell user something happen
                        Messages.Instance.Show(null, Application.Current.MainPage, "Users_SentOrReceivedInvitationList", Params: new Dictionary<string, object>() { { "@NbInvitationsSent", _lcAppData.Connection.User.InvitationsSent.Count }, { "@NbInvitationsReceived", _lcAppData.Connection.User.InvitationsReceived.Count } });
                    }
                    else if ((string.Compare(App.MasterFlyout.GetCurrentPage(), "SelectPlants") != 0) ||
                        (App.MasterFlyout.CurrentPageFullInfo.ShortDescription.UsersPageType != enUsersPageType.SelectPlants))
                    {
                        // "SelectPlants" page
                        App.MasterFlyout.SetPageSelected(enPagesType.Users, enPageRequestType.Create, new Dictionary<string, object>() { { "UsersPageType", enUsersPageType.SelectPlants } });
                    }
                    else
                    {
                        // "Users" page and UsersPageType.Users
                        App.MasterFlyout.SetPageSelected(enPagesType.Users, enPageRequestType.Create, new Dictionary<string, object>()
                        {
                            { "UsersPageType", enUsersPageType.Users },
                            { "InvitationsSent", _lcAppData.Connection.User.InvitationsSent },
                            { "InvitationsReceived", _lcAppData.Connection.User.InvitationsReceived }
                        });
                    }
                }
                #endregion "_enSequenceStep = enSequenceStep.Step3"

            }
            catch (Exception e)
            {
                TraceIt("Login", e.Message, cLogger.enLoggingType.Error, e);
            }
            finally
            {
                // Runs whether the flow finished, was cancelled or threw, so the client is
                // released on every path.
                localLogin = null;
                CleanUpClientRest(ref localClientRest);
            }
        }

        /// <summary>
        /// Removes the stored pages tied to a different login, asks the server to log out, then
        /// replaces the connection with one built from two empty strings. The replacement happens
        /// whatever LogoutUser returns, and is skipped only if an earlier step throws.
        /// </summary>
        public async void Logout(enPagesType pagesType, enPageRequestType requestType, Dictionary<string, object> Params)
        {
            cClientREST localClientRest = null;
            try
            {
                // Page cleanup comes before the request, so it takes effect even if the server
                // call fails.
                DeleteAllPreviousPagesWithDifferentLogin(pagesType.ToString());
                localClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                cClientREST.enLogoutUserResult e = await localClientRest.LogoutUser();
                _lcAppData.Connection = new cPageAppDataConnection("", "");
            }
            catch (Exception ex)
            {
                TraceIt("Logout", ex.Message, cLogger.enLoggingType.Error, ex);
            }
            finally
            {
                CleanUpClientRest(ref localClientRest);
            }
        }

        /// <summary>
        /// Lists the invitations sent for the current plant _lcAppData.PlantID. Each server entry
        /// becomes a cViewUsersInvitation that carries only InvitationId and PlantId. An empty
        /// server list gives an empty collection. Any exception returns null, so callers must check
        /// for null.
        /// </summary>
        public async Task<ObservableCollection<cViewUsersInvitation>> GetInvitationsSentRest()
        {
            cClientREST localClientRest = null;

            try
            {
                localClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                ObservableCollection<cViewUsersInvitation> ListInvitationsSent = new ObservableCollection<cViewUsersInvitation>((await localClientRest.ViewPlantsInvitation(_lcAppData.PlantID)).ViewPlantsInvitation.Select(invitation => new cViewUsersInvitation { InvitationId = invitation.InvitationId, PlantId = _lcAppData.PlantID }));
                return (ListInvitationsSent);
            }
            catch (Exception e)
            {
                TraceIt("GetInvitationsSentRest", e.Message, cLogger.enLoggingType.Error, e);
                return (null);
            }
            finally
            {
                CleanUpClientRest(ref localClientRest);
            }
        }

        /// <summary>
        /// Wraps the server's InvitaitonData items directly in an ObservableCollection without
        /// mapping them. Like the sent list, it returns null when anything throws.
        /// </summary>
        public async Task<ObservableCollection<cViewUsersInvitation>> GetInvitationsReceivedRest()
        {
            cClientREST localClientRest = null;

            try
            {
                localClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                ObservableCollection<cViewUsersInvitation> ListInvitationsReceived = new ObservableCollection<cViewUsersInvitation>((await localClientRest.ViewUserInvitation()).InvitaitonData);
                return (ListInvitationsReceived);
            }
            catch (Exception e)
            {
                TraceIt("GetInvitationsReceivedRest", e.Message, cLogger.enLoggingType.Error, e);
                return (null);
            }
            finally
            {
                CleanUpClientRest(ref localClientRest);
            }
        }

        /// <summary>
        /// Profile update in two steps held in _enUpdateUserSequenceStep. Step1 shows the settings
        /// form, and a cancel leaves the step at Step1 so nothing is sent. Step2 sends the edited
        /// values and ends at Step1 in the success and the error branch, and after an exception.
        /// </summary>
        public async void UpdateUser(enPagesType pagesType, enPageRequestType requestType, Dictionary<string, object> Params)
        {
            // These are declared outside the try block so the finally block can release them on
            // every path.
            cClientREST localClientRest = null;
            cSettings localSettings = null;

            try
            {
                cClientREST.enUpdateDataUserResult localUpdateDataUserResult = cClientREST.enUpdateDataUserResult.Unknown;
                cUser localUser = new cUser();

                #region "_enUpdateUserSequenceStep == enUpdateUserSequenceStep.Step1"
                if (_enUpdateUserSequenceStep == enUpdateUserSequenceStep.Step1)
                {
                    localSettings = new cSettings(_lcAppData.CurrentCulture, requestType, Params);
                    App.MasterFlyout.SetPageSelected(pagesType, requestType, Params);
                    enSettingsStatus e = await localSettings.Treat();
                    if (e == enSettingsStatus.CancelByUser)
                    // We stop here
                    {
                        // Nothing to do
                    }
                    else
                        _enUpdateUserSequenceStep = enUpdateUserSequenceStep.Step2;
                }
                #endregion "_enUpdateUserSequenceStep == enUpdateUserSequenceStep.Step1"

                #region "_enUpdateUserSequenceStep == enUpdateUserSequenceStep.Step2"
                if (_enUpdateUserSequenceStep == enUpdateUserSequenceStep.Step2)
                {
                    // Prepared for RESTsrv
                    localUser.Id = _lcAppData.Connection.User.Id;
                    // Id comes from the connected user, while name, phone and country come from
                    // the settings form. Culture is the app's current culture, not a form value.
                    localUser.UserName = localSettings.GetUserName();
                    localUser.PhoneNumber = localSettings.GetPhone();
                    localUser.CountryId = localSettings.GetIdCountry();
                    localUser.IdCulture = _lcAppData.CurrentCulture;

                    // Write to RESTsrv
                    localClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                    // Any result other than Success200 goes to the error branch, and the local
                    // user keeps its old values.
                    localUpdateDataUserResult = await localClientRest.ModifyUser(localUser);

                    // The local user takes the edited values only after the server accepts them.
                    // Both settings files are then written before navigating, so the stored data
                    // matches the server.
                    if (localUpdateDataUserResult == cClientREST.enUpdateDataUserResult.Success200)
                    {
                        _lcAppData.Connection.User.UserName = localUser.UserName;
                        _lcAppData.Connection.User.PhoneNumber = localUser.PhoneNumber;
                        _lcAppData.Connection.User.CountryId = localUser.CountryId;
                        _lcAppData.Connection.User.IdCulture = localUser.IdCulture;

                        // Serialize data to device files
                        cAppData.SaveAppData(_lcAppData);
                        cAppDataLogin.SaveAppData(cAppDataLogin.Instance);

                        // The success message is shown only after navigation to the main menu has
                        // completed.
                        await NavigateTo(enPagesType.MainMenu, enPageRequestType.Create, new Dictionary<string, object>() { });
                        Messages.Instance.Show(null, Application.Current.MainPage, "Settings_RegisterSuccess");
                        _enUpdateUserSequenceStep = enUpdateUserSequenceStep.Step1;
                    }
                    else
                    {
                        // The key is the prefix with the result's enum name appended. The error
                        // shows on the settings form still held in localSettings.
                        localSettings.SetState(string.Concat("Settings_RegisterError", localUpdateDataUserResult.ToString()), 0);
                        _enUpdateUserSequenceStep = enUpdateUserSequenceStep.Step1;
                    }
                }
                #endregion "_enUpdateUserSequenceStep == enUpdateUserSequenceStep.Step2"
            }
            catch (Exception e)
            {
                TraceIt("Settings_Button_OnClick", e.Message, cLogger.enLoggingType.Error, e);
                // Resetting here means a failed attempt never leaves the flow waiting in Step2 for
                // the next call.
                _enUpdateUserSequenceStep = enUpdateUserSequenceStep.Step1;
            }
            finally
            {
                localSettings = null;
                CleanUpClientRest(ref localClientRest);
            }

        }

        /// <summary>
        /// Sends the delete request for the logged-in account. The result is not inspected, and the
        /// local connection and saved files are not changed here.
        /// </summary>
        public async void DeleteUser(enPagesType pagesType, enPageRequestType requestType, Dictionary<string, object> Params)
        {
            cClientREST localClientRest = null;

            try
            {
                localClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                await localClientRest.DeleteUser();
            }
            catch (Exception e)
            {
                TraceIt("DeleteUser", e.Message, cLogger.enLoggingType.Error, e);
            }
            finally
            {
                CleanUpClientRest(ref localClientRest);
            }
        }

        /// <summary>
        /// Returns to the previous page and starts Logout, which is async void. The steps after it
        /// run as soon as Logout reaches its first await, without waiting for the server logout. It
        /// then goes to the main menu, selects the ResetPwd page, shows the reset notice with the
        /// connection's email and asks the server to reset that email's password.
        /// </summary>
        public async void ResetPasswordRest(enPagesType pagesType, enPageRequestType requestType, Dictionary<string, object> Params)
        {
            cClientREST localClientRest = null;

            try
            {
                // Reset slot of logoff in contructor
                await NavigateBack();
                Logout(enPagesType.MainMenu, enPageRequestType.Create, null);
                await NavigateTo(enPagesType.MainMenu, enPageRequestType.Create, new Dictionary<string, object>() { });
                Page localPage = null; GetPage(enPagesType.ResetPwd, ref localPage);
                App.MasterFlyout.SetPageSelected(enPagesType.ResetPwd, enPageRequestType.Create);
                // ShowAsync is awaited, so the reset request goes out only after the message call
                // completes.
                await Messages.Instance.ShowAsync(null, Application.Current.MainPage, "Settings_ResetPasswordRequest", Params: new Dictionary<string, object>() { { "@Email", _lcAppData.Connection.Email } });
                localClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                cClientREST.enResetPwdResult enResetPwdResult = await localClientRest.ResetPwd(_lcAppData.Connection.Email);
            }
            catch (Exception e)
            {
                TraceIt("DeleteUser", e.Message, cLogger.enLoggingType.Error, e);
            }
            finally
            {
                CleanUpClientRest(ref localClientRest);
            }
        }

        /// <summary>
        /// Re-reads the user from the server using the token already in _lcAppData. pEmail and
        /// pPassword are not sent; they are only stored in the new connection. A non-success result
        /// leaves the connection and local data unchanged.
        /// </summary>
        public async void GetUserInfo(string pEmail, string pPassword)
        {
            cClientREST localClientRest = null;
            try
            {
                // Init REST client
                localClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);

                // Authenticate REST
                cGetUserInfoResult localGetUserInfoResult = await localClientRest.GetUserInfo();

                // Connection OK ?
                if (localGetUserInfoResult.ResultCode == cGetUserInfoResult.enResultCode.ConnectionSuccess200)
                {
                    // Update Galsarel data
                    _lcAppData.Connection = new cPageAppDataConnection
                    (
                    pEmail,
                    pPassword,
                    localGetUserInfoResult.UserData,
                    localGetUserInfoResult.Devices,
                    localGetUserInfoResult.PlantsStates,
                    localGetUserInfoResult.Containers
                    );

                    // Update local data
                    cPageAppData localAppData = _lcAppData.UpdateAppData(pEmail);
                }
            }
            catch (Exception e)
            {

            }
            finally
            {
                CleanUpClientRest(ref localClientRest);
            }
        }

        /// <summary>
        /// Sign-up sequence kept in _enCreateUserSequenceStep. Step1 refreshes geolocated data,
        /// Step2 runs the cCreateUserStep2 form and Step3 sends the new user. Each step advances
        /// the field before the next check, so a call entering at Step1 runs all three. Params must
        /// hold strings under DisplayName, Email, PhoneNumber, Password and HashedEmail. A missing
        /// key throws, which the catch logs before resetting to Step1.
        /// </summary>
        public async void CreateUser(enPagesType pagesType, enPageRequestType requestType, Dictionary<string, object> Params)
        {
            cClientREST localClientRest = null;

            try
            {

                if (_enCreateUserSequenceStep == enCreateUserSequenceStep.Step1)
                {
                    // The flow moves to Step2 whatever code the refresh returns.
                    cGetPlantsDevicesGeolcalizedDataResult.enResultCode enGetPlantsDevicesRestResult = await GetPlantsDevicesGeolocalizedDataRest();
                    _enCreateUserSequenceStep = enCreateUserSequenceStep.Step2;
                }

                if (_enCreateUserSequenceStep == enCreateUserSequenceStep.Step2)
                {
                    cCreateUserStep2 createUserStep2 = new cCreateUserStep2
                    (
                        pagesType,
                        cCreateUserStep2.enActionToDo.CreateUser,
                        null
                    );
                    await createUserStep2.Treat();
                    // Step3 follows whenever Treat completes without throwing, whatever it
                    // returns.
                    _enCreateUserSequenceStep = enCreateUserSequenceStep.Step3;
                }

                if (_enCreateUserSequenceStep == enCreateUserSequenceStep.Step3)
                {
                    localClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
                    // The request combines the form values from Params with the app's geolocation
                    // id and current culture, and includes HashedEmail.
                    cClientREST.enCreateUserResult enCreateUserResult = await localClientRest.CreateUser(
                        new cUser
                        {
                            IdGeolocalizedData = _lcAppData.IdGeolocalizedData,
                            UserName = (string)Params["DisplayName"],
                            Email = (string)Params["Email"],
                            PhoneNumber = (string)Params["PhoneNumber"],
                            Password = (string)Params["Password"],
                            IdCulture = _lcAppData.CurrentCulture,
                            HashedEmail = (string)Params["HashedEmail"]
                        }
                    );

                    // On Success200 the connection is built locally instead of being read back
                    // from the server. It has empty devices, plant states and containers, and
                    // takes CountryId from _lcAppData.CountryID, which the request did not send.
                    // Both settings files are then saved with it.
                    if (enCreateUserResult == cClientREST.enCreateUserResult.Success200)
                    {
                        // Construct Data
                        _lcAppData.Connection = new cPageAppDataConnection
                        {
                            Email = (string)Params["Email"],
                            Password = (string)Params["Password"],
                            User = new cUser
                            {
                                Email = (string)Params["Email"],
                                Password = (string)Params["Password"],
                                IdCulture = _lcAppData.CurrentCulture,
                                CountryId = _lcAppData.CountryID,
                                IdGeolocalizedData = _lcAppData.IdGeolocalizedData,
                                UserName = (string)Params["DisplayName"],
                                PhoneNumber = (string)Params["PhoneNumber"],
                            },
                            Devices = new List<cDeviceState>(),
                            PlantsStates = new List<cPlantState>(),
                            Containers = new List<cContainer>(),
                        };

                        // Serialize to files
                        cAppData.SaveAppData(_lcAppData);
                        cAppDataLogin.SaveAppData(cAppDataLogin.Instance);

                        cUser localUser = null;
                        cGetUserInfoResult localGetUserInfoResult = await localClientRest.GetUserInfo();
                        if (localGetUserInfoResult.ResultCode == cGetUserInfoResult.enResultCode.ConnectionSuccess200)
                        {
                            localUser = localGetUserInfoResult.UserData;
                        }

                        // Navigate to main menu
                        await NavigateTo(enPagesType.MainMenu, enPageRequestType.Create, new Dictionary<string, object>() { });
                        Messages.Instance.Show(null, Application.Current.MainPage, "CreateUser_OK");
                        _enCreateUserSequenceStep = enCreateUserSequenceStep.Step1;
                    }
                    else
                    {
                        // Failure is logged with only the result code name and no exception, and
                        // no message is shown to the user here.
                        TraceIt("CreateUser_OnClick", enCreateUserResult.ToString(), cLogger.enLoggingType.Error, null);
                        _enCreateUserSequenceStep = enCreateUserSequenceStep.Step1;
                    }
                }
            }
            catch (Exception e)
            {
                TraceIt("CreateUser", e.Message, cLogger.enLoggingType.Error, e);
                // Any exception, including a missing Params key, restarts the next CreateUser call
                // at Step1.
                _enCreateUserSequenceStep = enCreateUserSequenceStep.Step1;
            }
            finally
            {
                CleanUpClientRest(ref localClientRest);
            }
        }
    }
}
