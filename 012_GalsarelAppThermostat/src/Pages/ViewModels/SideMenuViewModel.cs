/*
 * Runs the app's side menu: it builds the home and account menu item lists, tracks the logged-in
 * and first-commissioning state, and turns app notifications, MessagingCenter messages and menu
 * taps into navigation requests. Most paths end in SendNavigateTo(cMenuItem), which handles
 * sign-out and then broadcasts the chosen item for the content container to navigate. The selected
 * home is shared through cAppData.Instance (PlantID, gateway address, name and password, login
 * flags), which SelectedHome, ChangeHome, NotifyApp and UpdatePlantData read and write. Firmware
 * events from the connection service feed IsUpdateAvailable, which is mirrored onto the settings
 * menu item that GenerateHomeItems creates.
 */
namespace Galsarel.App.Thermostat.Pages.ViewModels
{
    using Autofac;
    using CheckConnectivity;
    using Galsarel.App.AppManager;
    using Galsarel.App.Common;
    using Galsarel.App.Common.Thermostat;
    using Galsarel.App.LibPages;
    using Galsarel.App.LibPages.Enums;
    using Galsarel.App.LibPages.Localization;
    using Galsarel.App.LibPages.Managers;
    using Galsarel.App.LibPages.Service;
    using Galsarel.App.LibPages.Service.Helpers;
    using Galsarel.App.LibPages.ViewModel;
    using Galsarel.App.UserManager;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;
    using Xamarin.Forms.Internals;

    /// <summary>
    /// CL - Side menu view model.
    /// </summary>
    public class SideMenuViewModel : ViewModelBase
    {
        // Hold the settings menu item explicitly to know if an update is available.
        private cMenuItem _settingMenuItem;

        /// <summary>
        /// _profile Manager
        /// </summary>
        private readonly ProfileManager _profileManager;
        /// <summary>
        /// Created and initialised in the constructor; ProceedLogout uses it to unsubscribe from
        /// push and to log out.
        /// </summary>
        private readonly cUserManager _lcUserManager;

        /// <summary>
        /// Starts true. It is cleared while a home switch runs or the home menu entry is tapped,
        /// and set again by the tap timer or the TryOpenThermostat message.
        /// </summary>
        private bool _pickerEnabled = true;
        /// <summary>
        /// Milliseconds a tapped menu item stays disabled before it and the picker are enabled
        /// again, so a double tap cannot send two navigations.
        /// </summary>
        private const int MenuOperationDelay = 2500;

        private readonly IConnectionService _connectionService;

        /// <summary>
        /// Starts true. The FirstCommissioning message, SetHomeData (from the plant count) and
        /// SetLoggedOut (to false) change it. It decides whether CodeGWCHKNotCorrect shows the
        /// Start-only menu and whether the end of commissioning calls SetLoggedIn.
        /// </summary>
        public bool IsFirstCommissioning { get; set; } = true;

        // BACKUP PROPERTIES
        private bool _homeVisible;
        private bool _homeListVisible;
        /// <summary>
        /// The account list is visible from the start, because the logged-out account items are
        /// built in the constructor.
        /// </summary>
        private bool _accountListVisible = true;
        /// <summary>
        /// Some paths write this field directly, namely NotifyApp, HomeNameUpdate and
        /// UpdatePlantData. That shows a home without the setter's connection restart and
        /// ChangeHome, so those paths raise PropertyChanged themselves.
        /// </summary>
        private PlantGWsInfo _selectedHome;

        private ObservableCollection<PlantGWsInfo> _homeList = new ObservableCollection<PlantGWsInfo>();

        private ObservableCollection<cMenuItem> _homeItems;
        private ObservableCollection<cMenuItem> _accountItems;

        private bool _isUpdateAvailable;

