/*
 * Two consecutive information pages for a WPS connection step. Each shows a title, a picture, an
 * explanatory text and a back/next button strip over a stretched background image. Both derive
 * from cPageMasterTypeContent and remember the page type passed in, which they hand back through
 * OnActRequest so the owner of the page flow can decide what to show next. The first page asks for
 * Next, the second for Imsenable, and Back simply pops the navigation stack. Both buttons share
 * the IsOperationRunning flag, so one tap blocks any further tap on either button until the flag
 * is false again; SetToFalseIsOperationRunning is handed OperationDelay for that.
 */
using System;
using Galsarel.App.Common;
using Xamarin.Forms;

using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Localization;

namespace Galsarel.App.LibPages
{
    /// <summary>
    /// First page: uses "img_21.png" and the PAGE1 info text, and its Next button asks for
    /// enPageRequestType.Next.
    /// </summary>
    public class cWPSCarousel : cPageMasterTypeContent, IPageMaster
    {
        internal cAppData AppData = cAppData.Instance;
        public cWPSCarousel(enPagesType PagesType)
        {
            #region Props
            Title =	AppResources.PAGENAME_COMMISSIONING;
            // Stored so every request raised by this page identifies which page in the flow it
            // came from.
            lcPagesType = PagesType;
            #endregion
            #region Content

            LabelTitleLibPages lblTitle = new LabelTitleLibPages()
            {
                Text = AppResources.WPS_CONNECTION,
                Margin =new Thickness(10,5,10,0)
            };
            
            Image image = new Image() {  Source = ImageSource.FromFile("img_21.png"),Margin=new Thickness(10,20,10,0)  };

            LabelLibPages lblCont = new LabelLibPages()
            {
                Text = AppResources.WPS_CONNECTION_PAGE1_INFO1,
                Margin= new Thickness(10,20,10,10)
            };

            // Both navigation buttons are DefaultButtons showing only an icon, no text;
            // "img_06.png" is Back and "img_07.png" is Next.
            var btnGoBack = new DefaultButton(ImageOrientation.Left) { Source = "img_06.png", HorizontalOptions = LayoutOptions.Start };
            btnGoBack.Clicked += OnBackButtonClicked;

            var btnGoNext = new DefaultButton(ImageOrientation.Left) { Source = "img_07.png", HorizontalOptions = LayoutOptions.End };
            btnGoNext.Clicked += OnNextButtonClicked;

            var imgH = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };

            // Button strip: two equal star columns, with Back aligned to the start of the left
            // half and Next to the end of the right half, so they sit at opposite edges.
            Grid gridlens = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width=GridLength.Star},
                    new ColumnDefinition{Width=GridLength.Star}
                }
            };

            gridlens.Children.Add(btnGoBack, 0, 0);
            gridlens.Children.Add(btnGoNext, 1, 0);

            // Three Auto rows size to the title, picture and text; the last Star row takes the
            // remaining height, and the strip's End alignment pins the buttons to its bottom. The
            // top margin is 20 on iOS and 0 on Android and Windows Phone.
            Grid myGrid = new Grid { 
                RowDefinitions =   {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }                    
                },
                Margin = new Thickness(15,Device.OnPlatform(iOS:20,Android:0,WinPhone: 0),15,35)

            };


             myGrid.Children.Add(lblTitle, 0, 0);
             myGrid.Children.Add(image, 0, 1);
             myGrid.Children.Add(lblCont, 0, 2);             
             myGrid.Children.Add(gridlens, 0, 3);

            Grid grid = new Grid();

            // Added first so the background image is drawn behind the content grid in the same
            // cell.
            grid.Children.Add(imgH);
            grid.Children.Add(myGrid);

            Content = grid;
            #endregion

        }

        public void SetlblOpe(string KeyString, string Message)
        {
            
        }

        /// <summary>
        /// A tap while IsOperationRunning is true is dropped; otherwise the page raises its Next
        /// request with no extra data.
        /// </summary>
        void OnNextButtonClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true; //Avoid double click
                                           //Make page request to go next page
                OnActRequest(lcPagesType, enPageRequestType.Next, null);
                //Enable IsOperationRunning after delay
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true; //Avoid double click
                                           //Go back
                Navigation.PopAsync();
                // PopAsync is not awaited, so this call happens as soon as the pop starts, not
                // when it completes.
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }
    }

    /// <summary>
    /// Second page: same layout as cWPSCarousel with "img_16.png" and the PAGE2 info text; only its
    /// Next request differs.
    /// </summary>
    public class cWPSCarouselB : cPageMasterTypeContent, IPageMaster
    {
        internal cAppData AppData = cAppData.Instance;
        public cWPSCarouselB(enPagesType PagesType)
        {
            #region Props
            Title = AppResources.PAGENAME_COMMISSIONING;
            lcPagesType = PagesType;
            #endregion
            #region Content

            LabelTitleLibPages lblTitle = new LabelTitleLibPages()
            {
                Text = AppResources.WPS_CONNECTION,
                Margin = new Thickness(10, 5, 10, 0)
            };
            
            Image image = new Image() { Source = ImageSource.FromFile("img_16.png"),Margin=new Thickness(10,20,10,0) };


            LabelLibPages lblCont = new LabelLibPages()
            {
                Text = AppResources.WPS_CONNECTION_PAGE2_INFO1,
                Margin = new Thickness(10, 20, 10, 10)
            };

            var btnGoBack = new DefaultButton(ImageOrientation.Left) { Source = "img_06.png", HorizontalOptions = LayoutOptions.Start };
            btnGoBack.Clicked += OnBackButtonClicked;

            var btnGoNext = new DefaultButton(ImageOrientation.Left) { Source = "img_07.png", HorizontalOptions = LayoutOptions.End };
            btnGoNext.Clicked += OnNextButtonClicked;

            var imgH = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };

            Grid gridlens = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width=GridLength.Star},
                    new ColumnDefinition{Width=GridLength.Star}
                }
            };

            gridlens.Children.Add(btnGoBack, 0, 0);
            gridlens.Children.Add(btnGoNext, 1, 0);

            Grid myGrid = new Grid
            {
                RowDefinitions =   {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                },
                Margin = new Thickness(15, Device.OnPlatform(iOS: 20, Android: 0, WinPhone: 0), 15, 35)
            };


            myGrid.Children.Add(lblTitle, 0, 0);
            myGrid.Children.Add(image, 0, 1);
            myGrid.Children.Add(lblCont, 0, 2);
            
            myGrid.Children.Add(gridlens, 0, 3);

            Grid grid = new Grid();
            grid.Children.Add(imgH);

            grid.Children.Add(myGrid);

            Content = grid;
            #endregion

        }


        public void SetlblOpe(string KeyString, string Message)
        {
            
        }

        void OnNextButtonClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true; //Avoid double click
                // Asks for enPageRequestType.Imsenable instead of Next, leaving the owner of the
                // flow to pick the step that follows this page.
                OnActRequest(lcPagesType, enPageRequestType.Imsenable, null);
                //Enable IsOperationRunning after delay
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true; //Avoid double click
                //Go back
                Navigation.PopAsync();
                // As on the first page, the pop is not awaited and both buttons share the same
                // IsOperationRunning guard.
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }
    }
}
