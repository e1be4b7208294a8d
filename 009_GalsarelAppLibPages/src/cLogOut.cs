/*
 * Shows a logout page: one button and a result label stacked over a full-screen background image.
 * Pressing the button resets two shared fields in Thermostat.NotManagedFields and then raises a
 * Login request through the inherited OnActRequest. SetlblOpe lets outside code write the outcome
 * into the label, and it reacts only to the LOGOUTOK and LOGOUTKO keys.
 */
using System;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    using Common = Galsarel.App.Common;
    using Thermostat = Galsarel.App.Common.Thermostat;

    public class cLogOut : Common.cPageMasterTypeContent, IPageMaster
    {
        #region Variables
        Label lblOpe;
        internal Common.cAppData AppData;
        #endregion Variables

        #region Constructor
        public cLogOut(Common.enPagesType PagesType)
        {
            AppData = Galsarel.App.Common.cAppData.Instance;

            Title = "Logout";
            // The page type goes into the inherited field and is sent as the first argument of
            // OnActRequest when the button is pressed.
            lcPagesType = PagesType;

            Button cmdLogout = new Button()
            {
                Text = "Logout",
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };

            cmdLogout.Clicked += cmdLogout_Clicked;

            lblOpe = new Label();

            // The nested stacks put the button in its own horizontal row, with the result label
            // below it.
            StackLayout stkLogOut = new StackLayout()
            {
                Padding = new Thickness(5, 2, 0, 2),
                Orientation = StackOrientation.Vertical,
                Children =
                    {
                            new StackLayout
                            {
                                VerticalOptions=LayoutOptions.Center, Spacing=0,
                                Orientation=StackOrientation.Vertical,
                                Children= {
                                    new StackLayout {Orientation=StackOrientation.Horizontal,
                                        Children=
                                        {
                                            cmdLogout,
                                        }
                                } } } ,
                        lblOpe
                    }
            };

            var background = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill,
            };

            var layout = new AbsoluteLayout();
            // Both children use proportional bounds (0,0,1,1) with AbsoluteLayoutFlags.All, so
            // each fills the whole page.
            layout.Children.Add(background, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // Added after the image, so the controls are drawn on top of the background.
            layout.Children.Add(stkLogOut, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            this.Content = layout;
        }
        #endregion Constructor

        #region Functions

        public void SetlblOpe(string KeyString, string Message)
        {
            // KeyString is the resource's name, and is used again as the lookup key. Any other key
            // leaves the label unchanged.
            if (KeyString == nameof(Localization.AppResources.LOGOUTOK))
            {
                // The message is appended right after the localized text with no separator, so
                // resource text "A" and message "B" give "AB".
                lblOpe.Text = string.Format(Localization.AppResources.ResourceManager.GetString(KeyString) + Message);
            }
            else
            {
                if (KeyString == nameof(Localization.AppResources.LOGOUTKO))
                {
                    lblOpe.Text = string.Format(Localization.AppResources.ResourceManager.GetString(KeyString) + Message);
                }
            }
        }

        void cmdLogout_Clicked(object sender, EventArgs e)
        {
            // The timestamp is set to one minute before now and the mail is cleared before the
            // request is raised, so both are reset by the time OnActRequest runs.
            Common.Thermostat.NotManagedFields.disabledUserTstamp = System.DateTime.Now.AddMinutes(-1);
            Common.Thermostat.NotManagedFields.disabledUserMail = "";
            // Null data: this Login request carries no credentials.
            OnActRequest(lcPagesType, Common.enPageRequestType.Login, null);
        }

        #endregion Functions
    }
}
