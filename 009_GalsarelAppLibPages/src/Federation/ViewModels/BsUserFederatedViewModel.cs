/*
 * Handles the screen of an already linked account. Params supplies the user's email; one command
 * deletes the link through IFederationService, and another opens Constants.OptOutLink in the
 * browser through ICustomApp. Both commands share the IsOperationRunning guard, check connectivity
 * first, and wrap each remote call in a spinner on the page that Navigator returns for this view
 * model. Delete outcomes become MessagingCenter messages (home page, forced logout) or errors on
 * that page. IsDeleteFederationEnabled, which the delete command's CanExecute reads, is false
 * while the delete handler runs.
 */
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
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

namespace Galsarel.App.LibPages.Federation.ViewModels
{
    public class BsUserFederatedViewModel : ViewModelBase
    {
        /// <summary>
        /// The Params setter looks up this key; FederationSuccessViewModel uses the same string,
        /// and TermsAndCondViewModel uses it when it reports a successful post.
        /// </summary>
        public const string UserEmail = "userEmail";

        /// <summary>
        /// The constructor resolves these from DependencyService, so they may be null; the handlers
        /// null-check only the connectivity service and use the other two with the null-forgiving
        /// operator.
        /// </summary>
        private readonly IFederationService? _federationService;
        private readonly CheckConnectivity.cCheckConnectivity? _cCheckConnectivity;
        private readonly ICustomApp? _customApp;
        private string? _loggedUserEmail;
        private bool _isDeleteFederationEnabled = true;

        public BsUserFederatedViewModel(INavigator navigator)
        {
            Navigator = navigator;
            // The Command starts the async handler without awaiting it, so a second tap can arrive
            // while the first is pending; the IsOperationRunning check inside the handler turns
            // such a tap into a no-op.
            DeleteFederationCommand = new Command(async () => await OnDeleteFederationCommand(), () => IsDeleteFederationEnabled);
            ConnectedApplicationsCommand = new Command(async () => await OnConnectedApplicationsCommand());

            _federationService = DependencyService.Get<IFederationService>();
            _cCheckConnectivity = DependencyService.Get<CheckConnectivity.cCheckConnectivity>();
            _customApp = DependencyService.Get<ICustomApp>();
        }


        /// <summary>
        /// This works as a setter only, because the getter returns null. The dictionary must be
        /// non-null. With no userEmail key, LoggedUserEmail keeps its value; with {"userEmail":
        /// "x"}, it becomes "x".
        /// </summary>
        public Dictionary<string, object>? Params
        {
            get { return null; }
            set
            {
                if (value!.TryGetValue(UserEmail, out var param))
                {
                    LoggedUserEmail = param.ToString();
                }
            }
        }

        public string? LoggedUserEmail
        {
            get { return _loggedUserEmail; }
            set
            {
                _loggedUserEmail = value;
                OnPropertyChanged(nameof(LoggedUserEmail));
            }
        }
        public bool IsDeleteFederationEnabled
        {
            get { return _isDeleteFederationEnabled; }
            set
            {
                _isDeleteFederationEnabled = value;
                OnPropertyChanged(nameof(IsDeleteFederationEnabled));
            }
        }

