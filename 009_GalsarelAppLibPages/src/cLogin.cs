/*
 * Builds the login page: email and password entries, show-password and remember-me toggles, links
 * for a forgotten password, account creation and user deletion, and a login button, all in a
 * scroll view over a full-screen background. Every link and the button first pass the inherited
 * IsOperationRunning guard, then hand their request to the host through OnFunctionResult or
 * OnActRequest, with the page type as sender. A login attempt checks phone and data permissions,
 * validates the email and password, dims the button and sends the credentials on a background
 * task. SetlblOpe reports the outcome and re-enables the button. Leaving with the back button
 * takes two presses within four seconds.
 */
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using static Xamarin.Forms.PlatformConfiguration.iOSSpecific.Page;

namespace Galsarel.App.LibPages
{
    using Common = Galsarel.App.Common;
    using Helpers = Galsarel.App.Common.Helpers;
    using Thermostat = Galsarel.App.Common.Thermostat;

    public class cLogin : cPageMasterTypeContent, IPageMaster
    {
        #region Variables
        private Entry _txtUser;
        private Entry _txtPwd;
        private LabelActionResultLibPages _lblOpe;
        private Commons.Controls.DefaultButton _btnLogin;
        /// <summary>
        /// Either 0 or 1, following the remember-me image; copied into
        /// cAppDataLogin.Instance.RememberLogin only when a valid login is sent.
        /// </summary>
        private int _valueimgChkRemember;
        /// <summary>
        /// Either 0 or 1; 1 means the password entry currently shows plain text.
        /// </summary>
        private int _valueimgChkShowPwd;
        /// <summary>
        /// Row holding the show-password toggle; OnAppearing hides it while a prefilled password is
        /// in the entry.
        /// </summary>
        private StackLayout slShowPwd;
        private LabelLinkLibPages _cmdForgot;
        /// <summary>
        /// Milliseconds since DateTime.MinValue (UTC), so comparisons across midnight hold.
        /// </summary>
        private double _lastBackPressTime;
        private readonly Helpers.IAlert _alert;
        private readonly Common.CustomApp.ICustomApp _customApp;
        /// <summary>
        /// Read by the login button's command as its can-execute check; cleared when a login
        /// request goes out and set again by EnableLoginButton.
        /// </summary>
        private bool _isLoginEnabled;
        #endregion Variables

        #region Constructor
        public cLogin(enPagesType pagesType)
        {
            // Set before CreateControls builds the command that reads it.
            _isLoginEnabled = true;

            // With safe-area insets off on iOS, the background image can extend to the screen
            // edges.
            this.On<iOS>().SetUseSafeArea(false);

            // VersionTracking must be tracked before OnAppearing reads
            // IsFirstLaunchForCurrentVersion.
            Xamarin.Essentials.VersionTracking.Track();
            base.OnAppearing();
            this.On<iOS>().SafeAreaInsets();

            Title = AppResources.PAGENAME_LOGIN;
            lcPagesType = pagesType;

            ScrollView createControls = CreateControls();

            var background = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill,
            };

            var layout = new AbsoluteLayout();
            layout.Children.Add(background, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            layout.Children.Add(createControls, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);

            this.Content = layout;

            // Resolved once here; used later by OnLoginButtonClicked for the permission checks and
            // by OnBackButtonPressed for its toast.
            _alert = DependencyService.Get<Helpers.IAlert>();
            _customApp = DependencyService.Get<Common.CustomApp.ICustomApp>();
            // Sends the EnableSleepMode message text with the sender name "cLogin".
            MessagingCenter.Send(nameof(cLogin), CommunicationMessage.EnableSleepMode.ToString());
        }
        #endregion Constructor

        #region Functions

        protected override async void OnAppearing()
        {
            // While a prefilled (remembered) password is in the entry, the show-password row is
            // hidden. The first edit to the field triggers _txtPwd_TextChanged, which wipes it and
            // brings the row back.
            if (!string.IsNullOrEmpty(_txtPwd.Text))
            {
                slShowPwd.IsVisible = false;
                _txtPwd.TextChanged += _txtPwd_TextChanged;
            }

            base.OnAppearing();
            // One-shot timer, because returning false stops it. After 500 ms the label height goes
            // from 60 to 61 and the button's opacity returns to 1, undoing the 0.5 dim of a login
            // attempt.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                _lblOpe.HeightRequest = 61;
                _btnLogin.Opacity = 1;
                return false;
            });