        /// <summary>
        /// Sets up the commands and the default menus, with full home items and logged-out account
        /// items, then wires the message subscriptions, the user manager and the firmware events.
        /// </summary>
        public SideMenuViewModel()
        {
            _connectionService = DependencyService.Get<IConnectionService>();

            // Set up the commands.
            SelectHomeCommand = new Command(OnSelectHomeCommand);
            ItemSelectedCommand = new Command(OnItemSelectedCommand);

            // Set the menu items.
            GenerateHomeItems();
            // The logged-out account menu, with Login and no Logout, stays until SetLoggedIn
            // replaces it.
            GenerateAccountItems(false);

            // Instantiate the ProfileManager.
            _profileManager = Bootstrapper.Instance.Container.Resolve<ProfileManager>();

            // Setup the MessagingCenter.
            // cmessage sent from the menu icon.
            // cmessage sent from pages.
            MessagingCenter.
                Subscribe<object, enPagesType>(this, CommunicationMessage.SendNavigateTo.ToString(), async (s, p) => await SendNavigateTo(s, p));

            // A home rename reloads the home list from the stored plant data and reselects the
            // current plant.
            MessagingCenter.
                Subscribe<object, enPagesType>(this, CommunicationMessage.HomeNameUpdate.ToString(), HomeNameUpdate);

            // The forced logout passes isForgedLogout = true, so the remote logout runs only if
            // the connectivity check succeeds. The local logged-out state is applied either way.
            MessagingCenter.
                Subscribe<object, enPagesType>(this, CommunicationMessage.ForceLogout.ToString(), async (s, p) =>
                    await SendNavigateTo(new cMenuItem { PageType = enPagesType.SignOut }, true));

            // After the location permission flow, the current plant is reselected and the app goes
            // to the global home page.
            MessagingCenter.Subscribe<string>(
                this,
                CommunicationMessage.OnFinishedLocationPermission.ToString(),
                obj => UpdatePlantData());
            // Only the exact string "cHome" keeps first commissioning on; any other value turns it
            // off.
            MessagingCenter.Subscribe<string, string>(this, CommunicationMessage.FirstCommissioning.ToString(),
           (o, sender) =>
            {
                IsFirstCommissioning = sender.Equals("cHome");
            });
            // Routed through NotifyApp, which waits one second before it opens the Wi-Fi connected
            // page.
            MessagingCenter.Subscribe<string>(this, CommunicationMessage.WifiConnectionStateEstablished.ToString(),
                str =>
                {
                    NotifyApp(enNotifyApp.WifiConnectionEstablished, new Dictionary<string, object>());
                });


            MessagingCenter.Subscribe<string>("", CommunicationMessage.TryOpenThermostat.ToString(),
                str =>
                {
                    PickerEnabled = true;
                });

            // The user manager is initialised before any logout request can reach ProceedLogout.
            _lcUserManager = new cUserManager();
            _lcUserManager.Init();

            _connectionService = DependencyService.Get<IConnectionService>();

            // These events report firmware availability per gateway ID; the handlers update the
            // gateways of the selected home and the settings badge.
            _connectionService.FirmwareIsAvailable += OnFirmwareIsAvailable;
            _connectionService.FirmwareIsNotAvailable += OnFirmwareIsNotAvailable;
        }

        /// <summary>
        /// Bound to the home picker, so the user cannot pick another home while a switch or a menu
        /// navigation is in progress.
        /// </summary>
        public bool PickerEnabled
        {
            get
            {
                return _pickerEnabled;
            }
            set
            {
                _pickerEnabled = value;
                OnPropertyChanged("PickerEnabled");
            }
        }

        public bool HomeVisible
        {
            get
            {
                return _homeVisible;
            }
            set
            {
                _homeVisible = value;
                OnPropertyChanged("HomeVisible");
            }
        }

        /// <summary>
        /// Is User logged in.
        /// </summary>
        public bool UserLoggedIn { get; set; }

        public bool HomeListVisible
        {
            get
            {
                return _homeListVisible;
            }
            set
            {
                _homeListVisible = value;
                OnPropertyChanged("HomeListVisible");
            }
        }

        public bool AccountListVisible
        {
            get
            {
                return _accountListVisible;
            }
            set
            {
                _accountListVisible = value;
                OnPropertyChanged("AccountListVisible");
            }
        }

