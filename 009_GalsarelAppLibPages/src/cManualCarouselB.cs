/*
 * Builds a manual connection page and its layout: a title, an illustration, an info text, a Wi-Fi
 * settings link and Back/Next buttons drawn over a full-screen background. Back pops the
 * navigation stack. Next and the Wi-Fi link raise page requests through OnActRequest, each tagged
 * with the page type given to the constructor. Back and Next share the IsOperationRunning flag, so
 * a tap is ignored while an earlier one is still marked as running.
 */
using System;

using Xamarin.Forms;

using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.LibPages.Commons.Controls;
using CheckConnectivity;

namespace Galsarel.App.LibPages
{
    public class cManualCarouselB : cPageMasterTypeContent, IPageMaster
    {
        #region Members

        internal cAppData AppData = cAppData.Instance;

        /// <summary>
        /// Receives text only through SetlblOpe.
        /// </summary>
        private readonly LabelActionResultLibPages _lblOpe;

        #endregion

        #region Constructors
        public cManualCarouselB(enPagesType PagesType)
        {
            Title = Localization.AppResources.PAGENAME_COMMISSIONING;

            // Stored so that every request this page raises through OnActRequest carries the page
            // type it was created for.
            lcPagesType = PagesType;

            _lblOpe = new LabelActionResultLibPages();

            LabelTitleLibPages lblTitle = new LabelTitleLibPages
            {
                Text = Localization.AppResources.MANUAL_CONNECTION,
                Margin = new Thickness(10, 5, 10, 0)
            };

            Image myImage1 = new Image
            {
                Source = ImageSource.FromFile("img_17.png"),
                Margin = new Thickness(10, 10, 10, 0)
            };

            LabelLibPages lblInfo = new LabelLibPages
            {
                Text = Galsarel.App.LibPages.Localization.AppResources.MANUAL_CONNECTION_PAGE2_INFO1,
                Margin = new Thickness(10, 1, 10, 0)
            };

            LinkButtonLibPages cmdWiFiSettings = new LinkButtonLibPages
            {
                BackgroundColor = Color.Transparent,
                Font = Font.SystemFontOfSize(NamedSize.Medium),
                TextColor = Color.White,
                Text = Localization.AppResources.WIFI_SETTINGS,
                Margin = new Thickness(10, 1, 10, 0)
            };
            // Hidden on iOS, so the LocalWifiSetupStart request can only be raised on other
            // platforms.
            if (Device.RuntimePlatform == Device.iOS) cmdWiFiSettings.IsVisible = false;

            cmdWiFiSettings.Clicked += cmdWiFiSetting_Clicked;

            //Bottom area
            var cmdBack = new DefaultButton(ImageOrientation.Left)
            {
                Source = "img_06.png",
                HorizontalOptions = LayoutOptions.Start,
            };
            cmdBack.Clicked += OnBackButtonPressed;

            var cmdNext = new DefaultButton(ImageOrientation.Left)
            {
                Source = "img_07.png",
                HorizontalOptions = LayoutOptions.End,
            };
            cmdNext.Clicked += OnNextButtonPressed;

            //Main area
            Image image = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill,
            };

            // Two equal Star columns split the width in half: Back sits at the start of the left
            // half and Next at the end of the right half.
            Grid btnGrid = new Grid
            {

                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = GridLength.Star},
                    new ColumnDefinition { Width = GridLength.Star}
                },

                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End
            };
            btnGrid.Children.Add(cmdBack, 0, 0);
            btnGrid.Children.Add(cmdNext, 1, 0);



            // The four Auto rows size to their content and the Star fifth row takes the rest of
            // the height; btnGrid's VerticalOptions End then pins the buttons to the bottom.
            // Device.OnPlatform gives a top margin of 20 on iOS and 0 on Android and Windows
            // Phone.
            Grid grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Star }
                },

                Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35)
            };
            grid.Children.Add(lblTitle, 0, 0);
            grid.Children.Add(myImage1, 0, 1);
            grid.Children.Add(lblInfo, 0, 2);
            grid.Children.Add(cmdWiFiSettings, 0, 3);
            grid.Children.Add(btnGrid, 0,4);

            // Both children share the single cell; the background is added first, so the content
            // grid added after it is drawn on top.
            Grid mainGrid = new Grid();
            mainGrid.Children.Add(image);
            mainGrid.Children.Add(grid);

            Content = mainGrid;
        }
        public void SetlblOpe(string KeyString, string Message)
        {
            // Looks up the localized text for KeyString and appends Message. A key with no
            // resource gives null, which concatenates as empty, so only Message is shown.
            _lblOpe.Text = string.Format(Galsarel.App.LibPages.Localization.AppResources.ResourceManager.GetString(KeyString) + Message);
        }
        #endregion

        #region Events
        private void cmdWiFiSetting_Clicked(object sender, EventArgs e)
        {
            OnActRequest(lcPagesType, enPageRequestType.LocalWifiSetupStart);
        }

        private void OnBackButtonPressed(object sender, EventArgs e)
        {
            // While the flag is set, further taps do nothing. PopAsync is not awaited, so the
            // delayed reset is scheduled right away rather than after the pop finishes.
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                Navigation.PopAsync();

                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        private void OnNextButtonPressed(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;
                // Requests the AutoCarouselB step for this page type, then schedules the flag
                // reset.
                OnActRequest(lcPagesType, enPageRequestType.AutoCarouselB);
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }
        #endregion
    }
}
