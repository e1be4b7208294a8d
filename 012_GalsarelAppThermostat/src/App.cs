/*
 * The code starts the thermostat app: it creates the app manager, applies the phone's culture,
 * loads the stored settings and login, hooks the push-notification events, and shows a MainView as
 * the root page. The manager reports back through its NotifyApp event. The handler for that event
 * branches on the notification type to platform services, persistence, geolocation or this class's
 * public events. It then adds program number, user directory, house name and device name to Params
 * and forwards them to the menu. Page requests from MainView go through LcMenu_RequestPage, and
 * the lifecycle overrides coordinate sleep and resume through a shared flag.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Xamarin.Forms;

using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;

using System.Globalization;
using UsingResxLocalization;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.AppManager.Thermostat;
using Galsarel.App.Thermostat.Pages;
using System.Net.NetworkInformation;
using Plugin.Geolocator;
using PCLCrypto;
using Plugin.Settings;
using Galsarel.App.LibPages.Enums;
using Plugin.Geolocator.Abstractions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Syncfusion.Licensing;
using Galsarel.App.LibPages.ViewModel;
using CheckConnectivity;
using Microsoft.Identity.Client;

namespace Galsarel.App.Thermostat
{
	/// <summary>
	/// The constructor needs a start status, which is passed to the manager's Init once settings
	/// and login are loaded.
	/// </summary>
	public class App : Application
	{
	    /// <summary>
	    /// Holds AppData and AppDataLogin, which almost every method here reads or writes. The
	    /// constructor must create it before any other step runs.
	    /// </summary>
	    private cAppManagerThermostat lcAppManagerThermostat;

		/// <summary>
		/// Root page and target of every forwarded notification. The NotifyApp handler builds one
		/// itself if a notification arrives while this is still null.
		/// </summary>
		private MainView lcMenu;
 
        /// <summary>
        /// Type of the page on top of the detail navigation stack, recorded when the app goes to
        /// sleep.
        /// </summary>
        private Type typeCurrentPage;

        /// <summary>
        /// True only while OnSleep runs. OnResume's background loop polls it and waits until it is
        /// false again.
        /// </summary>
        private bool _exSleepingMode;

        /// <summary>
        /// Once set, CheckServersServiceStatus returns immediately. Nothing in this class resets
        /// it, so the alert appears at most once per process.
        /// </summary>
        private bool _oneSessionAlertForMissingSrv;

        /// <summary>
        /// Together with method this forms the "App.App" log source. The NotifyApp handler declares
        /// its own local method, which hides this field.
        /// </summary>
        private string _className = "App";
        private string method = "App";

        /// <summary>
        /// Step order matters: settings load before login because LoadLogin copies fields out of
        /// AppData. Any exception is logged and swallowed, so construction never throws, but the
        /// steps after the failing one are skipped and MainPage may stay unset.
        /// </summary>
        public App(cThermostatStatus startStatus)
		{
            try {
                // The license is registered before any Syncfusion control, such as the
                // SyncFusionAlert used for service warnings, can be created.
                SyncfusionLicenseProvider.RegisterLicense("YOUR_SYNCFUSION_LICENSE_KEY");

                lcAppManagerThermostat = new cAppManagerThermostat();

                // The handler is subscribed before Init so that notifications raised while the
                // manager initialises are not lost.
                lcAppManagerThermostat.NotifyApp += LcAppManagerThermostat_NotifyApp;

                // A failure here is only logged, and startup continues with whatever culture was
                // already in effect.
                try {
                    CultureInfo localCulture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

                    lcAppManagerThermostat.TraceIt(_className, string.Format("Detected current Phone Language:{0}", localCulture.Name), cLogger.enLoggingType.Information, null);

                    AppResources.Culture = localCulture; // set the RESX for resource localization

                    DependencyService.Get<ILocalize>().SetLocale(localCulture); // set the Thread for locale-aware methods

                    lcAppManagerThermostat.TraceIt(_className, string.Format("Current Phone Language ({0}) set to App correctly", AppResources.Culture.Name), cLogger.enLoggingType.Information, null);
                }
                catch (Exception ex)
                {
                    lcAppManagerThermostat.TraceIt(_className, "Exception while set language for the app: ", cLogger.enLoggingType.Error, ex);
                }


	    Bootstrapper bootstrapper = new Bootstrapper();

                

                // Each launch gets a fresh GUID, so every app session has a distinct identifier
                // for MQTT.
                Constants.SessionGUIDforMQTT = System.Guid.NewGuid().ToString();

                // LoadSettings assigns AppData, and both LoadLogin's migration and the push token
                // handler depend on it.
                LoadSettings();
                LoadLogin();

                cPushData.OnError += CPushData_OnError;
                cPushData.OnRegistered += CPushData_OnRegistered;
                cPushData.OnMessage += CPushData_OnMessage;
                cPushData.ShouldShowNotification += CPushData_ShouldShowNotification;

                // This overrides the logging level that LoadSettings just read from Settings; the
                // Information level is what takes effect.
                lcAppManagerThermostat.LoggingLevel = cLogger.enLoggingType.Information;

                lcAppManagerThermostat.PrefixUDNDevice = "pnp-sgg";

                // Runs on a pool thread. An exception thrown by findAppDevVersions stays inside
                // this task, which is not awaited, so startup carries on.
                Task.Run(() =>
                {
                    findAppDevVersions();
               });

                lcAppManagerThermostat.Init(startStatus);

                // Records the constructor's thread id. Later, ThreadHelper.IsOnMainThread is
                // checked against it to decide whether MainPage can be assigned directly.
                Galsarel.App.Common.ThreadHelper.Initialize(Environment.CurrentManagedThreadId);

		        // The first page is MainView; its Detail is the page the manager gives for Status
		        // (the home page, or the login page).
		        lcMenu = new MainView(lcAppManagerThermostat);
		        // RequestPage is hooked before the navigation message is sent, so a page request
		        // raised in response is already routed to LcMenu_RequestPage.
		        lcMenu.RequestPage += LcMenu_RequestPage;
		        // The sender is an empty string and the argument is the Status page type.
		        MessagingCenter.Send(string.Empty, CommunicationMessage.Cross_NavigateRequested.ToString(), enPagesType.Status);
				MainPage = lcMenu;

                // Builds the MSAL public client with a redirect URI of the form
                // msal{ClientId}://auth, the B2C authority and the iOS keychain group, and stores
                // it statically in MicrosoftIdentityHelper.PCA.
                MicrosoftIdentityHelper.PCA =
                PublicClientApplicationBuilder.Create(Constants.ClientId)
                    .WithRedirectUri($"msal{Constants.ClientId}://auth")
                    .WithB2CAuthority(UrlConstants.Authority)
                    .WithIosKeychainSecurityGroup(Constants.ApplicationGroupName)
                    .Build();
                
                // Any string message with this name triggers the check. The message payload itself
                // is ignored.
                MessagingCenter.Subscribe<string>(this, "CheckServersServiceStatus", (result) =>
                {
                    CheckServersServiceStatus();
                });
                
            }
            catch (Exception ex)
			{
				// Reached when any startup step throws; the error is logged under "App.App".
				cLogger.TraceIt(string.Format("{0}.{1}", _className, method), "Exception while launching app!", cLogger.enLoggingType.Error, Utils.GetCurrentTime(), ex);
			}
		}

        /// <summary>
        /// Stores the token in AppData so the manager can use it; deviceType is not used.
        /// </summary>
        private void CPushData_OnRegistered(string token, int deviceType)
        {
            lcAppManagerThermostat.AppData.CurrentPushToken = token;
            lcAppManagerThermostat.TraceIt("CPushData_OnRegistered", string.Format("PushToken:{0}", token), cLogger.enLoggingType.Information, null);
        }

        /// <summary>
        /// Push registration errors lead to no action here.
        /// </summary>
        private void CPushData_OnError(string message, int deviceType)
        {
        }

        /// <summary>
        /// By-ref flag set for the push plugin; the manager decides whether the incoming
        /// notification is shown.
        /// </summary>
        private void CPushData_ShouldShowNotification(ref bool Action)
        {
            Action = lcAppManagerThermostat.IsPushMessageShow();
        }

        /// <summary>
        /// The whole JSON payload goes to the manager; deviceType is not used.
        /// </summary>
        private void CPushData_OnMessage(JObject values, int deviceType)
        {
            lcAppManagerThermostat.OnPushMessage(values);
        }

        private async Task resolveDns()
        {
            try
            {
                if (await DependencyService.Get<cCheckConnectivity>().CheckConnection())
                {

                    if (Constants.ApiUrl.StartsWith("https://www") || Constants.ApiUrl.StartsWith("http://www"))
                    {
                        cLogger.TraceIt(string.Format("{0}.{1}", _className, method), "Start resolve DNS...", cLogger.enLoggingType.Information, Utils.GetCurrentTime());
                        string ipPortal = DependencyService.Get<cCheckConnectivity>().ResolveDns(Constants.ApiUrl);
                        cLogger.TraceIt(string.Format("{0}.{1}", _className, method), "DNS resolved: " + ipPortal, cLogger.enLoggingType.Information, Utils.GetCurrentTime());

                        if (ipPortal != "")
                        {
                            // ApiUrl and the URLs derived from it in UrlConstants are updated
                            // together on the main thread.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // Router priority to https connection!
                                Constants.ApiUrl = "https://" + ipPortal;
                                UrlConstants.ReloadStaticUrls();
                            });
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                cLogger.TraceIt(string.Format("{0}.{1}", _className, method), "Error resolving DNS: ", cLogger.enLoggingType.Error, Utils.GetCurrentTime(), ex);
            }
        }

        /// <summary>
        /// Waits synchronously on the position request with a desired accuracy of 50. On success it
        /// writes latitude, longitude and timestamp to AppData and float copies to
        /// NotManagedFields, then returns true. Any failure returns false and leaves the old
        /// values.
        /// </summary>
        public bool findGeolocation()
        {
            var locator = CrossGeolocator.Current;
            locator.DesiredAccuracy = 50;
            try
            {
                var position = locator.GetPositionAsync().Result;
                lcAppManagerThermostat.AppData.ThermostatGeoLocator.Latitude = position.Latitude;
                lcAppManagerThermostat.AppData.ThermostatGeoLocator.Longitude = position.Longitude;
                lcAppManagerThermostat.AppData.ThermostatGeoLocator.TimeStamp = position.Timestamp;

                // The float copies keep about seven significant digits, so they can differ
                // slightly from the double values in AppData.
                NotManagedFields.longitude = (float)position.Longitude;
                NotManagedFields.latitude = (float)position.Latitude;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sets manual coordinates without touching TimeStamp. The address becomes text such as
        /// "Lat: 45.1 - Lon: 9.2", formatted with the current culture, so the decimal separator
        /// follows the phone locale.
        /// </summary>
        public bool setGeolocation(double latitude, double longitude)
        {
            try
            {
                lcAppManagerThermostat.AppData.ThermostatGeoLocator.Latitude = latitude;
                lcAppManagerThermostat.AppData.ThermostatGeoLocator.Longitude = longitude;
                lcAppManagerThermostat.AppData.ThermostatGeoLocator.Address = string.Format("Lat: {0} - Lon: {1}", latitude, longitude);
   
                NotManagedFields.longitude = (float)longitude;
                NotManagedFields.latitude = (float)latitude;

                return true;
            }
            catch (Exception)
            {
                return false;
            }

        }

        /// <summary>
        /// Changes only the address text. The coordinates are left as they were.
        /// </summary>
        public bool setGeolocationAddress(string address)
        {
            try
            {
                lcAppManagerThermostat.AppData.ThermostatGeoLocator.Address = address;

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Both values are cleared to "" before the platform lookups. If the device-version lookup
        /// fails, a plain Exception is thrown at once, and AppVersion and Constants.AppVersion stay
        /// "".
        /// </summary>
        public void findAppDevVersions()
        {
            lcAppManagerThermostat.AppData.DeviceVersion = "";
            try
            {
                lcAppManagerThermostat.AppData.DeviceVersion = DependencyService.Get<ICustomApp>().GetDeviceVersion();
            }
            catch
            {
                throw new System.Exception();
            }

            lcAppManagerThermostat.AppData.AppVersion = "";
            try
            {
                lcAppManagerThermostat.AppData.AppVersion = DependencyService.Get<ICustomApp>().GetAppVersion();
                // The app version is also copied into Constants.AppVersion, where code without
                // access to AppData can read it.
                Constants.AppVersion = lcAppManagerThermostat.AppData.AppVersion;
            }
            catch
            {
                throw new System.Exception();
            }
        }

        /// <summary>
        /// Returns null for a null item or when the manager cannot supply the page (the login page
        /// the manager gives for Status comes with false).
        /// </summary>
        private Page NavigateTo(cMenuItem menu)
		{
			if (menu == null)
				return null;

			Page targetPage = null;

		    // The manager's return value is not checked. Whatever it left in targetPage is
		    // returned, and that stays null unless GetPage assigned it.
		    lcAppManagerThermostat.GetPage(menu.PageType, ref targetPage);

            return targetPage;
		}

        /// <summary>
        /// Every type is tested with its own if, and at most one branch matches. The tail then
        /// always runs: Params is enriched and forwarded to the menu, and MainPage is swapped when
        /// needed. Params is passed by ref, so entries added here, such as WiFiSSID, reach the
        /// caller. TimeoutException is logged and swallowed; any other exception is logged and
        /// rethrown.
        /// </summary>
        private void LcAppManagerThermostat_NotifyApp(enNotifyApp NotifyAppType, ref Dictionary<string, object> Params)
        {
            string method = "LcAppManagerThermostat_NotifyApp";
            try
            {
                // Set when the menu had to be built here or when commissioning finishes; either
                // way the menu becomes MainPage at the end.
                bool IsGoingToMainView = false;

                if (lcMenu == null)
                {
                    IsGoingToMainView = true;

                    lcMenu = new MainView(lcAppManagerThermostat);

                    lcMenu.RequestPage += LcMenu_RequestPage;
                }


                if (NotifyAppType == enNotifyApp.BrowserStartRequest)
                {
                    // Without a URL2Start entry nothing opens. The value must be a string, or the
                    // cast throws.
                    if (Params.ContainsKey("URL2Start"))
                    {
                        string URL2Start = (string)Params["URL2Start"];
                        DependencyService.Get<ICustomApp>().StartBrowser(URL2Start);
                    }
                }

                if ((NotifyAppType == enNotifyApp.GPSRefreshInteractive) ||
                    (NotifyAppType == enNotifyApp.GPSRefreshStart))
                {
                    // Settings are saved before the platform location service is started.
                    SaveSettings();
                    DependencyService.Get<ICustomApp>().StartLocationService();
                }


                if ((NotifyAppType == enNotifyApp.SaveSettings))
                {
                    SaveSettings();
                }

                if ((NotifyAppType == enNotifyApp.SaveLogin))
                {
                    SaveLogin();
                }

                if ((NotifyAppType == enNotifyApp.WiFISettingsRequest))
                {
                    DependencyService.Get<ICustomApp>().StartWIFiSettings();
                }

                if ((NotifyAppType == enNotifyApp.GetCurrentWiFI))
                {
                    // Params.Add throws if the caller already supplied WiFiSSID. That failure, or
                    // a platform failure, is replaced by a plain Exception, which the outer catch
                    // logs and rethrows.
                    try
                    {
                        string wiFISSID = string.Empty;

                        wiFISSID = DependencyService.Get<ICustomApp>().GetCurrentWiFI();

                        Params.Add("WiFiSSID", wiFISSID);
                    }
                    catch
                    {
                        throw new System.Exception();
                    }
                }

                if (NotifyAppType == enNotifyApp.AskForCurrentPosition)
                {
                    // Runs asynchronously on the main thread, so the handler returns before the
                    // position is known. A failure leaves the previous coordinates in place, and
                    // NotManagedFields is not updated here.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        var locator = CrossGeolocator.Current;
                        locator.DesiredAccuracy = 50;
                        try {
                            var position = await locator.GetPositionAsync();
                            lcAppManagerThermostat.AppData.ThermostatGeoLocator.Latitude = position.Latitude;
                            lcAppManagerThermostat.AppData.ThermostatGeoLocator.Longitude = position.Longitude;
                            lcAppManagerThermostat.AppData.ThermostatGeoLocator.TimeStamp = position.Timestamp;
                        } catch {
                            // We skip GPS
                        }
                    });
                }

                if (NotifyAppType == enNotifyApp.CheckServersServiceStatus)
                {
                    CheckServersServiceStatus();
                }


                if (NotifyAppType == enNotifyApp.CommissioningNewDeviceAddEnd)
                {
                    // Each value is copied only if its key is present, so missing keys keep the
                    // existing AppData values.
                    if (Params.ContainsKey("CommissioningNewDev_IP"))
                    {
                        lcAppManagerThermostat.AppData.Dev_IP = (string)Params["CommissioningNewDev_IP"];
                    }

                    if (Params.ContainsKey("CommissioningNewDev_MAC"))
                    {
                        lcAppManagerThermostat.AppData.Dev_MAC = (string)Params["CommissioningNewDev_MAC"];
                    }

                    if (Params.ContainsKey("CommissioningNewDev_SEC_TOCKEN"))
                    {
                        lcAppManagerThermostat.AppData.Dev_Password = (string)Params["CommissioningNewDev_SEC_TOCKEN"];
                    }

                    if (Params.ContainsKey("DeviceName"))
                    {
                        lcAppManagerThermostat.AppData.Dev_Name = (string)Params["DeviceName"];
                    }

                    if (Params.ContainsKey("HomeName"))
                    {
                        lcAppManagerThermostat.AppData.House_Name = (string)Params["HomeName"];
                    }

                    if (Params.ContainsKey("CommissioningNewDev_GatewayId"))
                    {
                        // The boxed value must be an int. A long or a string in this entry makes
                        // the cast throw, and the outer catch rethrows it.
                        int gatewayId = (int)Params["CommissioningNewDev_GatewayId"];
                        lcAppManagerThermostat.AppData.GatewayID = gatewayId;
                    }

                    if (Params.ContainsKey("CommissioningNewDev_PlantID"))
                    {
                        int plantId = (int)Params["CommissioningNewDev_PlantID"];
                        lcAppManagerThermostat.AppData.PlantID = plantId;
                    }

                    // The copied values are saved before the manager's commissioning state is
                    // cleaned up, then the menu is shown as MainPage.
                    SaveSettings();

                    lcAppManagerThermostat.CommissioningCleanUp();

                    IsGoingToMainView = true;
                }

                if (NotifyAppType == enNotifyApp.SaveData)
                {
                    // A "status" entry is required. Without it the indexer throws
                    // KeyNotFoundException, which the outer catch logs and rethrows.
                    cThermostatStatus status = (cThermostatStatus)Params["status"];
                    OnSaveData("status", status);
                }

                if (NotifyAppType == enNotifyApp.SavePortal)
                {
                    OnSavePortal();
                }

                if (NotifyAppType == enNotifyApp.RequestPing)
                {
                    // Without a PingDevice entry no RequestPing event is raised.
                    if (Params.ContainsKey("PingDevice"))
                    {
                        string PingDevice = (string)Params["PingDevice"];

                        OnRequestPing("PingDevice", PingDevice);
                    }
                }

                if (NotifyAppType == enNotifyApp.SaveLogWriteReadBytes)
                {
                    string DeviceLogGuid = "";
                    string StringMessage = "";

                    // Missing entries default to "", so the log file is still written.
                    if (Params.ContainsKey("DeviceLogGuid"))
                    {
                        DeviceLogGuid = (string)Params["DeviceLogGuid"];
                    }

                    if (Params.ContainsKey("StringMessage"))
                    {
                        StringMessage = (string)Params["StringMessage"];
                    }

                    cLogger.SaveLogFileInDocuments(true, StringMessage, DeviceLogGuid);
                }

                // Throws on purpose: the supplied Exception_Parameter if there is one, otherwise a
                // plain Exception. The outer catch rethrows it unless it is a TimeoutException,
                // which is swallowed.
                if (NotifyAppType == enNotifyApp.CrashApp)
                {
                    Exception ExceptionToThrow = new Exception();

                    if (Params.ContainsKey("Exception_Parameter"))
                    {
                        ExceptionToThrow = (Exception)Params["Exception_Parameter"];
                    }
                    throw ExceptionToThrow;
                }

                if (NotifyAppType == enNotifyApp.NotifyLocalMessage)
                {
                    // Subscribers receive the Params dictionary itself, before the tail below adds
                    // its entries.
                    OnLocalMessage(Params);
                }
                


                // Added for Programnumber management from new menu's pages
                if (Params == null)
                    Params = new Dictionary<string, object>();

                // A DeviceWifiChange entry skips the whole enrichment. The program number is added
                // only if absent and never overwritten. The directory and the house and device
                // names are always refreshed.
                if (!Params.ContainsKey("DeviceWifiChange")) 
                {
                    if (!Params.ContainsKey(cGlobalConst.lccProgramNumber))
                    {
                        Params.Add(cGlobalConst.lccProgramNumber, lcAppManagerThermostat.startingStatus.Program_number.ToString());
                    }

                    if (lcAppManagerThermostat.AppData != null)
                    {
                        // Builds the per-gateway folder: user "user1", plant 12 and gateway 3 give
                        // "user1/plant_12/gw_3", with the platform's separator. A null user name
                        // makes Path.Combine throw.
                        var pathCombined = System.IO.Path.Combine(lcAppManagerThermostat.AppDataLogin.User,
                            $"plant_{lcAppManagerThermostat.AppData.PlantID}",
                            $"gw_{lcAppManagerThermostat.AppData.GatewayID}");

                        if (!Params.ContainsKey(cGlobalConst.lccUserDirectory))
                        {
                            Params.Add(cGlobalConst.lccUserDirectory, pathCombined);
                        }
                        else
                        {
                            Params[cGlobalConst.lccUserDirectory] = pathCombined;
                        }

                        if (!Params.ContainsKey(cGlobalConst.lccHouseName))
                        {
                            Params.Add(cGlobalConst.lccHouseName, lcAppManagerThermostat.AppData.House_Name);
                        }
                        else
                        {
                            Params[cGlobalConst.lccHouseName] = lcAppManagerThermostat.AppData.House_Name;
                        }

                        if (!Params.ContainsKey(cGlobalConst.lccDeviceName))
                        {
                            Params.Add(cGlobalConst.lccDeviceName, lcAppManagerThermostat.AppData.Dev_Name);
                        }
                        else
                        {
                            Params[cGlobalConst.lccDeviceName] = lcAppManagerThermostat.AppData.Dev_Name;
                        }
                        
                    }
                }

                // The menu receives the same dictionary, so it sees both the manager's entries and
                // the ones added above.
                lcMenu.NotifyApp(NotifyAppType, Params);
                

                if (IsGoingToMainView)
                {
                    // MainPage is set directly only on the thread recorded by the constructor;
                    // otherwise the assignment is marshalled to the main thread.
                    if (ThreadHelper.IsOnMainThread)
                    {
                        MainPage = lcMenu;
                    }
                    else
                    {
                        Device.BeginInvokeOnMainThread(() => MainPage = lcMenu);
                    }
                }
            }
            catch (TimeoutException ex)
            {
                // Do not throw!
                cLogger.TraceIt(string.Format("{0}.{1}", _className, method), "Exception while launching app! Message: " + ex.Message, cLogger.enLoggingType.Error, Utils.GetCurrentTime(), ex);
                cLogger.TraceIt(string.Format("{0}.{1}", _className, method), "Exception is of type System.TImeoutException, avoid throw()!", cLogger.enLoggingType.Error, Utils.GetCurrentTime(), ex);
                // Do not throw ex!
            }
            catch (Exception ex)
            {
                // Logged and then rethrown to the code that raised NotifyApp.
                cLogger.TraceIt(string.Format("{0}.{1}", _className, method), "Exception while launching app! Message: " + ex.Message, cLogger.enLoggingType.Error, Utils.GetCurrentTime(), ex);
                throw ex;
            }

        }


        /// <summary>
        /// Called from the message subscription and from the NotifyApp handler. It fetches the
        /// out-of-service JSON, whose BS_CLOUD and MQTT sections each hold an outOfService flag and
        /// Messages keyed by two-letter language. BS_CLOUD is checked first; the MQTT message is
        /// used only when the cloud is not flagged. Example: with an Italian culture, BS_CLOUD
        /// outOfService "true" and no "it" message, the "en" text is shown.
        /// </summary>
        private async void CheckServersServiceStatus()
        {

	    string finalMsg;
            // The flag is set when the alert is shown, so it shows once a session (checks come from
            // each failed broker connection).
            if (!_oneSessionAlertForMissingSrv)
            {
                try
                {
                    var culture = AppResources.Culture;
                    string mainLang = culture?.TwoLetterISOLanguageName;

                    // Because of ConfigureAwait(false) the rest may run off the UI thread, which
                    // is why the alert is posted with BeginInvokeOnMainThread.
                    JContainer dataResponse = await DataService.getDataFromService(Constants.UrlOutOfService).ConfigureAwait(false);

                    if (dataResponse != null)
                    {
                        // ToUpper lets "true", "True" and "TRUE" all match. A missing section or
                        // flag throws, which is caught and logged below.
                        string outOfService = ((string)dataResponse["BS_CLOUD"]["outOfService"]).ToUpper();
                        string outOfServiceMQTT = ((string)dataResponse["MQTT"]["outOfService"]).ToUpper();

                        finalMsg = "";

                        if (outOfService == "TRUE")
                        {
                            var msgsBS = (string)dataResponse["BS_CLOUD"]["Messages"]["en"];

                            finalMsg = (string)dataResponse["BS_CLOUD"]["Messages"][mainLang];
                            if (finalMsg == null)
                            {
                                finalMsg = msgsBS;
                            }
                        }
                        else if (outOfServiceMQTT == "TRUE")
                        {
                            var msgsMQTT = (string)dataResponse["MQTT"]["Messages"]["en"];

                            finalMsg = (string)dataResponse["MQTT"]["Messages"][mainLang];
                            if (finalMsg == null)
                            {
                                finalMsg = msgsMQTT;
                            }
                        }

                        // The flag is checked again because concurrent calls can all pass the
                        // first check while awaiting the service.
                        if (finalMsg != "" && !_oneSessionAlertForMissingSrv)
                        {
                            _oneSessionAlertForMissingSrv = true;
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                await new SyncFusionAlert(
                                   AppResources.ALERT_WARNING,
                                      finalMsg,
                                   AppResources.OK).ShowAsync();
                            });
                        }
                    }            
                }
                catch (Exception ex)
                {
                    // Failures are only logged; no alert is shown and the flag stays unset, so a
                    // later call tries again.
                    cLogger.TraceIt(string.Format("{0}", method), "Error managing Service unavailable case: ", cLogger.enLoggingType.Error, Utils.GetCurrentTime(), ex);
                }
            }
        }

        /// <summary>
        /// LoginNewUser, SignOut and LoginView all resolve to the login page, but only LoginNewUser
        /// clears credentials. The password is always cleared, the user only if RememberLogin was
        /// 0, and RememberLogin is then forced to 0. Example: with RememberLogin 1, the user is
        /// kept once; a second LoginNewUser clears it too.
        /// </summary>
        private void LcMenu_RequestPage(enPagesType PagesType, ref Page PageOut)
        {
            cMenuItem itemToShow = new cMenuItem() { PageType = PagesType };

            if ((PagesType == enPagesType.LoginNewUser) ||                       // return to main view for invalid data or new user
                (PagesType == enPagesType.SignOut) ||                            // the side menu's logout, done: the login page
                (PagesType == enPagesType.LoginView))                            // return to login first page for lost connection on refresh
            {
                if (PagesType == enPagesType.LoginNewUser)
                {
                    if (lcAppManagerThermostat.AppDataLogin.RememberLogin == 0)
                    {
                        lcAppManagerThermostat.AppDataLogin.User = string.Empty;
                    }
                    lcAppManagerThermostat.AppDataLogin.Password = string.Empty;
                    lcAppManagerThermostat.AppDataLogin.RememberLogin = 0;

                    cAppDataLogin.SaveAppData(cAppDataLogin.Instance);

                    // The location service is stopped only on this path.
                    DependencyService.Get<ICustomApp>().StopLocationService();
                }

                PagesType = enPagesType.LoginView;
                itemToShow.PageType = enPagesType.LoginView;
            }

            Page answer = NavigateTo(itemToShow);

           PageOut = answer;
        }

        /// <summary>
        /// Mirrors LoadSettings: the logging level is stored as an int and the marker GUID as its
        /// string form, then AppData is serialized. Nothing happens without a manager.
        /// </summary>
        private void SaveSettings()
        {
            if (lcAppManagerThermostat != null)
            {
                // General Settings
                Settings.LoggingLevel = (int)lcAppManagerThermostat.LoggingLevel;
                Settings.Marker = lcAppManagerThermostat.Marker.ToString();

                // Serialize Dynamic Settings
                Settings.SaveAppData(lcAppManagerThermostat.AppData);
            }
        }


        /// <summary>
        /// Persists the manager's login data; nothing happens without a manager.
        /// </summary>
        private void SaveLogin()
        {
            if (lcAppManagerThermostat != null)
            {
                Login.SaveAppData(lcAppManagerThermostat.AppDataLogin);
            }
        }
        /// <summary>
        /// With skipLoadAppData true, the AppData already in the manager is kept. The stored marker
        /// must be a valid GUID string, or new Guid throws and the constructor's catch skips the
        /// rest of startup.
        /// </summary>
        private void LoadSettings(bool skipLoadAppData = false)
        {
            if (!skipLoadAppData)
            {
                lcAppManagerThermostat.AppData = Settings.LoadAppData();
            }

            // Reset on every load, so the firmware-update alert can appear again in each session.
            lcAppManagerThermostat.AppData.NewFwAlerted = false; // this force alert check for update

            lcAppManagerThermostat.AppName = "Thermostat";
            lcAppManagerThermostat.LoggingLevel = (cLogger.enLoggingType)Settings.LoggingLevel;
            lcAppManagerThermostat.Marker = new Guid(Settings.Marker);
        }

        private void LoadLogin()
        {
            lcAppManagerThermostat.AppDataLogin = Login.LoadAppDataLogin();

            // When the stored login fails the IsCoherent test, the credential fields kept in
            // AppData are copied into cAppDataLogin.Instance and saved. AppData must therefore
            // already be loaded.
            if (!cAppDataLogin.Instance.IsCoherent)
            {
                // Temporary migration
                cAppDataLogin.Instance.LastValidPassword = lcAppManagerThermostat.AppData.LastValidPassword;
                cAppDataLogin.Instance.LastValidUser = lcAppManagerThermostat.AppData.LastValidUser;
                cAppDataLogin.Instance.User = lcAppManagerThermostat.AppData.User;
                cAppDataLogin.Instance.Password = lcAppManagerThermostat.AppData.Password;
                cAppDataLogin.Instance.RememberLogin = lcAppManagerThermostat.AppData.RememberLogin;

                cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
            }

        }

        /// <summary>
        /// Startup work is done in the constructor.
        /// </summary>
        protected override void OnStart()
        {
        }

        /// <summary>
        /// The flag stays set for the whole method and is cleared even after an error, because the
        /// catch does not rethrow. The page type is recorded only when MainPage is a
        /// MasterDetailPage whose Detail is a NavigationPage.
        /// </summary>
        protected override void OnSleep()
        {
            _exSleepingMode = true;
           
            //Usefull for tracing App Lifecycle
            cAppData.Instance.IsAppInBackground = true;

            try
            {
                if (Xamarin.Forms.Application.Current.MainPage is Xamarin.Forms.MasterDetailPage mMasterDetailPage)
                {
                    if (mMasterDetailPage.Detail is Xamarin.Forms.NavigationPage myNavPage)
                    {
                        Page mCurrentPage = myNavPage.CurrentPage;
                        typeCurrentPage = mCurrentPage.GetType();
                    }
                }

                // Sent with an empty sender and no argument.
                MessagingCenter.Send("", CommunicationMessage.GoBack.ToString());
            }
            catch (Exception ex)
            {
                cLogger.TraceIt(_className + "." + method, "Exception while setting sleep mode: " + ex.Message, cLogger.enLoggingType.Error, Utils.GetCurrentTime(), ex);
            }

            _exSleepingMode = false;
        }

		/// <summary>
		/// On a background task, polls every 150 ms until OnSleep has finished, then marks the app
		/// as in the foreground. HandleLostConnection is sent only if a password is stored and the
		/// first plant has at least one gateway. A first plant with an empty Gateways list sends
		/// nothing.
		/// </summary>
		protected override void OnResume()
		{
            Task.Factory.StartNew(() =>
            {
                do
                {
                    Task.Delay(150).Wait();
                } while (_exSleepingMode); // to avoid collision between sleeping and resuming state

                // Usefull for tracing App Lifecycle
                cAppData.Instance.IsAppInBackground = false;
                Dictionary<string, object> parameters = new Dictionary<string, object>();

                if (!string.IsNullOrEmpty(cAppDataLogin.Instance.Password) &&
                    cAppData.Instance.PlantGatewaysInfo != null &&
                    cAppData.Instance.PlantGatewaysInfo.Count > 0 &&
                    cAppData.Instance.PlantGatewaysInfo[0] != null &&
                    cAppData.Instance.PlantGatewaysInfo[0].Gateways != null &&
                    cAppData.Instance.PlantGatewaysInfo[0].Gateways.Count > 0)
                {
                    MessagingCenter.Send(string.Empty, CommunicationMessage.HandleLostConnection.ToString());// here the user it is already logged
                }
            });
        }


        /// <summary>
        /// Raised by the NotifyApp handler for SaveData, always with the key "status".
        /// </summary>
        public delegate void OnSaveDataEventHandler(string key, cThermostatStatus value);
        public event OnSaveDataEventHandler SaveData;

        private void OnSaveData(string key, cThermostatStatus value)
        {
            // Copying the delegate to a local keeps the null check and the call on the same value
            // even if a handler unsubscribes in between.
            OnSaveDataEventHandler SaveDataEvent = SaveData;
            if (SaveDataEvent != null)
            {
                SaveDataEvent(key, value);
            }
        }

        /// <summary>
        /// Raised with the manager's Params dictionary for NotifyLocalMessage.
        /// </summary>
        public delegate void OnLocalMessageEventHandler(Dictionary<string, object> message);
        public event OnLocalMessageEventHandler LocalMessage;

        private void OnLocalMessage(Dictionary<string, object> message)
        {
            OnLocalMessageEventHandler SaveLocalMessage = LocalMessage;
            if (SaveLocalMessage != null)
            {
                SaveLocalMessage(message);
            }
        }

        /// <summary>
        /// Raised with no arguments for SavePortal.
        /// </summary>
        public delegate void OnSavePortalEventHandler();
        public event OnSavePortalEventHandler SavePortal;

        private void OnSavePortal()
        {
            OnSavePortalEventHandler SavePortalEvent = SavePortal;
            if (SavePortalEvent != null)
            {
                SavePortalEvent();
            }
        }

        /// <summary>
        /// Raised for RequestPing with the key "PingDevice" and the address taken from Params.
        /// </summary>
        public delegate void OnRequestPingEventHandler(string key, string ipAddress);
        public event OnRequestPingEventHandler RequestPing;

        private void OnRequestPing(string key, string ipAddress)
        {
            OnRequestPingEventHandler ReqPingEvent = RequestPing;
            if (ReqPingEvent != null)
            {
                ReqPingEvent(key, ipAddress);
            }
        }
    }
}