            // The token is cleared each time the page appears, so coming back here drops the
            // previous session's token.
            cAppData.Instance.Token = string.Empty;

            // On the first launch of a new app version, the install date is reset to today and
            // both stored rating values are removed. The rating history therefore starts over for
            // each version. SavePropertiesAsync persists these changes.
            if (Xamarin.Essentials.VersionTracking.IsFirstLaunchForCurrentVersion)
            {
                if (Application.Current.Properties.ContainsKey(Constants.FirstAppInstall))
                    Application.Current.Properties[Constants.FirstAppInstall] = DateTime.Today.Date;
                else
                    Application.Current.Properties.Add(Constants.FirstAppInstall, DateTime.Today.Date);

                if (Application.Current.Properties.ContainsKey(Constants.LastRatingDate))
                    Application.Current.Properties.Remove(Constants.LastRatingDate);

                if (Application.Current.Properties.ContainsKey(Constants.LastRatingValue))
                    Application.Current.Properties.Remove(Constants.LastRatingValue);

                await Application.Current.SavePropertiesAsync();
            }

            // One-shot timer: after 500 ms the rating service is asked to show its page, with the
            // argument 21.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                DependencyService.Get<IRatingService>().ShowRatingPage(21);
                
                return false;
            }); //Show Rating Page
        }
        /// <summary>
        /// Any edit to a prefilled password wipes the whole field, not just the changed character.
        /// It then shows the show-password row again and detaches itself, so later typing is left
        /// alone.
        /// </summary>
        private void _txtPwd_TextChanged(object sender, TextChangedEventArgs e)
        {
            _txtPwd.Text = "";
            slShowPwd.IsVisible = true;
            _txtPwd.TextChanged -= _txtPwd_TextChanged;
        }
        private ScrollView CreateControls()
        {
            // Starts at height 60; the timer in OnAppearing later sets it to 61.
            _lblOpe = new LabelActionResultLibPages
            {
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Center, true),
                TextColor = BelsavoColor.Red,
                HeightRequest = 60,
            };
            // BindingContext is cAppData.Instance, but a Text binding is only added when
            // remember-me is on.
            _txtUser = new EntryLibPages
            {
                Placeholder = AppResources.EMAIL_LP,
                AutomationId = "txtUser",
                BindingContext = Galsarel.App.Common.cAppData.Instance,
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Email,
            };
            _txtPwd = new EntryLibPages
            {
                AutomationId = "txtPwd",
                Placeholder = AppResources.PASSWORD,
                IsPassword = true,
                BindingContext = cAppData.Instance,
                HorizontalTextAlignment = TextAlignment.Center,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
            };

            var imgChkShowPwd = new Image { WidthRequest = 28, HeightRequest = 28 };
            imgChkShowPwd.Source = ImageSource.FromFile("checkbox_off.png");
            _valueimgChkRemember = 0;

            slShowPwd = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                Children =
                    {
                        imgChkShowPwd,
                        new LabelLibPages { Text = AppResources.SHOW_PWD }
                    }
            };
            var gestureRecognizer = new TapGestureRecognizer();
            // Each tap flips between masked and plain text and swaps the checkbox image to match.
            gestureRecognizer.Tapped += (s, e) =>
            {
                if (_valueimgChkShowPwd == 0)
                {
                    _valueimgChkShowPwd = 1;
                    _txtPwd.IsPassword = false;
                    imgChkShowPwd.Source = ImageSource.FromFile("checkbox_on.png");
                }
                else
                {
                    _valueimgChkShowPwd = 0;
                    _txtPwd.IsPassword = true;
                    imgChkShowPwd.Source = ImageSource.FromFile("checkbox_off.png");
                }
            };
            imgChkShowPwd.GestureRecognizers.Add(gestureRecognizer);

            var imgChkRemember = new Image { WidthRequest = 28, HeightRequest = 28 };

            var stkRemember = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.Start,
                Children =
                    {
                        imgChkRemember,
                        new LabelLibPages { Text = AppResources.REMEMBER }
                    }
            };

            var tgrRemember = new TapGestureRecognizer();

            // Tapping only changes the local flag and image; nothing is saved until a valid login
            // is sent.
            tgrRemember.Tapped += (s, e) =>
            {
                if (_valueimgChkRemember == 0)
                {
                    _valueimgChkRemember = 1;
                    imgChkRemember.Source = ImageSource.FromFile("checkbox_on.png");
                }
                else
                {
                    _valueimgChkRemember = 0;
                    imgChkRemember.Source = ImageSource.FromFile("checkbox_off.png");
                }
            };
            imgChkRemember.GestureRecognizers.Add(tgrRemember);

            _cmdForgot = new LabelLinkLibPages
            {
                AutomationId = "cmdForgot",
                Text = AppResources.FORGOT_PWD,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };

            _cmdForgot.LinkClicked += OnForgotLinkClicked;

            var lblNotYetRegistered = new LabelLibPages
            {
                Text = AppResources.NOT_YET,
                VerticalOptions = LayoutOptions.Center,
            };

            var cmdCreateUser = new LabelLinkLibPages()
            {
                Text = AppResources.CREATE_ACCOUNT,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };

            cmdCreateUser.LinkClicked += OnCreateUserClicked;

            var cmdDeleteUser = new LabelLinkLibPages()
            {
                Text = AppResources.DELETE_USER,
                TextColor = Color.White,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center
            };

            cmdDeleteUser.LinkClicked += OnDeleteUserClicked;

            // ClickCommand's can-execute check reads _isLoginEnabled.
            _btnLogin = new Commons.Controls.DefaultButton(ImageOrientation.Left)
            {
                Source = "btn_login.png",
                Text = AppResources.Login,
                Margin = new Thickness(0, 0, 0, 9),
                ClickCommand = new Command(OnLoginButtonClicked, () => _isLoginEnabled)
            };

            // With remember-me on, the entries are bound to "User" and "Password" on their
            // BindingContext, cAppData.Instance. With it off, the stored cAppDataLogin credentials
            // are blanked, so the copies below do nothing.
            if (cAppDataLogin.Instance.RememberLogin != 0)
            {
                _txtUser.SetBinding(Entry.TextProperty, "User");
                _txtPwd.SetBinding(Entry.TextProperty, "Password");
                imgChkRemember.Source = ImageSource.FromFile("checkbox_on.png");
                _valueimgChkRemember = 1;
            }
            else
            {
                cAppDataLogin.Instance.User = string.Empty;
                cAppDataLogin.Instance.Password = string.Empty;
                imgChkRemember.Source = ImageSource.FromFile("checkbox_off.png");
                _valueimgChkRemember = 0;
            }

            // Stored values are copied straight into the entries. When remember-me was off, both
            // were just emptied, so the entries stay empty.
            if (!string.IsNullOrEmpty(cAppDataLogin.Instance.User))
                _txtUser.Text = cAppDataLogin.Instance.User;

            if (!string.IsNullOrEmpty(cAppDataLogin.Instance.Password))
                _txtPwd.Text = cAppDataLogin.Instance.Password;

            // The three transparent " " labels with FillAndExpand act as spacers. They share the
            // leftover height, separating the form, the account links and the login button.
            var stkLogin = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = new LayoutOptions(LayoutAlignment.Fill, true),
                Children =
                    {
                        new Label
                        {
                            BackgroundColor = Color.Transparent,
                            Text = " ",
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand,
                        },
                        new LabelTitleLibPages
                        {
                            Text = AppResources.TITLE_LOGIN,
                            FontSize = 20,
                            FontAttributes = FontAttributes.Bold,
                            VerticalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.CenterAndExpand
                        },
                        _lblOpe,
                        _txtUser,
                        _txtPwd,
                        slShowPwd,
                        stkRemember,
                        _cmdForgot,
                        new Label
                        {
                            BackgroundColor = Color.Transparent,
                            Text = " ",
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        },
                        lblNotYetRegistered,
                        cmdCreateUser,
                        cmdDeleteUser,
                        new Label
                        {
                            BackgroundColor = Color.Transparent,
                            Text = " ",
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.FillAndExpand
                        },
                        _btnLogin,
                    }
            };

            // The bottom padding of 72, against 16 on the other sides, leaves extra space below
            // the login button.
            return new ScrollView
            {
                Padding = new Thickness(16, 16, 16, 72),
                Content = stkLogin
            };
        }

        /// <summary>
        /// BeginInvokeOnMainThread puts all the UI changes on the main thread, whichever thread
        /// calls this method.
        /// </summary>
        public void SetlblOpe(string keyString, string message = null)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // A message containing "434" is treated as comma-separated, and its second field
                // fills the resource format. Example: "434,5" formats the resource with "5". A
                // "434" message with no comma fills it with an empty string.
                message = message != null && message.Contains("434") ? string.Format(Localization.AppResources.ResourceManager.GetString(keyString), message.Split(',').Length > 1 ? message.Split(',')[1] : string.Empty) : string.Format(Localization.AppResources.ResourceManager.GetString(keyString));

                // Every reported result restores the button: it is enabled, set back to full
                // opacity, and any running spinner is stopped.
                EnableLoginButton();
                _btnLogin.Opacity = 1;
                if (IsSpinningWheelRunning)
                {
                    base.StopSpinningOperation();
                }

                // 3500 is passed to ShowError together with the formatted message. A non-null
                // message without "434" is discarded, and only the resource text is shown.
                base.ShowError(message, 3500);
            });
        }

        private void OnForgotLinkClicked(object sender, EventArgs e)
        {
            // The guard ignores repeated taps while any operation on this page is marked as
            // running.
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                var forgotPage = new Dictionary<string, object>();

                // The typed email is passed under "UserLogin" only when the field is not empty, so
                // the next page receives either a prefill or an empty dictionary.
                if (!string.IsNullOrEmpty(_txtUser.Text))
                {
                    forgotPage.Add("UserLogin", _txtUser.Text);
                }

                OnFunctionResult(lcPagesType, enPageFunctionResult.ForgotPwd, forgotPage);

                // The guard is released after OperationDelay, not when the target page finishes.
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        private void OnCreateUserClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;
                OnFunctionResult(lcPagesType, enPageFunctionResult.CreateUser, null);
                // Here the guard is released after a fixed 1000 instead of OperationDelay.
                SetToFalseIsOperationRunning(1000);
            }
        }

        private void OnLoginButtonClicked()
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;
                
                // Order of checks: phone permission, then data permission, and only then the
                // credentials. A missing permission shows a popup and ends this attempt without
                // sending anything.
                if (!_customApp.IsPhonePermissionGranted())
                {
                    // When the rationale should be shown, the popup asks the user to go to
                    // settings and OK opens them. Otherwise OK requests the permission directly.
                    bool shouldShowRequestPermissionRationale = _customApp.ShouldShowRequestPermissionRationale(enPhonePermissionTypes.ReadPhoneState);
                    string messagePhonePermission = shouldShowRequestPermissionRationale ? AppResources.PHONE_PERMISSION_SETTINGS : AppResources.PHONE_PERMISSION;
                    var popupPhonePermission = new SyncFusionAlert(AppResources.PHONE_PERMISSION_TITLE, messagePhonePermission, AppResources.OK);

                    popupPhonePermission.Show(() =>
                    {
                        if (shouldShowRequestPermissionRationale)
                            _customApp.OpenPermissionSettings();
                        else
                            _customApp.RequestPhonePermission();
                    });
                }
                else if (!_customApp.IsDataPermissionGranted())
                {
                    // The same flow as for the phone permission, this time for the network-state
                    // permission.
                    bool shouldShowRequestPermissionRationale = _customApp.ShouldShowRequestPermissionRationale(enPhonePermissionTypes.AccessNetworkState);
                    string messageDataPermission = shouldShowRequestPermissionRationale ? AppResources.DATA_PERMISSION_SETTINGS : AppResources.DATA_PERMISSION;
                    var popupDataPermission = new SyncFusionAlert(AppResources.PHONE_PERMISSION_TITLE, messageDataPermission, AppResources.OK);

                    popupDataPermission.Show(() =>
                    {
                        if (shouldShowRequestPermissionRationale)
                            _customApp.OpenPermissionSettings();
                        else
                            _customApp.RequestDataPermission();
                    });
                }
                else
                {
                    // The battery request is made, but it does not stop the login.
                    if (!_customApp.IsIgnoreBatteryPermissionGranted())
                        _customApp.RequestIgnoreBatteryPermission();

                    // Both permissions are granted at this point, so the missing-phone-state flag
                    // is cleared.
                    cAppData.Instance.ReadPhoneStateIsMissing = false;
                    // Any earlier validation message is cleared before validating again.
                    _lblOpe.Text = string.Empty;

                    if (ValidateCredentials(_txtUser.Text, _txtPwd.Text))
                    {
                        // The button is disabled and dimmed before the request goes out. SetlblOpe
                        // or EnableLoginButton turns it back on.
                        _isLoginEnabled = false;
                        _btnLogin.Opacity = 0.5;
                        cAppDataLogin.Instance.RememberLogin = _valueimgChkRemember;

                        // The email is sent lowercased; the password is sent exactly as typed.
                        var myDataForRequest = new Dictionary<string, object>()
                        {
                            { "UserLogin", _txtUser.Text.ToLower() },
                            { "PwdLogin", _txtPwd.Text }
                        };

                        // OnActRequest runs off the UI thread. The result comes back through
                        // SetlblOpe, which marshals to the main thread.
                        Task.Run(() =>
                        {
                            base.OnActRequest(lcPagesType, enPageRequestType.Login, myDataForRequest);
                        });
                    }
                }

                // The guard is released after OperationDelay on every path, even while a login is
                // still pending. _isLoginEnabled stays false until a result arrives.
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }

        /// <summary>
        /// The email is checked first, so with both fields invalid only the email message appears.
        /// The password is only checked for null or empty.
        /// </summary>
        private bool ValidateCredentials(string email, string password)
        {
            if (!cValidationData.IsEmailValid(email))
            {
                _lblOpe.Text = AppResources.INSERTVALIDEMAIL;
                return false;
            }
            if (string.IsNullOrEmpty(password))
            {
                _lblOpe.Text = AppResources.EMPTY_PASSWORD_ERROR;
                return false;
            }
            return true;
        }
        public void EnableLoginButton()
        {
            _isLoginEnabled = true;
        }

        /// <summary>
        /// Returns the raw entry text, not lowercased as in the login request.
        /// </summary>
        public string Email => _txtUser.Text;

        public string Password => _txtPwd.Text;

        /// <summary>
        /// Shows the resource keyString as the page's result; state is not shown.
        /// </summary>
        public void SetState(string keyString, int state) => ShowError(Localization.AppResources.ResourceManager.GetString(keyString) ?? keyString);

        /// <summary>
        /// Uses the same guard and delay as the forgot-password link.
        /// </summary>
        private void OnDeleteUserClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;
                OnFunctionResult(lcPagesType, enPageFunctionResult.DeleteUser, null);
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }
        #endregion Functions

        #region Back Button
        protected override bool OnBackButtonPressed()
        {
            // The first press always warns, because the field starts at 0. Example: a warning at
            // 10000 ms, then a press at 12000 ms: 10000 < 8000 is false, so the page exits. A
            // press at 15000 ms instead warns again.
            if (_lastBackPressTime < (DateTime.UtcNow - DateTime.MinValue).TotalMilliseconds - 4000)
            {
                _alert.LongAlert(AppResources.BACK_BUTTON_MESSAGE);
                _lastBackPressTime = (DateTime.UtcNow - DateTime.MinValue).TotalMilliseconds;
                return true;
            }

            // A second press within four seconds marks the app as forced into the background and
            // leaves handling to the base page.
            cAppData.Instance.IsForcedBackground = true;
            return base.OnBackButtonPressed();
        }
        #endregion
    }
}
