/*
 * Backs the help page with two commands. One checks connectivity behind a spinner and then opens a
 * help web page in the browser. The other reports a ReportProblem function result for the current
 * page. Both raise IsOperationRunning before their work and release it through
 * SetToFalseIsOperationRunning after a delay. Each command's can-execute check reads that same
 * flag. Back presses are redirected through MessagingCenter to the pre-login, plant or no-plant
 * page, depending on login state and on whether any plant gateways are known.
 */
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using CheckConnectivity;

namespace Galsarel.App.LibPages.Help.ViewModels
{
    public class HelpViewModel : ViewModelBase
    {
        private readonly ICustomApp _customApp;
        private readonly cCheckConnectivity _cCheckConnectivity;

        public HelpViewModel(INavigator navigator)
        {
            Navigator = navigator;
            _customApp = DependencyService.Get<ICustomApp>();
            _cCheckConnectivity = DependencyService.Get<cCheckConnectivity>();

            // The customer-service handler is async, so it is wrapped in a lambda that awaits it;
            // the report handler is synchronous and is passed directly.
            this.CustomerServiceCommand = new Command(async () => await this.OnCustomerServiceCommand(), () => !this.IsOperationRunning);
            this.ReportProblemCommand = new Command(this.OnReportProblemCommand, () => !this.IsOperationRunning);
        }

        protected override void OnShowEvent()
        {
            base.OnShowEvent();
            // Each time the page is shown it broadcasts EnableSleepMode, with the view model's
            // name as the sender argument.
            MessagingCenter.Send(nameof(HelpViewModel), CommunicationMessage.EnableSleepMode.ToString());
        }

        public ICommand CustomerServiceCommand { get; set; }

        private async Task OnCustomerServiceCommand()
        {
            // The flag is raised before the spinner appears, so the can-execute check reads false
            // while the connectivity check runs.
            this.IsOperationRunning = true;

            var view = Navigator.View(this);
            if (view != null)
            {
                await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                var isConnected = await _cCheckConnectivity.CheckConnection();
                // The spinner is stopped before branching, so it is gone whether the browser opens
                // or an error is shown.
                await view.StopSpinningOperationAsync();

                if (isConnected)
                {
                    try
                    {
                        // Comparing the project number with this fixed string selects which of the
                        // two help URLs opens. A failure to start the browser is only traced, and
                        // the flow still goes on to release the flag.
                        if (Constants.ProjectNumber == "YOUR_PROJECT_NUMBER")
                            _customApp.StartBrowser(UrlConstants.CalberixHelpUrl);
                        else
                            _customApp.StartBrowser(UrlConstants.CalraviaHelpUrl);
                    }
                    catch (Exception ex)
                    {
                        TraceIt("HelpViewModel", "OnCustomerServiceCommand", ex.Message, cLogger.enLoggingType.Exception, ex);
                    }
                }
                else
                {
                    // With no connection the browser is not opened; an error message is shown
                    // instead, with a duration argument of 4000.
                    view.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 4000);
                }

                // Released after 1000 ms on both branches, so a second tap within that delay is
                // still ignored.
                SetToFalseIsOperationRunning(1000);
            }
        }

        public ICommand ReportProblemCommand { get; set; }

        private void OnReportProblemCommand()
        {
            IsOperationRunning = true;
            var page = Navigator.View(this);
            // The page reports ReportProblem tagged with its own page type; whatever handles
            // OnFunctionResult decides where to go next.
            page.OnFunctionResult(page.lcPagesType, enPageFunctionResult.ReportProblem);
            // Uses the base class's OperationDelay rather than the fixed 1000 used by the
            // customer-service command.
            SetToFalseIsOperationRunning(OperationDelay);
        }

        protected override bool OnBackButtonPressed()
        {
            // Logged-out users go back to the pre-login page. Every path sends a SideMenuNavigate
            // message and then returns true.
            if (!cAppData.Instance.IsLoggedState)
            {
                MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.PreLogin);
                return true;
            }

            // A null or empty gateway list means no plant is available, so the no-plant page is
            // chosen instead of the plant page.
            if (cAppData.Instance.PlantGatewaysInfo != null && cAppData.Instance.PlantGatewaysInfo.Any())
            {
                MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.Plant);
            }
            else
            {
                MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.SideMenuNavigate.ToString(), enPagesType.PlantNotSelected);
            }
            return true;
        }
    }
}
