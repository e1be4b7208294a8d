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
        ThermostatPlantDistance,
        FirmwareUpdated,
        StopGatewayConnection,
        GeolocationError,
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
        GotoLogin,
        PushPage,
        RefreshPlants,
        SetEulaPage,
        ShowContent,

        // 010's messages
        MapMode,
        ProgramDeleted,
        ClearInitialSelectedProgram,
        ErrorLogin,

        // 011's messages
        PauseApp,
        StartApp,
        InvalidCohordinates,

        // 002's and 003's messages
        TurnOnOffBLE,
        MessageRequestPage,
        MessageSettingsLoaded,
        MessageRequestPreviousPage,
        InitializePage,
        TerminatePage,
        REFRESH_SCAN,

        // 012's messages
        RAZNETWORK_ERROR_MSG_INET_DOWN,
        Cross_NavigateRequested,
        WifiConnectionStateEstablished,
        TryOpenThermostat,
        DeviceNameUpdate,
        OnFinishedLocationPermission,
        FirstCommissioning,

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

        // The settings' commissioning (a thermostat added, or moved to another Wi-Fi) tells 002
        // which one: the thermostat's settings move it with the device's password.
        Commisioning = TurnOnOffBLE
    }
}