        public ICommand DeleteFederationCommand { get; set; }
        private async Task OnDeleteFederationCommand()
        {
            // This is cleared at the start and set back to true at the end, both on the skipped
            // path and after the operation.
            IsDeleteFederationEnabled = false;

            var view = Navigator.View<BsUserFederatedViewModel>(this)!;
            // All work is skipped when the connectivity service is missing or another operation
            // holds IsOperationRunning; the flag is released only inside this block, where it was
            // taken.
            if (_cCheckConnectivity != null && !IsOperationRunning)
            {
                IsOperationRunning = true;

                await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                var isConnected = await _cCheckConnectivity.CheckConnection();
                await view.StopSpinningOperationAsync();

                if (isConnected)
                {
                    // This stays true unless a callback below runs. Each callback stops the
                    // spinner and shows its own alert, so the code after the await must neither
                    // stop the spinner again nor add the generic error. Because it is read after
                    // the await, it reflects only callbacks invoked before the call completes.
                    var showError = true;
                    await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                    // The first callback handles unauthorized access or a changed password and
                    // ends in a forced logout to the login page; the second handles an expired
                    // password and asks the page to go to change password.
                    var deleteFederation = await _federationService!.DeleteFederation(cAppData.Instance.Token!, cAppData.Instance.CurrentCulture!,
                        cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password,
                        async isUnauthorized =>
                        {
                            showError = false;
                            await view.StopSpinningOperationAsync();
                            var s = new SyncFusionAlert(string.Empty, isUnauthorized ? AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED : AppResources.PWD_CHANGED,
                                AppResources.OK);
                            await s.ShowAsync();
                            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.ForcedLogout.ToString(), enPagesType.LoginPage);
                        },
                        async () =>
                        {
                            showError = false;
                            await view.StopSpinningOperationAsync();
                            var s = new SyncFusionAlert(string.Empty, AppResources.PASSWORD_EXPIRED_LP, AppResources.OK);
                            await s.ShowAsync();
                            view.OnActRequest(view.lcPagesType, enPageRequestType.GoChangePassword);
                        });
                    if (showError)
                    {
                        await view.StopSpinningOperationAsync();
                    }
                    // The result is treated as a status code, with 0 meaning no result. For
                    // example, 200 and 440 both send the home-page message, and 440 also posts a
                    // FederationDisconnectFail action that shows the not-connected error on this
                    // view. 400, 401 or 500 show the third-party connection error, and any other
                    // non-zero code shows the retry error.
                    if (deleteFederation != 0)
                    {
                        if (deleteFederation == 200)
                        {
                            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.HomePage);
                        }
                        else if (deleteFederation is 400 or 401 or 500)
                        {
                            view.ShowError(AppResources.THIRD_PARTIES_CONNECTION_ERROR + Environment.NewLine + AppResources.TRY_LATER);
                        }
                        else if (deleteFederation == 440)
                        {
                            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.HomePage);
                            MessagingCenter.Send<string, Action>(string.Empty, CommunicationMessage.FederationDisconnectFail.ToString(),
                                () => { view?.ShowError(AppResources.FEDERATION_ACCOUNT_NOT_CONNECTED); });
                        }
                        else
                        {
                            view.ShowError(AppResources.FEDERATION_ERROR_RETRY + Environment.NewLine + AppResources.TRY_LATER);
                        }
                    }
                    else if (showError)
                    {
                        // A 0 result shows the retry error only when no callback has already
                        // reported the problem.
                        view.ShowError(AppResources.FEDERATION_ERROR_RETRY + Environment.NewLine + AppResources.TRY_LATER);
                    }
                }
                else
                {
                    view.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable);
                }
                SetToFalseIsOperationRunning();
            }
            IsDeleteFederationEnabled = true;
        }




        public ICommand ConnectedApplicationsCommand { get; set; }
        /// <summary>
        /// Opens Constants.OptOutLink in the browser after the same connectivity check and
        /// IsOperationRunning guard as the delete command; a browser failure is only logged and is
        /// not shown to the user.
        /// </summary>
        private async Task OnConnectedApplicationsCommand()
        {
            var view = Navigator.View<BsUserFederatedViewModel>(this);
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
                        _customApp!.StartBrowser(Constants.OptOutLink);
                    }
                    catch (Exception e)
                    {
                        TraceIt("BSUserFederatedViewModel", nameof(OnConnectedApplicationsCommand), e.Message, cLogger.enLoggingType.Exception, e);
                    }
                }
                else
                {
                    view.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 4000);
                }
                SetToFalseIsOperationRunning();
            }
        }
    }
}