        /// <summary>
        /// The setter ignores null and the value already selected. A new home disables the picker,
        /// stops the connection, stores its ID as cAppData PlantID, hands the gateways of the
        /// matching stored plant to the connection service and then runs ChangeHome. The setter
        /// does not enable the picker again.
        /// </summary>
        public PlantGWsInfo SelectedHome
        {
            get { return _selectedHome; }
            set
            {
                if (_selectedHome != value && value != null)
                {
                    PickerEnabled = false;
                    _selectedHome = value;

                    // The running connection is stopped before the gateways change, so it does not
                    // keep talking to the previous home's devices.
                    _connectionService.StopConnection();

                    OnPropertyChanged(nameof(SelectedHome));

                    cAppData.Instance.PlantID = _selectedHome.ID;

                    // The gateways are looked up in the stored plant list by the new PlantID. If
                    // no plant matches, null is passed.
                    _connectionService.UpdateGateways(cAppData.Instance.PlantGatewaysInfo.FirstOrDefault(plant => plant.ID == cAppData.Instance.PlantID)?.Gateways);

                    ChangeHome(_selectedHome);
                }
            }
        }

        public ObservableCollection<PlantGWsInfo> HomeList
        {
            get { return _homeList; }
            set
            {
                _homeList = value;
                OnPropertyChanged("HomeList");
            }
        }

        public ObservableCollection<cMenuItem> HomeItems
        {
            get { return _homeItems; }
            set
            {
                _homeItems = value;
                OnPropertyChanged("HomeItems");
            }
        }

        public ObservableCollection<cMenuItem> AccountItems
        {
            get { return _accountItems; }
            set
            {
                _accountItems = value;
                OnPropertyChanged("AccountItems");
            }
        }

        /// <summary>
        /// The value is copied onto the settings menu item so the menu can flag an update. When no
        /// settings item exists, the set is dropped and the getter keeps its old value. The
        /// constructor calls GenerateHomeItems, so the item exists after construction.
        /// </summary>
        public bool IsUpdateAvailable
        {
            get => _isUpdateAvailable;
            set
            {
                if (_settingMenuItem != null)
                {
                    _settingMenuItem.IsUpdateAvailable = value;

                    _isUpdateAvailable = value;
                    OnPropertyChanged(nameof(IsUpdateAvailable));
                }
            }
        }

        /// <summary>
        /// Select a home on the drop list.
        /// </summary>
        public ICommand SelectHomeCommand { get; set; }

        public void OnSelectHomeCommand(object obj)
        {
        }

        /// <summary>
        /// Send a item selected command.
        /// </summary>
        public ICommand ItemSelectedCommand { get; set; }

        /// <summary>
        /// Evaluate the command.
        /// </summary>
        /// <param name="obj">Menu item.</param>
        public async void OnItemSelectedCommand(object obj)
        {
            if (obj is cMenuItem menuItem)
            {
                // The item is disabled at once and enabled again after MenuOperationDelay, so
                // repeated taps are ignored.
                menuItem.IsEnabled = false;

                // The entry is matched by its localised title. The home entry also locks the
                // picker until the timer below releases it.
                if (menuItem.Title == AppResources.SWIPEMENU_HOME)
                {
                    PickerEnabled = false;
                }
                // "Rate us" opens the platform rating page instead of navigating; every other
                // entry goes through SendNavigateTo.
                if (menuItem.Title == AppResources.RATE_US)
                {
                    DependencyService.Get<IRatingService>().ShowRatingPage();
                }
                else
                {
                    await SendNavigateTo(menuItem);
                }

                // The callback returns false, so the timer fires once. After 2500 ms it enables
                // the item and the picker again, whichever entry was tapped.
                Device.StartTimer(TimeSpan.FromMilliseconds(MenuOperationDelay), () =>
                {
                    menuItem.IsEnabled = true;
                    PickerEnabled = true;
                    return (false);
                });
            }
        }

