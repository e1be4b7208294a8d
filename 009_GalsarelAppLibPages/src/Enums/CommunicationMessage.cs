namespace Galsarel.App.LibPages.Enums
{
    /// <summary>
    /// Communication message key
    /// </summary>
    public enum CommunicationMessage
    {
        /// <summary>
        /// Message keys are sent as ToString() names, so renaming a member breaks senders and
        /// subscribers that match on the string.
        /// </summary>
        None,
        ChangeProgramMode,
        TimelineRefresh,
        AllHouseTimelineRefresh,
        MenuBarVisible,
        ProfileCountChanged,
        SideMenuNavigate,
        ThermostatDashboardSelected,
        ThermostatReconnect,
        NameIsUpdated,
        ProfilesReceived,
        HomeNameUpdate,
        SetLocationServicesData,
        SetAllHouseAwayData,
        SetAllHouseOffData,
        AppInBackground,
        AppInForeground,
        /// <summary>
        /// Its subscriber answers through an Action&lt;bool&gt; callback telling whether an
        /// all-house command is active.
        /// </summary>
        AllHouseCommandStatus,
        AllHouseCommandSuccesfullySentToDevices,
        FederationDisconnectFail,
        FederationAccountAlreadyFederated,
        Commisioning,
        ThermostatPlantDistance,
        FirmwareUpdated,
        StopGatewayConnection,
        ForcedLogout,
        PlantDataChanged,
        ForcedLocationServicesState,
        HideSideMenu,
        UpdateBruteForceProgress,
        UpdateWorkInProgress,
        HideProgressBar,
        DeviceDisconnected,
        PopDisconnectedView,
        DeselectThermostat,
        ProfilesUpdated,
        ThermostatConnected,
        EnableDropdown,
        CloseSideMenu,
        PushPage,
        RefreshPlants,
        SetEulaPage,
        ShowContent,

        // 011's messages
        PauseApp,
        StartApp,
        InvalidCohordinates,

        // 002's and 003's messages
        MessageRequestPage,
        MessageSettingsLoaded,
        MessageRequestPreviousPage,
        InitializePage,
        TerminatePage,

        // 012's messages
        RAZNETWORK_ERROR_MSG_INET_DOWN,
        Cross_NavigateRequested,
        WifiConnectionStateEstablished,
        TryOpenThermostat,
        DeviceNameUpdate,
        OnFinishedLocationPermission,

        // 019's messages
        BatteryDrainerOn,
        BatteryDrainerOff,

        // 012's names of the messages above: the side menu's navigation (the view models send
        // SideMenuNavigate, the side menu hands the menu entry on to MainView), its logout, closing,
        // gestures and the home's new name.
        SendNavigateTo = SideMenuNavigate,
        ActionSideMenu_Navigate = SideMenuNavigate,
        ForceLogout = ForcedLogout,
        Manage_CloseMenu = CloseSideMenu,
        ActionSideMenu_ChangeGestureStatus = HideSideMenu,
        ChangeNameInSideMenu = HomeNameUpdate,

        // The app's going to sleep and resuming (012 App) stop and restart the gateway connections
        // (011 crStatus); MainView's menu bar is MainActivity's; the pages that keep the screen on
        // (the commissioning carousel) hold 019's wake lock.
        GoBack = PauseApp,
        HandleLostConnection = StartApp,
        MenuItem_SetMenuVisibility = MenuBarVisible,
        DisableSleepMode = BatteryDrainerOn,
        EnableSleepMode = BatteryDrainerOff,

        // A login the cloud refuses in commissioning (004) or in the settings (010) logs out as a
        // forced logout does; crStatus' invalid home coordinates are the thermostat screen's
        // location error; a commissioning started by the home with no thermostat (003), the settings
        // or the thermostat's Wi-Fi settings (009) tells the side menu whether it is the first one and
        // the app manager (002) whether it changes the Wi-Fi; a program deleted (010) refreshes the
        // programs' list as new profiles do, one the thermostat refused drops its selection there.
        GotoLogin = ForcedLogout,
        ErrorLogin = ForcedLogout,
        GeolocationError = InvalidCohordinates,
        REFRESH_SCAN = Commisioning,
        TurnOnOffBLE = Commisioning,
        FirstCommissioning = Commisioning,
        ProgramDeleted = ProfilesUpdated,
        ClearInitialSelectedProgram = DeselectThermostat
    }
}
