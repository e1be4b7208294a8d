/*
 * Builds a page that shows a column of navigation buttons, a result label and a red delete button
 * over a full-screen background image. Each navigation button sends its click to one handler,
 * which picks the action by the button's CommandType string. The USER and DEVICE actions pass the
 * device stored by SetDevice to OnActRequest under the key "DeviceSelected". SetDevice should
 * therefore run before any button is clicked. The host calls SetlblOpe and GetString to show and
 * look up localized text.
 */
using System;
using System.Collections.Generic;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using Xamarin.Forms;

namespace Galsarel.App.AppManager.Thermostat
{
    public class cDeviceData : cPageMasterTypeContent, IPageMaster
    {
        /// <summary>
        /// Set only by SetDevice and null until then, so a click before SetDevice sends a null
        /// "DeviceSelected" value.
        /// </summary>
        private cDeviceThermostatStatus lcDevice;

        /// <summary>
        /// Created once in the constructor and placed in grid row 3; SetlblOpe writes its text.
        /// </summary>
        private readonly Label _lblOpe;
        //INITIALIZATION
        internal cAppData AppData = cAppData.Instance;
        public cDeviceData(enPagesType PagesType)
        {
            Title = "DeviceData";

            // lcPagesType comes from the base class and is sent as the source page type with every
            // OnActRequest.
            lcPagesType = PagesType;

            // Hidden at start; the top margin from Device.OnPlatform is 25 on iOS and 5 on Android
            // and Windows Phone.
            var cmdUsers = new ButtonNavigateLibPages(AppResources.BUTTON_DEVICE_USERS, "USER", string.Empty)
            {
                Margin = new Thickness(15, Device.OnPlatform(25, 5, 5), 15, 0),
                IsVisible = false
            };
            // All three navigation buttons share CmdAction_Click, which tells them apart by the
            // CommandType passed as the second constructor argument ("USER", "DEVICE",
            // "SETTINGS").
            cmdUsers.Click += CmdAction_Click;

            var cmdDevice = new ButtonNavigateLibPages(AppResources.BUTTON_DEVICE_DEVICE, "DEVICE", string.Empty)
            {
                Margin = new Thickness(15, 0, 15, 0)
            };
            cmdDevice.Click += CmdAction_Click;
            var cmdSettings = new ButtonNavigateLibPages(AppResources.BUTTON_DEVICE_SETTINGS, "SETTINGS", string.Empty)
            {
                Margin = new Thickness(15, 0, 15, 0),
                IsVisible = false
            };
            cmdSettings.Click += CmdAction_Click;

            _lblOpe = new LabelActionResultLibPages
            {
                Margin = new Thickness(15, 20, 15, 0)
            };

            // Hidden at start; VerticalOptions End inside the star-height row keeps it at the
            // bottom of the page.
            var cmdDel = new DefaultButton(ImageOrientation.Vector)
            {
                Text = AppResources.DELETE_DEVICE.ToUpper(),
                BackgroundColor = Color.FromRgb(216, 58, 66),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(15, 0, 15, 35),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DefaultButton)),
                IsVisible = false
            };
            cmdDel.Clicked += CmdDelDevice_Clicked;

            Image ImgBackground = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };
            // Four Auto rows take only their content's height and the final Star row takes what
            // remains, which lets the delete button sit at the bottom.
            Grid slFourWayGrid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star}
                }
            };

            // Rows 0 to 4 hold users, device, settings, label and delete in that order; hidden
            // buttons take no space in their Auto rows.
            slFourWayGrid.Children.Add(cmdUsers,0,0);
            slFourWayGrid.Children.Add(cmdDevice,0,1);
            slFourWayGrid.Children.Add(cmdSettings,0,2);
            slFourWayGrid.Children.Add(_lblOpe,0,3);
            slFourWayGrid.Children.Add(cmdDel, 0, 4);

            // Both children share cell 0,0, so they overlap; the background is added first and is
            // drawn beneath the button grid.
            Grid RootView = new Grid
            {
                Children = {
                        { ImgBackground, 0, 0 },
                        { slFourWayGrid, 0, 0 }
                    }
            };

            Content = RootView;
        }

        //BUTTON ROUTINES
        void CmdAction_Click(object sender, EventArgs e)
        {
            try
            {
                // If the sender is not a ButtonNavigateLibPages, the cast throws, the empty catch
                // swallows it, and the click does nothing.
                string st = ((ButtonNavigateLibPages)sender).CommandType;
                switch (st)
                {
                    case "USER":
                        {
                            var parameters = new Dictionary<string, object>
                            {
                                {"DeviceSelected", lcDevice}
                            };
                            // Asks the host to show the users list for the stored device.
                            OnActRequest(lcPagesType, enPageRequestType.SHOW_USERS_LIST, parameters);
                            break;
                        }
                    case "DEVICE":
                        {

                            var parameters = new Dictionary<string, object>
                            {
                                {"DeviceSelected", lcDevice}
                            };
                            // Asks the host to show the device list, passing the same
                            // "DeviceSelected" entry.
                            OnActRequest(lcPagesType, enPageRequestType.SHOW_DEVICE_LIST, parameters);
                            break;
                        }
                    case "SETTINGS":
                        {
                            var parameters = new Dictionary<string, object>
                            {
                                {"DeviceSelected", lcDevice}
                            };

                            break;
                        }
                }
            }
            catch{};
        }

        /// <summary>
        /// An async void event handler that waits for the user's answer in the confirmation alert
        /// before going on.
        /// </summary>
        private async void CmdDelDevice_Clicked(object sender, EventArgs e)
        {
            var title = AppResources.ALERT_WARNING;
            var accept = AppResources.ALERT_ACCEPT;
            var cancel = AppResources.ALERT_CANCEL;
            var message = AppResources.CONFIRM_DELETE_DEVICE; 
            var alert = new SyncFusionAlert(title, message, accept, cancel);
            // The block below runs only when ShowAsync returns true.
            if (await alert.ShowAsync())
            {
                var parameters = new Dictionary<string, object>();
                
            }
        }
        //LIB PAGE IMPLEMENTATION
        public void SetlblOpe(string KeyString, string Message)
        {
            // ResourceManager.GetString returns null for an unknown key, and null concatenated
            // with Message gives just Message; for example, a missing key with Message "OK" shows
            // "OK".
            _lblOpe.Text = String.Format(AppResources.ResourceManager.GetString(KeyString) + Message);
        }

        public string GetString(string KeyString)
        {
            try
            {
                // An unknown key gives null, not "".
                return AppResources.ResourceManager.GetString(KeyString);
            }                
            catch
            {
                // An empty string is returned only when the lookup throws, for example on a null
                // key.
                return "";
            }
        }

        public bool SetDevice(cDeviceThermostatStatus device)
        {
            try
            {
                // The field is assigned before Name is read, so a null device leaves lcDevice null
                // and returns false through the catch.
                lcDevice = device;
                Title = device.Name;
                return true;
            }
            catch
            {
                return false;
            }
        }

    }
}
