/*
 * Builds a commissioning page where the user picks between a manual option and a WPS option, then
 * goes back or forward. The two option images share one tap recognizer that flips
 * _valueImgOptTerm1 and swaps their image sources, so that field is the only record of the choice.
 * The Next handler reads the field to choose which request goes to OnActRequest. Both navigation
 * handlers use the inherited IsOperationRunning flag to ignore repeat taps while a request is
 * pending.
 */
using System;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Xamarin.Forms;
using Image = Xamarin.Forms.Image;

namespace Galsarel.App.LibPages
{
    public class cSelectMode : cPageMasterTypeContent, IPageMaster
    {
        /// <summary>
        /// Holds the current choice. It is 1 while the manual row shows img_11.png and the WPS row
        /// shows img_09.png, and 0 while the two are swapped. It starts at 1 to match the sources
        /// set at construction. OnNextButtonClicked sends NextPage for 1 and CommissioningWpsButton
        /// for any other value.
        /// </summary>
        private int _valueImgOptTerm1 = 1;
        internal cAppData AppData = cAppData.Instance;

        public cSelectMode(enPagesType PagesType)
        {
            Title = Localization.AppResources.PAGENAME_COMMISSIONING;
            lcPagesType = PagesType;

            #region image

            //Select Mode
            var imgOptManual = new Image { Source = ImageSource.FromFile("img_11.png"), WidthRequest = 28, HeightRequest = 28};
            var imgOptWPS = new Image { Source = ImageSource.FromFile("img_09.png"), WidthRequest = 28,HeightRequest = 28 };

            // One recognizer serves both images, so a tap on either image flips the state, even a
            // tap on the image already showing the selected source. For example, tapping the
            // manual image twice from the start goes 1, then 0, then back to 1.
            var clitkImgSetMode = new TapGestureRecognizer();
            clitkImgSetMode.Tapped += (sender, e) =>
                {
                    // The branch swaps both sources together, so the two rows always show opposite
                    // images.
                    if (_valueImgOptTerm1 == 0)
                    {
                        imgOptManual.Source = ImageSource.FromFile("img_11.png");
                        imgOptWPS.Source = ImageSource.FromFile("img_09.png");
                        _valueImgOptTerm1 = 1;
                    }
                    else
                    {
                        imgOptManual.Source = ImageSource.FromFile("img_09.png");
                        imgOptWPS.Source = ImageSource.FromFile("img_11.png");
                        _valueImgOptTerm1 = 0;
                    }
                };

            imgOptManual.GestureRecognizers.Add(clitkImgSetMode);
            imgOptWPS.GestureRecognizers.Add(clitkImgSetMode);

            #endregion  image

            var lblTitle = new LabelTitleLibPages
            {
                Text = Localization.AppResources.COMMISSIONING_SELECT_MODE_TITLE,
                Margin = new Thickness(10, 5, 10, 0)
            };

            var img6 = new Image { Source = ImageSource.FromFile("img_12.png"), Margin = new Thickness(10, 20, 10, 0) };

            var lblInfo2 = new LabelLibPages
            {
                Text = Localization.AppResources.COMMISSIONING_SELECT_MODE_INFO1,
                Margin = new Thickness(10, 20, 10, 0)
            };

            #region Option Group

            // Each option row puts its image before its label. Only the image has the tap
            // recognizer, so tapping the label text changes nothing.
            var stWifiStackLayout1 = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20, Margin = new Thickness(10, 10, 10, 0) };
            stWifiStackLayout1.Children.Add(imgOptManual);
            stWifiStackLayout1.Children.Add(new LabelLibPages { Text = Localization.AppResources.COMMISSIONING_SELECT_MODE_MANUAL, HorizontalTextAlignment = TextAlignment.Start});

            var stWifiStackLayout2 = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 20, Margin = new Thickness(10, 2, 10, 0) };
            stWifiStackLayout2.Children.Add(imgOptWPS);
            stWifiStackLayout2.Children.Add(new LabelLibPages { Text = Localization.AppResources.COMMISSIONING_SELECT_MODE_WPS, HorizontalTextAlignment = TextAlignment.Start });


            #endregion
            #region BackButton-Nextbutton

            var btnBack = new DefaultButton(ImageOrientation.AfterText) { Source = "img_06.png", HorizontalOptions = LayoutOptions.Start };
            btnBack.Clicked += OnBackButtonClicked;

            var btnNext = new DefaultButton(ImageOrientation.AfterText) { Source = "img_07.png", HorizontalOptions = LayoutOptions.End };
            btnNext.Clicked += OnNextButtonClicked;
            #endregion

            #region Background

            var imgBackGround = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };

            // Two equal star columns split the width between Back on the left and Next on the
            // right. VerticalOptions End keeps this button grid at the bottom of the star row it
            // is placed in.
            var grid = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End };

            grid.ColumnDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition {Width = GridLength.Star},
                new ColumnDefinition {Width = GridLength.Star}
            };

            grid.Children.Add(btnBack, 0, 0);
            grid.Children.Add(btnNext, 1, 0);

            // Device.OnPlatform gives a top margin of 20 on iOS and 0 on Android and Windows
            // Phone. The five Auto rows stack the title, picture, info text and the two option
            // rows. The last row is star-sized, so it takes the remaining height and holds the
            // button grid.
            var gridCommisinioing = new Grid
            {
                Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            gridCommisinioing.Children.Add(lblTitle, 0, 0);
            gridCommisinioing.Children.Add(img6, 0, 1);
            gridCommisinioing.Children.Add(lblInfo2, 0, 2);
            gridCommisinioing.Children.Add(stWifiStackLayout1, 0, 3);
            gridCommisinioing.Children.Add(stWifiStackLayout2, 0, 4);
            gridCommisinioing.Children.Add(grid, 0, 5);

            // The background image and the layout share one cell. The layout is added second, so
            // it draws on top of the background.
            var content = new Grid();
            content.Children.Add(imgBackGround);
            content.Children.Add(gridCommisinioing);

            Content = content;
            #endregion
        }

        /// <summary>
        /// Leaves the page unchanged, because this page has no label for operation messages.
        /// </summary>
        public void SetlblOpe(string KeyString, string Message)
        {
        }

        private void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                // Lock request buttons in order to avoid double clicking results in double calls to service
                IsOperationRunning = true;
                // PopAsync is not awaited, so the flag release below is requested while the pop
                // may still be running.
                Navigation.PopAsync();
                SetToFalseIsOperationRunning(OperationDelay);
            }

        }
       
        private void OnNextButtonClicked(object sender, EventArgs e)
        {   
            if (!IsOperationRunning)
            {
                // Lock request buttons in order to avoid double clicking results in double calls to service
                IsOperationRunning = true;

                // Only the selected option decides the request type, and no extra data is passed
                // with it.
                OnActRequest(lcPagesType,
                    _valueImgOptTerm1 == 1 ? enPageRequestType.NextPage : enPageRequestType.CommissioningWpsButton, null);
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }
    }

}