        /// <summary>
        /// Notification from the App, the login state has changed.
        /// </summary>
        /// <param name="notifyAppType"></param>
        /// <param name="params"></param>
        public void NotifyApp(enNotifyApp notifyAppType, Dictionary<string, object> @params)
        {
            switch (notifyAppType)
            {
                // Navigate To the Login Page.
                case enNotifyApp.NavigateLogin:
                    {
                        // A SignOut item makes SendNavigateTo run the full logout before it
                        // broadcasts.
                        var menuItem = new cMenuItem { PageType = enPagesType.SignOut };
                        SendNavigateTo(menuItem);
                        break;
                    }

                // We are connected.
                case enNotifyApp.LoggedIn:
                {
                        // The user directory from the login is stored before SetLoggedIn runs,
                        // because SetHomeData reads a ProfileManager's UserDirectoryPath to decide
                        // whether stored home data can be shown.
                        if (@params != null && @params.ContainsKey(cGlobalConst.lccUserDirectory))
                        {
                            _profileManager.UserDirectoryPath = (string)@params[cGlobalConst.lccUserDirectory];
                        }

                        // Update the home.
                        // Select a home.
                        var menuItem = new cMenuItem { PageType = enPagesType.cHomeGlobalPage };
                        SetLoggedIn();
                        SendNavigateTo(menuItem);
                    }
                    break;

                // We Request to navigate to the signup Page.
                case enNotifyApp.NavigateToSignup:
                    {
                        var menuItem = new cMenuItem { PageType = enPagesType.SignUp };
                        SendNavigateTo(menuItem);
                    }
                    break;

                // We force to navigate to the Sign In Page (after disconnecting from internet).
                case enNotifyApp.UserLoggedFromAG:
                    {
                        // This goes to the Login page but, unlike RequestLoggedOut, leaves the
                        // logged-in flags and the menus unchanged.
                        var menuItem = new cMenuItem { PageType = enPagesType.Login };
                        SendNavigateTo(menuItem);
                        break;
                    }

                case enNotifyApp.RequestLoggedOut:
                    {
                        var menuItem = new cMenuItem { PageType = enPagesType.Login };
                        // The local state is cleared and the connection stopped before the Login
                        // page opens.
                        SetLoggedOut();
                        SendNavigateTo(menuItem);
                        break;
                    }

                // The gateway is not programmed.
                case enNotifyApp.CodeGWCHKNotCorrect:
                    {
                        // Only during first commissioning is the menu reduced to the single Start
                        // entry; otherwise the current menu stays.
                        if (IsFirstCommissioning)
                        {
                            SetFirstCommisioningMenu();
                        }

                        // Select a home.
                        var menuItem = new cMenuItem { PageType = enPagesType.Start };
                        SendNavigateTo(menuItem);
                        break;
                    }

                // The selected GW isn't in the account.
                case enNotifyApp.DefaultGWIsNotInAccount:
                // Commissioning ended (the new thermostat named) or was left.
                case enNotifyApp.PostprocessDeviceAdded:
                    {
                        // @params is read without a null check, so callers of these two
                        // notifications must pass a dictionary. For example, {"EndCommissioning":
                        // true} reselects the home by PlantID, requests the Program page and opens
                        // EndCommissioning. A missing key or false opens the global home page.
                        var menuItem = new cMenuItem();

                        if (@params.ContainsKey("EndCommissioning") && (bool)@params["EndCommissioning"])
                        {
                            _selectedHome = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID);
                            cAppData.Instance.req_pagetype = enPagesType.Program;
                            OnPropertyChanged(nameof(SelectedHome));
                            menuItem.PageType = enPagesType.EndCommissioning;
                        }
                        else
                        {
                            menuItem.PageType = enPagesType.cHomeGlobalPage;
                        }

                        // After a first commissioning, SetLoggedIn rebuilds the home data and the
                        // menus for the new plant.
                        if (IsFirstCommissioning)
                        {
                            SetLoggedIn();
                        }
                        SendNavigateTo(menuItem);
                    }
                    break;

                // The home page, its thermostat chosen, starts the status module (cHome) and goes on
                // to the thermostat screen as a home picked in the menu does.
                case enNotifyApp.StatusInit:
                // ChangeHome also raises PlantChanged once a gateway is found. The home is
                // reselected by PlantID without the setter, so the connection is not restarted.
                // For example, gateways [A: no update, B: update] give IsUpdateAvailable = true,
                // and no selected home gives false.
                case enNotifyApp.PlantChanged:
                    {
                        var menuItem = new cMenuItem() { PageType = enPagesType.Thermostat };

                        _selectedHome = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID);
                        IsUpdateAvailable = _selectedHome?.Gateways?.FirstOrDefault(gw => gw != null && gw.IsUpdateAvailable) != null;

                        OnPropertyChanged(nameof(SelectedHome));

                        SendNavigateTo(menuItem);
                    }
                    break;

                case enNotifyApp.UpdateFirmware:
                    {
                        var menuItem = new cMenuItem() { PageType = enPagesType.Network };
                        SendNavigateTo(menuItem);
                    }
                    break;
                
