/*
 * The abstract base class owns the app's sub-managers for users, commissioning, status and the
 * profile wizard, creates them on demand, and passes their notifications and log messages up to
 * the app. Init must run first: it listens for BLE toggle messages, sets the static logger and
 * creates the user manager. GetPageCore then sends each page type to the manager that builds it,
 * creating the status, wizard or commissioning manager on first use. Setting Detail pushes the
 * page to every manager that exists at that moment. Events from every manager are raised again
 * through NotifyApp, so one subscriber on this class receives them all.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

using Galsarel.App.Commissioning;
using Galsarel.App.Common;
using Galsarel.App.Status;
using Galsarel.App.UserManager;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.ProfilesWizard;

namespace Galsarel.App.AppManager
{
    /// <summary>
    /// Each lc field is null until its init method runs; the cleanup methods set the user and
    /// commissioning fields back to null.
    /// </summary>
    public abstract class cAppManagerGlobal
    {
        #region Private variables

        /// <summary>
        /// Every log entry written through TraceIt or Manager_LogIt starts with this name.
        /// </summary>
        string _className = "cAppManagerGlobal";

        internal UserManager.cUserManager lcUserManager;
        /// <summary>
        /// This is a public field, so code outside this class can replace it or set it to null; the
        /// Detail setter and GetPageCore check it for null before using it.
        /// </summary>
        public Commissioning.cCommissioning lcCommisioning;
        public Status.crStatus lcStatus;
        public ProfileWizardManager lcProfileWizard;

        /// <summary>
        /// This value matters only while no commissioning manager exists; CommissioningInit passes
        /// it to the new manager's constructor, so a toggle received before commissioning starts is
        /// kept.
        /// </summary>
        bool _isWifi; // Flag to distinguish the provisioning options

        internal cAppData _AppData = cAppData.Instance;

        /// <summary>
        /// GetPageCore reads cAppDataLogin.Instance directly rather than this field, so a value
        /// assigned through the AppDataLogin setter is not what it uses.
        /// </summary>
        internal cAppDataLogin _AppDataLogin = cAppDataLogin.Instance;

        /// <summary>
        /// Init, CommissioningInit and WizardInit copy the current value when they run, so set this
        /// before calling them; later changes do not reach managers that already exist.
        /// </summary>
        cLogger.enLoggingType _LoggingLevel;

        /// <summary>
        /// Each instance gets a new Guid; Init copies it and AppName into the static logger, so
        /// changes made after Init do not reach the logger.
        /// </summary>
        Guid _Marker = Guid.NewGuid();
        String _AppName = "";

        #endregion Private variables

        #region Public members

        public UserManager.cUserManager UserManager
        {
            get
            {
                return lcUserManager;
            }
        }

        public Commissioning.cCommissioning Commisioning
        {
            get
            {
                return lcCommisioning;
            }
        }

        public cAppData AppData
        {
            get
            {
                return _AppData;
            }
            set
            {
                _AppData=value;
            }
        }
        
        public cAppDataLogin AppDataLogin
        {
            get
            {
                return _AppDataLogin;
            }
            set
            {
                _AppDataLogin = value;
            }
        }

        public cLogger.enLoggingType LoggingLevel
        {
            get
            {
                return _LoggingLevel;
            }
            set
            {
                _LoggingLevel = value;
            }
        }

        public Guid Marker
        {
            get
            {
                return _Marker;
            }
            set
            {
                _Marker = value;
            }
        }

        public String AppName
        {
            get
            {
                return _AppName;
            }
            set
            {
                _AppName = value;
            }
        }

        Page _Detail;

        /// <summary>
        /// Managers created later get _Detail only if their init copies it: Init and
        /// CommissioningInit do, while WizardInit and StatusInit do not.
        /// </summary>
        public Page Detail
        {
            get
            {
                return _Detail;
            }
            set
            {
                _Detail = value;
                if (lcUserManager != null)
                {
                    lcUserManager.Detail = value;
                }
                if (lcCommisioning != null)
                {
                    lcCommisioning.Detail = value;
                }
                if (lcProfileWizard != null)
                {
                    lcProfileWizard.Detail = value;
                }
                if (lcStatus != null)
                {
                    lcStatus.Detail = value;
                }
            }
        }

        /// <summary>
        /// This value is copied into the commissioning manager only in CommissioningInit, so
        /// changing it later does not update a manager that already exists.
        /// </summary>
        String _PrefixUDNDevice = "";

        public String PrefixUDNDevice
        {
            get
            {
                return _PrefixUDNDevice;
            }
            set
            {
                _PrefixUDNDevice = value;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Init must succeed before TryLogin and the user-manager pages in GetPageCore, because
        /// neither creates lcUserManager. It returns false when the user manager's Init fails or an
        /// exception is logged. If the user manager's Init fails, lcUserManager stays assigned but
        /// has no handlers attached.
        /// </summary>
        public bool Init()
        {
            try
            {
                // The sender string chooses the mode: a message from "SettingsThermostatViewModel"
                // sets Wi-Fi to true, and a message from any other sender sets it to false. The
                // running commissioning manager gets the value if there is one; otherwise it is
                // stored for the next CommissioningInit.
                MessagingCenter.Subscribe<string, string>(this, CommunicationMessage.TurnOnOffBLE.ToString(), (o, sender) => 
                {
                    if (lcCommisioning != null)
                    {
                        lcCommisioning.IsWifi = sender.Equals("SettingsThermostatViewModel");
 
                    }
                    else
                    {
                        _isWifi = sender.Equals("SettingsThermostatViewModel");
                    }
                });

                // The logger settings are static, so they affect all logging in the process and
                // hold the values current when Init runs.
                cLogger.Marker = _Marker;
                cLogger.Marker = _Marker;
                cLogger.AppName = _AppName;
                cLogger.LoggingLevel = _LoggingLevel;
                lcUserManager = new UserManager.cUserManager();
                if (!lcUserManager.Init())
                {
                    return false;
                }
                // The level and Detail are given to the user manager only after its Init succeeds.
                lcUserManager.LoggingLevel = _LoggingLevel;
                lcUserManager.Detail = _Detail;

                // The handlers are attached last, so events the user manager raises during its own
                // Init are not forwarded.
                lcUserManager.NotifyApp += LcUserManager_NotifyApp;
                lcUserManager.LogIt += Manager_LogIt;

                return true;
            }
            catch (Exception ex)
            {
                TraceIt("Init", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        /// <summary>
        /// This method expects both the user manager and a running commissioning manager to exist.
        /// The status and wizard managers are left untouched.
        /// </summary>
        public bool Cleanup()
        {
            try
            {
                lcUserManager.Cleanup();
                lcUserManager = null;

                lcCommisioning.Cleanup();
                lcCommisioning = null;

                return true;
            }
            catch (Exception ex)
            {
                TraceIt("Cleanup", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        /// <summary>
        /// An existing commissioning manager is replaced without being cleaned up. If Init fails,
        /// the field is set back to null, so the GetPage call that GetPageCore makes next throws,
        /// and GetPageCore returns false through its catch.
        /// </summary>
        public bool CommissioningInit()
        {
            try
            {
                TraceIt("CommissioningCleanUp", "START COMMISSIONING", cLogger.enLoggingType.Log);
                lcCommisioning = new Commissioning.cCommissioning(_isWifi);
                if (!lcCommisioning.Init())
                {
                    lcCommisioning = null;
                    return false;
                }
                lcCommisioning.LoggingLevel = _LoggingLevel;
                lcCommisioning.Detail = _Detail;
                lcCommisioning.PrefixUDNDevice = _PrefixUDNDevice;

                lcCommisioning.NotifyApp += LcCommisioning_NotifyApp;
                lcCommisioning.LogIt += Manager_LogIt;

                // SetLogging runs after the level and the LogIt handler are in place.
                lcCommisioning.SetLogging();

                return true;
            }
            catch (Exception ex)
            {
                TraceIt("CommissioningInit", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        /// <summary>
        /// The handlers are detached before Cleanup, so nothing raised during teardown reaches the
        /// app. If Cleanup returns false, the field keeps the manager, but its handlers stay
        /// detached.
        /// </summary>
        public bool CommissioningCleanUp()
        {
            try
            {
                TraceIt("CommissioningCleanUp", "END COMMISSINONG", cLogger.enLoggingType.Log);
                lcCommisioning.NotifyApp -= LcCommisioning_NotifyApp;
                lcCommisioning.LogIt -= Manager_LogIt;

                if (!lcCommisioning.Cleanup())
                {
                    return false;
                }
                lcCommisioning = null;

                return true;
            }
            catch (Exception ex)
            {
                TraceIt("CommissioningCleanUp", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        /// <summary>
        /// The wizard's notifications go through LcStatus_NotifyApp, which forwards them in the
        /// same way as the other handlers. This method returns false only when an exception is
        /// thrown.
        /// </summary>
        public bool WizardInit()
        {
            try
            {
                TraceIt("WizardInit", "Initialize ProfileWizardManager", cLogger.enLoggingType.Log);
                lcProfileWizard = new ProfileWizardManager();
                lcProfileWizard.NotifyApp += LcStatus_NotifyApp;
                lcProfileWizard.LoggingLevel = _LoggingLevel;
                lcProfileWizard.LogIt += Manager_LogIt;
                return true;
            }
            catch (Exception ex)
            {
                TraceIt("WizardInit", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        /// <summary>
        /// If a status manager already exists, this does nothing, so startStatus counts only when
        /// the manager is first created. Unlike the other managers, no LoggingLevel or LogIt
        /// handler is set here. Exceptions are only logged, because the method returns nothing.
        /// </summary>
        public void StatusInit(cThermostatStatus startStatus)
        {
            try
            {
                if (lcStatus == null)
                {
                    TraceIt("StatusCleanUp", "START STATUS", cLogger.enLoggingType.Log);
                    lcStatus = new crStatus();
                    lcStatus.StartStatus = startStatus;

                    lcStatus.NotifyApp += LcStatus_NotifyApp;
                }                
            }
            catch (Exception Ex)
            {
                TraceIt("Status Initialize", Ex.Message, cLogger.enLoggingType.Exception, Ex);
            }
        }

        /// <summary>
        /// The method returns false for page types not listed and for any exception. PageOut takes
        /// the manager's page even when GetPage reports false.
        /// </summary>
        public bool GetPageCore(enPagesType PagesType, ref Page PageOut)
        {
            try
            {
                switch (PagesType)
                {
                    case enPagesType.Dashboard:
                        {
                            if (lcStatus == null)
                            {
                                StatusInit(new cThermostatStatus());
                            }
                            Page lPage = null;
                            bool success = lcStatus.GetPage(PagesType, ref lPage);
                            PageOut = lPage;
                            return success;
                        }

                    // This requests the Dashboard page from the status manager with ShowDashboard
                    // set to false. For example, OnlyStatus makes the call GetPage(Dashboard, ref
                    // page, {ShowDashboard: false}).
                    case enPagesType.OnlyStatus:
                        {
                            if (lcStatus == null)
                            {
                                StatusInit(new cThermostatStatus());
                            }
                            Page lPage = null;
                            var parameter = new System.Collections.Generic.Dictionary<string, Object>()
                            {
                                {enPageParamsType.ShowDashboard.ToString(), false }
                            };
                           
                            bool success = lcStatus.GetPage(enPagesType.Dashboard, ref lPage, parameter);
                            PageOut = lPage;
                            return success;
                        }

                    case enPagesType.SettingsThermostat:
                    case enPagesType.ChangeName:
                    case enPagesType.SetupPin:
                    case enPagesType.ConnectionPassword:
                        {
                            if (lcStatus == null)
                            {
                                StatusInit(new cThermostatStatus());
                            }
                            Page lPage = null;
                            bool success = lcStatus.GetPage(PagesType, ref lPage);
                            PageOut = lPage;
                            return success;
                        }

                    // The wizard is created on first use. If WizardInit throws, lcProfileWizard
                    // stays null, the GetPage call throws, and the method returns false.
                    case enPagesType.RenewCertificateCheck:
                    case enPagesType.RenewCertificateWifi:
                    case enPagesType.RenewCertificateBluetoothExternalPower:
                    case enPagesType.Settings:
                    case enPagesType.StartWizard:
                    case enPagesType.ThermostatPrograms:
                        {
                            Page lPage = null;
                            if (lcProfileWizard == null)
                            {
                                WizardInit();
                            }
                            bool success = lcProfileWizard.GetPage(PagesType, ref lPage);
                            PageOut = lPage;
                            return success;
                        }

                    // These pages use lcUserManager without creating it, so they depend on Init
                    // having succeeded.
                    case enPagesType.Profiler:
                    case enPagesType.Repeater:
                    case enPagesType.ScheduleSignUp:
                    case enPagesType.ScheduleSignIn:
                    case enPagesType.SelectThermostat:
                    case enPagesType.UserRegistration:
                    case enPagesType.ForgotPwd:
                    case enPagesType.ForgotUserNamePwd:
                    case enPagesType.UserRegistrationOptionsEx:
                    case enPagesType.UserRegistrationTopics:
                    case enPagesType.About:
                    case enPagesType.Account:
                    case enPagesType.Help:
                        {
                            Page lPage = null;
                            bool success = lcUserManager.GetPage(PagesType, ref lPage);
                            PageOut = lPage;
                            return success;
                        }

                    // AccCredential asks the user manager for the SelectThermostat page. Only when
                    // the result is a cChangePwd does it call HideCurrentPwdLabel with the stored
                    // password; for any other page the cast gives null and the call is skipped.
                    case enPagesType.AccCredential:
                        {
                            Page lPage = null;
                            bool success = lcUserManager.GetPage(enPagesType.SelectThermostat, ref lPage);
                            PageOut = lPage;
                            (PageOut as cChangePwd)?.HideCurrentPwdLabel(cAppDataLogin.Instance.Password);
                            return success;
                        }
                    
                    // Commissioning is created on first use, and _isWifi is passed to its
                    // constructor.
                    case enPagesType.Commissioning:
                    case enPagesType.WifiCredentials:
                        {
                            Page lPage = null;
                            if (lcCommisioning == null)
                            {
                                CommissioningInit();
                            }
                            bool success = lcCommisioning.GetPage(PagesType, ref lPage);
                            PageOut = lPage;
                            return success;
                        }

                    case enPagesType.Login:
                        {
                            Page lPage = null;
                            bool success = lcUserManager.GetPage(PagesType, ref lPage);
                            PageOut = lPage;
                            return success;
                        }

                    // Dashboard60 goes to the user manager, not to the status manager that builds
                    // Dashboard.
                    case enPagesType.Dashboard60:
                        {                          
                            Page lPage = null;
                            bool success = lcUserManager.GetPage(PagesType, ref lPage);
                            PageOut = lPage;
                            return success;
                        }

                    // Like the other wizard pages, this creates the wizard on first use before
                    // asking it for the page.
                    case enPagesType.LegacyMigration:
                        {
                            if (lcProfileWizard == null)
                            {
                                WizardInit();
                            }
                            Page lPage = null;
                            bool success = lcProfileWizard.GetPage(PagesType, ref lPage);
                            PageOut = lPage;
                            return success;
                        }

                    case enPagesType.HomeProfileInvitation:
                        {
                            if (lcProfileWizard == null)
                            {
                                WizardInit();
                            }
                            Page lPage = null;
                            bool success = lcProfileWizard.GetPage(PagesType, ref lPage);
                            PageOut = lPage;
                            return success;
                        }

                    case enPagesType.UserRegistrationCompletion:
                        {
                            if (lcProfileWizard == null)
                            {
                                WizardInit();
                            }
                            Page lPage = null;
                            bool success = lcProfileWizard.GetPage(PagesType, ref lPage);
                            PageOut = lPage;
                            return success;
                        }

                    // Unlisted page types leave PageOut unchanged and return false.
                    default:
                        {
                            return false;
                        }
                }
            }
            catch (Exception ex)
            {
                // The page type is included in the message, so a failure can be traced to the
                // route that caused it.
                TraceIt("GetPageCore", string.Format("Exception occurred PagesType={0}. Message={1}", PagesType.ToString(), ex.Message), cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        /// <summary>
        /// The call is passed straight to the user manager, including the logout flag, so Init must
        /// have succeeded before this is used.
        /// </summary>
        public async Task<RESTsrv.Client.cLoginResult.enResultCode> TryLogin(string user, string password, bool logout = false)
        {
            return await lcUserManager.TryLogin(user, password, logout);
        }

        #endregion

        #region Delegates

        /// <summary>
        /// Params is passed by ref through each forwarding handler. If the app's handler replaces
        /// the dictionary, the manager that raised the event sees the new one.
        /// </summary>
        public delegate void NotifyAppEventHandler(enNotifyApp NotifyAppType, ref System.Collections.Generic.Dictionary<string, Object> Params);

        public event NotifyAppEventHandler NotifyApp;

        public void OnNotifyApp(enNotifyApp NotifyAppType, ref System.Collections.Generic.Dictionary<string, Object> Params)
        {
            // When nothing has subscribed, the notification is dropped.
            NotifyApp?.Invoke(NotifyAppType, ref Params);
        }

        #endregion

        #region Delegates events

        /// <summary>
        /// The three handlers below do the same thing; each is kept separately so it can be
        /// attached to and detached from its own manager.
        /// </summary>
        void LcUserManager_NotifyApp(enNotifyApp NotifyAppType, ref System.Collections.Generic.Dictionary<string, Object> Params)
        {
            OnNotifyApp(NotifyAppType, ref Params);
        }

        void LcCommisioning_NotifyApp(enNotifyApp NotifyAppType, ref System.Collections.Generic.Dictionary<string, Object> Params)
        {
            OnNotifyApp(NotifyAppType, ref Params);
        }

        void LcStatus_NotifyApp(enNotifyApp NotifyAppType, ref System.Collections.Generic.Dictionary<string, Object> Params)
        {
            OnNotifyApp(NotifyAppType, ref Params);
        }

        #endregion

        #region Log utils

        /// <summary>
        /// Log entries from the managers are recorded under this class's name rather than the
        /// sender's, with a timestamp taken when the entry is received here.
        /// </summary>
        void Manager_LogIt(cLogger.enLoggingType LoggingType, string Message)
        {
            cLogger.TraceIt(_className, Message, LoggingType, Utils.GetCurrentTime());
        }

        /// <summary>
        /// Sender is added after the class name; for example, Sender "Init" logs as
        /// "cAppManagerGlobal.Init".
        /// </summary>
        public void TraceIt(String Sender, string Message, cLogger.enLoggingType LoggingType, Exception e=null)
        {
            cLogger.TraceIt(_className+"."+Sender, Message, LoggingType, Utils.GetCurrentTime(),e);
        }

        #endregion
    }
}
