/*
 * Shows the outcome of a user invite on a Xamarin.Forms page and hands control back to the home
 * thermostat page. The constructor logs an analytics event and builds the layout. SetDevice stores
 * the invite, and SetlblOpe fills the result label. The Exit button pops the page and passes the
 * stored invite under "InviteUser". The hardware back button pops without it.
 */
using System;
using System.Collections.Generic;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Xamarin.Forms;


namespace Galsarel.App.AppManager.Thermostat
{
    public class cNewInviteResult : cPageMasterTypeContent, IPageMaster
    {
        /// <summary>
        /// Created once in the constructor, so SetlblOpe can be called any time after construction.
        /// </summary>
        private readonly Label _lblOpe;

        /// <summary>
        /// Stays null until SetDevice is called. If it is never called, Exit sends a null value
        /// under "InviteUser".
        /// </summary>
        private cUserInvite _lcUserInvite;
        
        public cNewInviteResult(enPagesType PagesType)
        {
            #region >>>>>>>>>>>>>>>>>>>>>>>>>> CREATE VIEW <<<<<<<<<<<<<<<<<<<<<<<<<<

            lcPagesType = PagesType;

            this.Title = LibPages.Localization.AppResources.PAGENAME_INVITE;
            
            
            // Runs on every construction of the page, with empty strings for both extra event
            // arguments.
            DependencyService.Get<Common.CustomApp.ICustomApp>().FirebaseLogEvent(enFirebaseEvents.InviteResult, "", "");
            

            // Device.OnPlatform picks the top margin: 40 on iOS, 20 on Android and Windows Phone.
            var AppLogo = new Image
                { Source = "img_mail_badge.png", Margin = new Thickness(15, Device.OnPlatform(40, 20, 20), 15, 0) };
            
            var lblTitle1 = new LabelTitleLibPages()
            {
                Text = LibPages.Localization.AppResources.NEW_INVITE_RESULT_TITLE,
                Margin = new Thickness(15, 0, 15, 0)
            };

            var lblDescript1 = new LabelLibPages()
            {
                Text = LibPages.Localization.AppResources.NEW_INVITE_RESULT_LABEL1,
                Margin = new Thickness(15, 20, 15, 0),
                HorizontalTextAlignment = TextAlignment.Center
            };
                        
            
            _lblOpe = new LabelActionResultLibPages() { Margin = new Thickness(15, 10, 15, 0) };

            var cmdExit = new DefaultButton(ImageOrientation.Left)
            {
                Text = LibPages.Localization.AppResources.EXIT.ToUpper(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DefaultButton))
            };
            
            cmdExit.HorizontalOptions = LayoutOptions.FillAndExpand;
            cmdExit.VerticalOptions = LayoutOptions.End;
            cmdExit.Margin = new Thickness(15, 10, 15, 35);

            cmdExit.Clicked += cmdExit_Clicked;            

            var imgBackground = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            // The four Auto rows size to their content. The Star row takes the remaining height,
            // and with VerticalOptions End the Exit button rests at the bottom of the screen.
            var General = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star }
                }
            };

            General.Children.Add(AppLogo, 0, 0);
            General.Children.Add(lblTitle1, 0, 1);
            General.Children.Add(lblDescript1, 0, 2);
            General.Children.Add(_lblOpe, 0, 3);
            General.Children.Add(cmdExit, 0, 4);
            

            // The background image is added first, so it is drawn beneath the content grid in the
            // same single cell.
            Grid BackGr = new Grid();
            BackGr.Children.Add(imgBackground);
            BackGr.Children.Add(General);

            this.Content = BackGr;
            
            
            #endregion

        }

        void cmdExit_Clicked(object sender, EventArgs e)
        {            
            Dictionary<string, object> lcObjectPage = new Dictionary<string, object>(){{"InviteUser", _lcUserInvite}};

            // Exit pops back to the home thermostat page and carries the invite with it.
            OnActRequest(enPagesType.HomeThermostat, enPageRequestType.PopPage, lcObjectPage); 
        }

        public void SetDevice(cUserInvite userInvite)
        {
            _lcUserInvite = userInvite;
        }

        protected override bool OnBackButtonPressed()
        {
            // Back pops to the same page as Exit but passes no invite data. Returning true marks
            // the press as handled, so the platform's default back navigation does not also run.
            OnActRequest(enPagesType.HomeThermostat, enPageRequestType.PopPage, null);
            return true;
        }

        public void SetlblOpe(string keyString, string message)
        {
            // Braces in the combined resource text and message are shown as they are. GetString
            // gives null for an unknown key, which leaves only the message.
            _lblOpe.Text = LibPages.Localization.AppResources.ResourceManager.GetString(keyString) + message;
        }
    }
}
