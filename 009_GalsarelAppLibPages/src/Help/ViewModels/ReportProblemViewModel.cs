/*
 * Backs a screen where the user types a problem into Issue and then either sends it or opens a
 * help page in the browser. Both commands find their view through Navigator, refuse to start while
 * IsOperationRunning is set, check connectivity behind a spinner and report results as toasts on
 * the view. Sending is forwarded to the view as a SendEmail request that carries the text. Issue
 * is cleared after a successful send and whenever the page disappears.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using CheckConnectivity;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.ViewModel;
using Xamarin.Forms;

namespace Galsarel.App.LibPages.Help.ViewModels
{
    public class ReportProblemViewModel:ViewModelBase
    {
		readonly ICustomApp _customApp;
		private readonly cCheckConnectivity _cCheckConnectivity;
		string _issue;

        /// <summary>
        /// SendCommand's canExecute reads this value; OnSendCommand clears it for the length of a
        /// send and sets it back on both of its exit paths.
        /// </summary>
        public bool IsSendEnabled
		{
			get
			{
				return _isSendEnabled;
			}
			set
			{
				_isSendEnabled = value;
				OnPropertyChanged("IsSendEnabled");
			}
		}

		bool _isSendEnabled = true;

		public ReportProblemViewModel(INavigator navigator)
		{
			this.Navigator = navigator;
			_customApp = DependencyService.Get<ICustomApp>();
		    _cCheckConnectivity = DependencyService.Get<cCheckConnectivity>();
			CustomerServiceCommand = new Command(async () => await this.OnCustomerServiceCommand());
			SendCommand = new Command(async () => await this.OnSendCommand(), () => IsSendEnabled);
		}

		public String Issue
		{
			get
			{

				return _issue;
			}
			set
			{
				_issue = value;

				OnPropertyChanged("Issue");
			}
		}

		public ICommand CustomerServiceCommand { get; set; }

		async Task OnCustomerServiceCommand()
		{

			var view = Navigator.View<ReportProblemViewModel>(this);

			// A missing view or a running operation ends the command without touching the flag.
			if (view == null || IsOperationRunning) return;

			IsOperationRunning = true;

			await view.ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);

			var isConnected = await _cCheckConnectivity.CheckConnection();

			// The spinner is stopped before branching, so neither the browser nor the error toast
			// appears under it.
			await view.StopSpinningOperationAsync();

			if (isConnected)
			{
				try
				{
					// Constants.ProjectNumber decides which of two help URLs the browser opens.
					if (Constants.ProjectNumber == "<PROJECT_NUMBER>")
					{
						_customApp.StartBrowser(UrlConstants.CalberixHelpUrl);
					}
					else
					{
						_customApp.StartBrowser(UrlConstants.CalraviaHelpUrl);

					}
				}
				catch (Exception e)
				{
					// Only failures from the browser launch are caught here and logged; the flag
					// is still reset below.
					TraceIt("ReportProblemViewModel", "OnCustomerServiceCommand", e.Message, cLogger.enLoggingType.Exception, e);
				}
			}
			else
			{
				view.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 4000);
			}

			SetToFalseIsOperationRunning();
		}

		public ICommand SendCommand { get; set; }

		async Task OnSendCommand()
		{
		    // Cleared first so the command reports as not executable at once; the early return
		    // below restores it.
		    this.IsSendEnabled = false;

            var view = Navigator.View<ReportProblemViewModel>(this);


			if (view == null || IsOperationRunning)
			{
				this.IsSendEnabled = true;
				return;
			}

			IsOperationRunning = true;

			try
			{
				// IsNullOrWhiteSpace already covers null and empty text; for example, "   " shows
				// ReportProblemError and nothing is sent.
				if (string.IsNullOrEmpty(Issue) || string.IsNullOrWhiteSpace(Issue))
				{
					view.ShowError(AppResources.ReportProblemError, 4000);
				}
				else
				{

					await view.ShowSpinningOperationAsync(AppResources.CHECKING_CONNECTION);

					var isConnected = await _cCheckConnectivity.CheckConnection();

					await view.StopSpinningOperationAsync();

					if (isConnected)
					{
						await view.ShowSpinningOperationAsync(AppResources.SENDING_MESSAGE);

						// The text is copied before the background call, so later changes to Issue
						// do not alter what is sent.
						var message = Issue;

                        // Awaited: the success toast appears only after the handler has saved the
                        // log. The handler catches its own errors, so a failed save still ends in
                        // the success toast.
                        await Task.Run(() =>
                        {
                            view.OnActRequest(enPagesType.ContactLocalTechnician, enPageRequestType.SendEmail, new Dictionary<string, object>() { ["StringMessage"] = message });
                        });

						await view.StopSpinningOperationAsync();

						Issue = string.Empty;

						view.ShowSuccess(AppResources.OPERATION_COMPLETED, 3000);
					}
					else
					{
						view.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 4000);
					}

				}
			}
			catch (Exception ex)
			{
				// Any exception from the checks or the send stops the spinner and shows the
				// exception's own message, and execution then continues to the resets below.
				await view.StopSpinningOperationAsync();

				view.ShowError(ex.Message, 3000);
			}

			SetToFalseIsOperationRunning();

		    this.IsSendEnabled = true;
        }


        protected override void OnDissapearing()
        {
            base.OnDissapearing();

            // Clearing the text on disappear means the page opens with an empty field next time.
            Issue = string.Empty;
        }
    }
}
