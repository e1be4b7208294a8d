/*
 * Runs the first step of linking an account. The Next command checks connectivity, signs the user
 * in interactively with MSAL (retrying against the reset authority on the reset-password error),
 * and passes the result to ManageFederationWithConsent. That method gets an application token by
 * client credentials, decides from the user token and the consent service whether consent is
 * needed, and calls GetFederation, which asks the federation service whether the account is
 * already linked. Results reach the page through OnFunctionResult with a dictionary of tokens. The
 * assembly attributes register FederationService and ConsentService for DependencyService.Get.
 */
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using Jwt;
using Microsoft.Identity.Client;
using RESTsrv.Client.Federation;
using RESTsrv.Client.Federation.Responses;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using ApplicationAuthenticationResult = Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationResult;
using AuthenticationContext = Microsoft.IdentityModel.Clients.ActiveDirectory.AuthenticationContext;
using ClientCredential = Microsoft.IdentityModel.Clients.ActiveDirectory.ClientCredential;

[assembly: Dependency(typeof(FederationService))]
[assembly: Dependency(typeof(ConsentService))]

namespace Galsarel.App.LibPages.Federation.ViewModels
{
    public class UserNotFederatedViewModel : ViewModelBase
    {

        /// <summary>
        /// All three services come from DependencyService; only the connectivity service is
        /// null-checked, and the other two are used with the null-forgiving operator.
        /// </summary>
        private readonly IFederationService? _federationService;
        private readonly IConsentService? _consentService;
        private readonly CheckConnectivity.cCheckConnectivity? _cCheckConnectivity;

        /// <summary>
        /// Consent is decided from two sources: the newUser key in the decoded access token, and
        /// the consent response's RequiredAction, which is compared to consent and update ignoring
        /// case.
        /// </summary>
        private const string Consent = "consent";
        private const string NewUser = "newUser";
        private const string Update = "update";

        private bool _isNextEnabled = true;

        public UserNotFederatedViewModel(INavigator navigator)
        {

            Navigator = navigator;
            // CanExecute reads IsNextEnabled, which OnNextCommand clears on entry and restores on
            // exit.
            NextCommand = new Command(async () => await OnNextCommand(), () => IsNextEnabled);
            _federationService = DependencyService.Get<IFederationService>();
            _consentService = DependencyService.Get<IConsentService>();
            _cCheckConnectivity = DependencyService.Get<CheckConnectivity.cCheckConnectivity>();
        }

        public bool IsNextEnabled
        {
            get { return _isNextEnabled; }
            set
            {
                _isNextEnabled = value;
                OnPropertyChanged(nameof(IsNextEnabled));
            }
        }
        public AuthenticationResult? AuthenticationResult { get; set; }

