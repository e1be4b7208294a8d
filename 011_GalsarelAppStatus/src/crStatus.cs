/*
 * Builds the thermostat pages and wires their result, request, appearing and disappearing
 * callbacks back into its own handlers, which push or pop pages on Detail's navigation stack or
 * raise NotifyApp events for the host to act on. Pause and start messages stop and restart the
 * gateway connections, and StartStatus follows the status objects that the connection service
 * reports. Weather is cached in NotManagedFields, refreshed by a polling task that runs while a
 * page is shown, and copied into the program-mode and dashboard view models. Mode and set-point
 * commands go to gateways as device_state/set messages, with spinner, error and success feedback
 * on the current page.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using CheckConnectivity;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Factory;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Managers;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Service.Helpers;
using Galsarel.App.LibPages.Thermostat.ViewModels;
using Galsarel.App.LibPages.Thermostat.Views;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.XmlStoreData;
using RESTsrv.Client;
using Xamarin.Forms;
using static Galsarel.App.Common.cLogger;
using static Galsarel.App.Common.Thermostat.Constants;
using static Galsarel.App.LibPages.Localization.AppResources;
using Connection = Galsarel.App.Common.Thermostat.Connection;
using Page = Xamarin.Forms.Page;
using PlantGWsInfo = Galsarel.App.Common.PlantGWsInfo;
using View = Galsarel.App.LibPages.Thermostat.Views.DashboardView;

namespace Galsarel.App.Status
{
	/// <summary>
	/// One instance serves the whole status flow; its handlers share _lcCurrentPage, _detail,
	/// StartStatus and the weather-loop flags, so their order of use matters.
	/// </summary>
	public class crStatus
    {
        /// <summary>
        /// Parameter key whose value CheckProgramNumber replaces with the gateway's current program
        /// number before a mode command is sent.
        /// </summary>
        private const string ProgramNumber = "program_number";
        /// <summary>
        /// These keys and labels build the mode-change log event in SendSetManualTempData; for
        /// example mode BOOST, boostTime 30 and edit "true" give "BOOST30 - EDIT".
        /// </summary>
        private const string Edit = "edit";
        private const string UpperEdit = " - EDIT";
        private const string Mode = "mode";
        private const string Boost = "BOOST";
        private const string BoostTime = "boostTime";

        /// <summary>
        /// Prefix that TraceIt puts in front of every sender name.
        /// </summary>
        private readonly string _className = "crStatus";

        /// <summary>
        /// Shared singleton that holds the selected plant and gateway IDs that most methods look
        /// up.
        /// </summary>
        internal cAppData LcAppData = cAppData.Instance;
        /// <summary>
        /// While true, the weather loop keeps running; MyPage_PageDisappearing clears it and
        /// MyPage_PageAppearing sets it again.
        /// </summary>
        private bool _getWeatherInLoop;
        /// <summary>
        /// True from the start of the weather task until its continuation runs. If a page appears
        /// while the old loop is still inside its 10 s delay, no second task starts and the old
        /// loop carries on because the flag is true again.
        /// </summary>
        private bool getWeatherInLoopRunning = false;
        /// <summary>
        /// Page last built by GetPage or last reported as appearing; spinners, errors, success
        /// messages and pops are aimed at it.
        /// </summary>
        private Page _lcCurrentPage = null;
        /// <summary>
        /// Set when the dashboard view appears and cleared when the program-mode view appears;
        /// while set, an appearing page keeps its spinner running.
        /// </summary>
        private bool _isHouseAction = false;

        private readonly ManualResetEvent _waitDisappeared = new ManualResetEvent(false);
        private readonly IConnectionService _connectionService;
        private readonly ICustomApp _customApp;

        /// <summary>
        /// Replaced by the connection service's gateway status objects; SetWeather writes the
        /// outside temperature and humidity into it through a ref.
        /// </summary>
        public cThermostatStatus
            StartStatus = new cThermostatStatus();

        /// <summary>
        /// GetWeather sets this when both coordinates are zero; GetPage sets it when each
        /// coordinate is either zero or 200.
        /// </summary>
        private bool _AreLatLonInvalid;
        /// <summary>
        /// Latitude and longitude value taken to mean that no location is stored; geocoding results
        /// with missing keys also fall back to it.
        /// </summary>
        private const double DefaultCoordonateValue = 0.0f;

        /// <summary>
        /// Page whose Navigation stack every push and pop in the handlers uses.
        /// </summary>
        private Page _detail;
        /// <summary>
        /// Holds the weather polling task together with its continuation, which clears
        /// getWeatherInLoopRunning.
        /// </summary>
        private Task taskGetWather;

        /// <summary>
        /// The host has to set this before any page callback navigates, because the handlers call
        /// _detail.Navigation directly.
        /// </summary>
        public Page Detail
        {
            get => _detail;
            set => _detail = value;
        }

        /// <summary>
        /// Subscribes to app pause and start messages, resolves the connection and custom-app
        /// services, and hooks the connection service's events.
        /// </summary>
        public crStatus()
        {
            MessagingCenter.Subscribe<string>(
            string.Empty,
            CommunicationMessage.PauseApp.ToString(),
            str1 =>
            {
                SetAppForBackground();
            });

            MessagingCenter.Subscribe<string>(
            string.Empty,
            CommunicationMessage.StartApp.ToString(),
            str1 =>
            {
                SetAppForForeground();
            });

            // Both services come from the Xamarin.Forms DependencyService, so they have to be
            // registered before this object is created.
            _connectionService = DependencyService.Get<IConnectionService>();
            _customApp = DependencyService.Get<ICustomApp>();
            // Connection-service notifications are passed on unchanged through this class's
            // NotifyApp event.
            _connectionService.NotifyApp += (notifyAppType, parameters) =>
            {
                OnNotifyApp(notifyAppType, ref parameters);
            };
            // Any gateway's status change replaces StartStatus, because the handler does not
            // filter on the selected gateway.
            _connectionService.StatusChanged += (plantInfo, gateway) =>
            {
                StartStatus = gateway.Status;
            };
        }

        /// <summary>
        /// Reconnects only when a user is logged in; the true flag is passed to StartConnection
        /// here, and GetPage passes false.
        /// </summary>
        private void SetAppForForeground()
        {
            if (cAppData.Instance.IsLoggedState)
            {
                // Foreground restart reconnects the gateways of the plant in PlantID; if that
                // plant is not in the list, nothing is reconnected.
                var currentPlant = LcAppData.PlantGatewaysInfo.FirstOrDefault(plant => plant.ID == LcAppData.PlantID);
                if (currentPlant != null)
                {
                    _connectionService.StartConnection(currentPlant.Gateways, true);
                }
            }
        }

        /// <summary>
        /// Stops the spinner if the current page is one of the thermostat pages, then stops the
        /// gateway connections whatever page is shown.
        /// </summary>
        private void SetAppForBackground()
        {
            // Exact type comparisons are used, so subclasses of these views do not match.
            if (_lcCurrentPage != null && (
                    _lcCurrentPage.GetType() == typeof(ProgramModeView)
                    || _lcCurrentPage.GetType() == typeof(ManualModeView)
                    || _lcCurrentPage.GetType() == typeof(OffModeView)
                    || _lcCurrentPage.GetType() == typeof(BoostModeView)
                    || _lcCurrentPage.GetType() == typeof(View)
                ))
            {
                try
                {
                    // per poter fermare lo spinning se c'è
                    ((_lcCurrentPage as ViewBase))?.StopSpinningOperation();
                }
                catch (Exception e)
                {
                    TraceIt(_className + ".goToBackground", $"Error while go to background: {e.Message}",enLoggingType.Error);
                }
            }

            // Runs even when no page has been shown yet.
            _connectionService.StopConnection(true, 0);
        }

        /// <summary>
        /// Fetches new weather when the cache is invalid, older than 30 minutes, or the plant has
        /// just changed; otherwise it only pushes the cached values to the views. For example, a
        /// cache stamped 45 minutes ago triggers a fetch, and one stamped 10 minutes ago with no
        /// plant change does not.
        /// </summary>
        public async Task GetWeather()
        {
            try
            {
                var getNewWeatherData = false;

                if (NotManagedFields.weatherIsValid)
                {
                    if ((DateTime.Now - NotManagedFields.weatherTstamp).TotalMinutes > 30.0 || cAppData.Instance.PlantJustChanged)
                    {
                        // The plant-change flag is consumed here, so only the first call after a
                        // change forces a fetch.
                        cAppData.Instance.PlantJustChanged = false;
                        getNewWeatherData = true;
                    }

                }
                else
                {
                    getNewWeatherData = true;
                }
                if (getNewWeatherData)
                {
                    // If the selected plant is missing from the list, neither a fetch nor a view
                    // update happens.
                    var currentPlant = LcAppData.PlantGatewaysInfo.Find(plant => plant.ID == LcAppData.PlantID);

                    if (currentPlant != null)
                    {
                        var configurationProvider = new ThermostatConfigurationProvider(
                            cAppDataLogin.Instance.User,
                            LcAppData.PlantID,
                            LcAppData.GatewayID);

                        // A plant whose latitude and longitude are both zero gets no fetch and no
                        // view update.
                        _AreLatLonInvalid = currentPlant.Lat.Equals(DefaultCoordonateValue) && currentPlant.Lng.Equals(DefaultCoordonateValue);

                        if (!_AreLatLonInvalid)
                        {
                            // The cached connectivity result is reused when its timestamp is less
                            // than a minute old; otherwise a fresh connectivity check is awaited.
                            var NetConnection = (DateTime.Now - Connection._NetConnectionTstamp).TotalMinutes > 1
                                                    ? await DependencyService.Get<cCheckConnectivity>()
                                                        .CheckConnection()
                                                    : Connection._NetConnection;

                            if (NetConnection)
                            {
                                // Coordinates are formatted with the invariant culture, so 45.5 is
                                // sent as "45.5" even when the device culture uses a decimal
                                // comma.
                                var weather = Core.GetWeather("22036,it", currentPlant.Lat.ToString(CultureInfo.InvariantCulture), currentPlant.Lng.ToString(CultureInfo.InvariantCulture)).Result;
                                SetWeather(weather, ref StartStatus);

                            }
                            else
                            {
                                // When there is no network, the views show the last cached
                                // weather.
                                SetWeatherView();
                            }
                        }
                    }
                }
                else
                {
                    SetWeatherView();
                }
            }
            catch (Exception e)
            {
                TraceIt("crStatus_getWeather", "Error while retrieving weather info!", enLoggingType.Error, e);
            }
        }

        /// <summary>
        /// Fills StartStatus and the NotifyFields-style cache only when temperature, icon and
        /// humidity are all present; otherwise it clears the cache and the views show the cleared
        /// values.
        /// </summary>
        private void SetWeather(Core.Weather weather, ref cThermostatStatus tStatus)
        {
            if (weather.Temperature != null && weather.Icon != null && weather.Humidity != null)
            {
                try
                {
                    // The unit suffix is removed before parsing, so "21.5 °C" becomes 21.5; a
                    // value that fails to parse leaves the previous TempExt in place.
                    if (decimal.TryParse(weather.Temperature.Replace(" °C", string.Empty), NumberStyles.Any,
                        CultureInfo.InvariantCulture.NumberFormat, out decimal tempExt))
                    {
                        tStatus.TempExt = tempExt;
                    }

                    // "60 %" becomes 60 in the same way; a value that fails to parse leaves the
                    // old humidity in place.
                    if (decimal.TryParse(weather.Humidity.Replace(" %", string.Empty), NumberStyles.Any,
                        CultureInfo.InvariantCulture.NumberFormat, out decimal relative_Humidity))
                    {
                        tStatus.Relative_humidity_value = relative_Humidity;
                    }

                    // An Id that fails to parse becomes 0; the enum name found for it is the
                    // resource key that SetWeatherView later localizes.
                    var tmp99 = 0;
                    int.TryParse(weather.Id, out tmp99);
                    NotManagedFields.weatherDescri =
                        Enum.GetName(typeof(enWeatherConditionCodes), tmp99);

                    var icon = "";
                    // Maps icon codes to images; a d or n suffix picks the day or night image
                    // where both exist, cloudy, rainy, stormy and snowy share one image, and any
                    // code not listed leaves the icon empty.
                    switch (weather.Icon)
                    {
                        case "01d":
                            icon = "weather_clear_day.png";
                            break;
                        case "02d":
                            icon = "weather_partly_cloudy_day.png";
                            break;
                        case "03d":
                        case "03n":
                        case "04d":
                        case "04n":
                            icon = "weather_cloudy.png";
                            break;
                        case "09d":
                        case "09n":
                        case "10d":
                        case "10n":
                            icon = "weather_rainy.png";
                            break;
                        case "11d":
                        case "11n":
                            icon = "weather_stormy.png";
                            break;
                        case "13d":
                        case "13n":
                            icon = "weather_snowy.png";
                            break;
                        case "50d":
                            icon = "weather_foggy_day.png";
                            break;
                        case "01n":
                            icon = "weather_clear_night.png";
                            break;
                        case "02n":
                            icon = "weather_partly_cloudy_night.png";
                            break;
                        case "50n":
                            icon = "weather_foggy_night.png";
                            break;
                    }

                    // The timestamp written here is what GetWeather's 30-minute check reads on
                    // later calls.
                    NotManagedFields.weatherIcon = icon;
                    NotManagedFields.externalTemp = tStatus.TempExt;
                    NotManagedFields.weatherIsValid = true;
                    NotManagedFields.weatherTstamp = DateTime.Now;
                    SetWeatherView();

                }
                catch (Exception e)
                {
                    // If an exception occurs while the new values are being stored, the cache is
                    // marked invalid so the next GetWeather call fetches again, and the
                    // program-mode view shows 0 and "--".
                    NotManagedFields.weatherIsValid = false;
                    ProgramModeViewModel progvm =
                        Bootstrapper.Instance.Container.Resolve<ProgramModeViewModel>();
                    progvm.ExternalTemperature = 0.0m;
                    progvm.ExternalWeather = "--";
                    if (weather.Humidity != null)
                    {
                        TraceIt("crStatus_setWeather", e.Message, enLoggingType.Error, e);
                    }
                    else
                    {
                        TraceIt("crStatus_setWeather", "Missing configuration file on fs!",
                            enLoggingType.Error, e);
                    }
                }
            }
            else
            {
                // With incomplete weather data, the cache is reset to zero, "--" and no icon, and
                // the views are refreshed with those values.
                TraceIt("crStatus_setWeather", "Can't retrieve forecast informations for this plant!", enLoggingType.Error, null);
                NotManagedFields.externalTemp = 0.0m;
                NotManagedFields.weatherDescri = "--";
                NotManagedFields.weatherIcon = string.Empty;
                NotManagedFields.weatherIsValid = false;
                SetWeatherView();
            }
        }
        /// <summary>
        /// Copies the cached weather into the program-mode view model only when a value changed,
        /// setting the icon along with either change, and always overwrites the dashboard view
        /// model's values.
        /// </summary>
        private void SetWeatherView()
        {
            try
            {
                var progvm = Bootstrapper.Instance.Container.Resolve<ProgramModeViewModel>();
                if (progvm.ExternalTemperature != NotManagedFields.externalTemp)
                {
                    progvm.ExternalTemperature = NotManagedFields.externalTemp;
                    progvm.ExternalIcon = NotManagedFields.weatherIcon;
                }
                // The description stored in the cache is a resource key, so the views receive the
                // localized text.
                var resKey = LibPages.Localization.AppResources.ResourceManager.GetString(NotManagedFields.weatherDescri);
                if (progvm.ExternalWeather != resKey)
                {
                    progvm.ExternalWeather = resKey;
                    progvm.ExternalIcon = NotManagedFields.weatherIcon;
                }
                var vm = Bootstrapper.InstanceOf<DashboardViewModel>();
                vm.ExternalWeather = resKey;
                vm.ExternalTemperature = NotManagedFields.externalTemp;
                vm.ExternalIcon = NotManagedFields.weatherIcon;
            }
            catch (Exception e)
            {
                TraceIt("crStatus_setWeatherView", e.Message, enLoggingType.Error, e);
            }
        }

        #region EventsHandling

        /// <summary>
        /// The host subscribes here to handle navigation, profile management, project selection and
        /// error reports raised by this class.
        /// </summary>
        public event NotifyAppEventHandler NotifyApp;
        #endregion

        #region Functions

        /// <summary>
        /// Raises NotifyApp only when a handler is attached, and passes the dictionary by ref so a
        /// handler can replace it.
        /// </summary>
        private void OnNotifyApp(enNotifyApp NotifyAppType, ref Dictionary<string, object> Params)
        {
            NotifyApp?.Invoke(NotifyAppType, ref Params);
        }

        /// <summary>
        /// Adds the class-name prefix and the current time, then writes the entry through cLogger.
        /// </summary>
        public void TraceIt(string Sender, string Message, cLogger.enLoggingType LoggingType,
            Exception e = null)
        {
            var ctime = Utils.GetCurrentTime();
            cLogger.TraceIt(_className + "." + Sender, Message, LoggingType, ctime, e, false);
        }

        /// <summary>
        /// Builds the page for pagesType with this class's callbacks attached, stores it in pageOut
        /// and as the current page, and returns true. UnKnown and unlisted types return false with
        /// pageOut unchanged; exceptions are logged, sent to NotifyApp as Error, and also return
        /// false.
        /// </summary>
        public bool GetPage(enPagesType pagesType, ref Page pageOut, Dictionary<string, object> parameters = null)
        {
            try
            {
                TraceIt("GetPage", $"Get PagesType:{pagesType}", enLoggingType.Debug);
                switch (pagesType)
                {
                    case enPagesType.Page_DashBoard:
                        {
                            // Uses the plant matching PlantID and falls back to the first plant; a
                            // non-null but empty list makes First throw, which ends in the catch
                            // below.
                            var currentPlant = cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(
                                    p => p.ID == cAppData.Instance.PlantID)
                                ?? cAppData.Instance.PlantGatewaysInfo?.First();

                            if (currentPlant != null)
                            {
                                // Opening the dashboard starts connections to every gateway of the
                                // chosen plant.
                                _connectionService.StartConnection(currentPlant.Gateways, false);
                                // Each coordinate counts as missing if it is 0 or 200; for example
                                // lat 0 with lng 200 is invalid, while lat 0 with lng 9.2 is
                                // valid.
                                _AreLatLonInvalid =
                                    (currentPlant.Lat.Equals(DefaultCoordonateValue) ||
                                    currentPlant.Lat.Equals(200)) &&
                                    (currentPlant.Lng.Equals(DefaultCoordonateValue) ||
                                    currentPlant.Lng.Equals(200));
                                if (!_AreLatLonInvalid)
                                {
                                    // The weather fetch is not awaited, so the page is built at
                                    // once; the false message tells listeners the coordinates are
                                    // usable.
                                    Task.Factory.StartNew(async () => { await GetWeather(); });
                                    MessagingCenter.Send("cStatus", CommunicationMessage.InvalidCohordinates.ToString(),false);
                                }
                            }

                            // An explicit ShowDashboard value wins: true builds the dashboard and
                            // false builds the program-mode page.
                            if (parameters != null &&parameters.ContainsKey("ShowDashboard"))
                            {
                                pageOut = parameters.ContainsKey("ShowDashboard") && (bool) parameters["ShowDashboard"]
                                    ? PageFactory.GetPage<DashboardViewModel>(pagesType,
                                        MyPage_FunctionResult,
                                        MyPage_ActRequest,
                                        MyPage_PageAppearing,
                                        MyPage_PageDisappearing)
                                    : PageFactory.GetPage<ProgramModeViewModel>(pagesType,
                                        MyPage_FunctionResult,
                                        MyPage_ActRequest,
                                        MyPage_PageAppearing,
                                        MyPage_PageDisappearing);
                            }
                            else
                            {
                                // Without that parameter, a plant with more than one gateway gets
                                // the dashboard; one gateway, no gateway list or no plant gets the
                                // program-mode page.
                                pageOut = (currentPlant?.Gateways?.Count > 1)
                                    ? PageFactory.GetPage<DashboardViewModel>(pagesType,
                                        MyPage_FunctionResult,
                                        MyPage_ActRequest,
                                        MyPage_PageAppearing,
                                        MyPage_PageDisappearing)
                                    : PageFactory.GetPage<ProgramModeViewModel>(pagesType,
                                        MyPage_FunctionResult,
                                        MyPage_ActRequest,
                                        MyPage_PageAppearing,
                                        MyPage_PageDisappearing);
                            }
                            // The side menu's home picker, off while a home is switched, is on again
                            // once the thermostat screen is opened.
                            MessagingCenter.Send(string.Empty, CommunicationMessage.TryOpenThermostat.ToString());
							// With unusable coordinates, the plant's address is geocoded to
							// recover them.
							if(_AreLatLonInvalid && currentPlant!=null)
							{
								TraceIt("GetPage",$"Try to fix invalid cohordinates - LAT: {currentPlant.Lat} LON: {currentPlant.Lng}",enLoggingType.Debug);
								var geoposRes=new Dictionary<string, object>();
							    if (!string.IsNullOrEmpty(currentPlant.Address))
							    {
							        TraceIt("GetPage", $"Try to find new cohordinates for address: {currentPlant.Address}", enLoggingType.Debug);
							        _customApp.FirebaseLogEvent(enFirebaseEvents.FetchGeoPoints, "", "");
							        // Waits synchronously for the geocoding result, using the
							        // current culture.
							        geoposRes = Task.Run(() => cUtils.GetPositionsForAddressHttp(currentPlant.Address, cAppData.Instance.CurrentCulture)).Result;
							    }
                               
							    // A missing address leaves the result empty, so that case reports
							    // invalid coordinates in the same way as a failed lookup.
							    if (geoposRes.Count == 0)
							    {
							        TraceIt("GetPage", "Impossible to find new cohordinates", enLoggingType.Debug);
							        MessagingCenter.Send("cStatus", CommunicationMessage.InvalidCohordinates.ToString(), true);
							    }
							    else
							    {
							        // Keys missing from the result fall back to zero coordinates
							        // and an empty address.
							        currentPlant.Lat = geoposRes.ContainsKey(Latitude) ? (double) geoposRes[Latitude] : DefaultCoordonateValue;
							        currentPlant.Lng = geoposRes.ContainsKey(Longitude) ? (double) geoposRes[Longitude] : DefaultCoordonateValue;
							        currentPlant.Address = (geoposRes.ContainsKey(Address))?(string) geoposRes[Address] : "";
							        TraceIt("GetPage", $"New cohordinates founded - LAT: {currentPlant.Lat} LON: {currentPlant.Lng} ADDR: {currentPlant.Address}", enLoggingType.Debug);
							        // Marks the plant list as needing an update and saves app data
							        // before the coordinates are sent to the server.
							        cAppData.Instance.PlantListLocTBupdate = true;
							        cAppData.SaveAppData(cAppData.Instance);
							        // Sends the new location to the server in the background; on a
							        // failed push the invalid-coordinates message is posted on the
							        // main thread and no weather is fetched, and on success
							        // weather is fetched without GetWeather's age check.
							        Task.Factory.StartNew(() =>
							        {
							            var client = new cClientREST(cAppData.Instance.ProjectKey, cAppData.Instance.Token,
							                cAppData.Instance.CurrentCulture);
							            var plant = new cPushPlant()
							            {
							                Lat = currentPlant.Lat,
							                Lng = currentPlant.Lng,
							                Address = currentPlant.Address
							            };
							            var result = client.PushPlantData(cAppData.Instance.PlantID, plant).Result;
							            if (result != cClientREST.enPushPlantResult.OK)
							            {
							                Device.BeginInvokeOnMainThread(() => MessagingCenter.Send("cStatus",CommunicationMessage.InvalidCohordinates.ToString(),true));
							                return;
							            }
							            var weather = Core.GetWeather("22036,it",currentPlant.Lat.ToString(CultureInfo.InvariantCulture),currentPlant.Lng.ToString(CultureInfo.InvariantCulture)).Result;
							            SetWeather(weather, ref StartStatus);
							        });
							    }
							}
                            break;
                        }
                    case enPagesType.Page_OffMode:
                        {
                            pageOut = PageFactory.GetPage<OffModeViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                            break;
                        }
                    case enPagesType.Page_OffModeAllHouse:
                        {
                            pageOut = PageFactory.GetPage<LibPages.AllHouse.ViewModels.OffModeViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                            break;
                        }
                    case enPagesType.Page_BoostMode:
                        {
                            pageOut = PageFactory.GetPage<BoostModeViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                            break;
                        }
                    case enPagesType.Page_BoostModeAllHouse:
                        {
                            pageOut = PageFactory.GetPage<LibPages.AllHouse.ViewModels.BoostModeViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                            break;
                        }
                    case enPagesType.Page_ManualMode:
                        {
                            pageOut = PageFactory.GetPage<ManualModeViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                            break;
                        }
                    case enPagesType.Page_AwayModeAllHouse:
                        {
                            pageOut = PageFactory.GetPage<LibPages.AllHouse.ViewModels.AwayModeViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                            break;
                        }
                    case enPagesType.Page_DeviceDisconnected:
                        {
                            pageOut = PageFactory.GetPage<DeviceDisconnectedModeViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                            break;
                        }
                    case enPagesType.Page_Settings:
                        {
                            // The settings page gets no appearing or disappearing callbacks, so
                            // showing it neither starts nor stops the weather loop.
                            pageOut = PageFactory.GetPage<SettingsThermostatViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, null, null);
                            break;
                        }
                    case enPagesType.UnKnown:
                    default:
                        return false;
                }
                // Every successful build becomes the current page, even before it is pushed, and
                // gets an empty back-button title.
                _lcCurrentPage = pageOut;
                NavigationPage.SetBackButtonTitle(_lcCurrentPage, string.Empty);
                return true;
            }
            catch (Exception e)
            {
                TraceIt("GetPage", e.Message, enLoggingType.Error, e);
                // The exception goes to the host in the parameter dictionary under
                // "Exception_Parameter".
                var Params = new Dictionary<string, object> { { "Exception_Parameter", e } };
                NotifyApp(enNotifyApp.Error, ref Params);
                return false;
            }
        }

        /// <summary>
        /// Turns a page's result into navigation: PopPageNav pops for any page type, and the other
        /// results are handled per page type as pushes of newly built pages or NotifyApp events.
        /// </summary>
        private void MyPage_FunctionResult(enPagesType PagesType, enPageFunctionResult FunctionResultValue, Dictionary<string, object> Params)
        {
            try
            {
                if(FunctionResultValue==enPageFunctionResult.PopPageNav)
                {
                    _detail.Navigation.PopAsync();
                    return;
                }
                switch (PagesType)
                {
                    case enPagesType.Page_DashBoard:
                    case enPagesType.Page_ManualMode:
                    case enPagesType.Page_OffMode:
                    case enPagesType.Page_BoostMode:
                        switch (FunctionResultValue)
                        {
                            // Switching plant copies the chosen gateway's identity into app data
                            // and rebuilds the status page in program mode.
                            case enPageFunctionResult.ChangePlant:
                                {
                                    Page nextPage = null;

                                    // Without a "Gateway" parameter the rebuild still runs, using
                                    // the previously selected plant and gateway.
                                    if (Params.ContainsKey("Gateway"))
                                    {
                                        LcAppData.GatewayID = ((GWsInfo)Params["Gateway"]).ID;
                                        LcAppData.Dev_Password = ((GWsInfo)Params["Gateway"]).PwOPEN;
                                        LcAppData.PlantID = ((GWsInfo)Params["Gateway"]).PlantID;
                                        LcAppData.Dev_MAC = ((GWsInfo)Params["Gateway"]).MACAddress;
                                        LcAppData.Dev_IP = ((GWsInfo)Params["Gateway"]).IPAddress;
                                        LcAppData.Dev_Name = ((GWsInfo)Params["Gateway"]).Name;
                                    }

                                    if (GetPage(enPagesType.Page_DashBoard, ref nextPage, new Dictionary<string, object>() {{"ShowDashboard", false}}))
                                    {
                                        var currentView = Bootstrapper.InstanceOf<View>();

                                        // Calling the disappearing handler stops the weather loop;
                                        // unhooking it from the dashboard keeps that view's later
                                        // disappearance from clearing the loop flag set again by
                                        // the new page.
                                        MyPage_PageDisappearing(enPagesType.Page_DashBoard, currentView);
                                        Bootstrapper.InstanceOf<DashboardViewModel>().Navigator.View<DashboardViewModel>(Bootstrapper.InstanceOf<DashboardViewModel>()).PageDisappearing -= MyPage_PageDisappearing;
                                        _detail.Navigation.PushAsync(nextPage);
                                        currentView.StopSpinningOperation();
                                    }

                                    break;
                                }
                            // Each mode result below builds its page and pushes it only if GetPage
                            // succeeded.
                            case enPageFunctionResult.OffMode:
                                {
                                    Page pageOff = null;
                                    if (GetPage(enPagesType.Page_OffMode, ref pageOff))
                                    {
                                        _detail.Navigation.PushAsync(pageOff);
                                    }
                                    break;
                                }
                            case enPageFunctionResult.OffModeAllHouse:
                                {
                                    Page pageOffAllHouse = null;
                                    if (GetPage(enPagesType.Page_OffModeAllHouse, ref pageOffAllHouse))
                                    {
                                        _detail.Navigation.PushAsync(pageOffAllHouse);
                                    }
                                    break;
                                }
                            case enPageFunctionResult.BoostMode:
                                {
                                    Page pageBoost = null;
                                    if (GetPage(enPagesType.Page_BoostMode, ref pageBoost))
                                    {
                                        _detail.Navigation.PushAsync(pageBoost);
                                    }
                                    break;
                                }
                            case enPageFunctionResult.BoostModeAllHouse:
                                {
                                    Page pageBoostAllHouse = null;
                                    if (GetPage(enPagesType.Page_BoostModeAllHouse, ref pageBoostAllHouse))
                                    {
                                        _detail.Navigation.PushAsync(pageBoostAllHouse);
                                    }
                                    break;
                                }
                            case enPageFunctionResult.ManualMode:
                                {
                                    Page pageManual = null;
                                    if (GetPage(enPagesType.Page_ManualMode, ref pageManual))
                                    {
                                        _detail.Navigation.PushAsync(pageManual);
                                    }

                                    break;
                                }
                            case enPageFunctionResult.AwayModeAllHouse:
                                {
                                    Page pageAway = null;
                                    if (GetPage(
                                        enPagesType.Page_AwayModeAllHouse,
                                        ref pageAway))
                                    {
                                        _detail.Navigation.PushAsync(pageAway);
                                    }
                                    break;
                                }
                        }
                        break;
                case enPagesType.Page_DeviceDisconnected:
                        // Any other result from the disconnected page is ignored.
                        if (FunctionResultValue == enPageFunctionResult.ShowListGateways)
                        {
                            OnNotifyApp(enNotifyApp.GoToDashBoard_AndShowList, ref Params);
                        }
                        break;
                    case enPagesType.Page_Settings:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.ExitSettings:
                                {
                                    var parameters = new Dictionary<string, object>();
                                    OnNotifyApp(enNotifyApp.GoToDashBoard, ref parameters);
                                    break;
                                }
                            case enPageFunctionResult.SelectProject:
                                {
                                    var parameters = new Dictionary<string, object>();
                                    OnNotifyApp(enNotifyApp.SelectProject, ref parameters);
                                    break;
                                }
                            case enPageFunctionResult.ShowInstallationCoordinates:
                                {
                                    // This notification carries a null dictionary, so its handlers
                                    // must accept null.
                                    Dictionary<string, object> parameters=null;
                                    OnNotifyApp(enNotifyApp.ShowInstallationCoordinates, ref parameters);
                                    break;
                                }
                        }
                        break;
                }

            }
            catch (Exception e)
            {
                TraceIt("MyPage_FunctionResult", e.Message, enLoggingType.Error, e);
            }
        }

        /// <summary>
        /// Passes page requests to the host through NotifyApp or starts gateway commands in the
        /// background; request types not listed are ignored.
        /// </summary>
        private void MyPage_ActRequest(enPagesType PagesType, enPageRequestType RequestType, Dictionary<string, object> Params)
        {
            try
            {
                switch (PagesType)
                {
                    case enPagesType.Page_DashBoard:
                        switch (RequestType)
                        {
                            case enPageRequestType.ManageFavouriteProfiles:
                                OnNotifyApp(enNotifyApp.ManageFavouriteProfiles, ref Params);
                                break;
                            case enPageRequestType.FillFavProfileList:
                                OnNotifyApp(enNotifyApp.FillFavProfileList, ref Params);
                                break;
                            case enPageRequestType.ManageProfileSelection:
                                OnNotifyApp(enNotifyApp.ManageProfileSelection, ref Params);
                                break;
                            case enPageRequestType.ChangedMode:
                                // From the dashboard, a mode change is sent without closing the
                                // page.
                                Task.Run(async () => { await RequestModalitySetting(Params).ConfigureAwait(false);});
                                break;
                            case enPageRequestType.SendSetPointTemp:
                                Task.Run(async () => { await SendSetManualTempData(Params);});
                                break;
                            // These two request types are accepted from the dashboard but do
                            // nothing here.
                            case enPageRequestType.SendSetPointTempAllHouse:
                                break;
                            case enPageRequestType.SendChangeMode:
                                break;
                            default:
                                break;
                        }
                        break;
                    case enPagesType.Page_ManualMode:
                    case enPagesType.Page_OffMode:
                    case enPagesType.Page_BoostMode:
                        switch (RequestType)
                        {
                            case enPageRequestType.SendBackAllHouseConfirm:
                                OnNotifyApp(enNotifyApp.BackToDashBoardSettingAllHouse, ref Params);
                                break;
                            case enPageRequestType.ChangedMode:
                                // From a single-mode page, popPage is true, so the page closes
                                // once the gateway confirms the change.
                                Task.Run(async () => { await RequestModalitySetting(Params, true); });
                                break;
                            default:
                                break;
                        }
                        break;
                    case enPagesType.Page_OffModeAllHouse:
                    case enPagesType.Page_BoostModeAllHouse:
                    case enPagesType.Page_AwayModeAllHouse:
                        switch (RequestType)
                        {
                            case enPageRequestType.ChangedMode:
                                // All-house pages send their per-gateway data through the
                                // multi-gateway path.
                                Task.Run(async () => { await SendSetManualTempData(Params); });
                                break;
                            default:
                                break;
                        }
                        break;

                }
            }
            catch (Exception e)
            {
                TraceIt("MyPage_ActRequest", e.Message, enLoggingType.Error, e);
                Params = new Dictionary<string, object> { { "Exception_Parameter", e } };
                NotifyApp(enNotifyApp.Error, ref Params);
            }
        }

        /// <summary>
        /// Expects param to map each gateway ID, as a string, to that gateway's
        /// Dictionary&lt;string,string&gt; of settings. Each gateway of the current plant that has
        /// an entry is sent its settings, with one retry on failure, then the spinner stops and
        /// half a second later errors, success or a pop are shown. Nothing happens if the current
        /// page is not a ViewBase.
        /// </summary>
        async Task SendSetManualTempData(Dictionary<string,object> param)
        {
            var view = _lcCurrentPage as ViewBase;

            if (view != null)
            {
                var errors = new List<KeyValuePair<string, List<string>>>();
                var currentPlant = Common.cAppData.Instance.PlantGatewaysInfo?.FirstOrDefault(
                        p => p.ID == cAppData.Instance.PlantID);

                try
                {
                    if (currentPlant?.Gateways != null)
                    {
                        var gwi = 0;
                        foreach (var gw in currentPlant.Gateways)
                        {
                            // Progress counts every gateway of the plant, including those with no
                            // entry, so with three gateways it shows 1/3, 2/3 and 3/3.
                            view.ShowSpinningOperation($"{SEND_COMMAND} {++gwi}/{currentPlant.Gateways.Count}");
                            TraceIt($"SendSetManualTempData", $"Managing GW {gwi}/{currentPlant.Gateways.Count}...", enLoggingType.Debug);
                            if(param.ContainsKey(gw.ID.ToString()))
                            {
                                var gwParams = param[gw.ID.ToString()] as Dictionary<string,string>;
                                var gwErrors= await SendManualTempToGateway(gw,gwParams);
                                // Only the retry's errors are recorded; a retry that succeeds adds
                                // an entry with an empty list, which the display step drops.
                                if (gwErrors.Count > 0)
                                {
                                    view.ShowSpinningOperation($"{RETRY_SEND_COMMAND} {gwi}/{currentPlant.Gateways.Count}");
                                    gwErrors = await SendManualTempToGateway(gw, gwParams);
                                    errors.Add(new KeyValuePair<string, List<string>>(gw.Name, gwErrors));
                                }
                                // The log event is sent only while no gateway so far has needed a
                                // retry, and only if the edit, mode and boost-time keys are all
                                // present.
                                if (errors.Count == 0 &&
                                        param.ContainsKey(Edit) &&
                                        param.ContainsKey(Mode) &&
                                        param.ContainsKey(BoostTime)
                                   )
                                {
                                    string logEventString = $"{Boost}{param[BoostTime]}";
                                    string logEventStringEdit = param[Mode].ToString();
                                    if(param[Edit].Equals("true"))
                                    {
                                        logEventString+=$"{UpperEdit}";
                                        logEventStringEdit += $"{UpperEdit}";
                                    }
                                    _customApp.FirebaseLogEvent(enFirebaseEvents.SelectedChangedMode, (param[Mode].Equals(Boost)) ? logEventString : logEventStringEdit, "MQTT");
                                }
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    TraceIt(nameof(SendSetManualTempData), "Exception occurred!", enLoggingType.Error, e);
                }

                cLogger.TraceIt("SendSetManualTempData", "ALL DONE!", cLogger.enLoggingType.Debug, Utils.GetCurrentTime(), null, false);
                view.StopSpinningOperation();
                // The callback returns false, so the timer fires only once, 500 ms after the
                // spinner stops.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    try
                    {
                        var errStrings = new List<string>();
                        // Only entries with at least one non-empty message are shown; a gateway
                        // named A with errors x and y gives the line "A (x,y).".
                        foreach (var err in errors.Where(gwErr => gwErr.Value.Any(gwError => gwError != string.Empty)))
                        {
                            var gwErrors = string.Join(",", err.Value);
                            errStrings.Add($"{err.Key} ({gwErrors})" + ".");
                        }

                        if (errStrings.Any())
                        {
                            var errMessage = $"{UNABLE_TO_SEND_COMMAND_TO_GWS}\n\n" + string.Join("\n", errStrings);
                            cLogger.TraceIt("SendSetManualTempData", $"Errors:\n{errMessage}", cLogger.enLoggingType.Debug, Utils.GetCurrentTime(), null, false);
                            // The duration counts every recorded entry, including those with empty
                            // lists; two entries give 1000 + 2 × 1000 = 3000 ms.
                            var durationTime = 1000 + errors.Count*1000;
                            view.ShowError(errMessage, durationTime);
                        }
                        else
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                // On success the dashboard stays open with a two-second message;
                                // any other page is popped.
                                switch (_lcCurrentPage)
                                {
                                    case View dashboardView:
                                        dashboardView.ShowSuccess(ALLHOUSE_CANCEL_DONE, 2000);
                                        break;
                                    default:
                                        _detail.Navigation.PopAsync();
                                        break;
                                }
                            });
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceIt("SendSetManualTempData", "Exception occurred!", enLoggingType.Error, ex);
                    }
                    return false;
                });
            }
        }

        /// <summary>
        /// Returns the error texts for one device_state/set send; an empty list means no nack and
        /// no exception was seen.
        /// </summary>
        async Task<List<string>> SendManualTempToGateway(GWsInfo gateway, Dictionary<string, string> param)
        {
            var errors = new List<string>();
            try
            {
                // Nack codes are turned into localized texts; an exception is logged and its
                // message added, so the caller treats the send as failed.
                await _connectionService.SendMessageToGateway(gateway.ID, false,
                    "device_state/set", enCommandContent.DevStateSet, GatewayInteractionStatus.NoStatus, param, -1,
                    null,
                    errorCode => {
                        errors.Add(
                            ResourceManager.GetString((nackDescriFromCode(errorCode)).ToString()));
                    });
            }
            catch (Exception e)
            {
                TraceIt("SendSetManualTempDataFor", e.Message, enLoggingType.Error,e);
                errors.Add(e.Message);
            }
            return errors;
        }

        /// <summary>
        /// Records the appearing page, reports its name, handles the spinner, makes sure the
        /// weather loop runs and reloads StartStatus from the selected gateway.
        /// </summary>
        private void MyPage_PageAppearing(enPagesType pagesType, Page currentPage)
        {
            _lcCurrentPage = currentPage;

            DependencyService.Get<ICustomApp>().FirebaseSetPageName(_lcCurrentPage.ToString());
            // The flag is read before this page updates it: after the dashboard has appeared,
            // other pages keep their spinner until a program-mode view appears and clears the
            // flag.
            if (!_isHouseAction)
            {
                (_lcCurrentPage as ViewBase)?.StopSpinningOperation();
            }

            if (_lcCurrentPage is View)
            {
                _isHouseAction = true;
            }
            else if (_lcCurrentPage is ProgramModeView)
            {
                _isHouseAction = false;
            }

            // Only the first appearance after a disappearance sets the loop flag again and may
            // start a task.
            if (!_getWeatherInLoop)
            {
                _getWeatherInLoop = true;

                if (!getWeatherInLoopRunning)
                {
                    taskGetWather = Task.Run(async () =>
                        {
                            TraceIt("MyPage_PageAppearing", "Start task to retrieve weather infos...", cLogger.enLoggingType.Debug);
                            getWeatherInLoopRunning = true;
                            var tmp = 0;
                            do
                            {
                                await Task.Delay(10000);
                                // Ten-second delays with a refresh every sixth pass give one
                                // GetWeather call about every 60 s; the flag is checked only after
                                // each delay, so the loop can outlive a disappearance by up to
                                // about 10 s.
                                if (++tmp >= 6)
                                {
                                    tmp = 0;
                                    await GetWeather();
                                }
                            } while (_getWeatherInLoop);

                            TraceIt("MyPage_PageAppearing", "Ended task to retrieve weather infos!", cLogger.enLoggingType.Debug);
                        })
                        .ContinueWith(arg => { getWeatherInLoopRunning = false; });
                }
            }
            try
            {
                // StartStatus is replaced by the selected gateway's live status when it is known.
                var gatewayConnection =_connectionService.GetGatewayConnection(LcAppData.GatewayID);
				var gw = gatewayConnection?.Gateway;
                if (gw?.Status !=null)
                {
                    StartStatus = gw.Status;
                }
                else
                {
                    //la modalita da salvare non è ancora disponibile
                    StartStatus.Mode = 0;
                }
                
                switch (_lcCurrentPage)
                {
                    // Only the program-mode view turns on refresh from the internet for the
                    // selected gateway.
                    case ProgramModeView _:
                        ThermostatTime.Instance.SetRefreshFromInternet(LcAppData.GatewayID, true);
                        break;
                }
            }
            catch (Exception ex)
            {
                TraceIt("MyPage_PageAppearing", ex.Message, cLogger.enLoggingType.Error, ex);
            }
        }

        /// <summary>
        /// Clearing the flag ends the weather loop at its next check; the page type and page are
        /// not used.
        /// </summary>
        private void MyPage_PageDisappearing(enPagesType PagesType, Page CurrentPage)
        {
            _getWeatherInLoop = false;
        }

        /// <summary>
        /// Sends a mode change to the gateway given by the "GatewayId" string parameter; a missing,
        /// unparsable or non-positive ID sends nothing and leaves the spinner as it is.
        /// </summary>
        private async Task RequestModalitySetting(Dictionary<string, object> Params, bool popPage = false)
        {
            var currentPage = _lcCurrentPage as ViewBase;
            if (currentPage != null)
            {
                var gwId = 0;
                if (Params.ContainsKey("GatewayId"))
                {
                    int.TryParse(Params["GatewayId"] as string, out gwId);
                }
                if (gwId > 0)
                {
                    // The program number is fixed before every value is turned into a string for
                    // the message.
                    CheckProgramNumber(gwId, ref Params);
                    var pars = new Dictionary<string, string>();
                    foreach (var par in Params)
                    {
                        pars.Add(par.Key, par.Value.ToString());
                    }
                    // The success callback stops the spinner and, when popPage is set, pops on the
                    // main thread; a nack stops the spinner and shows the localized reason for 2
                    // s.
                    await _connectionService.SendMessageToGateway(gwId, false,
                        "device_state/set", enCommandContent.DevStateSet, GatewayInteractionStatus.NoStatus, pars, -1,
                        () =>
                        {
                            currentPage.StopSpinningOperation();
                            if (popPage)
                            {
                                Device.BeginInvokeOnMainThread(() => _detail.Navigation.PopAsync());
                            }
                        },
                        errorCode =>
                        {
                            currentPage.StopSpinningOperation();
                            currentPage.ShowError(
                                ResourceManager.GetString((nackDescriFromCode(errorCode)).ToString()), 2000);
                        });
                }
            }
        }

        /// <summary>
        /// Acts only when the program_number key is present, and replaces its value with the
        /// gateway's current program number, looked up in the plant list first and on the live
        /// connection second.
        /// </summary>
        private void CheckProgramNumber(int gatewayID, ref Dictionary<string, object> parameters)
        {
            if (parameters.ContainsKey(ProgramNumber))
            {
                parameters[ProgramNumber] = cAppData.Instance.PlantGatewaysInfo?.
                    Find(plant => plant.ID == cAppData.Instance.PlantID)?.
                        Gateways?.
                            Find(gw => gw.ID == gatewayID)?.Status?.Program_number.ToString();

                // The stored value is null when any step of the lookup above is missing, which
                // sends the search to the live connection.
                if (string.IsNullOrEmpty((string) parameters[ProgramNumber]))
                {
                    parameters[ProgramNumber] = _connectionService.GetGatewayConnection(gatewayID)?.Gateway?.Status?.Program_number.ToString();
                }

                // A program number of "0" is replaced by the last created profile's ID when the
                // gateway has any saved profiles; for example, a last profile ID of 5 gives "5".
                if (string.Equals(parameters[ProgramNumber] as string, "0"))
                {
                    var profileManager = Bootstrapper.Instance.Container.Resolve<ProfileManager>();
                    profileManager.SetUserDirectoryPath(cAppDataLogin.Instance.User,cAppData.Instance.PlantID,gatewayID);
                    if (profileManager.GetExistingProfilesCount() > 0)
                    {
                        parameters[ProgramNumber] = profileManager.GetLastCreatedProfileId().ToString();
                    }
                }
            }
        }

        #endregion

        /// <summary>
        /// Handlers get the parameter dictionary by ref and may replace it.
        /// </summary>
        public delegate void NotifyAppEventHandler(enNotifyApp NotifyAppType, ref Dictionary<string, object> Params);
    }
}
