/*
 * Runs the commissioning wizard. It owns a thermostat device manager, builds each wizard page on
 * request and routes the pages' events back into this class. Init must run first: it builds the
 * manager with fixed source and destination codes, initialises it and attaches the handlers for
 * its connection, data, forced-end and discovery-progress events. SetLogging and Cleanup then act
 * on that same manager instance, and Cleanup detaches handlers only after the manager has cleaned
 * up. GetPage creates the requested page, keeps it as the current page and wires its result,
 * request and appearing events to shared handlers. Failures are traced through TraceIt, and
 * GetPage also reports them to the app through NotifyApp.
 */
using System;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Service;


using Xamarin.Forms;

using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Galsarel.App.Common.Helpers;
using CheckConnectivity;

namespace Galsarel.App.Commissioning
{
    public partial class cCommissioning
    {
        #region Declarations

        private const string ClassName = "cCommissioning";
        private const int lccTimeOutAnswer = 18000;
        /// <summary>
        /// The host is read from the GALSAREL_SOFTAP_HOST environment variable once, when the type
        /// is initialised, so later changes to the variable are not seen. The built-in default is
        /// used only when the variable is unset, because ?? replaces null but keeps an empty
        /// string.
        /// </summary>
        private static readonly string lccSoftAP_RemoteHost = Environment.GetEnvironmentVariable("GALSAREL_SOFTAP_HOST") ?? "192.168.1.1";
        private const string lccSoftAP_RemotePwd = "<SOFTAP_PASSWORD>";
        private const string FrequencyErrorMessage = "WARNING_5GHZ";
        private const string WrongWifiErrorMessage = "COMMISSIONING_WRONG_WIFI";
        private const string Colon = ": ";
        private bool newAutosoftApCheck;
        private const int lccSoftAP_RemotePort = 40000;

        /// <summary>
        /// Shared singleton application data, so every cCommissioning instance reads and writes the
        /// same object.
        /// </summary>
        internal cAppData lcAppData = cAppData.Instance;
        /// <summary>
        /// Created unsignaled, so a WaitOne on it blocks until some code calls Set or the wait
        /// times out.
        /// </summary>
        private ManualResetEvent lcTimeoutObject = new ManualResetEvent(false);

        private Page lcCurrentPage;

        private string lcMAC2Find = string.Empty;
        private string lcConfigFind = string.Empty;
        private string lcSEC_TOCKEN = string.Empty;

        private string lcSSIDSelected = string.Empty;
        private cWiFiData lcWiFiDataSelcted;
        private string lcPwdWiFiSelected;
        private string lcIP = string.Empty;

        private int lcPlantID;
        private int lcGatewayId;
        private IRetryBlock _retryBlock;
        private int RetryAssGTW;
        private int lcTick;
        private bool skipProgressNotifications = false;
        private int retryNumb;

        private string _selectedPlantId = string.Empty;
        private string _newPlantName = string.Empty;
        private Position _position;
        private int lcPushNotifId;
        private bool _locationEnabled;
		private string _plantAddress = string.Empty;
        private int _locationThreshold = 5;
        private string _PrefixUDNDevice = "";
        private bool lcConnectionDratarelStatus = false;
        /// <summary>
        /// Cleared by Init at the start of every session, so an abort request from an earlier
        /// session does not carry over.
        /// </summary>
        private bool lcAbort = false;
        private cDeviceManagerThermostat lcDeviceManagerThermostat;
        bool lcIsCommissioningWPS = false;
        ObservableCollection<cUPNPDevice> lcUPNPDeviceList;
        private enStatusCommissioning lcStatusCommissioning;
        private bool _forcedLogout;

        private int _discoveryPhase = default(int);
        private bool isWiFiChange = true;

        private readonly IConnectionService _connectionService;
        private cCommissioningSelectHouse _page;
        private readonly cCheckConnectivity _checkConnectivity;

        #endregion

        #region Constructor
        /// <summary>
        /// Stores the Wi-Fi flag, which GetPage later passes to the configuring and finished pages.
        /// It also resolves the connection and connectivity services once, through the
        /// Xamarin.Forms DependencyService, and keeps them for the life of this object.
        /// </summary>
        public cCommissioning(bool isWifi)
        {
            IsWifi = isWifi;
            _connectionService = DependencyService.Get<IConnectionService>();
            _checkConnectivity = DependencyService.Get<cCheckConnectivity>();
        }
        #endregion

        #region Properties
        /// <summary>
        /// Propiedad que establece y retrieva el Prefijo a incluir en el listado de UPNP device
        /// </summary>
        public string PrefixUDNDevice
        {
            get { return _PrefixUDNDevice; }
            set { _PrefixUDNDevice = value;  }
        }
        public cLogger.enLoggingType LoggingLevel { get { return _LoggingLevel; } set { _LoggingLevel = value; } }
        private cLogger.enLoggingType _LoggingLevel;

        public Page Detail { get { return _Detail; } set { _Detail = value; } }
        private Page _Detail;

        public bool IsWifi { get; set; }

        #endregion

        #region Public Methods
        #endregion

        #region Navigation

