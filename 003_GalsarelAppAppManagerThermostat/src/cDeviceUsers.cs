/*
 * A Xamarin.Forms page that lists the users invited to one thermostat device and lets the user
 * remove an entry by tapping it or start a new invite. The page does not carry out either action
 * itself: it raises requests through OnActRequest with a parameter dictionary, and the receiver
 * answers through SetData, AddUser, DelUser, EnableInviteButton and SetlblOpe. SetData has to run
 * before the list shows anything, because the user collection is null until then. The
 * IsOperationRunning flag, together with detaching the invite button's Clicked handler, keeps a
 * tap and an invite from running at the same time. Connectivity events are subscribed while the
 * page is visible; they dim the invite button, show a feedback message and enable or disable the
 * list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager.FwrManager.ChrthrWifi;
using Galsarel.App.Common;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using Xamarin.Forms;

namespace Galsarel.App.AppManager.Thermostat
{
    public class cDeviceUsers : cPageMasterTypeContent, IPageMaster
    {
        /// <summary>
        /// Device whose users are listed; set only by SetData and sent as "DeviceSelected" with
        /// every request this page raises.
        /// </summary>
        private cDeviceThermostatStatus _lcDevice;           //device info

        private ListView _listInvite;
        private Label _lblOpe;
        private DefaultButton _cmdInvite;

        /// <summary>
        /// The same instance that SetData receives and assigns as the list's ItemsSource, so
        /// AddUser and DelUser changes reach the screen through ObservableCollection notifications;
        /// null until SetData runs.
        /// </summary>
        private ObservableCollection<cUserInvite> _lcListUserInvite;

        /// <summary>
        /// Resolved through DependencyService in the constructor and used in OnAppearing to start
        /// the connection to the current plant's gateways.
        /// </summary>
        private readonly IConnectionService _connectionService;

        public cDeviceUsers(enPagesType pagesType)
        {
            lcPagesType = pagesType;

            Title = AppResources.PAGENAME_DEVICE_USERS;
            var imgBackground = new Image
            {
                Source = ImageSource.FromFile("background.png"),
                Aspect = Aspect.Fill
            };

            var grid = new Grid();

            grid.Children.Add(imgBackground);
            grid.Children.Add(CreateControls());

            Content = grid;

            _connectionService = DependencyService.Get<IConnectionService>();

            // Announces the new page through MessagingCenter under the InitializePage message
            // name, with the string "cDeviceUsers" as the sender.
            MessagingCenter.Send("cDeviceUsers", CommunicationMessage.InitializePage.ToString());
        }

        private Grid CreateControls()
        {
            // Device.OnPlatform gives a top margin of 30 on iOS and 10 on Android and Windows
            // Phone.
            var lblInput = new LabelLibPages
            {
                Text = AppResources.DEVICE_USERS_LABEL1,
                Margin = new Thickness(15, Device.OnPlatform<int>(30, 10, 10), 15,0)
            };

            var lblDescrip = new LabelLibPages
            {
                Text = AppResources.DEVICE_USERS_LABEL2,
                HorizontalTextAlignment = TextAlignment.Start,
                Margin = new Thickness(15, 15, 15, 0)
            };


            _listInvite = new ListView
            {
                VerticalOptions = LayoutOptions.Fill,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                SeparatorVisibility = SeparatorVisibility.None,
                SeparatorColor = Color.Transparent,
                // transparent background
                HeightRequest = 250,  //spazio riservato allo scroll
                RowHeight = 40
            };


            // Replaces the RowHeight of 40 set in the initializer, so every row is 50 units high.
            _listInvite.RowHeight = 50;

            _listInvite.ItemTapped += ListInvite_ItemTapped;
            // Every row gets its own cell: a white label bound to the item's Name, then a basket
            // image, in a horizontal stack on a translucent white background.
            _listInvite.ItemTemplate = new DataTemplate((() =>
            {
                var img = new Image
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Source = ImageSource.FromFile("img_basket.png")
                };

                var lblUser = new LabelLibPages
                {
                    BackgroundColor = Color.Transparent,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    TextColor = Color.White
                };

                // One-way binding to the item's Name; the "{0}" format string leaves the value
                // unchanged.
                lblUser.SetBinding(Label.TextProperty,
                    new Binding("Name", BindingMode.OneWay, null, null, "{0}"));

                var lm = new ViewCell();

                var viewCell = lm;

                var stackCell = new StackLayout();

                stackCell.Padding = new Thickness(5, 5, 5, 5);
                stackCell.Margin = new Thickness(15, 0, 15, 0);
                stackCell.BackgroundColor = BelsavoColor.White20;
                stackCell.Orientation = StackOrientation.Horizontal;
                stackCell.VerticalOptions = LayoutOptions.FillAndExpand;
                stackCell.HorizontalOptions = LayoutOptions.FillAndExpand;

                // cell layout
                stackCell.Children.Add(lblUser);
                stackCell.Children.Add(img);
                // --
                viewCell.View = stackCell;

                return lm;
            }));

            _lblOpe = new LabelActionResultLibPages
            {
                Margin = new Thickness(15, 2, 15, 2)
            };

            _cmdInvite = new DefaultButton(ImageOrientation.ImageLeft_textRight)
            {
                Text = AppResources.INVITE.ToUpper(),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(DefaultButton)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Margin = new Thickness(15, 0, 15, 35)
            };

            _cmdInvite.Clicked += CmdInvite_Clicked;


            var grid = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition() {Height = GridLength.Auto}, //Input label
                    new RowDefinition() {Height = GridLength.Auto}, //label descrip
                    new RowDefinition() {Height = GridLength.Star}, //list user
                    new RowDefinition() {Height = GridLength.Auto}, //feedback
                    new RowDefinition() {Height = GridLength.Auto}  //New invite
                }
            };

            //row
            grid.Children.Add(lblInput, 0, 0);
            grid.Children.Add(lblDescrip, 0, 1);

            grid.Children.Add(_listInvite, 0, 2);

            grid.Children.Add(_lblOpe, 0, 3);            

            grid.Children.Add(_cmdInvite, 0, 4);

            return grid;
        }

        /// <summary>
        /// Tapping a row asks for confirmation and then raises DISCONNECT_USERINVITE for the tapped
        /// entry; the actual removal comes back later through DelUser.
        /// </summary>
        private async void ListInvite_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            try
            {
                // Taps that arrive while another operation holds the flag are ignored rather than
                // queued.
                if (!IsOperationRunning)
                {
                    IsOperationRunning = true;

                    if (_cmdInvite != null)
                    {
                        // Detaches the invite handler so the button cannot raise a new-invite
                        // request while the confirmation popup is open.
                        _cmdInvite.Clicked -= CmdInvite_Clicked;
                    }
                
                    if (e == null)
                    {
                        return; // has been set to null, do not 'process' tapped event
                    }

                    if (e.Item == null)
                    {
                        return; // has been set to null, do not 'process' tapped event
                    }

                    var myUserInvite = e.Item as cUserInvite;

                    // Finds the logged-in user's own entry by matching Email against
                    // cAppDataLogin.Instance.User with a case-sensitive ordinal comparison; when
                    // nothing matches, loggedUser is null and no request is sent even if the user
                    // confirms.
                    var loggedUser = _lcListUserInvite.FirstOrDefault(a =>
                        a.Email.Equals(cAppDataLogin.Instance.User));

                    // --
                    // Utente iscritto loggato
                    string stringToShow;
                    // --

                    if (_lcListUserInvite.Count == 1)
                    {
                        // The prompt depends on the case: with a single user left, the single-user
                        // text; when the tapped entry has the logged-in user's UserId, the
                        // self-removal text; otherwise the invite text formatted with the tapped
                        // user's email. For example, with three users, tapping someone else's
                        // entry gives the third case.
                        stringToShow = AppResources.QUERY_DELETE_SINGLEUSER;
                    }
                    else
                    {
                        if (loggedUser?.UserId == myUserInvite?.UserId)
                        {
                            stringToShow = AppResources.QUERY_DELETE_SELFUSER;
                        }
                        else
                        {
                            stringToShow = string.Format(
                                AppResources.QUERY_DELETE_INVITEUSER,
                                myUserInvite?.Email);
                        }
                    }

                    // The popup's bool result, combined with a known logged-in user, decides
                    // whether the request is raised.
                    var resultPopUp = await new SyncFusionAlert(AppResources.ALERT_WARNING,
                        stringToShow,
                        AppResources.ALERT_ACCEPT,
                        AppResources.ALERT_CANCEL)
                        .ShowAsync();

                    if (resultPopUp && loggedUser != null)
                    {
                        // The receiver gets the device, the tapped invite object and the logged-in
                        // user's id under these three keys.
                        var parameters = new Dictionary<string, object>
                        {
                            {"DeviceSelected", _lcDevice},
                            {"InviteUser", myUserInvite},
                            {"UserLogin", loggedUser.UserId}
                        };

                        // The spinner is not stopped in this method.
                        ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);

                        OnActRequest(lcPagesType,
                            enPageRequestType.DISCONNECT_USERINVITE,
                            parameters);
                    }

                    // Clears the selection so the tapped row does not stay highlighted.
                    _listInvite.SelectedItem = null;

                    if (_cmdInvite != null)
                    {
                        _cmdInvite.Clicked += CmdInvite_Clicked;
                    }
                    
                    // The guard is released right away, without the OperationDelay used for the
                    // invite button.
                    SetToFalseIsOperationRunning();
                }
            }
            catch (Exception ex)
            {
                // The exception is logged, the invite button is hooked back once and the flag is
                // cleared.
                cLogger.TraceIt("cDeviceUsers", ex.Message, cLogger.enLoggingType.DebugAndroid, Utils.GetCurrentTime());

                // Removing first and then adding leaves exactly one subscription, whether or not
                // the exception came before or after the handler was detached; removing a delegate
                // that is not subscribed does nothing.
                if (_cmdInvite != null)
                {
                    _cmdInvite.Clicked -= CmdInvite_Clicked;
                    _cmdInvite.Clicked += CmdInvite_Clicked;
                }

                SetToFalseIsOperationRunning();
            }
        }

        /// <summary>
        /// Raises NEW_USERINVITE with only the device; the guard is released after OperationDelay,
        /// which throttles repeated clicks.
        /// </summary>
        private void CmdInvite_Clicked(object sender, EventArgs e)
        {
            if (!IsOperationRunning)
            {
                IsOperationRunning = true;

                var parameters = new Dictionary<string, object>
                {
                    {"DeviceSelected", _lcDevice}
                };

                OnActRequest(lcPagesType, enPageRequestType.NEW_USERINVITE, parameters);

                SetToFalseIsOperationRunning(OperationDelay);
            }

        }

        #region Interface methods

        /// <summary>
        /// Abilita/disabbilita il tasto di invio invite
        /// </summary>
        /// <param name="isEnabled"></param>
        public void EnableInviteButton(bool isEnabled)
        {
            _cmdInvite.IsEnabled = isEnabled;
        }


        /// <summary>
        /// Set dello input e dello status iniziale
        /// </summary>
        /// <param name="listUserInvite"></param>
        /// <param name="device"></param>
        /// <returns></returns>
        public bool SetData(ObservableCollection<cUserInvite> listUserInvite, cDeviceThermostatStatus device)
        {
            try
            {
                // Any exception while storing the data is logged and reported as false.
                _lcDevice = device;
                //LOAD _listInvite
                _lcListUserInvite = listUserInvite;

                _listInvite.ItemsSource = _lcListUserInvite;

                return true;
            }
            catch (Exception e)
            {
                cLogger.TraceIt("cDeviceUsers", e.Message, cLogger.enLoggingType.DebugAndroid, Utils.GetCurrentTime());
                return false;
            }
        }

        /// <summary>
        /// Add user into the list
        /// </summary>
        /// <param name="userInvite"></param>
        /// <returns></returns>
        public bool AddUser(cUserInvite userInvite)
        {
            try
            {
                // Before SetData the collection is null; the resulting exception is caught and
                // reported as false.
                _lcListUserInvite.Add(userInvite);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public bool DelUser(cUserInvite userInvite)
        {
            try
            {
                // Exceptions, such as calling this before SetData, give false; removing an entry
                // that is not in the collection leaves it unchanged.
                _lcListUserInvite.Remove(userInvite);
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
            // Sends TerminatePage with the DeviceUser page type and returns true, so the
            // platform's default back navigation does not run and closing the page is left to
            // whoever receives the message.
            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.TerminatePage.ToString(), enPagesType.DeviceUser);
            return true;
        }

        /// <summary>
        /// An empty key restores the invite button and hides the label. Any other key dims and
        /// disables the button and shows the localized text that ResourceManager returns for that
        /// key.
        /// </summary>
        public void SetlblOpe(string keyString, string message)
        {
            if (_cmdInvite == null) return;
            if (_lblOpe == null) return;

            if (string.IsNullOrEmpty(keyString))
            {
                _cmdInvite.Opacity = 1;
                _cmdInvite.IsEnabled = true;
                _lblOpe.IsVisible = false;
                _lblOpe.Text = string.Empty;
            }
            else
            {
                _cmdInvite.Opacity = 0.5;
                _cmdInvite.IsEnabled = false;
                _lblOpe.IsVisible = true;
                _lblOpe.Text = string.Format(
                    string.IsNullOrEmpty(AppResources.ResourceManager.GetString(keyString))
                        ? AppResources.ResourceManager.GetString(keyString)
                        : AppResources.ResourceManager.GetString(keyString));
            }
        }

        #region override funzioni page status

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed here and removed in OnDisappearing, so the handler runs only while the
            // page is visible and is not added twice when the page reappears.
            Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged +=
                OnConnectivityChanged;

            // Starts the connection with the gateways of the plant whose ID equals
            // cAppData.Instance.PlantID.
            _connectionService.StartConnection(
                cAppData.Instance.PlantGatewaysInfo.FirstOrDefault(plant => plant.ID == cAppData.Instance.PlantID)
                    .Gateways);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Plugin.Connectivity.CrossConnectivity.Current.ConnectivityChanged -=
                OnConnectivityChanged;
        }

        private void OnConnectivityChanged(object sender,
            Plugin.Connectivity.Abstractions.ConnectivityChangedEventArgs args)
        {
            // Going offline passes the "LOGIN_KO_ConnectionUnavailable" resource key, which
            // disables the invite button and shows the message; coming back online passes an empty
            // key, which clears it.
            SetlblOpe(args.IsConnected ? string.Empty : "LOGIN_KO_ConnectionUnavailable", string.Empty);

            if (_listInvite != null && _lcListUserInvite != null)
            {
                _listInvite.ItemsSource = _lcListUserInvite;
                // While the data is loaded, the list accepts taps only when online.
                _listInvite.IsEnabled = args.IsConnected;
            }

            // Like on app start.
            else if (args.IsConnected)
            {
                // If no data has been loaded yet and the connection returns, the page asks for
                // initialization with no parameters.
                OnActRequest(lcPagesType, enPageRequestType.INITIALIZE_PAGE, null);
            }
        }

        #endregion

    }

}
