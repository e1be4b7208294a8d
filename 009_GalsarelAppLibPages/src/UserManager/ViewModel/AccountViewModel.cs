/*
 * Drives the account settings screen, where each of four commands opens a related page through the
 * view that the navigator resolves for this view model. Every command first sets
 * IsOperationRunning, which all four CanExecute predicates read, and then hands it to
 * SetToFalseIsOperationRunning. Account info and third parties first run CheckInternetConnection,
 * which shows a spinner and reports a failed connection itself. The third-party path asks the
 * federation service for the user's status, and its two callbacks can take over the outcome: an
 * alert followed by a forced logout or a password reset page. A local showError flag records
 * whether a callback has already handled the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using CheckConnectivity;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using RESTsrv.Client.Federation;
using RESTsrv.Client.Federation.Responses;
using Xamarin.Forms;
using Autofac;
using System.Threading.Tasks;
using Galsarel.App.LibPages.Commons.Controls.PopUps;

namespace Galsarel.App.LibPages.UserManager.ViewModel
{
    public class AccountViewModel : ViewModelBase
    {
        /// <summary>
        /// Both services are resolved from DependencyService in the constructor rather than passed
        /// in with the navigator.
        /// </summary>
        private readonly IFederationService _federationService;
        private readonly cCheckConnectivity _checkConnectivity;

        public AccountViewModel(INavigator navigator)
        {
            Navigator = navigator;
            // Each command's CanExecute returns false while IsOperationRunning is true.
            AccountInfoCommand = new Command(async () => await OnAccountInfoCommand(), () => !IsOperationRunning);
            ChangePasswordCommand = new Command(OnChangePasswordCommmand, () => !IsOperationRunning);
            ThirdPartyCommand = new Command(async () => await OnThirdPartyCommand(), () => !IsOperationRunning);
            DeleteAccountCommand = new Command(OnDeleteAccountCommand, () => !IsOperationRunning);

            _checkConnectivity = DependencyService.Get<cCheckConnectivity>();
            _federationService = DependencyService.Get<IFederationService>();
        }

        protected override void OnShowEvent()
        {
            base.OnShowEvent();

            // The sender is the class name as a string, not this instance.
            MessagingCenter.Send(nameof(AccountViewModel), Enums.CommunicationMessage.EnableSleepMode.ToString());
        }

        #region Commands

        #region AccountInfo

        public ICommand AccountInfoCommand { get; set; }

        private async Task OnAccountInfoCommand()
        {
            IsOperationRunning = true;

            // When the check fails, the error has already been shown and nothing more happens
            // here.
            if(await CheckInternetConnection())
            {
                var View = Navigator.View<AccountViewModel>(this);
                View.OnActRequest(View.lcPagesType, enPageRequestType.AccountInfo);
            }

            // Uses a fixed 1000 here, while the two commands that skip the network check pass
            // OperationDelay.
            SetToFalseIsOperationRunning(1000);
        }

        #endregion

        #region ChangePassword

        public ICommand ChangePasswordCommand { get; set; }

        private void OnChangePasswordCommmand()
        {
            IsOperationRunning = true;

            var View = Navigator.View<AccountViewModel>(this);
            View.OnActRequest(View.lcPagesType, enPageRequestType.ChangeCurrentPasswordFromMyAccount);

            SetToFalseIsOperationRunning(OperationDelay);
        }

        #endregion

        #region ThirdParties

        public ICommand ThirdPartyCommand { get; set; }

        private async Task OnThirdPartyCommand()
        {
            IsOperationRunning = true;

            if (await CheckInternetConnection())
            {
                var View = Navigator.View<AccountViewModel>(this);

                // Starts true, and both callbacks set it to false. If either one has run by the
                // time GetFederation returns, the code below neither stops the spinner again nor
                // shows the generic error.
                bool showError = true;
                await View.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                // The first callback receives isUnauthorized: true shows the unauthorized text and
                // false the password-changed text, and both then force a logout to the login page.
                // The second callback reports an expired password and opens the password reset
                // page instead.
                GetFederationResponse getFederation = await _federationService.GetFederation(cAppData.Instance.Token, null, cAppData.Instance.CurrentCulture, cAppDataLogin.Instance.User,
                    cAppDataLogin.Instance.Password,
                    callback: async (isUnauthorized) =>
                    {
                        showError = false;
                        await View.StopSpinningOperationAsync();
                        var czlmsg = new SyncFusionAlert(
                            string.Empty,
                            isUnauthorized ? AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED : AppResources.PWD_CHANGED,
                            AppResources.OK);
                        await czlmsg.ShowAsync();
                        Xamarin.Forms.MessagingCenter.Send<object, enPagesType>(this, Enums.CommunicationMessage.ForcedLogout.ToString(), enPagesType.e_login);
                    },
                    secondCallback: async () =>
                    {
                        showError = false;
                        await View.StopSpinningOperationAsync();
                        var czlmsg = new SyncFusionAlert(
                            string.Empty,
                            AppResources.PASSWORD_EXPIRED_LP,
                            AppResources.OK);
                        await czlmsg.ShowAsync();
                        View.OnActRequest(View.lcPagesType, enPageRequestType.ResetPwdFromMyAccount_ChangePassword);
                    });

                // Stops the spinner only when no callback has already stopped it.
                if (showError)
                {
                    await View.StopSpinningOperationAsync();
                }

                if (getFederation != null)
                {
                    // Only the value 1 counts as federated. That path passes the returned mail
                    // under the key "userEmail". Any other value opens the disconnected page
                    // without data.
                    if (getFederation.BsUserFederated == 1)
                    {
                        Dictionary<string, object> myDataForRequest = new Dictionary<string, object>();
                        myDataForRequest.Add("userEmail", getFederation.GalsarelMail);
                        View.OnActRequest(View.lcPagesType, enPageRequestType.e_user_AccountInfoThirdPartyConnected, myDataForRequest);
                    }
                    else
                    {
                        View.OnActRequest(View.lcPagesType, enPageRequestType.e_user_AccountInfoThirdPartyDisconnected);
                    }
                }
                else
                {
                    // A null result with no callback handled shows the connection error for 2000.
                    if (showError)
                    {
                        View.ShowError(AppResources.THIRD_PARTIES_CONNECTION_ERROR, 2000);
                    }
                }
            }

            SetToFalseIsOperationRunning(1000);
        }

        #endregion

        #region DeleteAccount

        public ICommand DeleteAccountCommand { get; set; }

        private void OnDeleteAccountCommand()
        {
            IsOperationRunning = true;

            var View = Navigator.View<AccountViewModel>(this);
            View.OnActRequest(View.lcPagesType, enPageRequestType.e_user_DeleteAccountPage);

            SetToFalseIsOperationRunning(OperationDelay);
        }

        #endregion

        #endregion

        protected override bool OnBackButtonPressed()
        {
            // A gateway list that is null or empty both lead to AllDevices. Only a non-empty list
            // goes to Settings.
            if(cAppData.Instance.PlantGatewaysInfo != null && cAppData.Instance.PlantGatewaysInfo.Any())
            {
                Xamarin.Forms.MessagingCenter.Send<object, enPagesType>(this, Enums.CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.e_user_Settings);
            }
            else
            {
                Xamarin.Forms.MessagingCenter.Send<object, enPagesType>(this, Enums.CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.e_user_AllDevices);
            }

            // Returns true whichever page was chosen.
            return true;
        }

        /// <summary>
        /// Returns false without any spinner or message when the navigator resolves no view.
        /// Otherwise it wraps the connectivity check in a spinner and shows an error for 3000 when
        /// the check fails.
        /// </summary>
        private async Task<bool> CheckInternetConnection()
        {
            var View = Navigator.View<AccountViewModel>(this);

            if (View != null)
            {
                await View.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                bool connection = await _checkConnectivity.CheckConnection();
                await View.StopSpinningOperationAsync();

                if (!connection)
                {
                    View.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 3000);
                }

                return connection;
            }
            else
            {
                return false;
            }
        }
    }
}
