/*
 * Builds a page with reset, replace and upgrade buttons and a result label, stacked over a
 * full-screen background image. The reset and replace buttons start hidden, so at first the user
 * sees only upgrade. All three buttons share one click handler, which picks the action by the
 * button's CommandType string. Only "DEVICE_UPDATE" sends a request: OnActRequest with SHOW_UPDATE
 * and an empty parameter dictionary. GetString looks up localized text, and SetlblOpe leaves the
 * label untouched.
 */
using System;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;
using System.Collections.Generic;

namespace Galsarel.App.AppManager.Thermostat
{
    public class cDeviceDevice : cPageMasterTypeContent, IPageMaster
    {
        /// <summary>
        /// Built in the constructor and placed below the buttons; SetlblOpe has an empty body, so
        /// it does not change this label.
        /// </summary>
        Label lblOpe;        

        internal cAppData AppData;
        /// <summary>
        /// AppData is taken from the cAppData singleton before the rest of the page is built.
        /// </summary>
        public cDeviceDevice(enPagesType PagesType)
        {
            AppData = cAppData.Instance;
            lcPagesType = PagesType;
            Title = AppResources.PAGENAME_DEVICE_DEVICE;

            ButtonNavigateLibPages cmdReset = new ButtonNavigateLibPages(AppResources.BUTTON_DEVICE_RESET, "DEVICE_RESET","")
            {
                IsVisible = false
            };
            cmdReset.Click += CmdAction_Click;
            ButtonNavigateLibPages cmdReplace = new ButtonNavigateLibPages(AppResources.BUTTON_DEVICE_REPLACE, "DEVICE_REPLACE","")
            {
                IsVisible = false
            };
            cmdReplace.Click += CmdAction_Click;
            
            // Its CommandType is "DEVICE_UPDATE", not "UPGRADE", and the handler's switch must
            // match this exact string.
            ButtonNavigateLibPages cmdUpgrade = new ButtonNavigateLibPages(AppResources.BUTTON_DEVICE_UPGRADE, "DEVICE_UPDATE","");
            cmdUpgrade.Click += CmdAction_Click;

            lblOpe = new LabelActionResultLibPages();

            //Commands
            StackLayout slDevice1 = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    new StackLayout
                    {
                        // These empty StackLayouts act only as vertical spacers: 5 units above the
                        // buttons and 20 units above the label.
                        HeightRequest = 5
                    },
                    cmdReset,
                    cmdReplace,
                    cmdUpgrade,
                    new StackLayout
                    {
                        HeightRequest = 20
                    },
                    lblOpe
                }
            };
            StackLayout slDevice = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(5, 10, 5, 0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    new AbsoluteLayout
                    {
                        // slDevice1 sits at x=0, y=0 with a proportional width of 1 (the full
                        // width) and a height set by its own content.
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        Children =
                        {           
                            {slDevice1,new Rectangle(0,0,1,AbsoluteLayout.AutoSize), AbsoluteLayoutFlags.WidthProportional}
                        }
                    }
                }
            };
            //<-- Background
            Image ImgBackGround = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            // Both branches of the conditional use OnPlatform(20, 0, 0), so the top padding is 20
            // on iOS and 0 on Android and Windows Phone on every platform check.
            StackLayout slBackGround = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding =
                    new Thickness(15,
                        Device.RuntimePlatform == Device.Android
                            ? Device.OnPlatform(20, 0, 0) //important, see the header stack for calc.
                            : Device.OnPlatform(20, 0, 0), 15, 0),
                Children =
                {
                    slDevice
                }
            };
            // Both children use proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All, so
            // each fills the page; the background comes first and is drawn beneath.
            Content = new AbsoluteLayout
            {
                Children = {
                        // Add the old content to the Absolute Layout.
                        { ImgBackGround, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All },
                        { slBackGround, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All }
                    }
            };
        }
        //BUTTON ROUTINES
        void CmdAction_Click(object sender, EventArgs e)
        {
            try
            {
            
            // A sender that is not a ButtonNavigateLibPages makes the cast throw, and the empty
            // catch below turns the click into a no-op.
            string st = ((ButtonNavigateLibPages)sender).CommandType;
            switch (st)
            {
                case "DEVICE_RESET":
                {

                    Dictionary<string, object> parameters = new Dictionary<string, object>()
                    {};


                    break;
                }
                case "DEVICE_REPLACE":
                {

                    Dictionary<string, object> parameters = new Dictionary<string, object>()
                    {};


                    break;
                }
                case "DEVICE_UPDATE":
                {

                    Dictionary<string, object> parameters = new Dictionary<string, object>() { };
                    // Sends SHOW_UPDATE with an empty dictionary, using this page's lcPagesType as
                    // the source.
                    OnActRequest(lcPagesType, enPageRequestType.SHOW_UPDATE, parameters);                        


                    break;
                }


                }
            }
            catch{};
        }

        //LIB PAGE IMPLEMENTATION
        public void SetlblOpe(string KeyString, string Message)
        {
        }
        /// <summary>
        /// Returns null for an unknown key and "" only when the lookup throws.
        /// </summary>
        public string GetString(string KeyString)
        {
            try{return AppResources.ResourceManager.GetString(KeyString);}
            catch{return "";}
        }
    }


}