                // Open history page.
                case enNotifyApp.OpenHistory:
                    {
                        var menuItem = new cMenuItem() { PageType = enPagesType.History };
                        SendNavigateTo(menuItem);
                    }
                    break;

                // Open history page from support.
                case enNotifyApp.OpenHistoryFromSupport:
                    {
                        var menuItem = new cMenuItem() { PageType = enPagesType.HistoryFrom };
                        SendNavigateTo(menuItem);
                    }
                    break;

                // The timer callback returns false, so it fires once and the WifiConnected page
                // opens one second later.
                case enNotifyApp.WifiConnectionEstablished:
                    {
                        Device.StartTimer(TimeSpan.FromMilliseconds(1000), () =>
                        {
                            var menuItem = new cMenuItem() { PageType = enPagesType.WifiConnected };
                            SendNavigateTo(menuItem);
                            return false;
                        });
                    }
                    break;

                case enNotifyApp.OpenNotifications:
                    {
                        var menuItem = new cMenuItem() { PageType = enPagesType.Notifications };
                        SendNavigateTo(menuItem);
                    }
                    break;

                case enNotifyApp.OpenDeviceInfo:
                    {
                        var menuItem = new cMenuItem() { PageType = enPagesType.DeviceInfo };
                        SendNavigateTo(menuItem);
                    }
                    break;

                case enNotifyApp.OpenHoliday:
                    {
                        var menuItem = new cMenuItem() { PageType = enPagesType.Holiday };
                        SendNavigateTo(menuItem);
                    }
                    break;

                case enNotifyApp.ProgramSaved:
                case enNotifyApp.OpenProgram:
                    {
                        var menuItem = new cMenuItem() { PageType = enPagesType.Program };
                        SendNavigateTo(menuItem);
                    }
                    break;

                case enNotifyApp.NavigateToWifiConfig:
                    {
                        // The requested page is stored in the app data as well as sent, so code
                        // that reads req_pagetype sees the Wi-Fi config target.
                        cAppData.Instance.req_pagetype = enPagesType.WifiConfig;

                        var menuItem = new cMenuItem() { PageType = enPagesType.WifiConfig };
                        SendNavigateTo(menuItem);
                    }
                    break;

                case enNotifyApp.NavigateLoginWhenReconnectionFromAway:
                case enNotifyApp.NavigateLoginWhenSessionExpired:
                    {
                        // Both login flags are persisted before navigation, so the global home
                        // page and later app starts see that a login is required.
                        cAppData.Instance.LoginRequired = true;
                        cAppData.Instance.LoginNotBkRequired = true;
                        cAppData.SaveAppData(cAppData.Instance);
                        var menuItem = new cMenuItem() { PageType = enPagesType.cHomeGlobalPage };
                        SendNavigateTo(menuItem);
                    }
                    break;

                case enNotifyApp.NavigateToWifiConfigSelect:
                    {
                        // As with WifiConfig, the requested page is stored as well as navigated
                        // to.
                        cAppData.Instance.req_pagetype = enPagesType.WifiConfigSelect;

                        var menuItem = new cMenuItem() { PageType = enPagesType.WifiConfigSelect };
                        SendNavigateTo(menuItem);
                    }
                    break;

