/*
 * Runs the federation terms-and-conditions page. Params supplies the application token, the user
 * token and the privacy-policy URL, and the confirm command can run only while the privacy box is
 * ticked. Confirming checks connectivity and then posts the consent through the consent service,
 * wrapping each wait in the view's spinner. Success is reported to the view as
 * FEDERATION_CONFIRM_TERMS_AND_CON along with the user token. The policy link instead asks the
 * view to open the URL in a web view, and both commands share the base IsOperationRunning flag as
 * a re-entry guard.
 */
using CheckConnectivity;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Federation.Common;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Essentials;
using Xamarin.Forms;
using FederationConstants = Galsarel.App.LibPages.Federation.Common.FederationConstants;

namespace Galsarel.App.LibPages.Federation.ViewModels
{
    public class AcceptTermsAndCondViewModel : ViewModelBase
    {
        /// <summary>
        /// Both services are resolved from DependencyService in the constructor, not injected.
        /// </summary>
        private readonly RESTsrv.Client.Federation.IConsentService _consentService;
        private readonly cCheckConnectivity _checkConnectivity;

        private bool _isPrivacyChecked;

        public const string UserToken = "UserToken";
        public const string ApplicationToken = "ApplicationToken";
        public const string PrivacyPolicy = "PrivacyPolicy";

        public AcceptTermsAndCondViewModel(INavigator navigator)
        {
            Navigator = navigator;
            
            // The predicate ties CanExecute to the privacy checkbox. The command does not await
            // the async lambda, so the IsOperationRunning check inside the handler is what ignores
            // double taps.
            ConfirmCommand = new Command(async () => await OnConfirmCommand(), () => IsPrivacyChecked);
            PrivacyPolicyLinkCommand = new Command(async () => await OnPrivacyPolicyLinkCommand());

            // OnConfirmCommand does nothing when no connectivity service was registered.
            _checkConnectivity = DependencyService.Get<cCheckConnectivity>();
            _consentService = DependencyService.Get<RESTsrv.Client.Federation.IConsentService>();
        }

        protected override void OnShowEvent()
        {
            // Unticks the box every time the page is shown, so consent has to be ticked again on
            // each visit.
            IsPrivacyChecked = false;
        }

        public bool IsPrivacyChecked
        {
            get { return _isPrivacyChecked; }
            set
            {
                _isPrivacyChecked = value;
                OnPropertyChanged("IsPrivacyChecked");
            }
        }

        public string ApplicationTokenValue { get; set; }
        public string UserTokenValue { get; set; }
        public string PrivacyPolicyValue { get; set; }

        /// <summary>
        /// Reading returns null, so the property only receives values. The three values are copied
        /// only when all three keys are present, because the &amp;&amp; chain stops at the first
        /// missing key; otherwise the earlier values stay. The dictionary must not be null, and a
        /// null entry under a present key throws on ToString.
        /// </summary>
        public Dictionary<string, object> Params
        {
            get { return null; }
            set
            {   
                if (value.TryGetValue(ApplicationToken, out object applicationToken) && value.TryGetValue(UserToken,
                        out var userToken) && value.TryGetValue(PrivacyPolicy, out var privacyPolicy))
                {
                    ApplicationTokenValue = applicationToken.ToString();
                    UserTokenValue = userToken.ToString();
                    PrivacyPolicyValue = privacyPolicy.ToString();
                }
            }
        }

        public ICommand ConfirmCommand { get; set; }

        async Task OnConfirmCommand()
        {
            var view = Navigator.View(this);
            // The flag is set before the first await, so a second tap arriving while the awaits
            // are pending is ignored.
            if (_checkConnectivity != null && !IsOperationRunning)
            {
                IsOperationRunning = true;
                view?.ShowSpinningOperation(Localization.AppResources.OPERATION_IN_PROGRESS);
                var connectionAvailable = await _checkConnectivity.CheckConnection();
                view?.StopSpinningOperation();

                if (connectionAvailable)
                {
                    view?.ShowSpinningOperation(Localization.AppResources.OPERATION_IN_PROGRESS);
                    // Posts consent for the privacy-policy constant using the tokens received
                    // through Params; false means the post failed.
                    var result = await _consentService.PostConsent(UserTokenValue, ApplicationTokenValue, Galsarel.App.Common.Thermostat.Constants.PrivacyPolicyConsent);
                    view?.StopSpinningOperation();
                    if (!result)
                    {
                        // The warning alert appears only when a view is attached; without one a
                        // failed post shows nothing.
                        if (view != null)
                        {
                            var alert = new SyncFusionAlert(Localization.AppResources.ALERT_WARNING_LP,
                                Localization.AppResources.FEDERATION_POST_ERROR, Localization.AppResources.OK);
                            await alert.ShowAsync();
                        }
                    }
                    else
                    {
                        // Reports success for the view's own page type and passes the user token
                        // under FederationConstants.AzureTokenParam.
                        view?.OnFunctionResult(view.lcPagesType, enPageFunctionResult.FEDERATION_CONFIRM_TERMS_AND_CON, new Dictionary<string, object>
                        {
                            {FederationConstants.AzureTokenParam, UserTokenValue},
                        });
                    }
                }
                else
                {
                    view?.ShowError(Localization.AppResources.LOGIN_KO_ConnectionUnavailable, 2000);
                }

                // Releases the guard through the base helper, on both the connected and the
                // offline path.
                SetToFalseIsOperationRunning(1000);
            }
        }

        public ICommand PrivacyPolicyLinkCommand { get; set; }

        async Task OnPrivacyPolicyLinkCommand()
        {
            // Same guard as the confirm command; the flag is released at the end whether or not
            // the link was opened.
            if (IsOperationRunning)
            {
                return;
            }

            IsOperationRunning = true;

            if (await CheckInternetConnection())
            {
                // With an empty or null policy URL, the tap does nothing beyond the connection
                // check.
                if (!string.IsNullOrEmpty(PrivacyPolicyValue))
                {
                    var view = Navigator.View(this);
                    var parameters = new Dictionary<string, object>
                    { { "URL2Start", PrivacyPolicyValue } };
                    // Requests web-view navigation, naming this page as the source and passing the
                    // policy URL under the URL2Start key.
                    view?.OnActRequest(enPagesType.FEDERATION_ACCEPT_TERMS_AND_COND, enPageRequestType.NAVIGATE_TO_WEB_VIEW, parameters);
                }
            }

            SetToFalseIsOperationRunning(1000);
        }

        /// <summary>
        /// Shows the spinner and the connection error itself, so callers only need the returned
        /// flag.
        /// </summary>
        async Task<bool> CheckInternetConnection()
        {
            var view = Navigator.View(this);
            view?.ShowSpinningOperation(Localization.AppResources.OPERATION_IN_PROGRESS);
            var connectionAvailable = await _checkConnectivity.CheckConnection();
            view?.StopSpinningOperation();
            if (!connectionAvailable)
            {
                view?.ShowError(Localization.AppResources.LOGIN_KO_ConnectionUnavailable, 2000);
            }

            return connectionAvailable;
        }

        protected override bool OnBackButtonPressed()
        {
            // Back is turned into a MessagingCenter broadcast on the SideMenuNavigate message name
            // with HOME as the target, then true is returned.
            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.HOME);

            return true;
        }
    }
}
