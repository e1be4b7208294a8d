/*
 * Turns the results that pages report back to the user manager into navigation steps or app
 * notifications. MyPage_FunctionResult handles token results from any page except login first,
 * then switches on the reporting page type and the result. It either pushes a page onto the Detail
 * navigation stack on the main thread or raises an OnNotifyApp event. It shares _lcCurrentPage,
 * _lcUser and the token in _lcAppData with the rest of the class. For contract checks it resets
 * _contractResetEvent, asks MyPage_ActRequest for the latest contract and blocks until that event
 * is signalled. OpenBrowserForTermsAndConditions fetches the terms URL and opens it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Invitation;
using RESTsrv.Client;
using Xamarin.Forms;

namespace Galsarel.App.UserManager
{
    public partial class cUserManager
    {
        /// <summary>
        /// Callback to manage function result from pages
        /// </summary>
        /// <param name="pagesType"></param>
        /// <param name="functionResultValue"></param>
        public void MyPage_FunctionResult(enPagesType pagesType, enPageFunctionResult functionResultValue, Dictionary<string, object> Params)
        {
            // One try wraps the whole dispatch, so any exception thrown here is logged by TraceIt
            // before it is rethrown, such as a missing key or a failed cast on Params. Work queued
            // with Device.BeginInvokeOnMainThread runs after this method has returned, so it is
            // outside this try and its catch.
            try
            {
                // _lcDone decides whether the per-page dispatch below runs. It stays false only
                // when the first switch has already handled a token result from a page other than
                // login. For example, enTokenNotFound from cUserManager raises emLogOut and
                // nothing else.
                bool _lcDone = false;
                // Login pages skip the token filter. A token result sent by cLogin therefore
                // reaches the cLogin switch below, which has no case for it, so nothing happens.
                if (pagesType == enPagesType.cLogin)
                {
                    _lcDone = true;
                }
                else
                {
                    // The current page goes into the notification parameters under CurrentPage, so
                    // the handler of emShowMainPage or emLogOut gets the page that was showing.
                    // This dictionary exists only in this block and is separate from the _lcParams
                    // declared further down.
                    Dictionary<string, object> _lcParams = new Dictionary<string, object> { { "CurrentPage", _lcCurrentPage } };
                    switch (functionResultValue)
                    {
                        // For a valid token the spinner on the current page is stopped first. A
                        // second create-user step page is only marked with an expired contract, so
                        // the user stays on it. Any other page sends the app to its main page.
                        case enPageFunctionResult.enTokenFound:
                        {
                            ((_lcCurrentPage as cPageMasterTypeContent))?.StopSpinningOperation();
                            if (_lcCurrentPage is cCreateUserStep2 step2)
                            {
                                ((cCreateUserStep2) _lcCurrentPage).SetIsContractExpired(true);
                            }
                            else
                            {
                                OnNotifyApp(enNotifyApp.emShowMainPage, ref _lcParams);
                            }
                            break;
                        }
                        // A missing token reported by any page except login always ends in a
                        // logout notification, with the current page in the parameters.
                        case enPageFunctionResult.enTokenNotFound:
                        {
                            OnNotifyApp(enNotifyApp.emLogOut, ref _lcParams);
                            break;
                        }
                        // Every other result is not a token result, so it is passed on to the
                        // per-page switch.
                        default:
                            _lcDone = true;
                            break;
                    }
                }
                // Second stage: the reporting page type picks the branch and the result picks the
                // action. Each branch that navigates resets its page variable to null, calls
                // GetPage, and pushes only when GetPage returns true. A failed lookup therefore
                // leaves the navigation stack unchanged.
                if (_lcDone)
                { 
                    Dictionary<string, object> _lcParams;
                    // This _lcParams is a new variable for this block. The cases that pass it set
                    // it to null first, so those notifications carry no parameters.
                    switch (pagesType)
                    {
                        // Most change-password results go back to the main page with null
                        // parameters. Only a cancel goes to device configuration instead.
                        case enPagesType.cChangePwd:
                            _lcParams = null;
                            switch (functionResultValue)
                            {
                                case enPageFunctionResult.enWrongOldPassword:
                                    OnNotifyApp(enNotifyApp.emShowMainPage, ref _lcParams);
                                    break;
                                case enPageFunctionResult.enOpiontalClose:
                                    OnNotifyApp(enNotifyApp.emShowMainPage, ref _lcParams);
                                    break;
                                case enPageFunctionResult.enLogOut:
                                    // The stored login password is cleared before the main page is
                                    // shown. The other change-password results leave it as it is.
                                    cAppDataLogin.Instance.Password = string.Empty;
                                    OnNotifyApp(enNotifyApp.emShowMainPage, ref _lcParams);
                                    break;
                                case enPageFunctionResult.enCancelAction:
                                    OnNotifyApp(enNotifyApp.emConfigDevice, ref _lcParams);
                                    break;
                                case enPageFunctionResult.enPasswordChanged:
                                    OnNotifyApp(enNotifyApp.emShowMainPage, ref _lcParams);
                                    break;

                            }

                            break;

                        // Results from the login page. myParams starts as an empty dictionary and
                        // is passed by ref, so OnNotifyApp may replace it. The variable is
                        // declared for the whole switch and is reassigned by later branches that
                        // use it.
                        case enPagesType.cLogin:
                            Dictionary<string, object> myParams = new Dictionary<string, object>();
                            // myPage is shared by all branches of this switch and is filled by
                            // GetPage through ref. That is why every branch sets it to null just
                            // before its lookup.
                            Page myPage;
                            switch (functionResultValue)
                            {
                                // These three login results need no action from the user manager
                                // and leave the login page on screen.
                                case enPageFunctionResult.enShowMainPage:
                                    break;
                                case enPageFunctionResult.enGoToForgetYourPassword:
                                    break;
                                case enPageFunctionResult.enCancelAction:
                                    break;
                                // A normal successful login asks the app to build the home page,
                                // passing the empty dictionary made above.
                                case enPageFunctionResult.enLoginOk:
                                    OnNotifyApp(enNotifyApp.InitHomePage, ref myParams);
                                    break;
                                case enPageFunctionResult.enForgotYourPasswordLinkPressed:
                                    myPage = null;
                                    // The forgot-password page is pushed onto the detail stack
                                    // rather than shown modally, so back navigation from it
                                    // returns to the login page.
                                    if (GetPage(enPagesType.cForgotPassword, ref myPage))
                                    {
                                        // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                        // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Detail.Navigation.PushAsync(myPage);
                                        });
                                    }

                                    break;
                                case enPageFunctionResult.enCongiguration:
                                    myPage = null;
                                    // When the login page supplies UserLogin, the value is written
                                    // into the shared cAppDataLogin instance before the
                                    // configuration page is fetched. Without the key, the
                                    // previously stored user stays in place.
                                    if (Params.ContainsKey("UserLogin"))
                                    {
                                        cAppDataLogin.Instance.User = Params["UserLogin"].ToString();
                                    }
                                    if (GetPage(enPagesType.cUserConfiguration, ref myPage))
                                    {
                                        // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                        // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Detail.Navigation.PushAsync(myPage);
                                        });
                                    }
                                    break;
                                case enPageFunctionResult.enPasswordUpdateRequired:
                                    myPage = null;
                                    // A required password change opens cChangePwd modally, above
                                    // the whole detail stack. When the login password was passed
                                    // as PwdLogin, it is given to HideCurrentPwdLabel before the
                                    // push. Without that key the page is pushed unchanged.
                                    if (GetPage(enPagesType.cChangePwd, ref myPage))
                                    {
                                        if (Params.ContainsKey("PwdLogin"))
                                        {
                                            (myPage as cChangePwd)?.HideCurrentPwdLabel(Params["PwdLogin"].ToString());
                                        }
                                        // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                        // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Detail.Navigation.PushModalAsync(myPage);
                                        });
                                    }
                                    break;
                                case enPageFunctionResult.enLoginOkAsAdmin:
                                    // An admin login must find a current contract before the
                                    // check-out page is shown. The current page is saved first and
                                    // is put back when no contract version is found, so a failed
                                    // check leaves the user where they were.
                                    var _lcGoBackPage = _lcCurrentPage;
                                    myPage = null;
                                    // A second create-user step page, if current, gets _lcUser and
                                    // is marked as having an expired contract. Then the event is
                                    // reset and the contract request is sent. The event is reset
                                    // before the request so that a signal left over from an
                                    // earlier request cannot end the wait at once.
                                    if (GetPage(enPagesType.cCheckOutPage, ref myPage))
                                    {
                                        ((_lcCurrentPage as cCreateUserStep2))?.SetUser(_lcUser);
                                        // Asking last contract
                                        ((_lcCurrentPage as cCreateUserStep2))?.SetIsContractExpired(true);
                                        // Reset wait/signaling event
                                        _contractResetEvent?.Reset();
                                        // Request last contract
                                        MyPage_ActRequest(enPagesType.cContract,enPageRequestType.enGetContractAndVersion, Params );

                                        // Wait until receiving signal                                   
                                        _contractResetEvent?.WaitOne(SetEventTime);

                                        // If there is a contract, go to onboarding
                                        if (_lastContractV > 0)
                                        {
                                            // Reached only when _lastContractV is above zero after
                                            // the wait. WaitOne blocks the calling thread for at
                                            // most SetEventTime. If no signal arrives in time, the
                                            // check uses whatever value _lastContractV already
                                            // holds. If _contractResetEvent is null, there is no
                                            // wait at all.
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Detail.Navigation.PushAsync(myPage);
                                            });
                                        }
                                        else
                                        {
                                            // No contract version: the saved page becomes current
                                            // again and nothing is pushed, so the check-out page
                                            // is never shown in this case.
                                            _lcCurrentPage = _lcGoBackPage;
                                        }

                                    }
                                    
                                    break;
                                case enPageFunctionResult.enCreateUser:
                                    {
                                        myPage = null;
                                        // A new account started from the login page begins at the
                                        // first create-user step. A current second-step page, if
                                        // any, is given _lcUser before the push is queued.
                                        if (GetPage(enPagesType.cCreateUserStep1, ref myPage))
                                        {
                                            ((_lcCurrentPage as cCreateUserStep2))?.SetUser(_lcUser);
                                            // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                            // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Detail.Navigation.PushAsync(myPage);
                                            });
                                        }
                                    }
                                    break;
                                case enPageFunctionResult.enOpionalClosePressed:
                                    // An optional close on the login page returns to the main page
                                    // with the empty parameter dictionary.
                                    OnNotifyApp(enNotifyApp.emShowMainPage, ref myParams);
                                    break;
                                case enPageFunctionResult.enInvitationReceived:
                                    {
                                        myPage = null;
                                        // The invitation page is looked up with null extra
                                        // parameters, and the spinner on the current page is
                                        // stopped whatever the lookup returns. The page is shown
                                        // only when three things hold: the lookup worked, the page
                                        // is a cInvitationReceived, and DeviceListUser was sent.
                                        // Otherwise the app returns to the main page.
                                        var successGetPage = GetPage(enPagesType.cDevicesListInvitation, ref myPage, null);
                                        ((_lcCurrentPage as cPageMasterTypeContent))?.StopSpinningOperation();
                                        cInvitationReceived myInvitationReceivedPage = myPage as cInvitationReceived;
                                        if (successGetPage && myInvitationReceivedPage != null && Params.ContainsKey("DeviceListUser"))
                                        {
                                            // The invitation is set with false as its second
                                            // argument. From login the page is pushed modally,
                                            // while the other branches that show the same page use
                                            // PushAsync.
                                            myInvitationReceivedPage.SetInvitation((cViewUsersInvitation)Params["DeviceListUser"], false);
                                            // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                            // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Detail.Navigation.PushModalAsync((Page)myInvitationReceivedPage);
                                            });
                                        }
                                        else
                                        {
                                            OnNotifyApp(enNotifyApp.emShowMainPage, ref myParams);
                                        }
                                    }
                                    break;
                                case enPageFunctionResult.enBackToLastScreen:                                
                                    // Going back from login asks the app to manage devices, and
                                    // here the parameters are null rather than an empty
                                    // dictionary.
                                    myParams = null;
                                    OnNotifyApp(enNotifyApp.emManageDevices, ref myParams);
                                    break;
                                
                            }
                            break;
                        // The forgot-password page and the third registration step share one
                        // result table, and all their notifications carry null parameters.
                        case enPagesType.cForgotPassword:
                        case enPagesType.RegUserStep3:
                            _lcParams = null;
                            switch (functionResultValue)
                            {
                                // A password change reported by these pages triggers no action
                                // here.
                                case enPageFunctionResult.enPasswordChanged:
                                    break;
                                case enPageFunctionResult.enOpiontalClose:
                                    OnNotifyApp(enNotifyApp.emShowMainPage, ref _lcParams);
                                    break;
                                // A password reset and a new account (the welcome page's button)
                                // end on the login page.
                                case enPageFunctionResult.PwdResetOk:
                                // Both outcomes raise the same UserLoggedFromAG notification.
                                case enPageFunctionResult.CreateUserStep3Ok:
                                    OnNotifyApp(enNotifyApp.UserLoggedFromAG, ref _lcParams);
                                    break;

                            }

                            break;
                        
                        // Results from the first registration step and from the user-manager page.
                        case enPagesType.RegUserStep1:
                        case enPagesType.cUserManager:
                            switch (functionResultValue)
                            {
                                case enPageFunctionResult.enNewUser:
                                    {
                                        myPage = null;
                                        bool _lcPage;
                                        // Coming from the user-info page with a UserClass object,
                                        // the flow goes straight to the second create-user step,
                                        // and _lcUser is replaced with that user. From any other
                                        // page it starts at step one and keeps the existing
                                        // _lcUser.
                                        if (_lcCurrentPage is cUserInfo && Params.ContainsKey("UserClass"))
                                        {
                                            _lcUser = (cUser)Params["UserClass"];
                                            _lcPage = GetPage(enPagesType.cCreateUserStep2, ref myPage);
                                        }
                                        else
                                        {
                                            _lcPage = GetPage(enPagesType.cCreateUserStep1, ref myPage);
                                        }

                                        if (_lcPage)
                                        {
                                            ((_lcCurrentPage as cCreateUserStep2))?.SetUser(_lcUser);
                                            // When the current page is a first-step page, its
                                            // typed-by-user flag is copied onto the looked-up
                                            // page, and _lcUser.UserName is written into that page
                                            // with true. This reads _lcUser, so _lcUser must
                                            // already be set when this branch runs.
                                            if (_lcCurrentPage is cCreateUserStep1)
                                            {
                                                ((cCreateUserStep1)myPage).UserTextWasTypedByUser =
                                                    ((cCreateUserStep1)_lcCurrentPage).UserTextWasTypedByUser;
                                                ((cCreateUserStep1)myPage).SetUserTextForCreateUser(_lcUser.UserName, true);
                                            }
                                            // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                            // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Detail.Navigation.PushAsync(myPage);
                                            });
                                        }
                                    }
                                    break;
                                // Changing the password from the user manager pushes cChangePwd
                                // normally, without the modal presentation used for a required
                                // change at login.
                                case enPageFunctionResult.enChangePwd:
                                    {
                                        myPage = null;
                                        if (GetPage(enPagesType.cChangePwd, ref myPage))
                                        {
                                            // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                            // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Detail.Navigation.PushAsync(myPage);
                                            });
                                        }
                                    }
                                    break;
                                case enPageFunctionResult.enLogOut:
                                    // A normal logout saves the shared app data and then shuts the
                                    // app down through the platform IShutdown service. The
                                    // token-invalidating logout below shuts down without saving.
                                    Common.cAppData.SaveAppData(Common.cAppData.Instance);
                                    DependencyService.Get<IShutdown>().Shutdown();
                                    break;
                                case enPageFunctionResult.enLogOutAndInvalidateToken:
                                    DependencyService.Get<IShutdown>().Shutdown();
                                    break;
                                case enPageFunctionResult.enCancelAction:
                                    // A cancel goes to device configuration with a fresh empty
                                    // dictionary, not with null.
                                    myParams = new Dictionary<string, object>();
                                    OnNotifyApp(enNotifyApp.emConfigDevice, ref myParams);
                                    break;
                                case enPageFunctionResult.enShare:
                                    {
                                        myPage = null;
                                        // Sharing happens only when the page passed the User key.
                                        // The user object is handed to the invite page inside the
                                        // main-thread callback, just before the push, so Params is
                                        // read there after this method has returned.
                                        if (Params.ContainsKey("User"))
                                        {
                                            bool _lcPage = GetPage(enPagesType.cInviteUser, ref myPage);
                                            if (_lcPage)
                                            {
                                                // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                                // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    (myPage as cInviteUser)?.SetUserInfo((cUser)Params["User"]);
                                                    Detail.Navigation.PushAsync(myPage);
                                                });
                                            }
                                        }
                                    }
                                    break;
                                case enPageFunctionResult.enShowInvitation:
                                    {
                                        myPage = null;
                                        // Both UserClass and Show must be present. Inside the
                                        // callback the page gets the user, is switched to
                                        // invitation mode and is pushed through Detail cast to
                                        // NavigationPage. Show equal to "Sharing" gives it the
                                        // share-invitation title. Any other value gives the plain
                                        // invitation title.
                                        if (Params.ContainsKey("UserClass") && Params.ContainsKey("Show"))
                                        {
                                            bool _lcPage = GetPage(enPagesType.cInviteUserQrCodePage, ref myPage);
                                            if (_lcPage)
                                            {
                                                // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                                // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    (myPage as cSharingPage)?.SetUserInfo((cUser)Params["UserClass"]);
                                                    if ((string)Params["Show"] == "Sharing")
                                                    {
                                                        (myPage as cSharingPage).ChangeViewMode(cInviteUserQrCodePage.enViewMode.InvitationMode);
                                                        (myPage as cSharingPage).SetTitle(Galsarel.App.LibPages.Localization.AppResources.ShareInvitation_LabelText);
                                                        ((NavigationPage)Detail)?.PushAsync(myPage);
                                                    }
                                                    else
                                                    {
                                                        (myPage as cSharingPage).ChangeViewMode(cInviteUserQrCodePage.enViewMode.InvitationMode);
                                                        (myPage as cSharingPage).SetTitle(Galsarel.App.LibPages.Localization.AppResources.Invitation);
                                                        ((NavigationPage)Detail)?.PushAsync(myPage);
                                                    }
                                                });
                                            }
                                        }
                                    }
                                    break;
                                case enPageFunctionResult.enInvitationReceived:
                                    {
                                        // Same invitation flow as from login, with two
                                        // differences: the page is pushed normally rather than
                                        // modally, and SetInvitation is called through a
                                        // null-tolerant cast. As a result, the looked-up page is
                                        // pushed even when it is not a cInvitationReceived.
                                        myParams = null;
                                        myPage = null;
                                        var successGetPage = GetPage(enPagesType.cDevicesListInvitation, ref myPage, myParams);
                                        ((_lcCurrentPage as cPageMasterTypeContent))?.StopSpinningOperation();
                                        if (successGetPage && Params.ContainsKey("DeviceListUser"))
                                        {
                                            (myPage as cInvitationReceived)?.SetInvitation((cViewUsersInvitation)Params["DeviceListUser"], false);
                                            // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                            // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Detail.Navigation.PushAsync(myPage);
                                            });
                                        }
                                        else
                                        {
                                            OnNotifyApp(enNotifyApp.emShowMainPage, ref myParams);
                                        }
                                    }
                                    break;
                            }
                            break;
                        // Account page: only ToLoginUser reads UserClass. The cast runs here, so a
                        // missing key throws before any navigation, and the catch logs it.
                        case enPagesType.Account:
                            myPage = null;
                            if (functionResultValue == enPageFunctionResult.ToLoginUser)
                                _lcUser = (cUser)Params["UserClass"];
                            // Each clause tests the result before it calls GetPage, so at most one
                            // lookup runs. For example, ToChangePwdPage skips the first two
                            // lookups and fetches ChangePwd. Results outside these three push
                            // nothing.
                            if ((functionResultValue == enPageFunctionResult.ToLoginUser && GetPage(enPagesType.UserInfo, ref myPage)) ||
                                (functionResultValue == enPageFunctionResult.ToDeleteAccountPage && GetPage(enPagesType.DelUserStep0, ref myPage)) ||
                                (functionResultValue == enPageFunctionResult.ToChangePwdPage && GetPage(enPagesType.ChangePwd, ref myPage)))
                                Device.BeginInvokeOnMainThread(() => { Detail.Navigation.PushAsync(myPage); });
                            break;
                        case enPagesType.ActivateAccount:
                            // Removing this method from the page's FunctionResult event before
                            // raising InitHomePage is what keeps the home request to a single one.
                            // The caller's Params are passed on by ref, so the notification may
                            // replace this method's reference to them.
                            if (functionResultValue == enPageFunctionResult.ModifyUserDataOk)
                            {
                                // The home is asked for once: the contract confirmed again while
                                // the home is built (003 kills the app on a second request) asks no more.
                                if (_lcCurrentPage is cPageMasterTypeContent contractPage)
                                    contractPage.FunctionResult -= MyPage_FunctionResult;
                                OnNotifyApp(enNotifyApp.InitHomePage, ref Params);
                            }
                            break;
                        case enPagesType.UserInfo:
                            // Edited user data goes on as a ModifyUser request for the SesMng page
                            // type, together with the page's own parameters.
                            if (functionResultValue == enPageFunctionResult.SetUserData)
                                MyPage_ActRequest(enPagesType.SesMng, enPageRequestType.ModifyUser, Params);
                            break;
                        case enPagesType.AccountNotFederated:
                        case enPagesType.AcceptTermsAndCond:
                        case enPagesType.TermsAndCond:
                            // The link after the sign-in: the privacy consent, the terms, then the linked account.
                            myPage = null;
                            // Each clause checks the result before it calls GetPage, so exactly
                            // one page is looked up, and it receives the caller's Params. The
                            // privacy policy result leads to the accept page, either terms result
                            // to the terms page, and the confirmed terms to the federation success
                            // page.
                            if ((functionResultValue == enPageFunctionResult.GetPrivacyPolicy && GetPage(enPagesType.AcceptTermsAndCond, ref myPage, Params)) ||
                                ((functionResultValue == enPageFunctionResult.GetTermsAndCondition || functionResultValue == enPageFunctionResult.FEDERATION_CONFIRM_TERMS_AND_CON) && GetPage(enPagesType.TermsAndCond, ref myPage, Params)) ||
                                (functionResultValue == enPageFunctionResult.ConfirmTermsAndConditionsOK && GetPage(enPagesType.FederationSuccess, ref myPage, Params)))
                                Device.BeginInvokeOnMainThread(() => { Detail.Navigation.PushAsync(myPage); });
                            break;
                        case enPagesType.cInviteUser:
                            {
                                // From the invite-user page, an optional close does nothing, a
                                // cancel returns to the main page, and an incoming invitation is
                                // shown as from the user-manager page.
                                myParams = null;
                                switch (functionResultValue)
                                {
                                    case enPageFunctionResult.enOpiontalClose:
                                        break;
                                    case enPageFunctionResult.enCancelAction:
                                        OnNotifyApp(enNotifyApp.emShowMainPage, ref myParams);
                                        break;
                                    case enPageFunctionResult.enInvitationReceived:
                                        {
                                            myPage = null;
                                            var successGetPage = GetPage(enPagesType.cDevicesListInvitation, ref myPage, myParams);
                                            ((_lcCurrentPage as cPageMasterTypeContent))?.StopSpinningOperation();
                                            if (successGetPage && Params.ContainsKey("DeviceListUser"))
                                            {
                                                (myPage as cInvitationReceived)?.SetInvitation((cViewUsersInvitation)Params["DeviceListUser"], false);
                                                // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                                // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    Detail.Navigation.PushAsync(myPage);
                                                });
                                            }
                                            else
                                            {
                                                OnNotifyApp(enNotifyApp.emShowMainPage, ref myParams);
                                            }
                                        }
                                        break;
                                }
                            }
                            break;
                        case enPagesType.cDevicesListInvitation:
                        case enPagesType.PreLogin:
                        {
                            // The invitation list and the pre-login page share this table. Each
                            // pair of accept results and each pair of decline results is handled
                            // alike.
                            myParams = null;
                            switch (functionResultValue)
                            {
                                case enPageFunctionResult.enOpiontalClose:
                                    OnNotifyApp(enNotifyApp.emShowMainPage, ref myParams);
                                    break;
                                case enPageFunctionResult.enInvitationAccepted:
                                case enPageFunctionResult.AcceptInvitation:
                                    // Accepting needs the InviteUser entry. A spinner with the
                                    // in-progress text is shown on the current invitation page,
                                    // and ManageInvitation is called with true for accept. Without
                                    // the entry, only an error is traced and the screen is left
                                    // unchanged.
                                    if (Params.ContainsKey("InviteUser"))
                                    {
                                        cViewUsersInvitation _lcInvitation = (cViewUsersInvitation)Params["InviteUser"];
                                        (_lcCurrentPage as cInvitationReceived)?.ShowSpinningOperation(Galsarel.App.LibPages.Localization.AppResources.OPERATION_IN_PROGRESS);
                                        ManageInvitation(_lcInvitation, true, false);
                                    }
                                    else
                                    {
                                        TraceIt("cUserManager.MyPage_FunctionResult", "Invitation is null! Skip ManageInvitation()", cLogger.enLoggingType.emError);
                                    }
                                    break;
                                case enPageFunctionResult.enInvitationRejected:
                                case enPageFunctionResult.DeclineInvitation:
                                    // Declining follows the same path, with false as the accept
                                    // flag, and traces the same error when InviteUser is missing.
                                    if (Params.ContainsKey("InviteUser"))
                                    {
                                        cViewUsersInvitation _lcInvitation = (cViewUsersInvitation)Params["InviteUser"];
                                        (_lcCurrentPage as cInvitationReceived)?.ShowSpinningOperation(Galsarel.App.LibPages.Localization.AppResources.OPERATION_IN_PROGRESS);
                                        ManageInvitation(_lcInvitation, false, false);
                                    }
                                    else
                                    {
                                        TraceIt("cUserManager.MyPage_FunctionResult", "Invitation is null! Skip ManageInvitation()", cLogger.enLoggingType.emError);
                                    }
                                    break;
                                case enPageFunctionResult.enGetLastInvitation: // On iOS if do not use invitation link cInvitationReceived invokes this command
                                    {
                                        myPage = null;
                                        // Looked up with null parameters. When the page or
                                        // DeviceListUser is missing, the app falls back to its
                                        // main page instead of pushing.
                                        var successGetPage = GetPage(enPagesType.cDevicesListInvitation, ref myPage, myParams);
                                        ((_lcCurrentPage as cPageMasterTypeContent))?.StopSpinningOperation();
                                        if (successGetPage && Params.ContainsKey("DeviceListUser"))
                                        {
                                            (myPage as cInvitationReceived)?.SetInvitation((cViewUsersInvitation)Params["DeviceListUser"], false);
                                            // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                            // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                            Device.BeginInvokeOnMainThread(() =>
                                            {
                                                Detail.Navigation.PushAsync(myPage);
                                            });
                                        }
                                        else
                                        {
                                            OnNotifyApp(enNotifyApp.emShowMainPage, ref myParams);
                                        }
                                    }
                                    break;
                            }
                        }
                        break;
                        // From the QR-code page only an incoming invitation is handled, in the
                        // same way as from the user-manager page.
                        case enPagesType.cInviteUserQrCodePage:
                            switch (functionResultValue)
                            {
                                case enPageFunctionResult.enInvitationReceived:
                                {
                                    myParams = null;
                                    myPage = null;
                                    var successGetPage = GetPage(enPagesType.cDevicesListInvitation, ref myPage, myParams);
                                    ((_lcCurrentPage as cPageMasterTypeContent))?.StopSpinningOperation();
                                    if (successGetPage && Params.ContainsKey("DeviceListUser"))
                                    {
                                        (myPage as cInvitationReceived)?.SetInvitation((cViewUsersInvitation)Params["DeviceListUser"], false);
                                        // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                        // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Detail.Navigation.PushAsync(myPage);
                                        });
                                    }
                                    else
                                    {
                                        OnNotifyApp(enNotifyApp.emShowMainPage, ref myParams);
                                    }
                                }
                                    break;
                            }
                            break;
                        case enPagesType.cPreconfirmationDeleteUserPage:
                            // myPre is this branch's own page variable. GetPage fills it through
                            // ref, so it is reset to null before every lookup.
                            Page myPre;
                            switch (functionResultValue)
                            {
                                // A delete result reported from the preconfirmation page takes no
                                // action here.
                                case enPageFunctionResult.enDeleteUser:
                                    break;
                                case enPageFunctionResult.enCancelAction:
                                    // A cancel calls SetUserData(true) on the delete
                                    // preconfirmation view model. It then makes the user-manager
                                    // page current without pushing it, so only _lcCurrentPage
                                    // changes.
                                    LibPages.ViewModel.Bootstrapper.InstanceOf<LibPages.UserManager.ViewModel.DeleteUserPreconfirmationViewModel>()?.SetUserData(true);
                                    myPre = null;
                                    if (GetPage(enPagesType.cUserManager, ref myPre))
                                    {
                                        _lcCurrentPage = myPre;
                                    }
                                    break;
                                case enPageFunctionResult.enValidateHR: // Get HR validation
                                    myPre = null;
                                    // enValidateHR opens cSscValidationStep1 with its action type
                                    // set to DeleteUserPage before the push.
                                    if (GetPage(enPagesType.cSscValidationStep1, ref myPre))
                                    {
                                        (myPre as cSscValidationStep1)?.SetCurrentUserPageActionType(cSscValidationStep1.enCurrentUserPageActionType.DeleteUserPage);
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Detail.Navigation.PushAsync(myPre);
                                        });
                                    }
                                    break;
                                case enPageFunctionResult.enDeleteUserWithoutValidation:
                                    myPre = null;
                                    // Deleting without validation goes straight to the second
                                    // delete step.
                                    if (GetPage(enPagesType.cDelUserStep2, ref myPre))
                                    {
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Detail.Navigation.PushAsync(myPre);
                                        });
                                    }
                                    break;
                            }
                            break;
                        case enPagesType.cDelUserStep1:
                            switch (functionResultValue)
                            {
                                case enPageFunctionResult.enDeleteUserOk: //Perform user deletion
                                    myPage = null;
                                    // The second delete step is pushed only when the page is a
                                    // cDelUserStep2 and both UserLogin and PwdLogin are present.
                                    // The credentials are stored on the page before the push. If
                                    // any check fails, nothing happens and the current page stays
                                    // on screen.
                                    if (GetPage(enPagesType.cDelUserStep2,ref myPage))
                                    {
                                        cDelUserStep2 _lcMyPage = myPage as cDelUserStep2;
                                        if ((cDelUserStep2)_lcMyPage != null)
                                        {
                                            if (Params.ContainsKey("UserLogin") &&
                                                Params.ContainsKey("PwdLogin"))
                                            {
                                                _lcMyPage.UserToBeDeleted = Params["UserLogin"].ToString();
                                                _lcMyPage.PasswordForUserToBeDeleted = Params["PwdLogin"].ToString();

                                                // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                                // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                                Device.BeginInvokeOnMainThread(() => { Detail.Navigation.PushAsync(myPage); });
                                            }
                                        }
                                    }
                                    break;
                                case enPageFunctionResult.enDeleteUserCanceled:
                                // A cancel and every other result from the first delete step go
                                // back to the main page with null parameters.
                                default:
                                    _lcParams = null;
                                    OnNotifyApp(enNotifyApp.emShowMainPage, ref _lcParams);
                                    break;

                            }

                            break;
                        case enPagesType.cDelUserStep2:
                            switch (functionResultValue)
                            {
                                case enPageFunctionResult.enDeleteUserOk: //Perform user deletion
                                    // A completed deletion clears the app data first. It then
                                    // raises emSelThermostat and emLogOut in that order, passing
                                    // the same Params by ref, so the logout gets whatever
                                    // reference the first notification left.
                                    Common.cAppData.Instance.CleanData();
                                    OnNotifyApp(enNotifyApp.emSelThermostat, ref Params);
                                    OnNotifyApp(enNotifyApp.emLogOut, ref Params);
                                    break;
                                case enPageFunctionResult.enDeleteUserCanceled:
                                    // A cancel at the second delete step leaves the screen as it
                                    // is.
                                    break;

                            }

                            break;
                        case enPagesType.cLogoutPage:
                            switch (functionResultValue)
                            {
                                case enPageFunctionResult.enCancelAction:
                                    // Cancelling on the logout page clears both the token and the
                                    // stored password, then pushes a fresh login page.
                                    _lcAppData.Token = "";
                                    cAppDataLogin.Instance.Password = string.Empty;
                                    myPage = null;
                                    if (GetPage(enPagesType.cLogin, ref myPage))
                                    {
                                        // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                        // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Detail.Navigation.PushAsync(myPage);
                                        });
                                    }

                                    break;

                            }

                            break;

                        case enPagesType.cThermostatList:
                            switch (functionResultValue)
                            {
                                case enPageFunctionResult.enLogOutAndInvalidateToken:
                                    // The token is emptied before the logout notification is
                                    // raised, so the logout handler already sees it cleared.
                                    _lcAppData.Token = "";
                                    OnNotifyApp(enNotifyApp.emLogOut, ref Params);
                                    break;
                            }
                            break;
                        case enPagesType.cCreateUserStep2:
                        {
                            switch (functionResultValue)
                            {
                                // A created user moves on to the third registration step.
                                case enPageFunctionResult.CreateUserOk:
                                    myPage = null;
                                    if (GetPage(enPagesType.RegUserStep3, ref myPage))
                                        Device.BeginInvokeOnMainThread(() => { Detail.Navigation.PushAsync(myPage); });
                                    break;
                                case enPageFunctionResult.enShowContract:
                                {
                                    myPage = null;
                                    // Save the current page
                                    var _lcGoBackPage = _lcCurrentPage;
                                    bool _lcPage = GetPage(enPagesType.cContract, ref myPage);
                                    ((_lcCurrentPage as cCreateUserStep2))?.SetUser(_lcUser);
                                    ((_lcCurrentPage as cCreateUserStep2))?.SetIsContractExpired(true);
                                    // Reset wait/signaling event
                                    _contractResetEvent?.Reset();
                                    // Request last contract
                                    MyPage_ActRequest(enPagesType.cContract, enPageRequestType.enGetContractAndVersion, Params);

                                    // Wait until receiving signal                                   
                                    _contractResetEvent?.WaitOne(SetEventTime);

                                    // If there is a contract, go to onboarding
                                    if (_lastContractV <= 0)
                                    {
                                        _lcCurrentPage = _lcGoBackPage;//restore the page as the page changing in MyPage_ActRequest method
                                        break;
                                    }

                                    // _lcPage holds the lookup result from before the wait. The
                                    // contract page is pushed only when that result is true and
                                    // the version check above passed.
                                    if (_lcPage)
                                    {
                                        // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                        // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            Detail.Navigation.PushAsync(myPage); //contract page 
                                        });
                                    }

                                }
                                    break;
                                case enPageFunctionResult.enShowChangePassword:
                                {
                                    myPage = null;
                                    // Changing the password from the second create-user step also
                                    // fetches the contract and waits. Unlike the contract branch,
                                    // _lastContractV does not gate the push: the page is shown
                                    // whenever the lookup worked.
                                    bool _lcPage = GetPage(enPagesType.cChangePwd, ref myPage);
                                    ((_lcCurrentPage as cCreateUserStep2))?.SetUser(_lcUser);
                                    ((_lcCurrentPage as cCreateUserStep2))?.SetIsContractExpired(true);
                                    // Reset wait/signaling event
                                    _contractResetEvent?.Reset();
                                    // Request last contract
                                    MyPage_ActRequest(enPagesType.cContract, enPageRequestType.enGetContractAndVersion, Params);

                                    // Wait until receiving signal                                   
                                    _contractResetEvent?.WaitOne(SetEventTime);

                                    // The spinner stops before the push is queued. In the callback
                                    // the page hides its current-password label, is marked for an
                                    // external change and sets its top bar's previous page to the
                                    // second step. Then it opens modally.
                                    if (_lcPage)
                                    {
                                        ((_lcCurrentPage as cCreateUserStep2))?.StopSpinningOperation();
                                        // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                        // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            ((cChangePwd)myPage).HideCurrentPwdLabel();
                                            ((cChangePwd)myPage).SetIfWillChangeExternal(true);
                                            ((cChangePwd)myPage).TopBarPreviousPageType = enPagesType.cCreateUserStep2;
                                            Detail.Navigation.PushModalAsync(myPage); //change password
                                        });
                                    }
                                    break;
                                }
                            }
                        }
                            break;

                        case enPagesType.cInviteUserStep0Site:
                        switch (functionResultValue)
                        {
                            case enPageFunctionResult.enShowOpenLinkBrowserStep1:
                            {
                                myPage = null;
                                // The browser page is looked up now, but the lookup result is
                                // checked only inside the main-thread callback, after this method
                                // has returned.
                                bool _lcPage = GetPage(enPagesType.cBrowserPage, ref myPage);
                                // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (_lcPage)
                                    {
                                        ((cBrowserPage)myPage).IsFirstUrl = true;
                                        Detail.Navigation.PushAsync(myPage);
                                        // After the push, if the detail stack no longer holds its
                                        // root page, the root is inserted below the current page.
                                        // The root then sits directly under the browser page in
                                        // the stack.
                                        if (!Detail.Navigation.NavigationStack.Contains(((NavigationPage)Detail).RootPage))
                                            Detail.Navigation.InsertPageBefore(((NavigationPage)Detail).RootPage,
                                                ((NavigationPage)Detail)?.CurrentPage);
                                    }
                                });
                            }
                                break;
                        }

                        break;
                    case enPagesType.cBrowserPage:
                            // The second browser link opens another browser page. Unlike the first
                            // link, IsFirstUrl is not set on it.
                            if (functionResultValue == enPageFunctionResult.enShowOpenLinkBrowserStep2)
                            {
                                myPage = null;
                                bool _lcPage = GetPage(enPagesType.cBrowserPage, ref myPage);
                                // When running Task.Wait/Task.Result on the main thread, UI processing is put on hold while thread block occurs.
                                // This prevents Navigation Animation from working (by putting it on hold similar to the above functions.)
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    if (_lcPage)
                                    {
                                       Detail.Navigation.PushAsync(myPage);
                                    }
                                });
                            }

                        break;
                    case enPagesType.Help:
                        // The help page reacts only to ReportProblem, which opens the
                        // report-problem page. Any other result is ignored.
                        if (functionResultValue == enPageFunctionResult.ReportProblem)
                        {
                            myPage = null;
                            if (GetPage(enPagesType.HelpReportProblem, ref myPage))
                            {
                                Device.BeginInvokeOnMainThread(() => Detail.Navigation.PushAsync(myPage));
                            }
                        }
                        break;
                    }
                }

            }
            catch (Exception err)
            {
                // The error is logged with its message and the exception object, then thrown
                // again, so the caller still sees the failure.
                TraceIt("MyPage_FunctionResult", err.Message, cLogger.enLoggingType.emError, err);
                throw (err);
            }
        }

        private async Task OpenBrowserForTermsAndConditions(bool isFirstUrl, bool official)
        {
            if (isFirstUrl)
            {
                // With isFirstUrl set, the URL comes from the create-user web service resolved
                // through the bootstrapper. The call uses the current token and
                // CultureInfo.CurrentCulture.Name, for example "de-DE", and the method resumes
                // after the awaited call returns.
                string _lcUrl =
                    await LibPages.ViewModel.Bootstrapper.InstanceOf<Common.Webservice.CreateUserWebService.IService>()
                        .GetTermsAndConditionsUrlAsync(_lcAppData.Token, "iphone", CultureInfo.CurrentCulture.Name,
                            "iphone");

                // Only a URL that is non-null and not blank is opened through OSService. An empty
                // or whitespace answer shows a localized message instead, and no browser opens.
                if (!string.IsNullOrWhiteSpace(_lcUrl))
                {
                    OSService.OpenUrl(_lcUrl);
                }
                else
                {
                    DisplayMessage(Galsarel.App.LibPages.Localization.AppResources
                        .WebService_GetTermsAndConditionsUrlAsync_SeemsThatTheAppIsNotWellUpdated);
                }
            }
            else
            {
                var term = await LibPages.ViewModel.Bootstrapper.InstanceOf<Common.Webservice.CreateUserWebService.IService>()
                    .GetContractAsync(2, CultureInfo.CurrentCulture.Name);
            }
        }
    }
}
