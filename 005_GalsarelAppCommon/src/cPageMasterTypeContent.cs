/*
 * Base page that shows a busy or progress popup through Rg.Plugins.Popup, toasts through
 * Acr.UserDialogs, and success or error ConfirmationViews. It also raises page lifecycle and
 * result events tagged with the page's lcPagesType. Each public sync method runs its Do* worker
 * directly on the main thread, or queues it there otherwise. The sync workers share one popup
 * instance, the locker and the _isPoping flag. The async variants use the same popup but take no
 * lock and ignore _isPoping.
 */
using Acr.UserDialogs;
using Galsarel.App.Common.Controls;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galsarel.App.Common
{
    public abstract class cPageMasterTypeContent : ContentPage
    {
        /// <summary>
        /// This class only clears it: in OnAppearing and through the delayed timer in
        /// SetToFalseIsOperationRunning.
        /// </summary>
        protected bool IsOperationRunning { get; set; }

        /// <summary>
        /// Set while the busy popup is shown and cleared by either stop method.
        /// </summary>
        protected bool _isSpinningWheelRunning;
        public bool IsSpinningWheelRunning => _isSpinningWheelRunning;

        /// <summary>
        /// True once the popup is in determinate progress mode; cleared by the stop methods.
        /// </summary>
        protected bool _isSpinningWheelProgressAvailable;
        public bool IsSpinningWheelProgressAvailable => _isSpinningWheelProgressAvailable;

        /// <summary>
        /// Passed with every event this page raises, and used to decide whether the back button is
        /// blocked.
        /// </summary>
        public enPagesType lcPagesType;

        private IProgressDialog dlg;
        private string progressDescri;

        /// <summary>
        /// The one busy popup reused across show and progress calls; it is replaced whenever it is
        /// not found on the popup stack.
        /// </summary>
        private ProgressIndicatorPopupPage _busyIndicatorPopupPage;
        private ConfirmationView _confirmationView;

        private readonly double _screenWidth;
        private readonly double _screenHeight;

        /// <summary>
        /// Makes the sync show, progress and stop workers check the popup stack and _isPoping as
        /// one step.
        /// </summary>
        private readonly object locker = new object();

        protected ToolbarItem EmptyToolbarItem;

        /// <summary>
        /// Default delay in milliseconds used by the parameterless SetToFalseIsOperationRunning.
        /// </summary>
        protected int OperationDelay = 500;

        /// <summary>
        /// Set once PopAllAsync has started without being awaited. The old popup may still be on
        /// the stack then, so the next sync show pushes a fresh popup instead of reusing the one
        /// being removed.
        /// </summary>
        private bool _isPoping;

        public cPageMasterTypeContent()
        {
            EmptyToolbarItem = new ToolbarItem(string.Empty, string.Empty, () => { });
            ToolbarItems.Add(EmptyToolbarItem);
        }

        protected override bool OnBackButtonPressed()
        {
            // Block the back button on a root page other than login or start commissioning
            if (Navigation.NavigationStack.Count == 1 && lcPagesType != enPagesType.Login && lcPagesType != enPagesType.StartCommissioning)
            {
                // Returning true consumes the press. For example, a page that is alone on the
                // stack and is neither Login nor StartCommissioning stays put.
                return true;
            }
            return false;
        }

        protected override void OnDisappearing()
        {
            OnPageDisappearing(lcPagesType, this);
        }

        protected override void OnAppearing()
        {
            OnPageAppearing(lcPagesType, this);
            // Runs after subscribers of PageAppearing have been notified.
            IsOperationRunning = false;
        }

        public void ShowSpinningOperation(string message)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                DoShowSpinningOperation(message);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoShowSpinningOperation(message);
                });
            }
        }

        private void DoShowSpinningOperation(string message)
        {
            // Turns a popup left in determinate progress mode back into an indeterminate spinner
            // before it is reused.
            if (_busyIndicatorPopupPage != null && !_busyIndicatorPopupPage.IsIndeterminate)
            {
                _busyIndicatorPopupPage.SwitchProgressBarMode(true);
            }

            lock (locker)
            {
                // When the field is still null, Contains is false and a new popup is created. The
                // push is not awaited, so the popup appears later.
                if (!PopupNavigation.Instance.PopupStack.Contains(_busyIndicatorPopupPage) || _isPoping)
                {
                    _isPoping = false;

                    _busyIndicatorPopupPage = new ProgressIndicatorPopupPage();
                    _busyIndicatorPopupPage.SetMessage(message);
                    PopupNavigation.Instance.PushAsync(_busyIndicatorPopupPage);
                }
                else
                {
                    _busyIndicatorPopupPage?.SetMessage(message);
                }
            }
            _isSpinningWheelRunning = true;
        }

        public async Task ShowSpinningOperationAsync(string message)
        {
            await DoShowSpinningOperationAsync(message);
        }

        private async Task DoShowSpinningOperationAsync(string message)
        {
            if (_busyIndicatorPopupPage != null && !_busyIndicatorPopupPage.IsIndeterminate)
            {
                _busyIndicatorPopupPage.SwitchProgressBarMode(true);
            }

            // Unlike the sync worker, this version does not check _isPoping, so a popup still
            // being popped counts as present.
            if (!PopupNavigation.Instance.PopupStack.Contains(_busyIndicatorPopupPage))
            {
                _busyIndicatorPopupPage = new ProgressIndicatorPopupPage();
                _busyIndicatorPopupPage.SetMessage(message);
                await PopupNavigation.Instance.PushAsync(_busyIndicatorPopupPage);
            }
            else
            {
                _busyIndicatorPopupPage?.SetMessage(message);
            }


            _isSpinningWheelRunning = true;
        }

        public void StopSpinningOperation()
        {
            if (ThreadHelper.IsOnMainThread)
            {
                DoStopSpinningOperation();
            }
            else
            {
                Device.BeginInvokeOnMainThread(DoStopSpinningOperation);
            }
        }

        private void DoStopSpinningOperation()
        {
            lock (locker)
            {
                // Pops every popup on the stack, not only the busy indicator. _isPoping stays set
                // until the next DoShowSpinningOperation or DoShowProgress.
                if (PopupNavigation.Instance.PopupStack.Any())
                {
                    _isPoping = true;
                    // Not awaited, so the stack may still hold popups when the flags below are
                    // cleared.
                    PopupNavigation.Instance.PopAllAsync();
                }
            }
            _isSpinningWheelRunning = false;
            _isSpinningWheelProgressAvailable = false;
        }

        public async Task StopSpinningOperationAsync()
        {
            await DoStopSpinningOperationAsync();
        }

        private async Task DoStopSpinningOperationAsync()
        {

            if (PopupNavigation.Instance.PopupStack.Any())
            {
                // Awaited, so the stack is empty before the flags are cleared, and _isPoping is
                // left untouched.
                await PopupNavigation.Instance.PopAllAsync();
            }

            _isSpinningWheelRunning = false;
            _isSpinningWheelProgressAvailable = false;
        }


        public void ShowProgress(string text)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                DoShowProgress(text);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoShowProgress(text);
                });
            }
        }

        private void DoShowProgress(string text)
        {
            lock (locker)
            {
                // The same push-or-reuse rule as DoShowSpinningOperation, except a new popup gets
                // its message only after it is switched to progress mode below.
                if (!PopupNavigation.Instance.PopupStack.Contains(_busyIndicatorPopupPage) || _isPoping)
                {
                    _isPoping = false;

                    _busyIndicatorPopupPage = new ProgressIndicatorPopupPage();
                    PopupNavigation.Instance.PushAsync(_busyIndicatorPopupPage);
                }

                // The field is non-null here, because it was either found on the stack or just
                // created.
                if (_busyIndicatorPopupPage.IsIndeterminate)
                {
                    _busyIndicatorPopupPage.SwitchProgressBarMode(false);
                }

                _busyIndicatorPopupPage?.SetMessage(text);

                _isSpinningWheelProgressAvailable = true;
            }
        }

        public async Task ShowProgressAsync(string text)
        {
            await  DoShowProgressAsync(text);
        }

        private async Task DoShowProgressAsync(string text)
        {
            if (!PopupNavigation.Instance.PopupStack.Contains(_busyIndicatorPopupPage))
            {
                _busyIndicatorPopupPage = new ProgressIndicatorPopupPage();
                await PopupNavigation.Instance.PushAsync(_busyIndicatorPopupPage);
            }

            if (_busyIndicatorPopupPage.IsIndeterminate)
            {
                _busyIndicatorPopupPage.SwitchProgressBarMode(false);
            }

            _busyIndicatorPopupPage?.SetMessage(text);

            _isSpinningWheelProgressAvailable = true;
        }

        private void DoUpdateProgress(int percentage)
        {
            // Requires a prior ShowProgress or ShowSpinningOperation, since the field is used
            // without a null check.
            _busyIndicatorPopupPage.UpdateProgressPercentage(percentage);
        }

        public void UpdateProgress(int percentage)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                DoUpdateProgress(percentage);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoUpdateProgress(percentage);
                });
            }
        }

        private void DoShowToast(string message, int duration_ms = 2000)
        {
            // Null or empty messages are dropped silently, as in the success and error workers.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            // Reads the value as milliseconds, so 2000 becomes a two-second toast.
            var dur = new TimeSpan(0, 0, 0, 0, duration_ms);
            UserDialogs.Instance.Toast(message, dur);
        }

        public void ShowToast(string message, int duration_ms = 2000)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                DoShowToast(message, duration_ms);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoShowToast(message, duration_ms);
                });
            }
        }

        private void DoShowSuccess(string message, int duration_ms = 2000)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            // Uses a fixed 3000 for the view; the new instance is only kept in _confirmationView.
            _confirmationView = new ConfirmationView(true, message, 3000);
        }

        public void ShowSuccess(string message, int duration_ms = 2000)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                DoShowSuccess(message, duration_ms);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoShowSuccess(message, duration_ms);
                });
            }
        }

        private void DoShowError(string message, int duration_ms = 2000)
        {

            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the view is created only after a one-shot two-second timer, because
                // returning false stops the timer after its first tick.
                Device.StartTimer(new TimeSpan(0, 0, 2), () =>
                {
                    _confirmationView = new ConfirmationView(false, message, 3000);
                    return false;
                });
            }
            else
            {
                _confirmationView = new ConfirmationView(false, message, 3000);
            }
        }

        public void ShowError(string message, int duration_ms = 2000)
        {
            if (ThreadHelper.IsOnMainThread)
            {
                DoShowError(message, duration_ms);
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    DoShowError(message, duration_ms);
                });
            }
        }

        public void ShowError(string message, string errorCode, int duration_ms = 3000)
        {
            // For example, "Save failed" with code "E12" becomes "Save failed\nError: E12". The
            // call below resolves to the (string, int) overload.
            if(!string.IsNullOrEmpty(errorCode)) message = $"{message}\nError: {errorCode}";

            ShowError(message, duration_ms);
        }

        public delegate void FunctionResultEventHandler(enPagesType PagesType, enPageFunctionResult FunctionResultValue, Dictionary<string, object> Params);
        public event FunctionResultEventHandler FunctionResult;
        /// <summary>
        /// Raises FunctionResult tagged with this page's own lcPagesType.
        /// </summary>
        public void SetFunctionResult(enPageFunctionResult FunctionResultValue, Dictionary<string, object> Params = null)
        {
            OnFunctionResult(lcPagesType, FunctionResultValue, Params);
        }
        /// <summary>
        /// Public, so other code can raise the event with any page type.
        /// </summary>
        public void OnFunctionResult(enPagesType PagesType, enPageFunctionResult FunctionResultValue, Dictionary<string, object> Params = null)
        {
            if (this.FunctionResult != null)
                this.FunctionResult(PagesType, FunctionResultValue, Params);
        }

        public delegate void ActRequestEventHandler(enPagesType PagesType, enPageRequestType RequestType, Dictionary<string, object> Params);
        public event ActRequestEventHandler ActRequest;
        public void OnActRequest(enPagesType PagesType, enPageRequestType RequestType, Dictionary<string, object> Params = null)
        {
            if (this.ActRequest != null)
                this.ActRequest(PagesType, RequestType, Params);
        }

        public delegate void PageAppearingEventHandler(enPagesType PagesType, Page CurrentPage);
        public event PageAppearingEventHandler PageAppearing;
        public void OnPageAppearing(enPagesType PagesType, Page CurrentPage)
        {
            if (this.PageAppearing != null)
                this.PageAppearing(PagesType, CurrentPage);
        }

        public delegate void PageDisappearingEventHandler(enPagesType PagesType, Page CurrentPage);
        public event PageDisappearingEventHandler PageDisappearing;
        /// <summary>
        /// Removes every subscriber from all four events. Afterwards the lifecycle overrides still
        /// run but notify nobody.
        /// </summary>
        public void ClearEventHandlers()
        {
            PageDisappearing = null;
            PageAppearing = null;
            ActRequest = null;
            FunctionResult = null;
        }
        public void OnPageDisappearing(enPagesType PagesType, Page CurrentPage)
        {
            if (this.PageDisappearing != null)
                this.PageDisappearing(PagesType, CurrentPage);
        }

        protected void SetToFalseIsOperationRunning() => SetToFalseIsOperationRunning(OperationDelay);

        protected void SetToFalseIsOperationRunning(int delayInMilliseconds)
        {
            // Fires once after the delay. IsOperationRunning stays true until then; with the
            // default of 500 it is cleared about half a second later.
            Device.StartTimer(TimeSpan.FromMilliseconds(delayInMilliseconds), () =>
            {
                IsOperationRunning = false;
                return false; // True = Repeat again, False = Stop the timer
            });
        }
    }
}
