/*
 * Builds a manual connection page that asks which colour the device's WiFi sign shows, with one
 * button per colour. The white button sends a Next request to the controller through OnActRequest.
 * It adds a DeviceWifiChange flag only when this page is the only page on its navigation stack.
 * The blue button instead asks the INewVersionInfoService from the dependency service to show its
 * page. No Title is set here.
 */
using Galsarel.App.Common;
using System;
using System.Collections.Generic;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Service;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    public class cVersionPick : cPageMasterTypeContent, IPageMaster
    {
        /// <summary>
        /// Receives the controller's messages through SetlblOpe.
        /// </summary>
        private readonly LabelActionResultLibPages _lblOpe;

        public cVersionPick(enPagesType pagesType)
        {
            lcPagesType = pagesType;

            _lblOpe = new LabelActionResultLibPages();

            #region Labels

            var lblTitle = new LabelTitleLibPages
            {
                Text = Localization.AppResources.MANUAL_CONNECTION,
                Margin = new Thickness(10, 5, 10, 0)
            };


            var imgWifiSignColor = new Image
            {
                Source = ImageSource.FromFile("Group.png"),
                Margin = new Thickness(10, 20, 10, 0)
            };

            var lblWifiSignTitle = new LabelLibPages
            {
                Text = Localization.AppResources.COMMISSIONING_WIFI_SIGN_COLOR,
                Margin = new Thickness(10, 20, 10, 10)
            };

            #endregion

            #region Eventos Color

            var btnWifiSignColor = new DefaultButton(ImageOrientation.AfterText)
            {
                Text = Localization.AppResources.COMMISSIONING_WIFI_SIGN_BLUE,
                HorizontalOptions = LayoutOptions.Start
            };

            // The blue button calls cmdBack_Clicked, which opens the new-version page and does not
            // use the IsOperationRunning flag that the white button's handler checks.
            btnWifiSignColor.Clicked += cmdBack_Clicked;

            var btnSignWhite = new DefaultButton(ImageOrientation.AfterText)
            {
                Text = Localization.AppResources.COMMISSIONING_WIFI_SIGN_WHITE,
                HorizontalOptions = LayoutOptions.End
            };

            btnSignWhite.Clicked += OnNextButtonClicked;

            #endregion

            #region Background

            var imgBackGround = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };

            var gridButton = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand, 
                VerticalOptions = LayoutOptions.End
            };

            gridButton.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = GridLength.Star},
                new ColumnDefinition {Width = GridLength.Star}
            };

            gridButton.Children.Add(btnWifiSignColor, 0, 0);
            gridButton.Children.Add(btnSignWhite, 1, 0);

            // Three Auto rows hold the title, the image and the question. A final star row takes
            // the remaining height, and the button grid, set to VerticalOptions End, sits at its
            // bottom.
            var mainGrid = new Grid
            {
                Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Star},
                    
                }
            };
            mainGrid.Children.Add(lblTitle, 0, 0);
            mainGrid.Children.Add(imgWifiSignColor, 0, 1);
            mainGrid.Children.Add(lblWifiSignTitle, 0, 2);
            mainGrid.Children.Add(gridButton, 0, 3);


            var content = new Grid();
            content.Children.Add(imgBackGround);
            content.Children.Add(mainGrid);
            Content = content;

            #endregion
        }

        public void SetlblOpe(string keyString, string message)
        {
            // Places the localized text for keyString first, followed by the message, as one
            // string.
            _lblOpe.Text = string.Format(Localization.AppResources.ResourceManager.GetString(keyString) + message);
        }

        private void OnNextButtonClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                // Lock request buttons in order to avoid double clicking results in double calls to service
                IsOperationRunning = true;

                var informationDictionary = new Dictionary<string, object>();

                // A stack count of 1 means this page is the only page on its navigation stack.
                // Only in that case does the controller receive DeviceWifiChange set to true.
                if (Navigation.NavigationStack.Count == 1)
                {
                    informationDictionary.Add("DeviceWifiChange", true);
                }

                // The count is checked again here with the same test as above. So whenever the
                // flag was added, the dictionary is sent; with a deeper stack, the empty
                // dictionary is dropped and null is sent.
                OnActRequest(lcPagesType, enPageRequestType.Next, 
                    Navigation.NavigationStack.Count == 1 ? informationDictionary : null);
                
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        private void cmdBack_Clicked(object sender, EventArgs e)
        {
            // Get returns the platform's registered implementation, and the call assumes one has
            // been registered.
            DependencyService.Get<INewVersionInfoService>().ShowNewVersionInfoPage();
        }
    }
}