                case enNotifyApp.NavigateToNoGateway:
                    {
                        var menuItem = new cMenuItem() { PageType = enPagesType.NoGatewayConfigured };
                        SendNavigateTo(menuItem);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Useful to set the view model to the logged in state and retrieve devices list.
        /// </summary>
        private void SetLoggedIn()
        {
            this.UserLoggedIn = true;
            cAppData.Instance.IsLoggedState = true;

            this.HomeVisible = false;
            this.HomeListVisible = false;

            this.SetHomeData();
            this.SetAccountItems(loggedIn: true);

            this.EnableSettingsAndPrograms(string.Empty, true);
            this.SubscribeToNameUpdated();
            this.GenerateHomeItems();
        }

        /// <summary>
        /// Only the local menu state is changed and the connection stopped. UserLoggedIn is cleared
        /// by ProceedLogout and only when the remote logout succeeds.
        /// </summary>
        private void SetLoggedOut()
        {
            HomeVisible = false;
            cAppData.Instance.IsLoggedState = false;

            HomeListVisible = false;
            this.SetAccountItems(loggedIn: false);
            IsFirstCommissioning = false;

            _connectionService.StopConnection();
        }

        /// <summary>
        /// Does nothing unless UserLoggedIn is set. With a list, the plant count decides the menu:
        /// 0 plants turns on first commissioning, shows the Start-only menu and hides the home name
        /// while the list stays visible; 2 plants shows the full menu and both. Without a list, the
        /// stored plants are shown only when all checks pass; otherwise visibility stays as it was.
        /// </summary>
        public void SetHomeData(List<PlantGWsInfo> plantGatewaysInfo = null)
        {
            if (!UserLoggedIn)
            {
                return;
            }

            if (plantGatewaysInfo != null)
            {
                // User logged in after commissioning. ALWAYS if finishing successfully thermostat commissioning this wont be null else 0

                IsFirstCommissioning = plantGatewaysInfo.Count == 0;

                if (IsFirstCommissioning)
                {
                    GenerateFirstCommisioningItems();
                }
                else
                {
                    GenerateHomeItems();
                }

                HomeVisible = plantGatewaysInfo.Count > 0;
                HomeListVisible = plantGatewaysInfo.Count > 0 || IsFirstCommissioning;

                HomeList = new ObservableCollection<PlantGWsInfo>(plantGatewaysInfo);
                return;
            }

            // Update Home
            string lcCurrPath = Bootstrapper.InstanceOf<ProfileManager>().UserDirectoryPath;

            bool home = !string.IsNullOrEmpty(lcCurrPath);

            // Needs a user directory path that exists on disk, a loaded thermostat configuration
            // and at least one stored plant.
            if (home && DependencyService.Get<ISaveAndLoad>().FolderExists(lcCurrPath)
                     && Bootstrapper.InstanceOf<ProfileManager>().ThermostatConfiguration != null
                     && cAppData.Instance.PlantGatewaysInfo.Count > 0)
            {
                HomeVisible = true;
                HomeListVisible = true;

                HomeList = new ObservableCollection<PlantGWsInfo>(cAppData.Instance.PlantGatewaysInfo);

                // User logged in after commissioning. ALWAYS if finishing successfully thermostat commissioning this wont be null else 0
                IsFirstCommissioning = false;
            }
        }

        /// <summary>
        /// The account list is made visible again before it is repopulated for the given login
        /// state.
        /// </summary>
        private void SetAccountItems(bool loggedIn)
        {
            this.AccountListVisible = true;
            this.GenerateAccountItems(loggedIn);
        }

        /// <summary>
        /// Used by the SendNavigateTo message. It looks for the page first in the home items, then
        /// in the account items, and navigates only if one matches. For example, a Login request
        /// while logged in finds nothing, because only the logged-out account list holds Login.
        /// </summary>
        public async Task SendNavigateTo(object sender, enPagesType t)
        {
            cMenuItem item = this.HomeItems?.FirstOrDefault(p => p.PageType == t) ??
                             this.AccountItems.FirstOrDefault(p => p.PageType == t);

            if (item != null)
            {
                await SendNavigateTo(item);
            }
        }

        /// <summary>
        /// Passing the stored list to SetHomeData works out first commissioning again and
        /// regenerates the home items. The home is then reselected by PlantID without the setter.
        /// </summary>
        public void HomeNameUpdate(object sender, enPagesType t)
        {
            this.SetHomeData(cAppData.Instance.PlantGatewaysInfo);

            _selectedHome = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID);

            OnPropertyChanged(nameof(SelectedHome));
        }

        /// <summary>
        /// Falls back to the first stored plant when PlantID matches none. An empty or null plant
        /// list leaves no selection, and the app still goes to the global home page.
        /// </summary>
        public void UpdatePlantData()
        {
            _selectedHome = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID);
            if (_selectedHome == null)
            _selectedHome = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault();

            OnPropertyChanged(nameof(SelectedHome));

            var menuItem = new cMenuItem { PageType = enPagesType.cHomeGlobalPage };
            SendNavigateTo(menuItem);

            return;
        }