        /// <summary>
        /// Starts a session. It clears the abort flag, builds and initialises a fresh device
        /// manager and attaches this class's handlers to it. The return value is the manager's own
        /// Init result, or false if anything throws.
        /// </summary>
        public bool Init()
        {
            try
            {
                lcAbort = false;

                // Each call replaces any earlier manager. Handlers attached to a previous instance
                // stay on that instance and are not removed here.
                lcDeviceManagerThermostat = new cDeviceManagerThermostat("")
                {
                    FCodeDst = "9005",
                    UCodeDst = "1",
                    FCodeSrc = "9006",
                    UCodeSrc = "9999",
                    ProcessName = "Mobile Client",
                    ProcessVersion = "1.0"
                };

                // The manager is initialised before any handler is attached, so events it raises
                // during its own Init reach no handler of this class. Handlers are attached even
                // when Init reports false, and that false is returned as is.
                bool lcResult = lcDeviceManagerThermostat.Init();
                lcDeviceManagerThermostat.ConnectToserver += LcDeviceManagerThermostat_ConnectToserver;
                lcDeviceManagerThermostat.DisconnectToServer += LcDeviceManagerThermostat_DisconnectToServer;
                lcDeviceManagerThermostat.ReceivedData += LcDeviceManagerThermostat_ReceivedData;
                lcDeviceManagerThermostat.BrutalForceEnd += LcDeviceManagerThermostat_BrutalForceEnd;
                lcDeviceManagerThermostat.DiscoveryProgress += LcDeviceManagerThermostat_DiscoveryProgress;

                return lcResult;
            }
            catch (Exception ex)
            {
                // An exception thrown partway through leaves only the handlers before that point
                // attached. The failure is logged and turned into a false return.
                TraceIt("Init", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        /// <summary>
        /// Needs Init to have run first. Otherwise lcDeviceManagerThermostat is null, the resulting
        /// exception is caught and traced, and the method returns false.
        /// </summary>
        public bool Cleanup()
        {
            try
            {
                // The manager is cleaned up while this class's handlers are still attached, so
                // events it raises during shutdown can still reach them. The handlers are removed
                // after that.
                lcDeviceManagerThermostat.CleanUp();

                lcDeviceManagerThermostat.ConnectToserver -= LcDeviceManagerThermostat_ConnectToserver;
                lcDeviceManagerThermostat.DisconnectToServer -= LcDeviceManagerThermostat_DisconnectToServer;
                lcDeviceManagerThermostat.ReceivedData -= LcDeviceManagerThermostat_ReceivedData;
                lcDeviceManagerThermostat.DiscoveryProgress -= LcDeviceManagerThermostat_DiscoveryProgress;

                return true;
            }
            catch (Exception ex)
            {
                TraceIt("Cleanup", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        /// <summary>
        /// Sends the manager's log messages to TraceIt. Call it after Init, because before that the
        /// manager is null and the method returns false. Each call adds the handler again, so
        /// calling it twice traces every message twice.
        /// </summary>
        public bool SetLogging()
        {
            try
            {
                lcDeviceManagerThermostat.LogIt += LcDeviceManagerThermostat_LogIt;
                return true;
            }
            catch (Exception ex)
            {
                TraceIt("SetLogging", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        /// <summary>
        /// Ignores the marker Guid and passes the message and its level on to TraceIt with no
        /// exception attached.
        /// </summary>
        private void LcDeviceManagerThermostat_LogIt(Guid ID_Marker, cLogger.enLoggingType LoggingType, string Message)
        {
            TraceIt("LcDeviceManagerThermostat_LogIt", Message, LoggingType, null);
        }

        /// <summary>
        /// Builds the page for pagesType and returns it through pageOut. Every case follows the
        /// same steps: create the page by reflection, keep it in lcCurrentPage, then attach the
        /// shared FunctionResult, ActRequest and PageAppearing handlers. After the switch, the
        /// navigation bar settings are applied to that page. The method returns true on success,
        /// false for an unsupported type or any exception.
        /// </summary>
        public bool GetPage(enPagesType pagesType, ref Page pageOut)
        {
            try
            {
                TraceIt("GetPage", string.Format("Get PagesType:{0}", pagesType), cLogger.enLoggingType.Info, null);
                switch (pagesType)
                {
                    case enPagesType.CommissioningStart:
                        {
                            // Activator.CreateInstance uses the public constructor that matches
                            // the argument list, so each page type here must have a public
                            // constructor that takes the page-type enum. The 'as' cast then
                            // succeeds, because the object was created from that exact type.
                            pageOut = (Page)Activator.CreateInstance(typeof(cStartCommissioning), new Object[] { pagesType });
                            // lcCurrentPage holds the page just built. The navigation settings
                            // after the switch are applied to this page, and it stays the current
                            // page until the next successful GetPage call.
                            lcCurrentPage = pageOut;
                            cStartCommissioning lcPage = pageOut as cStartCommissioning;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.CommissioningSelectHouse:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cCommissioningSelectHouse), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cCommissioningSelectHouse lcPage = pageOut as cCommissioningSelectHouse;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;

                                // Only this page gets a Context act request, raised right after
                                // its handlers are attached. That way anything listening on its
                                // ActRequest event is already subscribed when the request goes
                                // out.
                                lcPage.OnActRequest(pagesType, enPageRequestType.Context, null);
                            }
                            break;
                        }

                    case enPagesType.CommissioningSelectMode:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cSelectMode), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cSelectMode lcPage = pageOut as cSelectMode;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.CommissioningWiFiCarousel:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cManualCarousel), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cManualCarousel lcPage = pageOut as cManualCarousel;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.CommissioningWiFiBCarousel:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cManualCarouselB), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cManualCarouselB lcPage = pageOut as cManualCarouselB;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.CommissioningVersionPick:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cVersionPick), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cVersionPick lcPage = pageOut as cVersionPick;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.WPSCarousel:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cWPSCarousel), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cWPSCarousel lcPage = pageOut as cWPSCarousel;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.WPSCarouselB:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cWPSCarouselB), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cWPSCarouselB lcPage = pageOut as cWPSCarouselB;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.CommissioningManualWiFiList:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cManualWiFiList), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cManualWiFiList lcPage = pageOut as cManualWiFiList;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.CommissioningConfigurePwd:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cManualWiFiPwd), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cManualWiFiPwd lcPage = pageOut as cManualWiFiPwd;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.CommissioningConfiguring:
                        {
                            // The configuring page is built with IsWifi as a second constructor
                            // argument, so its type needs a public constructor taking the enum and
                            // a bool.
                            pageOut = (Page)Activator.CreateInstance(typeof(cCommissioningConfiguring), new Object[] { pagesType, IsWifi });
                            lcCurrentPage = pageOut;
                            cCommissioningConfiguring lcPage = pageOut as cCommissioningConfiguring;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.CommissioningConfiguringWPS:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cCommissioningConfiguringWPS), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cCommissioningConfiguringWPS lcPage = pageOut as cCommissioningConfiguringWPS;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.CommissioningFinished:
                        {
                            // The finished page also receives IsWifi as a second constructor
                            // argument, the same way the configuring page does.
                            pageOut = (Page)Activator.CreateInstance(typeof(cCommissioningEnd), new Object[] { pagesType, IsWifi });
                            lcCurrentPage = pageOut;
                            cCommissioningEnd lcPage = pageOut as cCommissioningEnd;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.CommissioningAssistant:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cManaualRequestData), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cManaualRequestData lcPage = pageOut as cManaualRequestData;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.CommissioningManualIPData:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cManualIP), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cManualIP lcPage = pageOut as cManualIP;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }

