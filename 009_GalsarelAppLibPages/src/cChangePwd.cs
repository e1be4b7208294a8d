/*
 * Builds a password-change page with three masked entries, a tappable image that acts as a
 * show-password checkbox, a rule label and a submit button, all laid over a full-size background
 * image. Pressing the button checks the entries in a fixed order and reports the first failure
 * through SetlblOpe. If every check passes, it hands the new password to OnActRequest on a
 * background task. IsOperationRunning is shared by the click handler and OnDisappearing, so while
 * one of them holds it the other does nothing; it is released after OperationDelay.
 * HideCurrentPwdLabel sets _hideMenu, so it must be called before the page appears for OnAppearing
 * to hide the side menu.
 */
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galsarel.App.LibPages
{
    public class cChangePwd : cPageMasterTypeContent, IPageMaster
    {
        #region private properties
        private readonly EntryLibPages _txtOldPwd;
        private readonly EntryLibPages _txtPwd;
        private readonly EntryLibPages _txtPwdConfirm;
        /// <summary>
        /// 0 means the entries are masked and the checkbox image is off, and 1 means they are
        /// shown. Only the tap handler changes this value.
        /// </summary>
        private int _valueImgChkViewPwd = 0;
        private readonly DefaultButton _cmdChangePwd;
        /// <summary>
        /// Sent with the HideSideMenu message each time the page appears. It stays false unless
        /// HideCurrentPwdLabel has set it.
        /// </summary>
        private bool _hideMenu = false;
        #endregion

        #region Cunstructors
        public cChangePwd(enPagesType pagesType)
        {
            Title = AppResources.PAGENAME_CHANGEPWD;
            lcPagesType = pagesType;

            // Device.OnPlatform chooses the top margin for each platform in the order iOS,
            // Android, Windows Phone, giving 70, 50 or 20.
            _txtOldPwd = new EntryLibPages
            {
                Placeholder = AppResources.OLD_PWD + "*",
                IsPassword = true,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                Margin = new Thickness(15, Device.OnPlatform(70, 50, 20), 15, 0)
            };

            _txtPwd = new EntryLibPages
            {
                Placeholder = AppResources.NEW_PWD + "*",
                IsPassword = true,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                Margin = new Thickness(15, 5, 15, 0)
            };

            _txtPwdConfirm = new EntryLibPages
            {
                Placeholder = AppResources.CONFIRM_NEW_PWD + "*",
                IsPassword = true,
                Keyboard = Keyboard.Create(KeyboardFlags.None),
                Margin = new Thickness(15, 5, 15, 0)
            };


            // The tap handler below swaps this image and the masking of all three entries
            // together, so they cannot get out of step.
            var imgChkViewPwd = new Image { Source = ImageSource.FromFile("checkbox_off.png") };
            imgChkViewPwd.WidthRequest = 28;
            imgChkViewPwd.HeightRequest = 28;
            imgChkViewPwd.Margin = new Thickness(15, 5, 0, 0);

            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // Toggles every entry at once. From state 0 it shows the text and switches the
                // image on; from state 1 it masks the text again.
                if (_valueImgChkViewPwd == 0)
                {
                    _txtOldPwd.IsPassword = false;
                    _txtPwd.IsPassword = false;
                    _txtPwdConfirm.IsPassword = false;
                    _valueImgChkViewPwd = 1;
                    imgChkViewPwd.Source = ImageSource.FromFile("checkbox_on.png");
                }
                else
                {
                    _txtOldPwd.IsPassword = true;
                    _txtPwd.IsPassword = true;
                    _txtPwdConfirm.IsPassword = true;
                    _valueImgChkViewPwd = 0;
                    imgChkViewPwd.Source = ImageSource.FromFile("checkbox_off.png");
                }
            };
            imgChkViewPwd.GestureRecognizers.Add(tapGestureRecognizer);

            var lblShowPwd = new LabelLibPages
            {
                Text = AppResources.SHOW_PWD,
                HorizontalOptions = LayoutOptions.Start,
                Margin = new Thickness(0, 5, 0, 0)
            };

            // The rule text comes from two resources placed around a literal list of the allowed
            // special characters. The backslash and the double quote are escaped inside the C#
            // literal.
            var lblRulePwd = new LabelLibPages
            {
                Text = AppResources.RULE_PWD_2018_part1 + " (@ # $ % ^ & * - _ + = [ ] { } | \\ : ' , ! ? / ` ~ \" ( ) ; .). " + AppResources.RULE_PWD_2018_part2,
                Margin = new Thickness(15, 5, 15, 0)
            };

            _cmdChangePwd = new DefaultButton(ImageOrientation.ImageOnLeft)
            {
                Text = AppResources.CHANGE_PWD.ToUpper(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DefaultButton)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(15, 0, 15, 35)
            };
            _cmdChangePwd.Clicked += OnChangePasswordClicked;

            var imgBackground = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };

            // The grid has six rows. Rows 0 to 2 hold the entries. Row 3 holds the checkbox image
            // in the auto-width column and its label in the star column. Row 4 holds the rule. The
            // star-height row 5 takes the remaining height, so the button, aligned to End, sits at
            // the bottom.
            var grdChangePwdAndbg = new Grid
            {
                RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Auto },
                        new RowDefinition { Height = GridLength.Star }
                    },
                ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto},
                        new ColumnDefinition { Width = GridLength.Star}
                    }
            };
            grdChangePwdAndbg.Children.Add(_txtOldPwd, 0, 0);
            Grid.SetColumnSpan(_txtOldPwd, 2);
            grdChangePwdAndbg.Children.Add(_txtPwd, 0, 1);
            Grid.SetColumnSpan(_txtPwd, 2);
            grdChangePwdAndbg.Children.Add(_txtPwdConfirm, 0, 2);
            Grid.SetColumnSpan(_txtPwdConfirm, 2);
            grdChangePwdAndbg.Children.Add(imgChkViewPwd, 0, 3);
            grdChangePwdAndbg.Children.Add(lblShowPwd, 1, 3);
            grdChangePwdAndbg.Children.Add(lblRulePwd, 0, 4);
            Grid.SetColumnSpan(lblRulePwd, 2);
            grdChangePwdAndbg.Children.Add(_cmdChangePwd, 0, 5);
            Grid.SetColumnSpan(_cmdChangePwd, 2);

            // Children added later are drawn on top, so the background is added first and the form
            // grid goes over it. Both fill the single cell.
            var stkContent = new Grid();
            stkContent.Children.Add(imgBackground);
            stkContent.Children.Add(grdChangePwdAndbg);

            Content = stkContent;
        }
        #endregion

        #region overridden methods
        protected override void OnAppearing()
        {
            // The sender is an empty string. Subscribers to the HideSideMenu name receive the
            // current value of _hideMenu.
            MessagingCenter.Send<string, bool>("", CommunicationMessage.HideSideMenu.ToString(), _hideMenu);
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            // This uses the same guard as the button handler. While a change is in progress, the
            // menu is not restored and base.OnDisappearing is not called.
            if (!IsOperationRunning)
            {

                IsOperationRunning = true;

                MessagingCenter.Send<string, bool>("", CommunicationMessage.HideSideMenu.ToString(), false);

                // The flag is cleared after OperationDelay rather than straight away.
                SetToFalseIsOperationRunning(OperationDelay);

                base.OnDisappearing();
            }
        }
        #endregion

        #region public methods
        /// <summary>
        /// Hide change current password label if the current password is equal to the temporary password
        /// </summary>
        public void HideCurrentPwdLabel(String oldPwdValue = "")
        {
            // Clears the entry's masking need by prefilling the old password and hiding the entry.
            // The old-password check in the click handler still runs against this prefilled value.
            _hideMenu = true;
            _txtOldPwd.Text = oldPwdValue;
            _txtOldPwd.IsVisible = false;
        }

        /// <summary>
        /// Whether the change is asked by another page (the contract update) rather than by the user.
        /// </summary>
        public bool WillChangeExternal { get; private set; }

        public void SetIfWillChangeExternal(bool willChangeExternal) => WillChangeExternal = willChangeExternal;

        /// <summary>
        /// The page the top bar goes back to.
        /// </summary>
        public enPagesType TopBarPreviousPageType { get; set; }

        /// <summary>
        /// set content of the label lblOperationText
        /// </summary>
        /// <param name="keyString">key of the resource with the operation to show</param>
        public void SetlblOpe(string keyString, string message = "")
        {
            // The work is marshalled to the main thread so that this method can be called from any
            // thread. It stops the spinner, then passes the text for keyString to ShowError, with
            // 2000 when there is no message or with message and 3000 otherwise. Finally it
            // restores the button.
            Device.BeginInvokeOnMainThread(() =>
            {
                StopSpinningOperation();

                if (String.IsNullOrEmpty(message))
                {
                    ShowError(AppResources.ResourceManager.GetString(keyString), 2000);
                }
                else
                {
                    ShowError(AppResources.ResourceManager.GetString(keyString), message, 3000);
                }

                _cmdChangePwd.IsEnabled = true;
                _cmdChangePwd.Opacity = 1;
            });
        }
        #endregion

        #region private methods
        /// <summary>
        /// Event clicked of button _cmdChangePwd
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void OnChangePasswordClicked(object sender, EventArgs e)
        {
            // A second click while a request or delay is still pending is ignored.
            if (!IsOperationRunning)
            {

                IsOperationRunning = true;

                // The checks run in order and only the first failure is reported. For example, an
                // empty confirmation gives EMPTY_PASSWORD_ERROR even if the old password is also
                // wrong.
                if (string.IsNullOrEmpty(_txtPwd.Text) || string.IsNullOrEmpty(_txtPwdConfirm.Text) || string.IsNullOrEmpty(_txtOldPwd.Text))
                {
                    SetlblOpe("EMPTY_PASSWORD_ERROR");
                }
                else if (!_txtPwd.Text.Equals(_txtPwdConfirm.Text))
                {
                    SetlblOpe("PWD_NOT_EQUAL");
                }
                else if (!_txtOldPwd.Text.Equals(cAppDataLogin.Instance.Password))
                {
                    // The entered value is compared by ordinal, case-sensitive equality with the
                    // password held by cAppDataLogin.Instance, so a wrong current password never
                    // reaches the request.
                    SetlblOpe("CHANGEPWD_CURRENT_WRONG");
                }
                else if (!cValidationData.IsValidPassord(_txtPwd.Text))
                {
                    SetlblOpe("PASSWORD_NOT_VALID");
                }
                else
                {
                    ShowSpinningOperation(AppResources.APPLYING_NEW_PASSWORD);

                    // The update request runs on a background task, so OnActRequest must not
                    // depend on being on the main thread. The button and the entry are used on the
                    // main thread, around it.
                    _cmdChangePwd.Opacity = 0.5;
                    // Only the new password is passed, under the NewPassword key; the old password
                    // is not sent.
                    var lPageargs = new Dictionary<string, Object> { { "NewPassword", _txtPwd.Text } };
                    // Because of the await, the rest of the handler continues on the UI context,
                    // so the opacity reset below runs on the main thread after OnActRequest
                    // returns.
                    await Task.Run(() =>
                    {

                        // Change Password
                        this.OnActRequest(lcPagesType, enPageRequestType.UpdateProfile, lPageargs);
                    });
                    _cmdChangePwd.Opacity = 1;
                }

                // Every branch reaches this line, whether a check failed or the request ran, so
                // the guard is always released after OperationDelay.
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }
        #endregion
    }
}
