/*
 * A Xamarin.Forms page where the user types an email address twice to invite it to a thermostat
 * device. The click handler checks connectivity, compares the two entries, validates the format
 * and then raises SET_USERINVITE through OnActRequest with the device and the address. SetDevice
 * has to supply the device before the button is used, because that device is sent as
 * "DeviceSelected". Errors from the receiver and from the connectivity check are shown through
 * ShowError for 2000 ms, and validation messages are written to the feedback label.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using CheckConnectivity;
using Xamarin.Forms;

namespace Galsarel.App.AppManager.Thermostat
{
    public class cNewInvite : cPageMasterTypeContent, IPageMaster
    {

        internal cAppData AppData = cAppData.Instance;

        private readonly EntryLibPages _txtEmail;         //mail address
        /// <summary>
        /// Confirmation entry; it has to match _txtEmail, ignoring case, before the invite is sent.
        /// </summary>
        private readonly EntryLibPages _txtEmailConfirm;

        private cDeviceThermostatStatus _lcDevice;           //device info

        private readonly Label _lblOpe;
        private readonly DefaultButton _cmdSendInvite;
        /// <summary>
        /// Resolved through DependencyService and queried on every click before anything else
        /// happens.
        /// </summary>
        private readonly cCheckConnectivity _checkConnectivity;

        public cNewInvite(enPagesType pagesType)
        {
            lcPagesType = pagesType;

            Title = AppResources.PAGENAME_INVITE;

            _checkConnectivity = DependencyService.Get<cCheckConnectivity>();

            // Device.OnPlatform gives a top margin of 25 on iOS and 5 on Android and Windows
            // Phone.
            var lblInput = new LabelLibPages
            {
                Text = AppResources.NEW_INVITE_LABEL1,
                Margin = new Thickness(15, Device.OnPlatform<int>(25, 5, 5), 15, 0)
            };

            _txtEmail = new EntryLibPages
            {
                Placeholder = AppResources.EMAIL,
                Text = string.Empty,
                Keyboard = Keyboard.Email,
                Margin = new Thickness(15, 20, 15, 0)
            };

            _txtEmailConfirm = new EntryLibPages
            {
                Placeholder = AppResources.CONFIRM_EMAIL,
                Text = string.Empty,
                Keyboard = Keyboard.Email,
                Margin = new Thickness(15, 0, 15, 0)
            };


            _lblOpe = new LabelActionResultLibPages
            {
                Margin = new Thickness(15, 10, 15, 0)
            };

            _cmdSendInvite = new DefaultButton(ImageOrientation.ImageLeft_textRight)
            {
                Text = AppResources.SEND_INVITE.ToUpper(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DefaultButton)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(15, 10, 15, 35)
            };

            _cmdSendInvite.Clicked += CmdSendInvite_Clicked;

            // --

            var imgBackground = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition() {Height = GridLength.Auto}, //Input label
                    new RowDefinition() {Height = GridLength.Auto}, //Input email
                    new RowDefinition() {Height = GridLength.Auto}, //Input email confirm
                    new RowDefinition() {Height = GridLength.Auto}, //feedback
                    new RowDefinition() {Height = GridLength.Star}  //command box
                }
            };

            //row
            grid.Children.Add(lblInput, 0, 0);
            grid.Children.Add(_txtEmail, 0, 1);               //mail input box

            grid.Children.Add(_txtEmailConfirm, 0, 2);        //mail input confirm

            grid.Children.Add(_lblOpe, 0, 3);                 //feedback

            grid.Children.Add(_cmdSendInvite, 0, 4);

            var mongrid = new Grid();

            mongrid.Children.Add(imgBackground);
            mongrid.Children.Add(grid);

            Content = mongrid;
        }

        /// <summary>
        /// Each click runs at most once at a time: the flag guards re-entry, and the Clicked
        /// handler is detached while the request is prepared.
        /// </summary>
        private async void CmdSendInvite_Clicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                // The spinner covers only the connectivity check; it is stopped before the result
                // is acted on.
                await ShowSpinningOperationAsync(AppResources.OPERATION_IN_PROGRESS);
                var isConnected = await _checkConnectivity.CheckConnection();
                await StopSpinningOperationAsync();

                // No internet connection
                if (!isConnected)
                {
                    // This return happens before the handler is detached, so there is nothing to
                    // reattach.
                    SetlblOpe(AppResources.LOGIN_KO_ConnectionUnavailable);
                    SetToFalseIsOperationRunning();
                    return;
                }

                if (_cmdSendInvite != null)
                {
                    _cmdSendInvite.Clicked -= CmdSendInvite_Clicked;
                }

                if (!string.Equals(_txtEmail.Text, _txtEmailConfirm.Text, StringComparison.CurrentCultureIgnoreCase))
                {
                    // mail not confirmed
                    _lblOpe.Text = AppResources.ERROR_EMAIL_INVITE;
                }
                else
                {

                    // Entry (email) with a valid format
                    if (cValidationData.IsEmailValid(_txtEmail.Text))
                    {
                        // A second spinner, labeled with the send-invite text, stays up until the
                        // background request finishes.
                        await ShowSpinningOperationAsync(AppResources.SEND_INVITE);
                        _lblOpe.Text = string.Empty;

                        // OnActRequest runs on a thread-pool thread through Task.Run, and the
                        // await keeps the spinner visible until it returns.
                        await Task.Run(() =>
                        {
                            var parameters = new Dictionary<string, object>
                            {
                                {"DeviceSelected", _lcDevice},
                                {"InviteEmail", _txtEmail.Text}
                            };

                            OnActRequest(lcPagesType, enPageRequestType.SET_USERINVITE, parameters);
                        });

                        await StopSpinningOperationAsync();
                    }
                    else
                    {
                        _lblOpe.Text = AppResources.ERROR_EMAIL_WRONG;
                    }
                }

                if (_cmdSendInvite != null)
                {
                    // A one-shot timer reattaches the handler after 100 ms; returning false stops
                    // the timer after its first run.
                    Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                    {
                        _cmdSendInvite.Clicked += CmdSendInvite_Clicked;
                        return false;
                    });
                }

                // The guard is cleared right away, while the handler comes back only after the
                // timer fires.
                SetToFalseIsOperationRunning();
            }
        }

        #region Interface methods

        /// <summary>
        /// Set dell'identificativo dell'impianto
        /// </summary>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool SetDevice(cDeviceThermostatStatus device)
        {
            try
            {
                // Stored for the next click, which sends it as "DeviceSelected".
                _lcDevice = device;
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        protected override bool OnBackButtonPressed()
        {
            // When nothing is running, returning false lets the default back navigation go ahead;
            // during an operation the decision is left to the base page.
            if (!IsOperationRunning)
            {
                return false;
            }

            return base.OnBackButtonPressed();
        }

        #region local method

        public void SetlblOpe(string keyString, string message)
        {
            // Looks up the localized text for the key, appends message and shows the result
            // through ShowError for 2000 ms.
            ShowError(
                string.Format(AppResources.ResourceManager.GetString(keyString) + message),
                2000);


        }

        public void SetlblOpe(string message)
        {
            // Shows text that is already localized, as the connectivity check in the click handler
            // does.
            ShowError(
                message,
                2000);
        }


        #endregion

    }

}