                    case enPagesType.CommissioningLocationRequest:
                        {
                            pageOut = (Page)Activator.CreateInstance(typeof(cLocationServices), new Object[] { pagesType });
                            lcCurrentPage = pageOut;
                            cLocationServices lcPage = pageOut as cLocationServices;
                            if (lcPage != null)
                            {
                                lcPage.FunctionResult += MyPage_FunctionResult;
                                lcPage.ActRequest += MyPage_ActRequest;
                                lcPage.PageAppearing += MyPage_PageAppearing;
                            }
                            break;
                        }
                    // For a page type with no case, the method returns false before any navigation
                    // setting is applied. pageOut and lcCurrentPage keep their previous values.
                    default:
                        return false;
                }

                // Hides the navigation bar and sets an empty back-button title on the page just
                // created, so these settings are applied to every page this method returns.
                NavigationPage.SetHasNavigationBar(lcCurrentPage, false);
                NavigationPage.SetBackButtonTitle(lcCurrentPage, string.Empty);
                return true;
            }
            catch (Exception ex)
            {
                TraceIt("GetPage", ex.Message, cLogger.enLoggingType.Exception, ex);
                // The exception is sent to the app inside a dictionary under the key
                // Exception_Parameter. Because the dictionary is passed by ref, a subscriber may
                // replace it, and the method returns false either way.
                Dictionary<string, object> lcParams = new Dictionary<string, object>
                {
                    { "Exception_Parameter", ex }
                };
                OnNotifyApp(enNotifyApp.ManagedException, ref lcParams);
                return false;
            }
        }
        /// <summary>
        /// Event for Notifying to the Page
        /// </summary>
        public event NotifyAppEventHandler NotifyApp;
        /// <summary>
        /// Event Handler for NotifyApp
        /// </summary>
        /// <param name="NotifyAppType"></param>
        private void OnNotifyApp(enNotifyApp NotifyAppType, ref Dictionary<string, object> Params)
        {
            // With no subscribers this does nothing. Params is passed by ref, so with several
            // subscribers each one sees the dictionary as the one before it left it. After the
            // call, the caller's variable holds whatever the last subscriber assigned.
            NotifyApp?.Invoke(NotifyAppType, ref Params);
        }

        public event LogItEventHandler LogIt;
        /// <summary>
        /// Raises LogIt with the level and message. If nothing has subscribed, the call does
        /// nothing.
        /// </summary>
        private void OnLogIt(cLogger.enLoggingType LoggingType, string Message)
        {
            {
                LogIt?.Invoke(LoggingType, Message);
            }
        }

        #endregion

        
    }
}
