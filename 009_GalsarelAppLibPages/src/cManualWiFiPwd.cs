/*
 * Takes and confirms the password for a chosen Wi-Fi network, checks it, waits until the phone is
 * on the device's "WiFi thermostat" hotspot, and then raises a CommissioningManualSetWiFi request
 * with the network data and password. SetData must run first: it supplies the network and two
 * flags, and on Android it also calls OnAppearing directly. The next button and OnAppearing both
 * enter Proceed under the shared IsOperationRunning guard. Proceed either shows a mismatch
 * message, only rechecks the hotspot when both fields are disabled, or runs the full
 * check-and-wait path, which ends in the request or an instruction alert. The back button
 * re-enables the fields and pops the page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Helpers;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Xamarin.Forms;
using static Galsarel.App.Common.CustomApp.ICustomApp;
using static Galsarel.App.LibPages.Enums.CommunicationMessage;
 
#region Galsarel
namespace Galsarel.App.LibPages
{
    public class cManualWiFiPwd : Common.cPageMasterTypeContent, IPageMaster
    {

        private readonly LabelLibPages _lblWiFi;
        private readonly EntryLibPages _txtPwd;
        private readonly EntryLibPages _txtPwdConfirm;

        internal Common.cAppData AppData = Common.cAppData.Instance;
        /// <summary>
        /// Null until SetData runs. Proceed and the request read its SSID, so SetData must come
        /// before any Proceed.
        /// </summary>
        private Common.cWiFiData _lcWiFiData;
        /// <summary>
        /// Show-password toggle state: 0 hides the text of both entries, 1 shows it. The checkbox
        /// tap flips it.
        /// </summary>
        private int _valuePwd;
        /// <summary>
        /// Set by SetData. When true, the next button asks for confirmation before calling Proceed.
        /// </summary>
        private bool _isWifiChange;
        /// <summary>
        /// Open network: Proceed skips the mismatch and bad-password checks, and OnAppearing starts
        /// Proceed without a tap.
        /// </summary>
        private bool _isOpenWifi;

        #region Class Methods

        /* Constructor ===================================================
        '==
        '== ===========================================================*/
        public cManualWiFiPwd(Common.enPagesType PagesType)
        {
            this.Title = Localization.AppResources.PAGENAME_COMMISSIONING;
         
            //
            // Page type : needed to know who started a page request
            //
            lcPagesType = PagesType;

            // Title
            var lblCreateAcct = new LabelTitleLibPages
            {
                Text = Localization.AppResources.COMMISSIONING_CONNECT_TO_NETWORK,
                Margin = new Thickness(10, 5, 10, 0)
            };

            Image imgRoute = new Image
            {
                Source = ImageSource.FromFile("img_12.png"),
                Margin = new Thickness(10, 20, 10, 0)
            };

            var lblOpe = new LabelActionResultLibPages
            {
                Margin = new Thickness(10, 2, 10, 0)
            };

            _lblWiFi = new LabelLibPages();

            Image imgWifi = new Image
            {
                Source = ImageSource.FromFile("img_13.png")
            };
            StackLayout slWiFi = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 20, 10, 0)
            };
            slWiFi.Children.Add(imgWifi);
            slWiFi.Children.Add(_lblWiFi);

            _txtPwd = new EntryLibPages
            {
                Placeholder = Localization.AppResources.PASSWORD,
                BackgroundColor = Color.FromHex("33FFFFFF"),
                PlaceholderColor = Color.FromHex("33FFFFFF"),
                IsPassword = true,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                Text = string.Empty,
                Margin = new Thickness(10, 10, 10, 0)
            };

            _txtPwdConfirm = new EntryLibPages
            {
                Placeholder = Localization.AppResources.CONFIRM_PWD,
                BackgroundColor = Color.FromHex("33FFFFFF"),
                PlaceholderColor = Color.FromHex("33FFFFFF"),
                IsPassword = true,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                Text = string.Empty,
                IsVisible = true,
                Margin = new Thickness(10, 10, 10, 0)
            };

            Image imgChkPwd = new Image
            {
                Source = ImageSource.FromFile("checkbox_off.png"),
                BackgroundColor = Color.FromHex("33FFFFFF")
            };

            // Each tap flips _valuePwd and switches both entries together, so the password and its
            // confirmation are always hidden or shown alike.
            TapGestureRecognizer recImgChkPwdTap = new TapGestureRecognizer();
            recImgChkPwdTap.Tapped += (sender, e) =>
            {
                if (_valuePwd == 0)
                {
                    imgChkPwd.Source = ImageSource.FromFile("checkbox_on.png");
                    _valuePwd = 1;
                    _txtPwd.IsPassword = false;
                    _txtPwdConfirm.IsPassword = false;
                }
                else
                {
                    imgChkPwd.Source = ImageSource.FromFile("checkbox_off.png");
                    _valuePwd = 0;
                    _txtPwd.IsPassword = true;
                    _txtPwdConfirm.IsPassword = true;
                }
            };
            imgChkPwd.GestureRecognizers.Add(recImgChkPwdTap);

            StackLayout slVisibilityPwd = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Margin = new Thickness(10, 5, 10, 0)
            };
            slVisibilityPwd.Children.Add(imgChkPwd);
            slVisibilityPwd.Children.Add(new LabelLibPages() { Text = Localization.AppResources.SHOW_PWD });

            DefaultButton cmdBack = new DefaultButton(ImageOrientation.RightToLeft) { Source = "img_06.png", HorizontalOptions = LayoutOptions.Start };
            cmdBack.Clicked += cmdBack_Clicked;

            DefaultButton cmdNext = new DefaultButton(ImageOrientation.RightToLeft) { Source = "img_07.png", HorizontalOptions = LayoutOptions.End };
            cmdNext.Clicked += cmdNext_Clicked;

            Image imgMain = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.AspectFill
            };

            // Two equal star columns place Back in the left half and Next in the right half.
            Grid LayoutBtn = new Grid
            {
                ColumnDefinitions = new ColumnDefinitionCollection {new ColumnDefinition {Width = GridLength.Star}, new ColumnDefinition {Width = GridLength.Star}},
                VerticalOptions = LayoutOptions.End,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            LayoutBtn.Children.Add(cmdBack, 0, 0);
            LayoutBtn.Children.Add(cmdNext, 1, 0);

            // Seven auto rows size to their content. The last row is a star row that takes the
            // remaining height and holds the buttons, which sit at its bottom.
            var layoutSettings = new Grid
            {
                Margin = new Thickness(15, Device.OnPlatform(20, 0, 0), 15, 35),
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Auto},
                    new RowDefinition {Height = GridLength.Star}
                }
            };
            layoutSettings.Children.Add(lblCreateAcct, 0, 0);
            layoutSettings.Children.Add(imgRoute, 0, 1);
            layoutSettings.Children.Add(slWiFi, 0, 2);
            layoutSettings.Children.Add(_txtPwd, 0, 3);
            layoutSettings.Children.Add(_txtPwdConfirm, 0, 4);
            layoutSettings.Children.Add(slVisibilityPwd, 0, 5);
            layoutSettings.Children.Add(lblOpe, 0, 6);
            layoutSettings.Children.Add(LayoutBtn, 0, 7);

            // Final Content Grid
            Content = new Grid { Children = { imgMain, layoutSettings } };
        }
        /// <summary>
        /// Only open networks start Proceed from here; on secured networks the user has to tap
        /// Next.
        /// </summary>
        protected override async void OnAppearing()
        {
           // On Android, SetData calls this directly as well, so the operation flag keeps the two
           // calls from running Proceed together.
           if(_isOpenWifi && !IsOperationRunning)
           {
                IsOperationRunning = true;
                await Proceed();
                SetToFalseIsOperationRunning(OperationDelay);
           }
        }
        /* Event ==========================================================
        '== cmdNext_Clicked Next button management.
        '== Parameters : None
        '==
        '== ==========================================================*/
        private async void cmdNext_Clicked(object sender, EventArgs e)
        {
            if (IsOperationRunning)
            {
                return;
            }
            IsOperationRunning = true;

            // Without a network change, Proceed runs at once. A change first asks for
            // confirmation, and cancelling skips Proceed entirely.
            if(!_isWifiChange)
                await Proceed();
            else
            {
                SyncFusionAlert myAlert = new SyncFusionAlert(Localization.AppResources.CONFIRM_WIFI_CHANGE_LP, Localization.AppResources.CONFIRM_WIFI_CHANGE_MESSAGE_LP + " " + Localization.AppResources.MODIFICATIONS_ON_PLANT, 
                    Localization.AppResources.CONFIRM_WIFI_CHANGE_LP, Localization.AppResources.CANCEL);
                var result = await myAlert.ShowAsync();
                if (result)
                    await Proceed();
            }

            // Reached on every path, cancel included, so the guard is released after
            // OperationDelay.
            SetToFalseIsOperationRunning(OperationDelay);
        }

        private async Task Proceed()
        {
            // Both fields are disabled only by SetTxtFieldsEnabled(false) after a failed hotspot
            // check. On that retry the tap just rechecks the current network and does not validate
            // the password again.
            if (!_txtPwd.IsEnabled && !_txtPwdConfirm.IsEnabled && !_isOpenWifi)
            {
                if (await CheckIfCurrentNetIsSoftAp())
                {
                    RequestCommissioningManualSetWiFiPage();
                }
                else
                {
                    SyncFusionAlert myAlert1 = new SyncFusionAlert(string.Empty, Localization.AppResources.CHECK_SOFTAP + " " + Localization.AppResources.MANUAL_CONNECTION_PAGE2_INFO1, Localization.AppResources.OK,
                        null);
                    await myAlert1.ShowAsync();
                }
            }
            else if (_txtPwd.Text.Equals(_txtPwdConfirm.Text) || !_txtPwdConfirm.IsVisible || _isOpenWifi)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ShowSpinningOperation(Localization.AppResources.CONNECTING_TO_NETWORK + "\n" + Localization.AppResources.OPERATION_WAIT);
                });

                // Task.Run unwraps the async lambda, so this await ends only when the hotspot wait
                // and the alerts are done.
                await Task.Run(async () =>
                {
                    // The password check runs off the UI thread, so every UI change below goes
                    // through BeginInvokeOnMainThread or InvokeOnMainThreadAsync.
                    bool isValidPwd = DependencyService.Get<IWifiMan>().CheckNetworkSsidPwd(_lcWiFiData.SSID, _txtPwd.Text);
                    // Only a valid password switches the spinner to the reboot text. With an
                    // invalid one, the hotspot wait below still runs and the user is asked
                    // afterwards.
                    if (isValidPwd)
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            ShowSpinningOperation(Localization.AppResources.REBOOTING_THERMOSTAT + "\n" + Localization.AppResources.OPERATION_WAIT);
                        });
                    }

                    // Runs whatever the password check returned; the current SSID is read again on
                    // the main thread below.
                    await WaitForSoftAp();

                    await Device.InvokeOnMainThreadAsync(async () =>
                    {
                        // On a secured network with a rejected password, the user may still
                        // continue. Cancelling returns from the lambda, so no request is made.
                        if (!isValidPwd && !_isOpenWifi)
                        {
                            await StopSpinningOperationAsync();
                            SyncFusionAlert myAlert1 = new SyncFusionAlert(string.Empty, string.Format(Localization.AppResources.CHECK_NETWORK_KO, _lcWiFiData.SSID),
                                Localization.AppResources.CONTINUE, Localization.AppResources.CANCEL);
                            var result1 = await myAlert1.ShowAsync();
                            if (!result1)
                                return;
                        }

                        // Not on the hotspot: the fields are disabled, so the next tap takes the
                        // recheck-only branch at the top of Proceed.
                        if (!await CheckIfCurrentNetIsSoftAp())
                        {
                            await StopSpinningOperationAsync();
                            SetTxtFieldsEnabled(false);
                            SyncFusionAlert myAlert1 = new SyncFusionAlert(string.Empty, Localization.AppResources.CHECK_SOFTAP + " " + Localization.AppResources.MANUAL_CONNECTION_PAGE2_INFO1, Localization.AppResources.OK,
                            null);
                            await myAlert1.ShowAsync();
                        }
                        else
                        {
                            RequestCommissioningManualSetWiFiPage();
                        }
                    });
                });
            }
            else
            {
                // Mismatch: the PWD_NOT_EQUAL resource text is shown and no request is made.
                SetlblOpe("PWD_NOT_EQUAL", string.Empty);
                return;
            }
        }

        private void RequestCommissioningManualSetWiFiPage()
        {
            // The password goes out exactly as typed; on an open network it can be the empty
            // initial text.
            var param = new Dictionary<string, object>
            {
                { "WiFiSelected", _lcWiFiData },
                { "WiFiPwd", _txtPwd.Text },
            };

            OnActRequest(lcPagesType, enPageRequestType.CommissioningManualSetWiFi, param);
        }

        private void SetTxtFieldsEnabled(bool setEnabled)
        {
            _txtPwd.IsEnabled = setEnabled;
            _txtPwdConfirm.IsEnabled = setEnabled;
        }

        private async Task<bool> CheckIfCurrentNetIsSoftAp()
        {
            string currentSsid = await DependencyService.Get<ICustomApp>().GetCurrentWifiAsync();

            // Matches by substring, so any SSID that contains this text counts as the hotspot.
            return currentSsid.Contains("WiFi thermostat");
        }

        /// <summary>
        /// Returns true at once if the phone is already on the hotspot. Otherwise it asks IWifiMan
        /// to wait for that network and joins the returned value with an empty password, making up
        /// to 3 attempts. If the wait returns nothing, the current SSID is checked once more.
        /// </summary>
        private async Task<bool> WaitForSoftAp()
        {
            if (await CheckIfCurrentNetIsSoftAp())
                return true;
            bool result;
            string wifiList = DependencyService.Get<IWifiMan>().WaitForNetwork("WiFi thermostat");
            if (!string.IsNullOrEmpty(wifiList))
            {
                int retry = 0;

                // Trace: attempt 1 fails and retry becomes 1. Then CHECK_SOFTAP is shown, the loop
                // waits 10 s and makes attempt 2. Another failure adds 10 s before attempt 3,
                // after which retry reaches 3 and the loop ends. That is at most 20 s of delay.
                do
                {
                    if (retry > 0)
                    {
                        ShowSpinningOperation(Localization.AppResources.CHECK_SOFTAP);


                        await Task.Delay(10000);
                        ShowSpinningOperation(Localization.AppResources.REBOOTING_THERMOSTAT + "\n" + Localization.AppResources.OPERATION_WAIT);
                    }

                    result = DependencyService.Get<IWifiMan>().SetNetworkSsid(wifiList, "");
                    retry++;

                } while (!result && retry < 3);

                // The spinner is stopped whether or not the join succeeded.
                StopSpinningOperation();
            }
            else
            {
                result = await CheckIfCurrentNetIsSoftAp();
            }

            return result;
        }
        /* Set Message ====================================================
         '== 
         '== 
         '== ===========================================================*/
        public void SetlblOpe(string KeyString, string Message)
        {
            // KeyString is looked up as a resource name, and the text is shown with Message for 3
            // seconds.
            ShowError(Localization.AppResources.ResourceManager.GetString(KeyString),Message,3000);
        }

        /* Set Data =======================================================
        '== 
        '== ===========================================================*/
         public void SetData(Common.cWiFiData wiFiList, bool wifiChange, bool isOpenWifi = false)

        {
            // Stores the network and both flags and shows the network's SSID on the page.
            _lcWiFiData = wiFiList;
            _lblWiFi.Text = _lcWiFiData.SSID;
            _isWifiChange = wifiChange;
            _isOpenWifi = isOpenWifi;
            // On Android, OnAppearing is called right here, so an open network proceeds as soon as
            // its data is set.
            if(Device.RuntimePlatform == Device.Android)
                OnAppearing();
        }
        #endregion

        #region Events

        private void cmdBack_Clicked(object sender, EventArgs e)
        {
            // The fields are re-enabled before popping, which undoes the recheck-only state left
            // by a failed hotspot check.
            SetTxtFieldsEnabled(true);
            Navigation.PopAsync();
        }
        #endregion

    }

}
#endregion
