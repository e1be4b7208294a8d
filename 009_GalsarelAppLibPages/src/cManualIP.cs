/*
 * Collects an IPv4 address in four numeric entries and hands it to commissioning. Each edit caps
 * an entry at three characters and clears its red highlight and the message label. Next checks
 * Wi-Fi, rejects empty fields, validates each octet with checkIP and marks bad ones. Otherwise it
 * wraps the dotted address in a cUPNPDevice and sends it with a LocalCommission request from a
 * background task, under a spinner. Back sends CommissionStop instead. Both buttons share the
 * IsOperationRunning guard, and SetActionInError is the public way to leave the busy state after a
 * failed attempt.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using Xamarin.Forms;

using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.LibPages.Commons.Controls;
using CheckConnectivity;

namespace Galsarel.App.LibPages
{
    public class cManualIP : cPageMasterTypeContent, IPageMaster
    {
        #region Members

        internal cAppData AppData = cAppData.Instance;

        /// <summary>
        /// Shows validation errors and clears on any edit. SetActionInError also re-shows its
        /// current text as an error.
        /// </summary>
        private readonly LabelActionResultLibPages _lblOpe;
        private readonly EntryLibPages _txtIP1;
        private readonly EntryLibPages _txtIP2;
        private readonly EntryLibPages _txtIP3;
        private readonly EntryLibPages _txtIP4;
        /// <summary>
        /// Created already running but hidden, so toggling IsVisible alone shows or hides the
        /// animation.
        /// </summary>
        private readonly ActivityIndicator _myActivityIndicator;
        private readonly DefaultButton _cmdNext;
        private readonly DefaultButton _cmdBack;

        #endregion

        #region Constructors
        public cManualIP(enPagesType PagesType)
        {
            // Kept so every OnActRequest call from this page is tagged with the page type it was
            // built for.
            lcPagesType = PagesType;
            Title = Localization.AppResources.PAGENAME_COMMISSIONING;

            _txtIP1 = new EntryLibPages
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric,
                BackgroundColor = BelsavoColor.White20
            };
            _txtIP1.TextChanged += Entry_TextChanged;

            _txtIP2 = new EntryLibPages
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric,
                BackgroundColor = BelsavoColor.White20
            };
            _txtIP2.TextChanged += Entry_TextChanged;

            _txtIP3 = new EntryLibPages
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric,
                BackgroundColor = BelsavoColor.White20
            };
            _txtIP3.TextChanged += Entry_TextChanged;

            _txtIP4 = new EntryLibPages
            {
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Numeric,
                BackgroundColor = BelsavoColor.White20
            };
            _txtIP4.TextChanged += Entry_TextChanged;

            // Four equal Star columns, one per octet, left to right in address order.
            Grid grdPassword = new Grid
            {
                Margin = new Thickness(10, 5, 10, 0),
                ColumnDefinitions = new ColumnDefinitionCollection {
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Star},
                    new ColumnDefinition {Width = GridLength.Star}
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            grdPassword.Children.Add(_txtIP1, 0, 0);
            grdPassword.Children.Add(_txtIP2, 1, 0);
            grdPassword.Children.Add(_txtIP3, 2, 0);
            grdPassword.Children.Add(_txtIP4, 3, 0);

            LabelTitleLibPages lblTitle = new LabelTitleLibPages
            {
                Text = Localization.AppResources.MANUAL_CONFIGURATION,
                Margin = new Thickness(10, 5, 10, 0)
            };

            _myActivityIndicator = new ActivityIndicator
            {
                IsRunning = true,
                IsVisible = false,
                HeightRequest = 30,
                Margin = new Thickness(10, 10, 10, 0)
            };

            _lblOpe = new LabelActionResultLibPages
            {
                Margin = new Thickness(10, 0, 10, 0)
            };

            LabelLibPages lblInfo = new LabelLibPages
            {
                Text = Localization.AppResources.MANUAL_CONFIGURATION_PAGE1_INFO1,
                Margin = new Thickness(10, 5, 10, 0)
            };

            //Bottom area
            _cmdBack = new DefaultButton(ImageOrientation.Left)
            {
                Source = "img_06.png",
                HorizontalOptions = LayoutOptions.Start,
                BackgroundColor = Color.FromRgba(216, 58, 66, 204)
            };
            _cmdBack.Clicked += OnBackButtonClicked;

            _cmdNext = new DefaultButton(ImageOrientation.Left)
            {
                Source = "img_07.png",
                HorizontalOptions = LayoutOptions.End,
            };
            _cmdNext.Clicked += OnNextButtonClicked;

            //Main area
            Image image = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill,
            };

            // Logged from the constructor, so the start event fires each time the page is built,
            // not each time it appears.
            DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.ConfigurationManualNetworkStart, "", "");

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
            btnGrid.Children.Add(_cmdBack, 0, 0);
            btnGrid.Children.Add(_cmdNext, 1, 0);



            // Five Auto rows hold title, indicator, info, octet entries and message; the final
            // Star row takes the remaining height, and btnGrid's End alignment keeps the buttons
            // at the bottom.
            Grid grid = new Grid
            {
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition{Height = GridLength.Auto},
                    new RowDefinition { Height = GridLength.Star }
                },

                Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35)
            };
            grid.Children.Add(lblTitle, 0, 0);
            grid.Children.Add(_myActivityIndicator, 0, 1);
            grid.Children.Add(lblInfo, 0, 2);
            grid.Children.Add(grdPassword, 0, 3);
            grid.Children.Add(_lblOpe, 0, 4);
            grid.Children.Add(btnGrid, 0, 5);

            Grid mainGrid = new Grid();
            mainGrid.Children.Add(image);
            mainGrid.Children.Add(grid);

            Content = mainGrid;
        }
        public void SetlblOpe(string KeyString, string Message)
        {
            // Concatenates the localized text for KeyString with Message. An unknown key yields
            // null, which adds nothing, leaving only Message.
            _lblOpe.Text = string.Format(Localization.AppResources.ResourceManager.GetString(KeyString) + Message);
        }
        #endregion

        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        { 
            var entry = (Entry)sender;
            string text = e.NewTextValue;

            if(!String.IsNullOrEmpty(text))
                if (text.Length > 3)
                {
                    // Removes only the last character. Assigning entry.Text raises TextChanged
                    // again, so longer input is trimmed one character per pass. A paste of "12345"
                    // becomes "1234", then "123".
                    text = text.Remove(text.Length - 1);
                    entry.Text = text;
                }
            
            // Any edit restores the default background, clearing the red mark that
            // OnNextButtonClicked put on an invalid octet.
            entry.BackgroundColor = BelsavoColor.White20;

            _lblOpe.Text = "";
        }

        private bool checkIP(string field)
        {
            // Returns false only for non-empty text that is either not an integer or outside
            // 0–255. Examples: "300" and "-1" fail, "abc" fails, "" passes. Empty fields are
            // therefore caught by the separate emptiness check in OnNextButtonClicked, not here.
            if (int.TryParse(field, out var i))
            {
                if (i > 255 || i < 0)
                    if (!String.IsNullOrEmpty(field))
                        return false;
            }
            else
                if(!String.IsNullOrEmpty(field))
                    return false;
            return true;
        }

        private async void OnNextButtonClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;
                cCheckConnectivity wifiConnectivity = DependencyService.Get<cCheckConnectivity>();
                // Validation happens only when Wi-Fi is reported connected; otherwise the entries
                // are not examined at all.
                if (wifiConnectivity.isWifiConnected())
                {
                    // Emptiness is tested first, because checkIP accepts empty text and would let
                    // a blank octet through.
                    if (string.IsNullOrEmpty(_txtIP1.Text) || string.IsNullOrEmpty(_txtIP2.Text) ||
                    string.IsNullOrEmpty(_txtIP3.Text) || string.IsNullOrEmpty(_txtIP4.Text))
                    {
                        _lblOpe.Text = Localization.AppResources.IP_ADDRESS_NOT_VALID + ". " + Localization.AppResources.VALUE_NOT_EMPTY;
                    }
                    else if (!checkIP(_txtIP1.Text) || !checkIP(_txtIP2.Text) ||
                    !checkIP(_txtIP3.Text) || !checkIP(_txtIP4.Text))
                    {
                        // Each field is re-checked so every invalid octet is highlighted, not just
                        // the first one found.
                        if (!checkIP(_txtIP1.Text)) _txtIP1.BackgroundColor = Color.FromHex("33FF0000");
                        if (!checkIP(_txtIP2.Text)) _txtIP2.BackgroundColor = Color.FromHex("33FF0000");
                        if (!checkIP(_txtIP3.Text)) _txtIP3.BackgroundColor = Color.FromHex("33FF0000");
                        if (!checkIP(_txtIP4.Text)) _txtIP4.BackgroundColor = Color.FromHex("33FF0000");

                        _lblOpe.Text = Localization.AppResources.IP_ADDRESS_NOT_VALID;
                    }
                    else
                    {
                        cUPNPDevice myWiFiData = new cUPNPDevice
                        {
                            IP = _txtIP1.Text + "." + _txtIP2.Text + "." + _txtIP3.Text + "." + _txtIP4.Text,
                        };

                        DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.ConfigurationManualNetworkAddDeviceStart, "", "");
                        // Nothing in this method stops the spinner; SetActionInError does.
                        await ShowSpinningOperationAsync(Localization.AppResources.CONNECTING_TO_DEVICE);

                        await Task.Run(() =>
                        {
                            // The request runs off the UI thread. The device is passed under the
                            // "DeviceWPSSelected" key of the parameter dictionary.
                            OnActRequest(lcPagesType, enPageRequestType.LocalCommission, new Dictionary<String, object> { { "DeviceWPSSelected", myWiFiData } });
                        });
                    }
                }
                else
                {
                    ShowError(Localization.AppResources.LOGIN_KO_WifiConnectionUnavailable, 2000);
                }

                // Reached on every path through the guarded block: validation failure, no Wi-Fi,
                // or after the background request returns.
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        private void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;
                // Ends this page's flow with a CommissionStop request, passing EndCommissioning as
                // false.
                OnActRequest(lcPagesType, enPageRequestType.CommissionStop, new Dictionary<String, object> { { "EndCommissioning", false } });
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        /// <summary>
        /// Hides the indicator, stops the spinner and re-enables both buttons, then shows whatever
        /// _lblOpe currently holds. Calling SetlblOpe first decides which message appears.
        /// </summary>
        public void SetActionInError()
        {
            _myActivityIndicator.IsVisible = false;
            StopSpinningOperation();
            _cmdNext.IsEnabled = true;
            _cmdBack.IsEnabled = true;
            ShowError(_lblOpe.Text, 2000);
        }
    }
}