        /// <summary>
        /// For SignOut, the remote logout runs when the call is not forced, or when it is forced
        /// and connectivity is confirmed. A forced logout while offline skips it. The local
        /// logged-out state is applied in every SignOut case. Every item is then broadcast.
        /// </summary>
        public async Task SendNavigateTo(cMenuItem menuItem, bool isForgedLogout = false)
        {
            if (menuItem.PageType == enPagesType.SignOut)
            {
                if ((await DependencyService.Get<cCheckConnectivity>().CheckConnection()) || !isForgedLogout)
                {
                    await ProceedLogout();
                }

                SetLoggedOut();
            }

            // Redirect to the ContentContainer page.
            MessagingCenter.Send(menuItem, CommunicationMessage.SendNavigateTo.ToString());
        }

        /// <summary>
        /// Push is unsubscribed first, while the session still exists. The login flags are cleared
        /// only if TryLogout reports success.
        /// </summary>
        public async Task ProceedLogout()
        {
            await _lcUserManager.UnsubscribeDeviceFromPush();

            if (await _lcUserManager.TryLogout())
            {
                cAppData.Instance.IsLoggedState = false;
                UserLoggedIn = false;
            }
        }

        /// <summary>
        /// The settings item is kept in a field so firmware events can flag it later. The update
        /// flag is then worked out again from the selected home's gateways, or false when no home
        /// is selected.
        /// </summary>
        public void GenerateHomeItems()
        {
            _settingMenuItem = new cMenuItem
            {
                Title = AppResources.SWIPEMENU_SETTINGS,
                PageType = enPagesType.Settings
            };

            this.HomeItems = new ObservableCollection<cMenuItem>
            {
                new cMenuItem { Title = AppResources.SWIPEMENU_HOME,           PageType = enPagesType.Thermostat },
                 new cMenuItem { Title = AppResources.SWIPEMENU_PROGRAM, PageType = enPagesType.Program },
                new cMenuItem { Title = AppResources.SWIPEMENU_USERS,       PageType = enPagesType.UsersInformation },
                _settingMenuItem
            };

            IsUpdateAvailable = _selectedHome?.Gateways?.FirstOrDefault(gw => gw != null && gw.IsUpdateAvailable) != null;
        }

        /// <summary>
        /// Notify App, eg: change UI.
        /// </summary>
        /// <param name="str" >sender</param>
        /// <param name="enabled" >Enabled.</param>
        private void EnableSettingsAndPrograms(string str, bool enabled)
        {
            // A single-entry menu is the first-commissioning Start menu, which has no Programs or
            // Settings to change. Entries are found by their localised titles. Both must exist for
            // anything to change.
            if (HomeItems == null || HomeItems.Count==1)
            {
                return;
            }
            var programs = HomeItems.FirstOrDefault(arg => arg.Title == AppResources.SWIPEMENU_PROGRAM);
            var settings = HomeItems.FirstOrDefault(arg => arg.Title == AppResources.SWIPEMENU_SETTINGS);
            if (programs != null && settings != null)
            {
                programs.IsEnabled = enabled;
                settings.IsEnabled = enabled;
                // Enabling shows both entries in white and drops the DeviceNameUpdate
                // subscription; disabling greys them out and keeps it.
                if (enabled)
                {
                    programs.TextColor = Color.White;
                    settings.TextColor = Color.White;
                    MessagingCenter.Unsubscribe<string, bool>(this, CommunicationMessage.DeviceNameUpdate.ToString());
                }
                else
                {
                    programs.TextColor = Color.Gray;
                    settings.TextColor = Color.Gray;
                }
            }
        }

        /// <summary>
        /// Null does nothing. Otherwise the gateways are updated, the thermostat timer stopped and
        /// the global plant flags set. The first gateway of the matching stored plant is copied
        /// into cAppData, and only when one exists is PlantChanged raised to open the Thermostat
        /// page. A home with no gateways gets the flags but no navigation.
        /// </summary>
        private void ChangeHome(PlantGWsInfo home)
        {
            if (home != null)
            {
                _connectionService.UpdateGateways(home.Gateways);

                // Change the current GW.
                ThermostatTime.Instance.Stop();

                Constants.PlantChanged = true;
                Constants.DashBarInconsistent = true;
                Constants.PlantSelectedID = home.ID;
                cAppData.Instance.PlantID = home.ID;

                var gw = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(p => p.ID == home.ID)?.Gateways?.FirstOrDefault();

                if (gw != null)
                {
                    cAppData.Instance.GatewayID = gw.ID;
                    cAppData.Instance.Dev_IP = gw.IPAddress;
                    cAppData.Instance.Dev_MAC = gw.MACAddress;
                    cAppData.Instance.Dev_Password = gw.PwOPEN;
                    cAppData.Instance.Dev_Name = gw.Name;

                    cAppData.Instance.House_Name = home.Name;

                    // Tells ContentContainerPage to reload the config
                    cAppData.Instance.PlantJustChanged = true;

                    this.NotifyApp(enNotifyApp.PlantChanged, null);
                }

                this.EnableSettingsAndPrograms(string.Empty, true);
                this.SubscribeToNameUpdated();
            }
        }

