/*
 * Builds the Account page in code as a vertical menu: three navigation buttons, a result label and
 * a delete-account button, drawn over a background image. Each button's click is bound by name to
 * a command on an AccountViewModel taken from the Bootstrapper, which also becomes the
 * BindingContext. The page also subscribes to the federation-disconnect-failure message and runs
 * the Action that comes with it. SetlblOpe shows a localized alert on the UI thread.
 */
using System;
using Xamarin.Forms;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Navigation;
using Galsarel.App.LibPages.UserManager.ViewModel;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Commons.Controls.PopUps;

namespace Galsarel.App.LibPages.UserManager.View
{
    public class AccountView : ViewBase
    {
        internal cAppData AppData = cAppData.Instance;
        public AccountView()
        {
            BindingContext = Bootstrapper.InstanceOf<AccountViewModel>();

            Title = AppResources.PAGENAME_ACCOUNT;

            // create predefined hmi menu
            var btnInfo = new ButtonNavigateLibPages(AppResources.ACCOUNT_INFO, ((int)enReferenceToPage.AccountInfoView).ToString())
            {
                // custom margin
                Margin = new Thickness(15, Device.OnPlatform<int>(30, 10, 10), 15, 0)
            };

            btnInfo.SetBinding(ButtonNavigateLibPages.ClickCommandProperty, new Binding("AccountInfoCommand"));

            var btnChangePassword = new ButtonNavigateLibPages(AppResources.ACCOUNT_CHANGE_PWD, ((int)enReferenceToPage.ChangePasswordView).ToString())
            {
                // custom margin
                Margin = new Thickness(15, 0, 15, 0)
            };

            btnChangePassword.SetBinding(ButtonNavigateLibPages.ClickCommandProperty, new Binding("ChangePasswordCommand"));

            var btnThirdPartyAccess = new ButtonNavigateLibPages(AppResources.THIRD_PARTIES_ACCESS, ((int)enReferenceToPage.ThirdPartiesAccessView).ToString())
            {
                // custom margin
                Margin = new Thickness(15, 0, 15, 0)
            };

            btnThirdPartyAccess.SetBinding(ButtonNavigateLibPages.ClickCommandProperty, new Binding("ThirdPartyCommand"));

            var lblOperation = new LabelActionResultLibPages
            {
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(15, 20, 15, 0)
            };

            // Color.FromRgba with integer arguments reads them as 0–255 byte values, so an alpha
            // of 191 makes the red button about 75% opaque over the background.
            var btnDelete = new DefaultButton(ImageOrientation.Left)
            {
                BackgroundColor = Color.FromRgba(216,58,66,191),
                Text = AppResources.ACCOUNT_DEL_ACCOUNT,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DefaultButton)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(15, 0, 15, 35)
            };

            btnDelete.SetBinding(DefaultButton.ClickCommandProperty, new Binding("DeleteAccountCommand"));

            var bk = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill,
            };

            // The four Auto rows stack the menu at the top; the Star row takes the remaining
            // height, and with VerticalOptions End the delete button sits at the bottom of the
            // page.
            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Star}
                },
                Children =
                {
                    { btnInfo, 0, 0 },
                    { btnChangePassword, 0, 1 },
                    { btnThirdPartyAccess, 0, 2 },
                    { lblOperation, 0, 3 },
                    { btnDelete, 0, 4 }
                }
            };

            // Both children go into the same single cell, so the menu grid is drawn over the
            // background image added before it.
            var content = new Grid();
            content.Children.Add(bk);
            content.Children.Add(grid);

            Content = content;

            // Expects a string sender and an Action payload; the page takes no action of its own
            // and only runs the callback it receives.
            MessagingCenter.Subscribe<string, Action>(this, CommunicationMessage.FederationDisconnectFail.ToString(), (sender, callback) =>
            {
                callback();
            });
        }

     
        /// <summary>
        /// keyString is a resource key resolved through AppResources.ResourceManager when the alert
        /// is shown; the message argument is not used. The dialog is shown inside
        /// BeginInvokeOnMainThread, so callers may invoke this from any thread.
        /// </summary>
        public  void SetlblOpe(string keyString, string message)
        {
            Device.BeginInvokeOnMainThread(async () =>
               {
                   var alert = new SyncFusionAlert(string.Empty, AppResources.ResourceManager.GetString(keyString), AppResources.OK);
                   await alert.ShowAsync();
               });
        }

    }

}
