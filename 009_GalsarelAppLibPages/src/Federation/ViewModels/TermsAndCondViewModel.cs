/*
 * Handles the terms-and-conditions step. Params supplies the user's access token; confirm posts
 * the federation with it plus the stored app token, culture and login credentials; cancel or back
 * send the home-page message. Confirm checks connectivity, shows a spinner around each remote
 * call, and maps the response status to a ConfirmTermsAndConditionsOK result for the page, a
 * warning popup or a retry error. Session callbacks from the service instead force a logout or a
 * password change.
 */
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using RESTsrv.Client.Federation;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using IFederationService = RESTsrv.Client.Federation.IFederationService;

namespace Galsarel.App.LibPages.Federation.ViewModels
{
    public class TermsAndCondViewModel : ViewModelBase
    {
        /// <summary>
        /// UserNotFederatedViewModel passes the user's access token under this key with its
        /// GetTermsAndCondition result.
        /// </summary>
        public const string AzureToken = "AzureToken";

        private readonly IFederationService? _federationService;
        private readonly CheckConnectivity.cCheckConnectivity? _checkConnectivity;

        public TermsAndCondViewModel(INavigator navigator)
        {
            Navigator = navigator;

            // Both commands' CanExecute read IsOperationRunning, which each handler sets on entry.
            CancelTermsAndConditionsCommand = new Command(OnCancelTermsAndConditionsCommand, () => !IsOperationRunning);
            ConfirmTermsAndConditionsCommand = new Command(async () => await OnConfirmTermsAndConditionsCommand(), () => !IsOperationRunning);

            _federationService = DependencyService.Get<IFederationService>();
            _checkConnectivity = DependencyService.Get<CheckConnectivity.cCheckConnectivity>();
        }

        /// <summary>
        /// This stays null until Params supplies the AzureToken entry, and it is passed to
        /// PostFederation with the null-forgiving operator.
        /// </summary>
        public string? Authorization { get; set; }
        public Dictionary<string, object>? Params
        {
            get { return null; }
            set
            {
                if (value!.TryGetValue(AzureToken, out var param))
                    Authorization = param.ToString();
            }
        }

        public ICommand CancelTermsAndConditionsCommand { get; set; }
        private void OnCancelTermsAndConditionsCommand()
        {
            IsOperationRunning = true;
            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.HomePage);
            // The flag is released after OperationDelay rather than at once.
            SetToFalseIsOperationRunning(OperationDelay);
        }

        public ICommand ConfirmTermsAndConditionsCommand { get; set; }
        private async Task OnConfirmTermsAndConditionsCommand()
        {

            // The flag is taken before the view and connectivity checks and released at the end on
            // every path, including when the view or connectivity service is missing. The handler
            // itself does not test the flag; it relies on CanExecute.
            IsOperationRunning = true;

            var view = Navigator.View<TermsAndCondViewModel>(this);
            if (_checkConnectivity != null && view != null)
            {
                await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                var isConnected = await _checkConnectivity.CheckConnection();
                await view.StopSpinningOperationAsync();

                if (isConnected)
                {
                    // This stays true unless a callback runs; callbacks stop the spinner and show
                    // their own alert, so the generic error below is skipped for them.
                    var showError = true;
                    await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                    var postFederation = await _federationService!.PostFederation(cAppData.Instance.Token!, Authorization!,
                        cAppData.Instance.CurrentCulture!, cAppDataLogin.Instance.User!, cAppDataLogin.Instance.Password!,
                        async isUnauthorized =>
                        {
                            showError = false;
                            await view?.StopSpinningOperationAsync();
                            var s = new SyncFusionAlert(string.Empty,
                                isUnauthorized ? AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED : AppResources.PWD_CHANGED,
                                AppResources.OK);
                            await s.ShowAsync();
                            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.ForcedLogout.ToString(), enPagesType.LoginPage);
                        },
                        async () =>
                        {
                            showError = false;
                            await view?.StopSpinningOperationAsync();
                            var s = new SyncFusionAlert(string.Empty, AppResources.PASSWORD_EXPIRED_LP, AppResources.OK);
                            await s.ShowAsync();
                            view.OnActRequest(view.lcPagesType, enPageRequestType.GoChangePassword);
                        });
                    if (showError)
                    {
                        await view.StopSpinningOperationAsync();
                    }
                    // A null response shows the retry error only if no callback handled the call.
                    if (postFederation != null)
                    {
                        // For example, Status 201 reports ConfirmTermsAndConditionsOK with the
                        // returned mail under userEmail. 439 or 449 shows a warning popup with the
                        // post-error text and leaves the user on this page. 400, 401, 441, 500 and
                        // any other status show the retry error.
                        if (postFederation.Status == 201)
                        {
                            view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.ConfirmTermsAndConditionsOK,
                                new Dictionary<string, object>() { { "userEmail", postFederation.GalsarelMail } });
                        }
                        else if (postFederation.Status is 400 or 401 or 441 or 500)
                        {
                            view.ShowError(AppResources.FEDERATION_ERROR_RETRY + Environment.NewLine + AppResources.TRY_LATER);
                        }
                        else if (postFederation.Status is 439 or 449)
                        {
                            var s = new SyncFusionAlert(AppResources.ALERT_WARNING_LP, AppResources.FEDERATION_POST_ERROR, AppResources.OK);
                            await s.ShowAsync();
                        }
                        else
                        {
                            view.ShowError(AppResources.FEDERATION_ERROR_RETRY + Environment.NewLine + AppResources.TRY_LATER);
                        }
                    }
                    else if (showError)
                    {
                        view.ShowError(AppResources.FEDERATION_ERROR_RETRY + Environment.NewLine + AppResources.TRY_LATER);
                    }
                }
                else
                {
                    view.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable);
                }
            }
            SetToFalseIsOperationRunning();
        }

        /// <summary>
        /// Back leaves for the home page, as cancel does.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.HomePage);
            return true;
        }
    }
}