        /// <summary>
        /// The message's (string, bool) payload matches the signature of EnableSettingsAndPrograms,
        /// so a device name update can enable or grey out Programs and Settings.
        /// </summary>
        public void SubscribeToNameUpdated()
        {
            MessagingCenter.Subscribe<string, bool>(
                this,
                CommunicationMessage.DeviceNameUpdate.ToString(),
                this.EnableSettingsAndPrograms);
        }

        /// <summary>
        /// Logged in gives five entries ending with Logout; logged out gives four with Login. Both
        /// start with Rate us, which OnItemSelectedCommand handles by title.
        /// </summary>
        public void GenerateAccountItems(bool loggedIn)
        {
            this.AccountItems = loggedIn ? new ObservableCollection<cMenuItem>
            {
                new cMenuItem { Title = AppResources.RATE_US, PageType = enPagesType.Rate },
                new cMenuItem { Title = AppResources.SWIPEMENU_USERINFO,   PageType = enPagesType.UserProfilInfo },
                new cMenuItem { Title = AppResources.SWIPEMENU_HELP,       PageType = enPagesType.SupportHelp },
                new cMenuItem { Title = AppResources.SWIPEMENU_ABOUT,      PageType = enPagesType.About },
                new cMenuItem { Title = AppResources.SWIPEMENU_LOGOUT,     PageType = enPagesType.SignOut }
            } : new ObservableCollection<cMenuItem>
            {
                new cMenuItem { Title = AppResources.RATE_US, PageType = enPagesType.Rate },
                new cMenuItem { Title = AppResources.SWIPEMENU_HELP,       PageType = enPagesType.SupportHelp },
                new cMenuItem { Title = AppResources.SWIPEMENU_ABOUT,      PageType = enPagesType.About },
                new cMenuItem { Title = AppResources.SWIPEMENU_LOGIN,      PageType = enPagesType.Login }
            };
        }

        /// <summary>
        /// Shows the home list area with the single Start entry and hides the home name.
        /// </summary>
        public void SetFirstCommisioningMenu()
        {
            HomeVisible = false;
            HomeListVisible = true;
            AccountListVisible = true;

            GenerateFirstCommisioningItems();
        }

        /// <summary>
        /// The single entry is the Count == 1 case that EnableSettingsAndPrograms skips.
        /// _settingMenuItem keeps its previous item.
        /// </summary>
        private void GenerateFirstCommisioningItems()
        {
            HomeItems = new ObservableCollection<cMenuItem>
            {
                new cMenuItem { Title = AppResources.SWIPEMENU_START, PageType = enPagesType.Start },
            };
        }

        /// <summary>
        /// The badge is set even when the gateway ID is not in the selected home; matching gateways
        /// there are marked as having an update.
        /// </summary>
        private void OnFirmwareIsAvailable(int gatewayId)
        {
            IsUpdateAvailable = true;

            _selectedHome?.Gateways?.Where(gw => gw?.ID == gatewayId)?.ForEach(gw =>
            {
                if (gw != null)
                {
                    gw.IsUpdateAvailable = true;
                }
            });
        }

        /// <summary>
        /// The matching gateways are cleared first, then the badge is worked out again from the
        /// rest. For example, gateways [1: update, 2: update] with event 1 leave gateway 2, so the
        /// badge stays on.
        /// </summary>
        private void OnFirmwareIsNotAvailable(int gatewayId)
        {
            _selectedHome?.Gateways?.Where(gw => gw?.ID == gatewayId)?.ForEach(gw =>
            {
                if (gw != null)
                {
                    gw.IsUpdateAvailable = false;
                }
            });

            IsUpdateAvailable = _selectedHome?.Gateways?.FirstOrDefault(gw => gw.IsUpdateAvailable) != null;
        }
    }
}
