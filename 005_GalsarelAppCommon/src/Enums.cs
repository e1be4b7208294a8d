namespace Galsarel.App.Common
{
    /// <summary>
    /// Explicit values pin these codes, so reordering or inserting members keeps stored or
    /// exchanged numbers stable; NOTHING is zero and therefore the default of an unset field.
    /// </summary>
    public enum enUpdateState
    {
        NOTHING = 0,
        DOWNLOAD = 1,
        WRITE = 2,
        REBOOT = 3,

        // The requests 008 sends as device_state (their names are sent): start the download, start the upgrade.
        fw_start_dwn = 4,
        fw_start_req_upg = 5
    }

    /// <summary>
    /// Members have implicit values assigned by position, so inserting or reordering shifts every
    /// later number; append new pages at the end if any value is persisted or compared numerically.
    /// </summary>
    public enum enPagesType
    {
        About,
        Account,
        AccountInfo,

        /// <summary>
        /// Unknown sits after About, Account and AccountInfo, so it is not the zero default; a
        /// default enPagesType is About.
        /// </summary>
        Unknown,

        Splash,

        HomePage,
        HomePageAfterCommisioning,
        Login,
        ChangePwd,

        Logout,
        DelUser,
        ResetPwd,

        CreateUser,
        CreateUserStep2,
        CreateUserStep3,

        DeviceDevice,
        DeviceUpgrade,
        DeviceUsers,
        NewInviteResult,
        StartDeviceData,
        Status,
        SingleThermostat,
        Dashboard,
        UpdateUserData,
        UpdateUserDataStep2,
        UpdateUserDataStep3,

        CommissioningList,
        StartCommissioning,
        CommissioningSelectMode,
        CommissioningManual,
        CommissioningManualBis,
        CommissioningManualRequestData,
        CommissioningManualWiFiList,
        CommissioningManualWiFiPwd,
        CommissioningConfiguring,
        CommissioningConfiguringWPS,
        CommissioningFinish,
        CommissioningWPS,
        CommissioningWPSBis,
        CommissioningSelectHouse,
        EventList,

        DelUserStep2,

        WelcomePage,
        SetManual,
        SetOff,
        SetBoost,
        DeviceDisconnected,
        NewInvite,
        UpdateContract,

        SetManualIP,

        StartWizard,
        LocationServicesPage,
        VersionPick,

        WizardSelectProgramType,
        WizardSetWakeUpTime,
        WizardSetAwayTime,
        WizardSetWeekDays,
        WizardSetTemperatureProgram,
        WizardSummaryProgram,
        WizardEditProgram,
        WizardEditDayProgram,
        WizardAddTimeSlot,
        WizardThermostatPrograms,
        WizardNewPrograms,
        StartWizardNewPrograms,
        WizardCopyPrograms,
        WizardResetTemperature,

        Help,
        Consumptions,
        Settings,

        InvitationReceived,

        SettingsThermostat,

        SetAllHouseOff,
        SetAllHouseBoost,
        SetAllHouseAway,

        ThermostatBacklightPage,

        AdvancedSettingsPage,
        Federation,
        FederationUserNotFederated,
        FederationBsUserFederated,
        FederationAquireToken,
        FederationTermsAndCond,
        FederationSuccess,

        HelpReportProblem,
        PwdExpired,
        FederationAcceptTermsAndCond,

        RateFeedback,

        // 009's view models' names: the pages they name, and the side menu's entries they open
        ContactLocalTechnician,
        P0020,
        P0071,
        Plant,
        PlantChoose,
        PlantNotSelected,
        PreLogin,
        SelectPlant,
        SettingsPortalLogin,
        ThermostatsList,
        ePlant,
        e_user_AllDevices,

        // 004's commissioning pages that are no page above.
        LegalContentPopUp,
        MainPageChoiceModify,
        CreateHouse,
        SelectChoice,
        Main,
        ChooseConnectionMethod,
        CommissioningWPSConfiguration,
        CommissioningWPSConfigurationAp,
        cVersionPickB,
        cVersionPickEnd,
        ThermostatDiscovery,
        Zones,
        Network,

        AboutView = About,
        FEDERATION_ACCEPT_TERMS_AND_COND = FederationAcceptTermsAndCond,
        HOME = HomePage,
        LoginPage = Login,
        P0009_Login = Login,
        e_login = Login,
        P0033_LocationService = Settings,
        SettingsMain = Settings,
        e_user_Settings = Settings,
        TemperatureProgramSet = WizardSetTemperatureProgram,
        MTermostatFirmware = DeviceUpgrade,

        // The names 004 builds its pages with (GetPage), switches on for their requests
        // (MyPage_ActRequest) and for their results (MyPage_FunctionResult), joined to the pages
        // above.
        CommissioningStart = StartCommissioning,
        cStartCommissioning = StartCommissioning,
        BeforeStartedCommissioning = StartCommissioning,
        cCommissioningSelectHouse = CommissioningSelectHouse,
        SelectHouse = CommissioningSelectHouse,
        cSelectMode = CommissioningSelectMode,
        CommissioningWiFiCarousel = CommissioningManual,
        cManualCarousel = CommissioningManual,
        CommissioningWiFiBCarousel = CommissioningManualBis,
        CommissioningVersionPick = VersionPick,
        cVersionPick = VersionPick,
        WPSCarousel = CommissioningWPS,
        cWPSCarousel = CommissioningWPS,
        WPSCarouselB = CommissioningWPSBis,
        cWPSCarouselB = CommissioningWPSBis,
        cManualWiFiList = CommissioningManualWiFiList,
        ManualWiFiList = CommissioningManualWiFiList,
        CommissioningConfigurePwd = CommissioningManualWiFiPwd,
        cManualWiFiPwd = CommissioningManualWiFiPwd,
        ManualWiFiPwd = CommissioningManualWiFiPwd,
        cCommissioningConfiguring = CommissioningConfiguring,
        cCommissioningConfiguringWPS = CommissioningConfiguringWPS,
        CommissioningFinished = CommissioningFinish,
        Commissioning_End = CommissioningFinish,
        cCommissioningEnd = CommissioningFinish,
        CommissioningAssistant = CommissioningManualRequestData,
        MANUAL_REQUEST_DATA = CommissioningManualRequestData,
        manualRequestData = CommissioningManualRequestData,
        SelectNetwork = CommissioningManualRequestData,
        CommissioningManualIPData = SetManualIP,
        cManualIP = SetManualIP,
        CommissioningLocationRequest = LocationServicesPage,
        cLocationServices = LocationServicesPage,
        LOGIN = Login,

        // 010's names of the wizard's and the settings' pages it builds
        SelectProgramType = WizardSelectProgramType,
        SetWakeUpTime = WizardSetWakeUpTime,
        SetAwayTime = WizardSetAwayTime,
        SetWeekDays = WizardSetWeekDays,
        SetTemperatureProgram = WizardSetTemperatureProgram,
        SummaryProgram = WizardSummaryProgram,
        EditProgram = WizardEditProgram,
        EditDay = WizardEditDayProgram,
        AddTimeSlot = WizardAddTimeSlot,
        ThermostatPrograms = WizardThermostatPrograms,
        NewPrograms = WizardNewPrograms,
        CopyPrograms = WizardCopyPrograms,
        ResetTemperatureView = WizardResetTemperature,
        SettingsBacklight = ThermostatBacklightPage,
        AdvancedSettings = AdvancedSettingsPage,
        SettingsLocationServices = LocationServicesPage,

        // 011's names of the status pages it builds
        Page_DashBoard = Dashboard,
        Page_ManualMode = SetManual,
        Page_OffMode = SetOff,
        Page_BoostMode = SetBoost,
        Page_DeviceDisconnected = DeviceDisconnected,
        Page_OffModeAllHouse = SetAllHouseOff,
        Page_BoostModeAllHouse = SetAllHouseBoost,
        Page_AwayModeAllHouse = SetAllHouseAway,
        Page_Settings = SettingsThermostat,
        UnKnown = Unknown
    }

    /// <summary>
    /// Values are explicit and dense from 0 to 26; a new code needs the next free number, and
    /// existing numbers must not be reused or changed.
    /// </summary>
    public enum enCommandContent
    {
        /// <summary>
        /// Empty is zero, so an uninitialised enCommandContent reads as Empty rather than UnKnown.
        /// </summary>
        Empty = 0,
        UnKnown = 1,

        /// <summary>
        /// Most Get/Set codes pair with a Ret code carrying the reply, for example GetStatus 11 and
        /// RetStatus 12.
        /// </summary>
        GeneralAnswer = 2,
        GetConfiguration = 3,
        GetFile = 4,
        GetBelsavoDiagnostic = 5,
        RetBelsavoDiagnostic = 6,
        GetBelsavoFwUpdateState = 7,
        RetBelsavoFwUpdateState = 8,
        GetMAC = 9,
        RetMAC = 10,
        GetStatus = 11,
        RetStatus = 12,
        RetFileData = 13,
        GetWiFiList = 14,
        RetWiFiList = 15,
        SetWiFiList = 16,
        GatewayPortalAss = 17,
        GetBelsavoStatus = 18,
        SetBelsavoModality = 19,
        SetDateHour = 20,
        SetFile = 21,
        SetBelsavoFwUpdateState = 22,
        GetKeepAlive = 23,
        GetBelsavoProgNumberList = 24,
        RetBelsavoProgramNumberList = 25,
        SetLogReq = 26,

        // The names 014 sends and raises (and 004 listens for), joined to the codes above. An
        // acknowledgement alone leaves 014's session at UNRECOGNIZED.
        UNRECOGNIZED = UnKnown,
        NotOk = UnKnown,
        GET_DEVICE_CONFIGURATION_FILE = GetConfiguration,
        GET_DEVICE_FILE = GetFile,
        GET_DEVICE_FILE_RESP = RetFileData,
        RetGetConfiguration = RetFileData,
        GET_DEVICE_DIAGNOSTIC = GetBelsavoDiagnostic,
        GET_DEVICE_DIAGNOSTIC_RESP = RetBelsavoDiagnostic,
        GET_DEVICE_GATEWAY_FW_UPDATE_STATE = GetBelsavoFwUpdateState,
        GET_DEVICE_GATEWAY_FW_UPDATE_STATE_RESP = RetBelsavoFwUpdateState,
        GET_DEVICE_MAC_ADDRESS = GetMAC,
        GET_DEVICE_MAC_ADDRESS_RESP = RetMAC,
        RetGetMAC = RetMAC,
        GET_DEVICE_STATE = GetStatus,
        GET_DEVICE_STATE_RESP = RetStatus,
        GET_DEVICE_NETWORK_SCAN_LIST = GetWiFiList,
        GET_DEVICE_NETWORK_SCAN_LIST_RESP = RetWiFiList,
        RetGetWifiList = RetWiFiList,
        SET_DEVICE_CURRENT_NETWORK = SetWiFiList,
        SET_DEVICE_GATEWAY_ASSOCIATION = GatewayPortalAss,
        SET_DEVICE_STATE = SetBelsavoModality,
        SET_DEVICE_DATE_AND_TIME = SetDateHour,
        SET_DEVICE_FILE = SetFile,
        SET_DEVICE_GATEWAY_FW_UPDATE_STATE = SetBelsavoFwUpdateState,
        GET_DEVICE_KEEP_ALIVE = GetKeepAlive,
        GET_DEVICE_PROGRAM_NUMBER_LIST = GetBelsavoProgNumberList,
        GET_DEVICE_PROGRAM_NUMBER_LIST_RESP = RetBelsavoProgramNumberList,
        SEND_LOG_REQ = SetLogReq,

        // 009's connection service: no command (its default), and the commands its callers name.
        NONE = Empty,
        GW_UPDATE_FIRMWARE = 27,

        // 008's names for the answers it reads: the firmware update state, the diagnostic, an
        // acknowledgement alone, a file (the firmware descriptor).
        CMD_VERSION_STATUS_UPDATE = RetBelsavoFwUpdateState,
        GATEWAY_STATUS_UPDATE_PUSH = RetBelsavoDiagnostic,
        GATEWAY_FW_UPDATE_ACK = UnKnown,
        GATEWAY_STATUS_UPDATE_REQUEST = RetFileData,

        // 009's view models' commands to the connection service
        cSET_DEVICE_CONFIGURATION = SetFile,
        CommandThermostatConfigurationFileSet = SetFile,
        EraseProfile = SetFile,
        ShowProfile = GetFile,
        ServSetCommandLocal = SetBelsavoModality,

        // 010's commands: a file (configuration, program) and a state
        SetCommMsg = SetFile,
        SetStatusCommMsg = SetBelsavoModality,

        // 011's command: a state
        DevStateSet = SetBelsavoModality
    }

    /// <summary>
    /// Implicit positional values: AccountChangePwd is 0 and therefore the default, so an unset
    /// result is never DefaultResult or Error.
    /// </summary>
    public enum enPageFunctionResult
    {
        AccountChangePwd,
        AccountDelete,
        AccountError,
        AccountInfo,
        AppDataUpdated,
        PwdNotChanged,
        PwdChanged,
        DelUser,
        DelUserSuccess,
        DeviceDevice,
        DeviceDeviceUpgrade,
        DeviceUsers,
        DeviceUsersResult,
        GetStatus,
        LogoutSuccess,
        LogOutError,
        NewInvite,
        NewInviteResult,
        NewInviteReceived,
        InvitationAccepted,
        InvitationDeclined,
        ResetPwdSuccess,
        ResetPwdError,
        LoginOk,
        LoginKO,
        ForgotPwd,
        CreateNewUser,
        CreateNewUserStep2,
        CreateNewUserStep3,
        GetContractVersion,
        
        /// <summary>
        /// ContractExpired and LoggedPwdExpired take positions after GetContractVersion; adding
        /// members above them renumbers them and everything below.
        /// </summary>
        ContractExpired,
        LoggedPwdExpired,
        
        NewUserSuccess,
        NewUserEnd,
        UpdateUserSuccess,
        UpdateUserError,
        GetUserDataSuccess,
        GetUserDataError,
        StartCommissioning,
        StartCommissioningManual,
        StartCommissioningWPS,
        StartProcedureWPS,
        StartWiFiSetting,
        StartStatus,
        SingleThermostat,
        CommissioningSoftAPConnected,
        CommissioningSoftAPWIFISelected,
        CommissioningSoftAPConfStart,
        CommissioningWPSConfStart,
        CommissioningSoftAPSetWIFIOk,
        CommissioningSoftAPFinished,
        CommissioningFinished,
        DefaultResult,
        Error,
        DelUserStep2,

        StartWizard,
        WizardSelectProgramType,
        WizardSetWakeUpTime,
        WizardSetAwayTime,
        WizardSetWeekDays,
        WizardSetTemperatureProgram,
        WizardSummaryProgram,
        WizardEditProgram,
        StartWizardBack,
        OffMode,
        BoostMode,
        ManualMode,

        StartEditMode_back,

        StartSetManualIP,

        UpdateUserStep2,
        UpdateUserStep3,
        WizardEditDayProgram,
        WizardProgramAddTimeSlot,

        WizardThermostatPrograms,
        WizardNewPrograms,
        StartWizardNewProgram,
        WizardCopyPrograms,
        WizardResetTemperature,
        SettingsThermostat,
        CommissioningWifiListUpdated,
        ShowThermostat,
        DeleteDeviceDevice,

        OffAllHouse,
        BoostAllHouse,
        AwayAllHouse,

        ThermostatBacklightPage,

        AdvancedSettingsPage,
        ShowLocationServices,
        DeviceWiFiSettingsPage,

        FederationUserNotFederated,
        FederationBsUserFederated,
        FederationSuccess,
        FederationAquireToken,
        FederationTermsAndCond,

        HelpReportProblem,
        AccountPwdExpired,
        RetrieveProfiles,
        FederationAcceptTermsAndCond,  
        LoginKODelPwd,

        StartVersionPick,

        // 009's view models' names, joined to the results above that mean the same (the wizard's steps)
        ResumeRequested,
        ChangePlant,
        ConfirmPressed,
        ProgramSaved,
        BasePageResultAddProgramMirror,
        eGotoDeviceCommand,
        eGotoPlantFromSetting,
        ConfirmTermsAndConditionsOK,
        FEDERATION_CONFIRM_TERMS_AND_CON,
        GetPrivacyPolicy,
        GetTermsAndCondition,
        e_user_DeleteAccountConfirmed,

        // The results 004's commissioning gives its pages and handles.
        AbortApp,
        AddPlant,
        AddRoom,
        AddWiFi,
        BF_END,
        BackToPage,
        CONNECT_TO_SERVER,
        Cancel,
        OnAgree,
        Commissioning_End,
        ConnectionException,
        EXIT_WITHOUT_SAVING_DATA,
        ExecuteCommissioning,
        GotoHome,
        NewPage,
        Next,
        OnDisAgree,
        PopulateGeolocalizationItems,
        PushSetup,
        Push_SelectionWifi,
        ReLoadWiFiList,
        ShowAlertDone,
        StartFindingDevice,
        To_Manual,
        To_WPS,
        WIFI_NOT_CONNECTED,
        WPSSelectedAsKind,
        WiFiCheckStatus,
        WifiComissioning,

        // The results only 010 and 011 raise (above the joined names, which would repeat a value after them)
        LocationServiceToggle,
        LocationServices,
        SaveRequested,
        CalibrationRequested,
        ProgramRequested,
        ActiveProfileSelected,
        PopPageNav,
        ShowListGateways,
        ExitSettings,
        SelectProject,
        ShowInstallationCoordinates,

        AcceptInvitation = InvitationAccepted,
        DeclineInvitation = InvitationDeclined,
        AwayModeAllHouse = AwayAllHouse,
        BoostModeAllHouse = BoostAllHouse,
        OffModeAllHouse = OffAllHouse,
        GotoThermostatManualScreen = ManualMode,
        GotoThermostatOffScreen = OffMode,
        GotoThermostatBoostScreen = BoostMode,
        ProgramType = WizardSelectProgramType,
        cProgramTypeSelected = WizardSetWakeUpTime,
        NextPressed = WizardSetWakeUpTime,
        cLeavingProfile = WizardSetWeekDays,
        WeekDaysRequested = WizardSetTemperatureProgram,
        cProfileName = WizardSetTemperatureProgram,
        cSummaryProfile = ConfirmPressed,
        EditPeriod = WizardEditProgram,
        BasePageResultEditProgramMirror = WizardEditProgram,
        CopyProgram_ConfirmCommand = WizardEditProgram,
        Edit = WizardEditDayProgram,
        LightAndThermoAddTimeSlot = WizardProgramAddTimeSlot,
        TimePeriodsRequested = WizardNewPrograms,
        ResetPeriodsRequested = WizardCopyPrograms,
        BasePageResultTemperatureBit = WizardResetTemperature,
        eGotoThermostat = ThermostatBacklightPage,
        eGotoAdvancedSettings = AdvancedSettingsPage,
        eGotoWifiSetting = DeviceWiFiSettingsPage,
        SelectedGatewayChanged = SettingsThermostat,
        lcCommisioning = StartCommissioning,
        ReportProblem = HelpReportProblem,
        BackPressed = ResumeRequested,
        cBackClick = ResumeRequested,
        Back = ResumeRequested,
        ViewAddTimeSlot_ConfirmCommand = ResumeRequested,

        // The results 004 gives its pages, joined to the names it handles them under.
        PopulateWifiDevices = AddWiFi,
        PopulateGlobalVar = WiFiCheckStatus,
        CommissioningCompleted = OnAgree,

        // 010's results joined to those the view models raise
        ThermostatServices = SelectedGatewayChanged,
        BacklightRequested = eGotoThermostat,
        AdvancedRequested = eGotoAdvancedSettings,
        ProgramTypeSelected = cProgramTypeSelected,
        WakeUpTimeSelected = NextPressed,
        AwayTimeRequested = cLeavingProfile,
        ExitRequested = ConfirmPressed,
        EditDayRequested = Edit,
        AddTimeSlotRequested = LightAndThermoAddTimeSlot,
        ResetTemperatureRequested = BasePageResultTemperatureBit
    }

    /// <summary>
    /// Implicit positional values starting at AccountInfo as 0; ReqDefault is 1, so a default
    /// enPageRequestType is AccountInfo, not ReqDefault.
    /// </summary>
    public enum enPageRequestType
    {
        AccountInfo,
        ReqDefault,
        ChangePwd,
        CreateUserStep2,        
        CreateNewUserLaunchUrl1,
        CreateNewUserLaunchUrl2,
        /// <summary>
        /// The _unofficial variants are separate members, so handlers must match them explicitly
        /// alongside the plain launch requests.
        /// </summary>
        CreateNewUserLaunchUrl1_unofficial,
        CreateNewUserLaunchUrl2_unofficial,
        DeleteProfile,
        DeleteAccount,
        DeviceDevice,
        DeviceUsers,
        DeviceUpgrade,
        DelUserDisassociate,
        ExitUpgradeFrw,
        GetContractVersion,
        CreateUserStep3,
        NewInvite,
        GetUserData,
        SetUserData,
        GetStatus,
        LoadData,
        StartCommissioningManual,
        StartCommissioningWPS,
        StartDwnFrw,
        StartInstall,
        StartWiFiSettings,
        StartRequestSoftAP,
        StartRequestWPS,
        CommissioningManualSelectWiFi,
        CommissioningManualSetIP,
        CommissioningManualSetWiFi,
        CommissioningWPSSelectDevice,
        CommissioningEnd,
        CommissioningLocationServices,
        CommissioningRescanUPNP,
        RefreshStatus,
        StartEditMode_manual,
        StartEditMode_off,
        SetManualTemp,
        SaveLogs,
        SendProfile,
        SetActiveProfile,
        GetConfiguration,
        SetConfiguration,
        RefreshWifiList,
        LoadThermostats,
        CheckAddress,
        GetAddressFromGps,
        GetThermostatProfiles,
        Back,
        OpenLink,
        SetAllHouseManual,
        SetState,
        DeleteCalibration,
        SettingsLocationServices,
        CheckGeolocalizationConsent,
        HelpReportProblem,
        LogoutUser,
        FederationUserNotFederated,
        FederationBsUserFederated,
        FederationAquireToken,
        FederationTermsAndCond,
        FederationSuccess,
        CleanUpFirmwareUpgrade,
        PwdExpired,
        ReloadDeviceUsersState,
        PromptGeolocationConsent,
        FederationAcceptTermsAndCond,

        // 009's view models' requests; a mode change (thermostat or whole house) is ChangedMode
        ChangedMode,
        SendSetPointTemp,
        Save,
        ChangeCurrentPasswordFromMyAccount,
        GoChangePassword,
        NAVIGATE_TO_WEB_VIEW,
        SendEmail,
        Transfer,
        WeatherCredits,
        e_user_AccountInfoThirdPartyConnected,
        e_user_AccountInfoThirdPartyDisconnected,
        e_user_DeleteAccountPage,
        ResetPwdFromMyAccount_ChangePassword,

        // The requests 004's commissioning handles.
        NewPage,
        FromManual,
        FromWPS,
        AbortCommissioning,
        drillDown,
        ShowScreenPlant,
        PopulateWifiList,
        Connection,
        FinaliseDeviceConfig,
        RetrieveUPNPDevicesFound,
        LogRequest,
        ManualIPConnect,
        CheckUserAddress,
        ReloadCoordinates,
        RetrieveCoordinates,
        InitializeVariables,
        EnableLocationByPosition,
        AutoLog,
        LocalWifiSetupStart,
        AutoCarouselB,
        Imsenable,

        // 011's requests (above the joined names)
        ManageFavouriteProfiles,
        FillFavProfileList,
        ManageProfileSelection,
        SendSetPointTempAllHouse,
        SendChangeMode,
        SendBackAllHouseConfirm,

        termostatSetUsingSchedule = ChangedMode,
        ecSetThermostatGroupStatus = ChangedMode,
        SetThermostatProgram = ChangedMode,
        AllhouseOffMode = ChangedMode,
        gcPageRequestGwCheckToSend = ChangedMode,
        AdvancedSettings = Save,
        pgrtSaveBacklightMode = Save,
        eChangeDeviceName = Save,
        UpdatePrograms = SendProfile,
        SendProgram = SendProfile,
        BasePageRequestActSendMessageToGatewayBit = SetActiveProfile,
        CalibrationDelete = DeleteCalibration,
        ShowGeoConsentPopup = CheckGeolocalizationConsent,

        // The requests the commissioning pages raise, joined to the names 004 handles them under.
        Next = NewPage,
        Context = NewPage,
        NextPage = FromManual,
        CommissioningWpsButton = FromWPS,
        PairMode = drillDown,
        GoToWifiSetting = drillDown,
        SelectWifi = PopulateWifiList,
        RefreshWifi = Connection,
        Selection = CommissioningManualSetWiFi,
        EndApp = CommissioningEnd,
        EndCommissioning = CommissioningEnd,
        CancelCommissioning = CommissioningEnd,
        CommissionStop = CommissioningEnd,
        RefreshUPNPCommissioning = FinaliseDeviceConfig,
        RunCommissiong = FinaliseDeviceConfig,
        SelectedWPSCommissioning = RetrieveUPNPDevicesFound,
        LocalCommission = ManualIPConnect,
        GetGpsPosition = CheckUserAddress,
        GetPlantPosition = ReloadCoordinates,
        NextForCommissioning = RetrieveCoordinates,
        LocationServiceConfigured = InitializeVariables,
        ActivateLocationService = EnableLocationByPosition,

        // 010's names of the view models' requests
        Refresh = Transfer,
        SetActiveProgram = BasePageRequestActSendMessageToGatewayBit,
        DeleteProgram = DeleteProfile,
        ResetCalibration = CalibrationDelete,
        CheckGeolocationConsent = ShowGeoConsentPopup
    }

    /// <summary>
    /// Implicit positional values; UserLoggedin is 0 and is what an uninitialised notification
    /// field holds.
    /// </summary>
    public enum enNotifyApp
    {
        UserLoggedin,
        UserLogout,
        ContractExpired,
        EditMode_manual,
        EditMode_off,
        MustLogin,
        NewUserCreated,
        OnResumeCalled,
        OnSleepCalled,
        SaveSettings,
        StartBrowser,
        StartCommissioning,
        StartWiFiSetting,
        StatusChanged,
        GetWiFiData,
        EndCommissioning,
        StartStatus,
        SingleThermostat,
        EndStatus,
        LoadData,
        PingDevice,
        PwdExpired,
        SetManualIP,
        StartWizard,
        StartWizardNewProgram,
        StartWizardThermostatPrograms,
        SaveLogs,
        ExceptionRaised,
        DeviceDisconnected,
        DeviceData,
        DeviceFwAvailable,
        PortalChanged,
        DeleteDeviceData,
        LocalMessage,
        StartAdvancedSettings,
        StartDeviceWiFiSettings,
        ReloadHome,
        SaveLogin,
        BsCloudOutOfService,

        // What 004's commissioning tells the app.
        ForceScan,
        GET_WIFI_INFO,
        GotoHome,
        KO_go_next_page,
        Pop_up_go_next_ok_activity,
        PostprocessDeviceAdded,
        RequestDeviceTransferProcess,
        SHOW_KEEP_PATIENCE,
        ThermostatCommissioned,

        // 010's and 011's notifications
        RequestLocationServices,
        SaveThermostat,
        CalibrationRequested,
        ProgramRequested,
        ProgramSaved,
        ActiveProfileSelected,
        GoToDashBoard,
        GoToDashBoard_AndShowList,
        SelectProject,
        ShowInstallationCoordinates,
        ManageFavouriteProfiles,
        FillFavProfileList,
        ManageProfileSelection,
        BackToDashBoardSettingAllHouse,

        // New values go above the joined names: after one the next value would repeat a value.
        ManagedException = ExceptionRaised,
        ErrorMessage = ExceptionRaised,
        ShowChangePassword = PwdExpired,
        Error = ExceptionRaised
    }

    /// <summary>
    /// Passed to ICustomApp.ShouldShowRequestPermissionRationale; Phone is 0 and therefore the
    /// default permission type.
    /// </summary>
    public enum enPhonePermissionTypes
    {
        Phone,
        Location,
        FineLocation,
        CoarseLocation,
        Data,
        BackgroundLocation,

        // 009's name
        FINE_LOCATION = FineLocation
    }

    /// <summary>
    /// Member names may be used as event names when logged through ICustomApp.FirebaseLogEvent, so
    /// renaming a member can change the logged name as well as its number.
    /// </summary>
    public enum enFirebaseEvents
    {
        AppDataErrorMismatch,
        Started,
        LocationMenu,
        GoogleLocApiFsettings,
        GoogleLocApiFcommiss,
        GoogleLocApiFstatus,
        GoogleLocApiFcommissAuto,
        GoogleLocApiCall,
        ManualIPCommissioning,
        ManualIPCommissioning_sent,
        InvitationSent,
        HouseCommand,
        SingleCommand,
        MaxSlot,
        MqttEmptyTopics,
        GelocationEnabled,
        GelocationDisabled,
        SetThermostatMode,
        Configuration_TouchInterface,
        Configuration_BacklightLevel,
        Configuration_HeatingHysteresis,
        Configuration_CoolingHysteresis,
        Configuration_HeatingProtectionT,
        Configuration_CoolingProtectionT,
        Configuration_TemperatureCalibration,
        /// <summary>
        /// The spelling differs from the other Configuration_ members; renaming it changes any name
        /// derived from the member.
        /// </summary>
        Configutation_Set,
        Configuration_HeatingAtHomeT, 
        Configuration_CoolingAtHomeT,
        Configuration_HeatingOutT, 
        Configuration_CoolingOutT,
        Configuration_HeatingNightT, 
        Configuration_CoolingNightT,
        RemoveThermostat,
        ChangeNetwork,
        Program,
        Program_Set,
        Program_SlotNumber,
        MeteoError,
        app_clear_dataLogin,
        RatingFeedback,

        // 009's view models' events
        CoolingSystemTemperature,
        CoolingTemperatureSet,
        EV_DASHBOARD_EXTERNAL_ERROR_TITLE,
        Geoloc,
        HeatingSystemTemperature,
        HeatingTemperatureSet,
        OpenDashboard,
        SetTemperatureProgramTemperatures,
        TemperatureSetConfirmed,
        ThermostatEmptyAddress,
        ThermostatWifiSettings,
        WiPums_Copy,

        // 004's events
        AskForOSM_GPS,
        ConfigurationManualNetworkAddDeviceStart,
        ConfigurationManualNetworkStart,
        GET_USER_PLANTS_NO_PLANT,
        LocationServiceDisabled,
        LocationServiceEnabled,
        SHOW_MAPS,

        sendRating = RatingFeedback,
        DeleteThermostat = RemoveThermostat,
        SETTINGS_GEOLOCATION_1 = GelocationEnabled,
        SETTINGS_GEOLOCATION_0 = GelocationDisabled,
        WiAdSt_ReachedTimeslotsError = MaxSlot,
        CalibrateTemperature = Configuration_TemperatureCalibration,
        evConfigurationLockTouchInterface = Configuration_TouchInterface,
        evConfigurationDisplay = Configuration_BacklightLevel,
        Program_WQ_Edit = Program_SlotNumber,

        // 011's events
        FetchGeoPoints = GoogleLocApiFstatus,
        SelectedChangedMode = SetThermostatMode
    }

    /// <summary>
    /// Where a plant stands in commissioning.
    /// </summary>
    public enum enPlantStatus
    {
        CommissioningReady
    }
}
