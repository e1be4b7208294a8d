/*
 * Shows the start-of-commissioning page: a title, an info text, a result label and a start button.
 * Construction asks for sleep mode to be enabled over MessagingCenter. Pressing start shows a
 * spinner, then, on a background task, asks the controller for the next step and asks for sleep
 * mode to be disabled. The controller reports back through SetlblOpe and NavigateForward. The
 * hardware back button either jumps to the Zones page or needs two presses to leave.
 */
using System;
using Galsarel.App.Common;
using Galsarel.App.Common.Helpers;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    public class cStartCommissioning : cPageMasterTypeContent, IPageMaster
    {
        private const string ClassName = nameof(cStartCommissioning);

        readonly Label _lblOpe;
        /// <summary>
        /// Stores the time of the last back-press hint, in milliseconds since DateTime.MinValue.
        /// Its initial value of 0 lies far more than 4000 ms in the past, so the first press always
        /// shows the hint.
        /// </summary>
        double _lastBackPressTime;

        private readonly IAlert _alert;

        internal cAppData AppData = cAppData.Instance;

        public cStartCommissioning(enPagesType pagesType)
        {
            Title = AppResources.PAGENAME_COMMISSIONING;

            lcPagesType = pagesType;
            // Resolved once here, because OnBackButtonPressed needs it for the exit hint.
            _alert = DependencyService.Get<IAlert>();

            #region Labels

            var lblTitle = new LabelTitleLibPages
            {
                Text = AppResources.TITLE_STARTCOMMISSIONING,
                Margin = new Thickness(30, Device.OnPlatform(80, 60, 60), 30, 0)
            };

            var lblInfo = new LabelLibPages
            {
                Text = AppResources.INFO_START_COMMISSIONING,
                Margin = new Thickness(30, 60, 30, 0)
            };

            // Kept in a field so that SetlblOpe can write the controller's messages into the third
            // row.
            _lblOpe = new LabelActionResultLibPages
            {
                Margin = new Thickness(30, 5, 30, 0)
            };

            #endregion

            #region Evento

            #region Generales

            var btnConfirmar = new DefaultButton(ImageOrientation.AfterText)
            {
                Source = "img_04.png",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(15, 0, 15, 35)
            };

            btnConfirmar.Clicked += OnStartButtonClicked;

            var imgBackGround = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };

            var grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            grid.Children.Add(lblTitle, 0, 0);
            grid.Children.Add(lblInfo, 0, 1);
            grid.Children.Add(_lblOpe, 0, 2);
            grid.Children.Add(btnConfirmar, 0, 3);

            var content = new Grid();
            content.Children.Add(imgBackGround);
            content.Children.Add(grid);

            Content = content;

            #endregion

            #endregion

            // The sender is the class name string, not the page itself. Subscribers must register
            // with string as the sender type to receive this message.
            MessagingCenter.Send(ClassName, CommunicationMessage.EnableSleepMode.ToString());
        }

        /// <summary>
        /// The checks passed: the page's controller goes on to the next page.
        /// </summary>
        public void NavigateForward()
        {
            SetFunctionResult(enPageFunctionResult.Next);
        }

        public void SetlblOpe(string keyString, string message)
        {
            // Looks up the localized text for the key and appends the message. With a resource of
            // "Error: " and a message of "timeout", the label reads "Error: timeout". A key with
            // no resource adds nothing, because GetString returns null and Format writes null as
            // empty.
            _lblOpe.Text = string.Format("{0}{1}", AppResources.ResourceManager.GetString(keyString), message);
        }

        private async void OnStartButtonClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                // Force show spinning operation
                await ShowSpinningOperationAsync(AppResources.CHECKING_CONNECTION);

                // The request, the sleep-mode message and the flag release all run on a
                // thread-pool task, and the handler resumes only after that task finishes. The
                // flag release here uses a fixed 1000 rather than OperationDelay.
                await System.Threading.Tasks.Task.Factory.StartNew(
                    () =>
                    {
                        OnActRequest(lcPagesType, enPageRequestType.Next, null);
                        MessagingCenter.Send(ClassName, CommunicationMessage.DisableSleepMode.ToString());
                        SetToFalseIsOperationRunning(1000);
                    }
                );
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // When at least one gateway is known, back goes to the Zones page through the
            // side-menu message and the press is consumed. In that case the hint-and-exit logic
            // below is skipped.
            if (cAppData.Instance.PlantGatewaysInfo != null &&
                cAppData.Instance.PlantGatewaysInfo.Count > 0)
            {
                MessagingCenter.Send<object, enPagesType>(this, 
                    nameof(CommunicationMessage.SideMenuNavigate), enPagesType.Zones);
                return true;
            }

            // A first press, or one more than 4000 ms after the last hint, only shows the hint; a
            // second press inside 4 s exits. Example: hint at 10,000 ms, press at 12,500 ms exits.
            if (_lastBackPressTime < (DateTime.UtcNow - DateTime.MinValue).TotalMilliseconds - 4000)
            {
                _alert.LongAlert(AppResources.BACK_BUTTON_MESSAGE);
                _lastBackPressTime = (DateTime.UtcNow - DateTime.MinValue).TotalMilliseconds;
            }
            else
            {
                // This is set before the base handler runs, so the forced-background state is
                // already recorded when the press is let through.
                cAppData.Instance.IsForcedBackground = true;
                return base.OnBackButtonPressed();
            }
            // Returning true marks the press as handled, so a press that only shows the hint never
            // leaves the page.
            return true;
        }

    }
}
