/*
 * A Xamarin.Forms page that asks for an email address and requests a password reset for it. The
 * constructor builds the layout, pre-fills the address and wires up the Back and Reset buttons.
 * The Reset handler checks the address, shows a spinner, disables both buttons and sends the
 * request through OnActRequest on a background task. SetlblOpe later shows the outcome on the main
 * thread, stops the spinner and re-enables the buttons. IsOperationRunning, shared by both click
 * handlers, blocks a second action until it is released.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.LibPages.Commons.Controls;
using Xamarin.Forms;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.Common.Thermostat;

namespace Galsarel.App.LibPages
{
    public class cResetPwd : cPageMasterTypeContent, IPageMaster
    {
        readonly Entry _txtUser;
        readonly Label _lblOpe;
        readonly DefaultButton _cmdBack;
        readonly DefaultButton _cmdResetPwd;
        /// <summary>
        /// Last content height seen by the SizeChanged handler. It stays zero until the second
        /// SizeChanged event has fired.
        /// </summary>
        double _sizeValue;
        bool _wasSizeChanged;

        internal cAppData AppData = cAppData.Instance;

        public cResetPwd(enPagesType pagesType): base()
        {
            this.Title = AppResources.PAGENAME_RESETPWD;
            // Stored so that OnActRequest can report which page the reset request came from.
            lcPagesType = pagesType;

            LabelTitleLibPages labelTitle = new LabelTitleLibPages { Text = AppResources.TITLE_RESETPWD };

            var image = new Image { Source = ImageSource.FromFile("img_ForgotPassword.png"), HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };

            // Pre-filled with the user saved by the login data, so a known address needs no
            // retyping.
            _txtUser = new EntryLibPages { Placeholder = AppResources.EMAIL_LP,
                Text = cAppDataLogin.Instance.User,
                AutomationId = "txtUser",
                Keyboard = Keyboard.Email
            };

            // A height of zero keeps the result label collapsed until a validation message sets it
            // to 50.
            _lblOpe = new LabelActionResultLibPages()
            {
                HeightRequest = 0
            };

            var label = new LabelLibPages
            {
                Text = AppResources.INSERTEMAILINFO,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            _cmdBack = new DefaultButton(ImageOrientation.Left) {
                Source = "ic_Back.png",
                Text = AppResources.BACK,
                AutomationId = "cmdBack",
                HorizontalOptions = LayoutOptions.Start,
            };
            _cmdBack.Clicked += OnBackButtonClicked;
            
            _cmdResetPwd = new DefaultButton(ImageOrientation.Left)
            {
                Source = "btn_login.png",
                Text = AppResources.PAGENAME_RESETPWD,
                AutomationId = "cmdResetPwd",
                HorizontalOptions = LayoutOptions.End,
            };
            _cmdResetPwd.Clicked += cmdResetPwd_Clicked;

            var imageBackground = new Image { Source = ImageSource.FromFile("background.png"), Aspect = Aspect.Fill };

            var buttonsGrid = new Grid { ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star },  new ColumnDefinition { Width = GridLength.Star } }, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.End, Margin=new Thickness(0, 0, 0, 10)    };
            buttonsGrid.Children.Add(_cmdBack, 0, 0);
            buttonsGrid.Children.Add(_cmdResetPwd, 1, 0);

            var content = new Grid
            {
                Margin = new Thickness(15, 15 ,15,35),
                RowDefinitions = { new RowDefinition { Height = 40 },
                    new RowDefinition { Height = 180 },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Auto },
                    new RowDefinition { Height = GridLength.Star } }
            };
            content.Children.Add(labelTitle, 0, 0);
            content.Children.Add(image, 0, 1);
            content.Children.Add(_txtUser, 0, 3);
            content.Children.Add(_lblOpe, 0, 4);
            content.Children.Add(label, 0, 5);
            content.Children.Add(buttonsGrid, 0, 6);

            Content = new Grid { Children = { imageBackground, content } };
            // The first event only sets _wasSizeChanged, and the second records the height. Later
            // events compare the new height with the stored one. For example, going from 600 to
            // 700 gives a delta of -100, so the buttons' bottom margin becomes 110. When the
            // height shrinks, the margin is left as it is.
            Content.SizeChanged += (s, e) =>
            {
                View view = s as View;
                if (view != null)
                {
                    if (_sizeValue != 0)
                    {
                        var delta = _sizeValue - view.Height;
                        if (delta < 0)
                        {
                            buttonsGrid.Margin = new Thickness(0, 0, 0, -delta + 10);
                        }
                        _sizeValue = view.Height;
                    }
                    else if (_wasSizeChanged)
                    {
                        _sizeValue = view.Height;
                    }

                    _wasSizeChanged = true;
                }
            };
        }

        /// <summary>
        /// keyString is a resource key, looked up in AppResources. When message is empty, the
        /// overload that shows only the text for that key is used. The work is posted to the main
        /// thread because the request runs on a background task.
        /// </summary>
        public void SetlblOpe(string keyString, string message)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                StopSpinningOperation();

                if (String.IsNullOrEmpty(message))
                {
                    ShowError(AppResources.ResourceManager.GetString(keyString), 3000);
                }
                else
                {
                    ShowError(AppResources.ResourceManager.GetString(keyString), message, 3000);
                }

                _cmdResetPwd.IsEnabled = true;
                _cmdBack.IsEnabled = true;
                _cmdResetPwd.Opacity = 1;
                _cmdBack.Opacity = 1;
            });
        }

        async void cmdResetPwd_Clicked(object sender, EventArgs e)
        {
            
            // Repeated taps are ignored while an operation is in progress.
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;
                _lblOpe.Text = String.Empty;

                // An invalid address only shows the inline message. No request is sent and the
                // buttons stay enabled.
                if (!cValidationData.IsEmailValid(_txtUser.Text))
                {
                    _lblOpe.Text = AppResources.INSERTVALIDEMAIL;
                    _lblOpe.HeightRequest = 50; 
                }
                else
                {
                    await ShowSpinningOperationAsync(AppResources.RESET_PWD);

                    //invalid previous user disabling too soon
                    NotManagedFields.disabledUserTstamp = DateTime.Now.AddMinutes(-1);
                    NotManagedFields.disabledUserMail = string.Empty;

                    // Both buttons stay disabled until SetlblOpe turns them back on.
                    _cmdResetPwd.IsEnabled = false;
                    _cmdResetPwd.Opacity = 0.5;

                    _cmdBack.IsEnabled = false;
                    _cmdBack.Opacity = 0.5;

                    // The address is sent under the key "User2ResetPwd", which the request handler
                    // reads.
                    var myDataForRequest = new Dictionary<string, object>
                    {
                        {"User2ResetPwd", _txtUser.Text }
                    };

                    // Task.Run keeps the request off the UI thread, so any UI update from its
                    // result has to be marshalled, as SetlblOpe does.
                    await Task.Run(() =>
                    {
                        OnActRequest(lcPagesType, enPageRequestType.ResetPwd, myDataForRequest);
                    });
                }
                //Sleep OperationDelay milliseconds, just to avoid multiple actions
                SetToFalseIsOperationRunning(OperationDelay);
            }
            
        }

        void OnBackButtonClicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;
                // PopAsync is not awaited, so the guard is released after the delay whether or not
                // the navigation has finished.
                Navigation.PopAsync();
                //Sleep OperationDelay milliseconds, just to avoid multiple actions
                SetToFalseIsOperationRunning(OperationDelay);
            }
        }
    }

}
