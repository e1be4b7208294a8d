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

        // The pages 013's user manager builds and handles, and those its pages name.
        AcceptTermsAndCond,
        AccountFederated,
        AccountNotFederated,
        AccountPage_CRO,
        ActivateAccount,
        Body_CRO,
        ChangePwdCurrPwd,
        DelUserStep0,
        DelUserStep1,
        DeviceLogPage_CRO,
        EndUserLicenceAgreementPage,
        FederationTermsPage_CRO,
        ForgotPwdStep1,
        ForgotPwdStep2,
        HelpPage_CRO,
        HomePage_CRO,
        LogOut,
        MainMenu,
        Plant,
        Plants,
        PortalPage_CRO,
        PreLogin,
        RegUserStep1,
        RegUserStep2,
        RegUserStep3,
        ReportLanding,
        SesMng,
        TermsAndCond,
        UserInfo,
        UserNotFederatedPage_CRO,
        Users,
        cBrowserPage,
        cChangePwd,
        cCheckOutPage,
        cContract,
        cCreateUserStep1,
        cCreateUserStep2,
        cDelUserStep1,
        cDelUserStep2,
        cDevicesListInvitation,
        cForgotPassword,
        cInviteUser,
        cInviteUserQrCodePage,
        cInviteUserStep0Site,
        cLogin,
        cLogoutPage,
        cPreconfirmationDeleteUserPage,
        cSscValidationStep1,
        cThermostatList,
        cUserConfiguration,
        cUserManager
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

        // 013's name for the log request it sends a gateway.
        SEND_DEV_LOG = SetLogReq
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

        // The results 013's user manager and its pages raise and handle.
        AcceptInvitation,
        ActWizard_ProfileSyncedOK,
        ActWizard_ProfileToBeLoad,
        CreateUser,
        CreateUserOk,
        CreateUserStep3Ok,
        DeclineInvitation,
        DeleteUser,
        DeletionOk,
        GetUserDataKo,
        GetUserDataOk,
        GoToHome,
        GoToStartAndLoginPage,
        GoToTermsAndConditions,
        LogoutKo,
        LogoutOk,
        ModifyUserDataKo,
        ModifyUserDataOk,
        PendingPage,
        PwdResetKo,
        PwdResetOk,
        SetUserData,
        ShowHelp,
        TermsAccepted,
        ToChangePwdFailed,
        ToChangePwdPage,
        ToChangePwdSuccessful,
        ToContractExpired,
        ToDeleteAccountPage,
        ToFederation,
        ToInvalidCredentials,
        ToLoginFailed,
        ToLoginUser,
        ToPasswordExpired,
        ToPendingRequestPage,
        ToSkipFederation,
        UserInvitationsRequest,
        UserInvitationsResponse,
        enBackToLastScreen,
        enCancelAction,
        enChangePwd,
        enCongiguration,
        enCreateUser,
        enDeleteUser,
        enDeleteUserCanceled,
        enDeleteUserOk,
        enDeleteUserWithoutValidation,
        enForgotYourPasswordLinkPressed,
        enGetLastInvitation,
        enGoToForgetYourPassword,
        enInvitationAccepted,
        enInvitationReceived,
        enInvitationRejected,
        enLogOut,
        enLogOutAndInvalidateToken,
        enLoginOk,
        enLoginOkAsAdmin,
        enNewUser,
        enOpionalClosePressed,
        enOpiontalClose,
        enPasswordChanged,
        enPasswordUpdateRequired,
        enShare,
        enShowChangePassword,
        enShowContract,
        enShowInvitation,
        enShowMainPage,
        enShowOpenLinkBrowserStep1,
        enShowOpenLinkBrowserStep2,
        enTokenFound,
        enTokenNotFound,
        enValidateHR,
        enWrongOldPassword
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

        // The requests 013's user manager and its pages raise and handle.
        AcceptTerms,
        CheckLogin,
        Close,
        Confirm,
        Create,
        Federate,
        GetUserProfile,
        Login,
        Logout,
        ModifyUser,
        None,
        OpenCondOffline,
        OpenCondOnline,
        OpenHelp,
        OpenTermsOffline,
        OpenTermsOnline,
        PendingRequests,
        ResetPwd,
        SaveValue,
        SendLog,
        ShowDocument_DetailsPP,
        ShowDocument_DetailsPP_unofficial,
        ShowDocument_DetailsTRND,
        ShowDocument_DetailsTRND_unofficial,
        SkipFederation,
        UpdateProfile,
        UserInvitationsRequest,
        UserInvitationsResponse,
        enGetContractAndVersion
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

        // The notifications 013's user manager raises.
        CheckLogout,
        CheckServerStatus,
        DeleteCache,
        GoRoot,
        HandleImageStorage,
        HandleMethodException,
        InitHomePage,
        NotifyRetrieveGatewayLoginFINISH,
        RefreshSubMenu,
        SaveAppData,
        SendLog,
        ThermostatURI,
        UnhandledException,
        emConfigDevice,
        emLogOut,
        emManageDevices,
        emSelThermostat,
        emShowMainPage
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

        // The names the login page and the user manager give the phone and data permissions.
        ReadPhoneState = Phone,
        ReadData = Data,
        AccessNetworkState = Data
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
    }
}