        public ICommand NextCommand { get; set; }
        private async Task OnNextCommand()
        {
            IsNextEnabled = false;
            var view = Navigator.View<UserNotFederatedViewModel>(this);
            // When the page or connectivity service is missing, or another operation holds
            // IsOperationRunning, nothing happens except that Next is enabled again.
            if (_cCheckConnectivity != null && view != null && !IsOperationRunning)
            {
                IsOperationRunning = true;

                await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                var isConnected = await _cCheckConnectivity.CheckConnection();
                await view.StopSpinningOperationAsync();

                if (isConnected)
                {
                    try
                    {
                        // Interactive sign-in runs in an embedded web view parented to
                        // MicrosoftIdentityHelper.UiParent, and its result starts the consent and
                        // federation steps.
                        var authenticationResult =
                            await MicrosoftIdentityHelper.PCA.AcquireTokenInteractive(UrlConstants.Scopes)
                                .WithParentActivityOrWindow(MicrosoftIdentityHelper.UiParent)
                                .WithUseEmbeddedWebView(true).ExecuteAsync();
                        // The page is passed along so the later steps can stop its spinner and
                        // report results on it.
                        await ManageFederationWithConsent(authenticationResult, view);
                    }
                    catch (Exception ex)
                    {
                        // A failure whose message contains Constants.ResetPassErrorCode is retried
                        // once against UrlConstants.AuthorityReset. Any other failure, such as the
                        // user closing the sign-in, is only logged and shows no message on screen.
                        if (ex.Message.Contains(Constants.ResetPassErrorCode))
                        {
                            try
                            {
                                var authenticationResult = await MicrosoftIdentityHelper.PCA.AcquireTokenInteractive(UrlConstants.Scopes)
                                    .WithParentActivityOrWindow(MicrosoftIdentityHelper.UiParent)
                                    .WithAuthority(UrlConstants.AuthorityReset, true)
                                    .WithUseEmbeddedWebView(true).ExecuteAsync();

                                TraceIt(nameof(UserNotFederatedViewModel), nameof(OnNextCommand), "Id token received", cLogger.enLoggingType.Info);
                                await ManageFederationWithConsent(authenticationResult, view);
                            }
                            catch (Exception e)
                            {
                                // A failure of the retry is also only logged, so the user again
                                // sees no error.
                                TraceIt(nameof(UserNotFederatedViewModel), nameof(OnNextCommand), ex.Message, cLogger.enLoggingType.Exception, e);
                            }
                        }
                        else
                        {
                            TraceIt(nameof(UserNotFederatedViewModel), nameof(OnNextCommand), ex.Message, cLogger.enLoggingType.Exception, ex);
                        }
                    }
                }
                else
                {
                    view.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable);
                }

                // The flag is released only inside this block, where it was taken.
                SetToFalseIsOperationRunning();
            }
            IsNextEnabled = true;
        }

