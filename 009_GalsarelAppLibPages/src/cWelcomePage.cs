/*
 * Builds a welcome page with a title, a welcome text and two buttons that send requests to the
 * page's controller through OnActRequest. Start sends a Next request, and Cancel sends a
 * DeleteAccountRequest with EndCommissioning set to false. Both handlers check the inherited
 * IsOperationRunning flag, so a repeat tap is ignored while a request is pending. The controller
 * can also hand the page a user with SetUser and then change that user's contract revision with
 * SetContractVersion.
 */
using System;
using System.Collections.Generic;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Xamarin.Forms;
using RESTsrv.Client;

namespace Galsarel.App.LibPages
{
    public class cWelcomePage : cPageMasterTypeContent, IPageMaster
    {
        /// <summary>
        /// Set only by SetUser, and stays null until that is called.
        /// </summary>
        private cUser lcUser;
        internal cAppData AppData = cAppData.Instance;

        public cWelcomePage(enPagesType PagesType)
        {
            Title = Localization.AppResources.TITLE_WELCOME;
            lcPagesType = PagesType;

            #region Labels

            var lblTitle = new LabelTitleLibPages
            {
                Text = Localization.AppResources.TITLE_WELCOME,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };

            var lblInfo = new LabelLibPages
            {
                Text = Localization.AppResources.WELCOME_TEXT
            };

            #endregion

            #region Button

            // The buttons bind commands rather than Clicked events, which is why their handlers
            // take no sender or event arguments.
            var btnLogIn = new DefaultButton(ImageOrientation.AfterText)
            {
                Source = "btn_login.png",
                Text = Localization.AppResources.START,
                HorizontalOptions = LayoutOptions.Start,
                ClickCommand = new Command(OnGotItClicked)
            };

            var btnCancel = new DefaultButton(ImageOrientation.AfterText)
            {
                Source = "img_Cancel.png",
                Text = Localization.AppResources.CANCEL,
                BackgroundColor = BelsavoColor.Red,
                HorizontalOptions = LayoutOptions.End,
                ClickCommand = new Command(OnDeleteAccountClicked)
            };

            var imgBackGround = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };

            var gridButtonPage = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.End
            };

            gridButtonPage.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = GridLength.Star},
                new ColumnDefinition {Width = GridLength.Star}
            };

            gridButtonPage.Children.Add(btnLogIn, 0, 0);
            gridButtonPage.Children.Add(btnCancel, 1, 0);

            // The title row is fixed at 220 high and the button row at 92 high. The star row
            // between them gives the welcome text all the remaining height.
            var gridPage = new Grid
            {
                Margin = new Thickness(15, 15, 15, 35),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = 220},
                    new RowDefinition { Height = GridLength.Star},
                    new RowDefinition { Height = 92}
                }
            };

            gridPage.Children.Add(lblTitle, 0, 0);
            gridPage.Children.Add(lblInfo, 0, 1);
            gridPage.Children.Add(gridButtonPage, 0, 2);

            var contentPage = new Grid();
            contentPage.Children.Add(imgBackGround);
            contentPage.Children.Add(gridPage);

            Content = contentPage;
            #endregion
        }

        private void OnDeleteAccountClicked()
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                // Unlike Start, this request carries data: a one-entry dictionary with
                // EndCommissioning set to false.
                OnActRequest(lcPagesType, enPageRequestType.DeleteAccountRequest, new Dictionary<string, object> { { "EndCommissioning", false } });
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        /// <summary>
        /// Has no effect, because this page shows no operation messages.
        /// </summary>
        public void SetlblOpe(string KeyString, String Message)
        {
        }

        public void SetUser(cUser User)
        {
            lcUser = User;
        }

        /// <summary>
        /// Writes to the user stored by SetUser, so it must be called after SetUser; while lcUser
        /// is still null, this line throws NullReferenceException.
        /// </summary>
        public void SetContractVersion(int NewVersion)
        {
            lcUser.ContractRev = NewVersion;
        }

        private void OnGotItClicked()
        {
            if (!IsOperationRunning)
            {
                // Lock request buttons in order to avoid double clicking results in double calls to service
                IsOperationRunning = true;

                // Start passes no data, so the controller gets only the page type and the Next
                // request.
                OnActRequest(lcPagesType, enPageRequestType.Next, null);
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }
    }

}