        /// <summary>
        /// Manage federation with specific consent
        /// </summary>
        /// <param name="authenticationResult">AuthenticationResult</param>
        /// <param name="view">cPageMasterTypeContent</param>
        public async Task ManageFederationWithConsent(AuthenticationResult authenticationResult, cPageMasterTypeContent view)
        {
            // This spinner is stopped on the error paths below, otherwise in GetFederation or its callbacks.
            view.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);
            // A null token, which GetApplicativeToken returns on any exception, stops the spinner
            // and shows the failure message.
            var applicationToken = await GetApplicativeToken();
            if (applicationToken != null)
            {
                // Decodes the user access token's payload into a claim dictionary; only whether it
                // holds the newUser key is used.
                var decodedToken = JsonWebToken.DecodeToObject<Dictionary<string, object>>(authenticationResult.AccessToken, string.Empty, false);
                // For a new user, consent to Constants.PrivacyPolicyConsent is posted directly, so
                // GetFederation is called without a consent step. If the post fails, the spinner
                // is stopped and the flow ends with an error.
                if (decodedToken.ContainsKey(NewUser)) //post consent for new user
                {
                    var postConsent = await _consentService!.PostConsent(authenticationResult.AccessToken, applicationToken.AccessToken,
                        Constants.PrivacyPolicyConsent);
                    if (!postConsent)
                    {
                        view?.StopSpinningOperation();
                        view?.ShowError($"{AppResources.OPERATION_FAILED}{Environment.NewLine}{AppResources.TRY_LATER}");
                        return;
                    }
                    await GetFederation(authenticationResult, applicationToken, view, false);
                }
                else
                {
                    // For an existing user, the consent state is read. For example, a
                    // RequiredAction of Update or CONSENT leads to GetFederation with consent
                    // needed and the response passed on. Any other non-null action skips consent,
                    // and a null response or action stops the spinner with a failure message.
                    var consentResponse = await _consentService!.GetConsent(authenticationResult.AccessToken, applicationToken.AccessToken,
                        Constants.PrivacyPolicyConsent);
                    if (consentResponse?.RequiredAction != null)
                    {
                        if (consentResponse.RequiredAction.Equals(Consent, StringComparison.CurrentCultureIgnoreCase) ||
                            consentResponse.RequiredAction.Equals(Update, StringComparison.CurrentCultureIgnoreCase)) //get consent
                            await GetFederation(authenticationResult, applicationToken, view, true, consentResponse);
                        else //no need to get consent
                        {
                            await GetFederation(authenticationResult, applicationToken, view, false);
                        }
                    }
                    else
                    {
                        view.StopSpinningOperation();
                        view.ShowError(AppResources.OPERATION_FAILED);
                    }
                }
            }
            else
            {
                view.StopSpinningOperation();
                view.ShowError(AppResources.OPERATION_FAILED);
            }
        }
        /// <summary>
        /// Checks the link state. A GalsarelUserFederated value of 0 means not yet linked and leads
        /// to the policy or terms screen. Any other value shows the already-linked error.
        /// </summary>
        private async Task GetFederation(AuthenticationResult authenticationResult, ApplicationAuthenticationResult applicationToken, cPageMasterTypeContent view,
            bool isConsentNeeded, GetConsentResponse? consentResponse = null)
        {
            // Either callback clears this; each shows its own alert and stops the spinner after
            // the alert closes. It is read after the await and keeps the generic error and the
            // extra spinner stop for the other paths.
            var showError = true;
            var getFederation = await _federationService!.GetFederation(cAppData.Instance.Token!, authenticationResult.AccessToken,
                cAppData.Instance.CurrentCulture!, cAppDataLogin.Instance.User!, cAppDataLogin.Instance.Password!,
                async isUnauthorized =>
                {
                    showError = false;
                    var s = new SyncFusionAlert(string.Empty,
                        isUnauthorized ? AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED : AppResources.PWD_CHANGED,
                        AppResources.OK);
                    await s.ShowAsync();
                    MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.ForcedLogout.ToString(), enPagesType.LoginPage);
                    view?.StopSpinningOperation();
                },
                async () =>
                {
                    showError = false;
                    var s = new SyncFusionAlert(string.Empty, AppResources.PASSWORD_EXPIRED_LP, AppResources.OK);
                    await s.ShowAsync();
                    view.OnActRequest(view.lcPagesType, enPageRequestType.GoChangePassword); ;
                    view?.StopSpinningOperation();
                });
            if (showError)
            {
                view?.StopSpinningOperation();
            }
            // A null response with no callback run shows the retry error.
            if (getFederation != null)
            {
                if (getFederation.GalsarelUserFederated == 0)
                {
                    if (isConsentNeeded)
                    {
                        // When consent is needed and a URL exists, the flow goes to the privacy
                        // policy with the user token, application token and URL. Without a URL it
                        // falls back to the terms page, the same result as when no consent is
                        // needed, which carries only the user token under AzureToken.
                        if (!string.IsNullOrEmpty(consentResponse?.Url))
                        {
                            view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.GetPrivacyPolicy,
                                new Dictionary<string, object>()
                                { { "UserToken", authenticationResult.AccessToken }, { "ApplicationToken", applicationToken.AccessToken }, { "PrivacyPolicy", consentResponse.Url } });
                        }
                        else //error getConsent
                        {
                            view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.GetTermsAndCondition,
                                new Dictionary<string, object>() { { "AzureToken", authenticationResult.AccessToken } });
                        }
                    }
                    else
                    {
                        view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.GetTermsAndCondition,
                            new Dictionary<string, object>() { { "AzureToken", authenticationResult.AccessToken } });
                    }
                }
                else
                {
                    view.ShowError(AppResources.FEDERATION_ACCOUNT_ALREADY_FEDERATED);
                }
            }
            else if (showError)
            {
                view.ShowError(AppResources.FEDERATION_ERROR_RETRY + Environment.NewLine + AppResources.TRY_LATER);
            }
        }
        
        /// <summary>
        /// Acquire the application token
        /// </summary>
        private async Task<ApplicationAuthenticationResult?> GetApplicativeToken()
        {
            try
            {
                var authContext = new AuthenticationContext($"https://login.microsoftonline.com/{Constants.ConsentTenantId}");
                var clientCredential = new ClientCredential(Constants.ConsentApplicationID, Constants.ConsentSecret);
                return await authContext.AcquireTokenAsync(Constants.ConsentAudienceId, clientCredential);
            }
            catch (Exception e)
            {
                TraceIt(nameof(UserNotFederatedViewModel), nameof(GetApplicativeToken), e.Message, cLogger.enLoggingType.Exception, e);
                return null;
            }
        }
    }
}
