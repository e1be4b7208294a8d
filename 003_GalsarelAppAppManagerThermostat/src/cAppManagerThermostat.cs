/*
 * Coordinates the thermostat app's screens with the remote service and the device. It builds pages
 * on request, runs the login and plant retrieval at start-up, registers the handset for push
 * notifications, manages the users and invitations of a plant, and drives a firmware upgrade.
 * GetPage creates each page and subscribes MyPage_FunctionResult, MyPage_ActRequest and
 * MyPage_PageAppearing to it, so later page events come back here, and these handlers often call
 * GetPage again to open the next screen. lcCurrentPage holds the page that later handlers cast and
 * update, so the order in which pages are created matters. Start-up blocks the calling thread on
 * ManualResetEvent objects until background login, plant retrieval and push registration finish or
 * time out, and each REST operation builds its own client with InitClientRest and releases it with
 * CleanUpClientRest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Newtonsoft.Json.Linq;
using RESTsrv.Client;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.DeviceManager.Thermostat;
using Galsarel.App.DeviceManager.FwrManager.ChrthrWifi;
using Galsarel.App.UserManager;
using Galsarel.App.LibPages;

using CheckConnectivity;
using Galsarel.App.DeviceManager;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Newtonsoft.Json;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Localization;

namespace Galsarel.App.AppManager.Thermostat
{
    /// <summary>
    /// Page manager for the thermostat screens. Page types without a case of their own in GetPage
    /// are passed to GetPageCore.
    /// </summary>
    public class cAppManagerThermostat : cAppManagerGlobal
    {
        #region "Properties"

        /// <summary>
        /// Signalled by the background login that GetPage starts for the Status page. GetPage waits
        /// on it for at most LoginAndPlantsRetrieveTimeout milliseconds, so a slow login lets the
        /// page build go ahead with whatever login state exists at that moment, while the login
        /// keeps running in the background.
        /// </summary>
        private ManualResetEvent lcTimeoutObject;
        /// <summary>
        /// A new instance is created by each online SetLogin. The push retry loop sets it either on
        /// success or after its second failed pass. SetLogin waits on it with no timeout, so
        /// SetLogin returns only once the loop has set it.
        /// </summary>
        private ManualResetEvent mrePush;
        /// <summary>
        /// The page that most handlers treat as current. GetPage sets it for each page it builds,
        /// MyPage_PageAppearing sets it for the users page, and the upgrade and invite handlers set
        /// it to the root of the navigation stack. Handlers cast it to the type they expect, such
        /// as cDeviceUsers or cDeviceUpgrade, so a page of another type at that moment makes those
        /// casts fail or yield null.
        /// </summary>
        private Page lcCurrentPage;
        /// <summary>
        /// Assigned only by InitFrwUpgrade and set back to null by CleanUpFrwUpgrade. While it is
        /// non-null and reports IsFWUpdateInProgress, a further UpdateStart request is only logged.
        /// The StartDwnFrw and StartUpgradeFrw steps dereference it, so they need UpdateStart to
        /// have run first.
        /// </summary>
        private cFrwUpdateManager lcFrwUpdateManager;
        /// <summary>
        /// Kept by Init and passed to StatusInit when the home page reports InitStatusWizard, or
        /// WizardEnd with an EndCommissioning entry.
        /// </summary>
        public cThermostatStatus startingStatus;

        /// <summary>
        /// Lets only one GetAllPlantsInfos run at a time. A call made while it is set only writes a
        /// trace and returns without fetching anything.
        /// </summary>
        private bool _IsGetAllPlantRunning;
        /// <summary>
        /// Set while GetPage builds the Status page. A Status request that arrives while it is set
        /// makes GetPage trace the duplicate and kill the app. The normal path, the login-required
        /// path and NotifyLoggedInAtStart clear it again.
        /// </summary>
        private bool _IsHomePageRequestProcessing;
        /// <summary>
        /// Prefix for the method name traced by DeviceUsersPageAppearing when its user lookup
        /// throws.
        /// </summary>
        private string _className = "cAppManagerThermostat";

        /// <summary>
        /// Static, so it is shared by every instance of this class. The DelUser handling
        /// disconnects, cleans up and removes the first manager whose ID_Marker matches the removed
        /// device.
        /// </summary>
        private static List<cDeviceManagerThermostat> lcListDeviceMAnager = new List<cDeviceManagerThermostat>();
        /// <summary>
        /// Static list of devices, shared by every instance and exposed through ListDevice.
        /// OnPushMessage looks devices up in it by GatewayId, and the DelUser handling removes
        /// devices from it by ID_Marker.
        /// </summary>
        private static ObservableCollection<cDeviceThermostatStatus> lcListDevice = new ObservableCollection<cDeviceThermostatStatus>();

        #endregion


        #region "Constants"

        const int lccTimeOutAnswer = 4000;
        /// <summary>
        /// Milliseconds (30 seconds) that GetPage waits for the background SetLogin before it
        /// chooses between the login page and the home page.
        /// </summary>
        const int LoginAndPlantsRetrieveTimeout = 30000;

        #endregion


        #region "Public function"

        /// <summary>
        /// Runs the base initialisation and then keeps startingStatus_ for later wizard starts. The
        /// status is stored even when the base returns false. The result is the base result, or
        /// false after tracing if either step throws.
        /// </summary>
        public bool Init(cThermostatStatus startingStatus_)
        {
            try
            {
                bool baseResult = base.Init();
                startingStatus = startingStatus_;
                return baseResult;
            }
            catch (Exception ex)
            {
                TraceIt("Init", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        /// <summary>
        /// Wraps the base cleanup so that an exception is traced and reported as false instead of
        /// propagating to the caller.
        /// </summary>
        public bool Cleanup()
        {
            try
            {
                return base.Cleanup();
            }
            catch (Exception ex)
            {
                TraceIt("Cleanup", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        /// <summary>
        /// Shared by GetAllPlantsInfos, SetLogin, GetPage and the push loop. It is cleared at the
        /// start of each retrieval and of each Status page build. It is set once the plants are
        /// fetched, or when SetLogin finds no connection. startPushRegistration will not try to
        /// register until it is true.
        /// </summary>
        private bool plantRetrieved = false;

        /// <summary>
        /// Fetches the user's plants through UserManager and tries up to three times in a row, with
        /// no delay between attempts. Failures are traced, not thrown, so callers learn the outcome
        /// only from plantRetrieved.
        /// </summary>
        private async Task GetAllPlantsInfos(bool retrieveInBackground, bool getInvitations = false)
        {
            if (!_IsGetAllPlantRunning)
            {
                try
                {
                    // Set before the retry loop so that an overlapping call is refused. It is
                    // cleared after the outer try whether or not the retrieval succeeded.
                    _IsGetAllPlantRunning = true;
                    int retry = 0;
                    plantRetrieved = false;

                    // Example: the first attempt throws and retry becomes 1; the second succeeds,
                    // plantRetrieved turns true and the loop stops with retry at 2. If all three
                    // attempts throw, the loop ends with retry at 3 and plantRetrieved still
                    // false.
                    do
                    {
                        try
                        {
                            // retrieveInBackground and getInvitations are passed on unchanged on
                            // every attempt.
                            await UserManager.GetAllPlantsInfos(retrieveInBackground, getInvitations);
                            plantRetrieved = true;
                        }
                        catch (Exception ex1)
                        {
                            TraceIt("GetAllPlantsInfos", ex1.Message, cLogger.enLoggingType.Exception, ex1);
                        }

                        retry = retry + 1;
                    } while (!plantRetrieved && retry < 3);
                }
                catch (Exception ex)
                {
                    TraceIt("GetAllPlantsInfos", ex.Message, cLogger.enLoggingType.Exception, ex);
                }
                _IsGetAllPlantRunning = false;
            }
            else
            {
                TraceIt("GetAllPlantsInfos", "Can't execute getAllPlantsInfos because already running!", cLogger.enLoggingType.Stream, null);
            }
        }

        
        private bool ManagePushDone = false; // Used to know when the push subscription has been done
        /// <summary>
        /// Starts the registration loop on a background task and returns true at once, so the
        /// result only says the task was started. Each pass needs a stored push token,
        /// plantRetrieved and a live connection before it calls ManagePushRegistration. The task is
        /// not kept, so the surrounding catch covers only the start of the task, not the loop
        /// itself.
        /// </summary>
        public bool startPushRegistration(bool infiniteRetry = false)
        {
            try
            {
                Task.Run(async delegate
                {
                    int counter = 0;
                    int timeout = 5000;
                    // Timing without infiniteRetry: the first two passes are 5 s apart. After the
                    // second wait mrePush is released and the interval becomes 60 s, and the loop
                    // stops after counter reaches 20, which is 18 more passes or about 18 minutes.
                    // With infiniteRetry, counter goes back to 0 once it passes 18, so the loop
                    // ends only on success.
                    do
                    {
                        counter++;
                        if (
                            !string.IsNullOrEmpty(cAppData.Instance.CurrentPushToken) &&
                            plantRetrieved
                            )
                        {
                            // The connection is checked on each pass. An offline pass only waits
                            // for the next interval.
                            if (await Xamarin.Forms.DependencyService.Get<CheckConnectivity.cCheckConnectivity>().CheckConnection())
                            {
                                // Wait(20000) blocks this background thread for up to 20 s. The
                                // test is whether the registration task finished within that time,
                                // not which bool the task returned.
                                if (ManagePushRegistration().Wait(20000))
                                {
                                    ManagePushDone = true;
                                    mrePush?.Set(); // advice awaiting thread of success
                                    break;
                                }
                            }
                        }
                        await Task.Delay(timeout);
                        // After the second failed pass SetLogin is released, so start-up is held
                        // for at most two attempts plus two 5 s waits, while the loop keeps
                        // retrying in the background.
                        if (!ManagePushDone && counter == 2)
                        {
                            mrePush?.Set();
                            timeout = 60000; // continuing retry with a minute intervals.
                        }
                        if (infiniteRetry && counter > 18) { counter = 0; } 
                    } while (!ManagePushDone && counter < 20) ;
                });
            }
            catch (Exception) { }

            return true;
        }
 
        /// <summary>
        /// When online, it fetches the plants, starts push registration and blocks the calling
        /// thread until the loop sets mrePush. When offline, it marks the plants as retrieved and
        /// the internet as missing, then starts an endless push retry without waiting. Both paths
        /// report success only when AppData requires neither kind of login.
        /// </summary>
        private async System.Threading.Tasks.Task<bool> SetLogin(bool retrieveInBackground, bool getInvitations = false)
        {
            if (await Xamarin.Forms.DependencyService.Get<cCheckConnectivity>().CheckConnection())
            {
                await GetAllPlantsInfos(retrieveInBackground, getInvitations);
                // Created before the loop is started, because the loop calls mrePush?.Set() and
                // would otherwise have no event to set.
                mrePush = new ManualResetEvent(false);
                mrePush.Reset();
                startPushRegistration();
                mrePush.WaitOne(); // blocks continuation until the push registration succeeds or its second attempt is over.
            }
            else
            {
                // Setting plantRetrieved here lets the offline push loop register as soon as a
                // token exists and the connection comes back, using the plants already cached.
                plantRetrieved = true;
                // GetPage reads this to choose the no-connection message on the login page.
                isInternetMissing = true;
                startPushRegistration(true);
            }

            // Example: with LoginRequired false and LoginNotBkRequired false the result is true
            // and GetPage goes on toward the home page. Either flag set gives false and leads to
            // the login page.
            return (!AppData.LoginRequired && !AppData.LoginNotBkRequired);
        }

        private bool isInternetMissing = false;

        /// <summary>
        /// A login at the start (the saved credentials, or the cached homes) is told to the app
        /// once: the side menu takes the logged-in state and asks for the home page again, which
        /// then is built in place of this one.
        /// </summary>
        private bool NotifyLoggedInAtStart(ref Page pageOut)
        {
            // When the app is already in the logged state nothing is sent and false is returned,
            // so the caller goes on building the page normally.
            if (cAppData.Instance.IsLoggedState)
                return false;

            // The Status guard is cleared because this page build is abandoned here. pageOut is
            // set to null so the caller returns no page.
            _IsHomePageRequestProcessing = false;
            pageOut = null;
            Dictionary<string, object> Params = new Dictionary<string, object>();
            OnNotifyApp(enNotifyApp.LoggedIn, ref Params);
            return true;
        }

        /// <summary>
        /// Builds the page for pagesType into pageOut, wires its events to this class and records
        /// it in lcCurrentPage. The incoming pageOut is first read as the page currently shown and
        /// is used only for spinner calls. Returns false when a login page replaced the request,
        /// when the start-up notice redirected it, when a duplicate request killed the app, or on
        /// an exception; returns true otherwise. Page types without a case go to GetPageCore.
        /// </summary>
        public bool GetPage(Common.enPagesType pagesType, ref Page pageOut)
        {
            try
            {
                // Recorded before any other work, so it is set even when the page build fails.
                Constants.LastReqPage = pagesType.ToString();

                // A direct cast: a non-null pageOut of another type throws, and GetPage returns
                // false.
                cPageMasterTypeContent myPage = (cPageMasterTypeContent)pageOut;

                switch (pagesType)
                {
                    // Builds a home page marked as the end of commissioning for the stored plant
                    // and gateway, with no login and no plant retrieval.
                    case Common.enPagesType.EmptyHomePage:
                        pageOut = new cHome(Common.enPagesType.Status);
                        // The spinner is shown on the caller's page, not on the new one.
                        myPage?.ShowSpinningOperation(Galsarel.App.LibPages.Localization.AppResources.ResourceManager.GetString("SCAN_PLANT_DATA"));
                        lcCurrentPage = pageOut;

                        #region "MANAGE COMMISSIONING"

                        cHome myStPage = (cHome)pageOut;
                        myStPage.CommissioningEnd(true);
                        myStPage.StopSpinningOperation();
                        // The three handlers make this class receive the home page's results,
                        // requests and appearance events.
                        myStPage.FunctionResult += this.MyPage_FunctionResult;
                        myStPage.ActRequest += this.MyPage_ActRequest;
                        myStPage.PageAppearing += this.MyPage_PageAppearing;
                        // Binds the page to the plant and gateway currently stored in app data.
                        myStPage.SetCurrentThermostat(cAppData.Instance.PlantID, cAppData.Instance.GatewayID);

                        // Empty back-button title for pages pushed on top of this one; every case
                        // in GetPage does the same for its own page.
                        NavigationPage.SetBackButtonTitle(lcCurrentPage, string.Empty);

                        #endregion;

                        break;

                    #region "Settings"

                    // Home page at start-up. It chooses between home and login depending on
                    // whether plants are cached and whether a login is required, runs the login in
                    // the background when needed, and arranges push registration.
                    case Common.enPagesType.Status:

                        // A second Status request while one is being built counts as fatal: the
                        // else branch kills the app.
                        if (!_IsHomePageRequestProcessing)
                        {
                            // Runs first, so any restore of stored data after a version change
                            // happens before isAllDataAvailable is computed from that data.
                            CheckWrongVersionState();

                            _IsHomePageRequestProcessing = true;
                            TraceIt("GetPage", "REQUEST HOMEPAGE", cLogger.enLoggingType.Stream, null);

                            // Example: two cached plants and LoginNotBkRequired false give true,
                            // so the home page is shown at once and login runs in the background.
                            // No cached plants, a null list, or LoginNotBkRequired true give
                            // false, so GetPage waits for a login first.
                            bool isAllDataAvailable = AppData.PlantGatewaysInfo?.Count > 0 && !cAppData.Instance.LoginNotBkRequired ? true : false;


                            pageOut = new cHome(Common.enPagesType.Status);
                            if (!isAllDataAvailable)
                            {
                                myPage?.StopSpinningOperation();
                                myPage?.ShowSpinningOperation(Galsarel.App.LibPages.Localization.AppResources.ResourceManager.GetString("SCAN_PLANT_DATA"));
                            }
                            lcCurrentPage = pageOut;
                            
                            // Resets the shared start-up flags so that the push loop and the toast
                            // check below see this build's state and not the state of an earlier
                            // one.
                            ManagePushDone = false;
                            isInternetMissing = false;
                            plantRetrieved = false;
                            // current data for default initialization in case login is not required
                            int plantId = cAppData.Instance.PlantID;
                            int gwId = cAppData.Instance.GatewayID;

                            if (!isAllDataAvailable)
                            {
                                // Created unsignalled before the task starts, so the wait below
                                // blocks until SetLogin returns or 30 s pass.
                                lcTimeoutObject = new ManualResetEvent(false);
                                lcTimeoutObject.Reset();

                                bool isLoginSuccess = false;

                                // SetLogin runs on a worker thread because it blocks on mrePush
                                // itself, while this thread waits on lcTimeoutObject.
                                Task.Run(async () =>
                                {
                                    isLoginSuccess = await SetLogin(false, false);
                                    lcTimeoutObject.Set();
                                });

                                // If the timeout expires first, isLoginSuccess is still false and
                                // the login page is chosen, while the background login carries on.
                                lcTimeoutObject.WaitOne(LoginAndPlantsRetrieveTimeout);

                                // The login page is chosen when the login did not succeed in time
                                // or when a login is still required.
                                if (!isLoginSuccess || cAppData.Instance.LoginNotBkRequired)
                                {
                                    pageOut = new cLogin(Galsarel.App.Common.enPagesType.LoginPage);
                                    lcCurrentPage = pageOut;

                                    #region "MANAGE LOGIN"

                                    cLogin myPageLogin = (cLogin)pageOut;

                                    // The login page is wired to UserManager's handlers, not to
                                    // this class, so its results and requests are handled there.
                                    myPageLogin.FunctionResult += UserManager.MyPage_FunctionResult;
                                    myPageLogin.ActRequest += UserManager.MyPage_ActRequest;
                                    myPageLogin.PageAppearing += UserManager.MyPage_PageAppearing;
                                    myPageLogin.StopSpinningOperation();
                                    // The message key depends on whether SetLogin found no
                                    // connection.
                                    myPageLogin.SetlblOpe(isInternetMissing ? "LOGIN_KO_ConnectionUnavailable_no3g" : "GETUSERPLANTS_LOGINERROR");

                                    Dictionary<string, object> Params = new Dictionary<string, object>();
                                    // Tells the app that a login is required. The Status guard is
                                    // then cleared and false is returned, so the caller handles
                                    // the login page.
                                    OnNotifyApp(enNotifyApp.LoginRequest, ref Params);

                                    _IsHomePageRequestProcessing = false;

                                    return false;

                                    #endregion;
                                }
                                else
                                {
                                    // Both the fresh-login branch and the cached-data branch first
                                    // offer the one-time logged-in notice. If it is sent, the
                                    // caller gets no page.
                                    if (NotifyLoggedInAtStart(ref pageOut))
                                        return false;

                                    // Invitations are fetched about 3 s later on a background
                                    // task, so the home page can appear first.
                                    Task.Factory.StartNew(async () =>
                                    {
                                        // Request invitations after some delay
                                        Task.Delay(3000).Wait();
                                        await UserManager.RetrieveAndPresentInvitations();
                                    });
                                }
                            }
                            else
                            {
                                if (NotifyLoggedInAtStart(ref pageOut))
                                    return false;

                                // Skip login process
                                Task.Run(async () =>
                                {
                                    // Cached-data path: the flag is cleared and saved, and after 5
                                    // s a background SetLogin refreshes plants and invitations and
                                    // registers for push without holding up the page.
                                    cAppData.Instance.LoginNotBkRequired = false;
                                    cAppData.SaveAppData(cAppData.Instance);
                                    await Task.Delay(5000);
                                    await SetLogin(retrieveInBackground: true, getInvitations: true);
                                }); 
                            }

                            // The toast appears only after a login made before the page was shown
                            // in which push registration has not completed. With cached data the
                            // registration runs later, so no toast is shown.
                            if (!ManagePushDone && !isAllDataAvailable)
                            {
                                (pageOut as cPageMasterTypeContent)?.ShowToast(Galsarel.App.LibPages.Localization.AppResources.ResourceManager.GetString("REGISTERPUSH_ERROR"), 2000);
                            }

                            // pageOut is still the home page on this path. It is wired to this
                            // class's handlers only after the login decisions are taken.
                            cHome myHome = pageOut as cHome;
                            if (myHome != null)
                            {
                                // Uses the plant and gateway ids captured before the login ran.
                                myHome.SetCurrentThermostat(plantId, gwId);
                                myHome.StopSpinningOperation();

                                #region "MANAGE HOME"

                                myHome.FunctionResult += this.MyPage_FunctionResult;
                                myHome.ActRequest += this.MyPage_ActRequest;  
                                myHome.PageAppearing += this.MyPage_PageAppearing;

                                #endregion;
                            }
                            // Cleared only after the page is wired, so a duplicate request made
                            // during the 30 s wait still hits the guard.
                            _IsHomePageRequestProcessing = false;

                            NavigationPage.SetBackButtonTitle(lcCurrentPage, string.Empty);
                        }
                        else
                        {
                            TraceIt("GetPage", "Can't load cHome because already requested!", cLogger.enLoggingType.Exception, null);
                            // A duplicate Status request ends the process through
                            // ICustomApp.KillApp instead of building a second home page.
                            DependencyService.Get<ICustomApp>().KillApp();
                            return false;
                        }
                        break;
                    #endregion

                    #region "Devices page: open FRW upgrade"
                    
                    // Returns no page of its own. It builds the upgrade page, pushes it on the
                    // Detail navigation stack and asks it to start the update, leaving pageOut as
                    // given.
                    case Common.enPagesType.Devices:
                        Page myUpgradePage = null;

                        // Recursive call into the DeviceUpgrade case, which also makes the upgrade
                        // page lcCurrentPage before it is pushed.
                        if (GetPage(enPagesType.DeviceUpgrade, ref myUpgradePage))
                        {
                            Dictionary<string, object> Params = new Dictionary<string, object>();
                            ((NavigableElement)Detail).Navigation.PushAsync(myUpgradePage);

                            cDeviceUpgrade upgradePage = (cDeviceUpgrade)myUpgradePage;
                            // Passes UpdateStart to the new page with an empty parameter
                            // dictionary.
                            upgradePage.OnActRequest(enPagesType.DeviceUpgrade, enPageRequestType.UpdateStart, Params);
                        }
  
                        // lcCurrentPage refers to the upgrade page at this point.
                        NavigationPage.SetBackButtonTitle(lcCurrentPage, string.Empty);

                        break;

                    #endregion

                    #region "Wifi settings page"

                    case Common.enPagesType.DeviceDevice:
                        // Created through Activator with pagesType as the constructor argument.
                        // The direct cast that follows requires the result to be a cDeviceDevice.
                        pageOut = (Page)Activator.CreateInstance(typeof(cDeviceDevice), pagesType);
                        lcCurrentPage = pageOut;

                        #region "MANAGE DEVICE"

                        cDeviceDevice myPageData = (cDeviceDevice)pageOut;
                        myPageData.FunctionResult += this.MyPage_FunctionResult;
                        myPageData.ActRequest += this.MyPage_ActRequest;
                        myPageData.PageAppearing += this.MyPage_PageAppearing;

                        NavigationPage.SetBackButtonTitle(lcCurrentPage, string.Empty);

                        #endregion

                        break;
                    #endregion

                    #region "FRW upgrade page"

                    case Common.enPagesType.DeviceUpgrade:
                        // Built the same way. This is the page that FrwUpdateManager_NewState
                        // later updates through lcCurrentPage.
                        pageOut = (Page)Activator.CreateInstance(typeof(cDeviceUpgrade), pagesType);
                        lcCurrentPage = pageOut;

                        #region "MANAGE UPGRADE"

                        cDeviceUpgrade myPageUpgrade = (cDeviceUpgrade)pageOut;
                        myPageUpgrade.FunctionResult += this.MyPage_FunctionResult;
                        myPageUpgrade.ActRequest += this.MyPage_ActRequest;
                        myPageUpgrade.PageAppearing += this.MyPage_PageAppearing;

                        NavigationPage.SetBackButtonTitle(lcCurrentPage, string.Empty);

                        #endregion

                        break;
                    #endregion

                    #region "Device Users Page"

                    case Common.enPagesType.DeviceUsers:
                        // Page for the users of the current plant. Its list is loaded when the
                        // page appears, through MyPage_PageAppearing and DeviceUsersPageAppearing.
                        pageOut = (Page)Activator.CreateInstance(typeof(cDeviceUsers), pagesType);
                        lcCurrentPage = pageOut;

                        #region "MANAGE Device User"

                        cDeviceUsers myPageDeviceUsers = (cDeviceUsers)pageOut;
                        myPageDeviceUsers.FunctionResult += this.MyPage_FunctionResult;
                        myPageDeviceUsers.ActRequest += this.MyPage_ActRequest;
                        myPageDeviceUsers.PageAppearing += this.MyPage_PageAppearing;

                        NavigationPage.SetBackButtonTitle(lcCurrentPage, string.Empty);

                        #endregion

                        break;
                    #endregion

                    #region "Device Invite Page"

                    case Common.enPagesType.NewInvite:
                        // Invitation form. The NewInvite handling in MyPage_FunctionResult gives
                        // it the device and pushes it after this returns.
                        pageOut = (Page)Activator.CreateInstance(typeof(cNewInvite), pagesType);
                        lcCurrentPage = pageOut;

                        #region "MANAGE Device Users"

                        cNewInvite myNewInvite = (cNewInvite)pageOut;
                        myNewInvite.FunctionResult += this.MyPage_FunctionResult;
                        myNewInvite.ActRequest += this.MyPage_ActRequest;
                        myNewInvite.PageAppearing += this.MyPage_PageAppearing;

                        NavigationPage.SetBackButtonTitle(lcCurrentPage, string.Empty);

                        #endregion

                        break;
                    #endregion

                    #region "Device Invite Result Page"

                    case Common.enPagesType.NewInviteResult:
                        // Result page, which the InviteOk handling shows modally.
                        pageOut = (Page)Activator.CreateInstance(typeof(cNewInviteResult), pagesType);
                        lcCurrentPage = pageOut;

                        #region "MANAGE Device Users"

                        cNewInviteResult myNewInviteResult = (cNewInviteResult)pageOut;
                        myNewInviteResult.FunctionResult += this.MyPage_FunctionResult;
                        myNewInviteResult.ActRequest += this.MyPage_ActRequest;
                        myNewInviteResult.PageAppearing += this.MyPage_PageAppearing;

                        NavigationPage.SetBackButtonTitle(lcCurrentPage, string.Empty);

                        #endregion

                        break;
                    #endregion

                    #region "Status Page"

                    // Guarded by a flag in Constants that a background task clears about 2 s later
                    // before sending MessageSettingsLoaded. A second request inside that window
                    // kills the app. The page itself comes from GetPageCore.
                    case Common.enPagesType.Settings:
                        if (!Constants._IsStatusPageRequestProcessing)
                        {
                            Constants._IsStatusPageRequestProcessing = true;

                            // The delay runs on a worker thread, so the message is timed from the
                            // request, not from the moment GetPageCore finishes.
                            Task.Factory.StartNew(() =>
                            {
                                Task.Delay(2000).Wait();

                                #region "MANAGE Status"
                                Constants._IsStatusPageRequestProcessing = false;
                                MessagingCenter.Send<string>(string.Empty, CommunicationMessage.MessageSettingsLoaded.ToString());
                                #endregion
                            });
                        }
                        else
                        {
                            TraceIt("GetPage", "Can't load cStatus because already requested!", cLogger.enLoggingType.Exception, null);
                            DependencyService.Get<ICustomApp>().KillApp();
                            return false;
                        }

                        return GetPageCore(pagesType, ref pageOut);
                    #endregion

                    // Every other page type is built by GetPageCore, and its result is returned as
                    // is.
                    default:
                        return GetPageCore(pagesType, ref pageOut);
                }
            }
            catch (Exception)
            {
                // An exception in any case is swallowed and reported as false, leaving pageOut as
                // it was when the failure happened.
                return false;
            }

            return true;
        }

        /// <summary>
        /// When the installed app version differs from the version stored in app data, it logs an
        /// analytics event and reloads the stored data through TryRestoreData.
        /// </summary>
        private void CheckWrongVersionState()
        {
            // Check for a mismatch between the installed app version and the stored app data

            if (DependencyService.Get<ICustomApp>().GetAppVersion() != cAppData.Instance.AppVersion)
            {
                TraceIt("CheckWrongVersionState", "Data mismatch, send fb evt and TryRestoreData", cLogger.enLoggingType.Stream, null);

                DependencyService.Get<ICustomApp>().FirebaseLogEvent(enFirebaseEvents.DataMissAlign);

                // Try restore data
                TryRestoreData();
            }
        }

        /// <summary>
        /// Restores the app data and then the login data singletons. A failure in the first step
        /// skips the second and is only traced.
        /// </summary>
        private void TryRestoreData()
        {
            try
            {
                cAppData.RestoreAppData(cAppData.Instance);
                cAppDataLogin.RestoreAppDataLogin(cAppDataLogin.Instance);
            }
            catch (Exception ex)
            {
                TraceIt("TryRestoreData", ex.Message, cLogger.enLoggingType.Exception, ex);
            }
        }

        /// <summary>
        /// Tells whether the push handled last by OnPushMessage should be displayed. It is true
        /// unless that push carried PLANTCHG.
        /// </summary>
        public bool IsPushMessageShow()
        {
            return lcIsPushMessageShow;
        }
        private bool lcIsPushMessageShow = true;

        /// <summary>
        /// Turns a push payload into a cPushDataEvent and applies it to a matching device in
        /// lcListDevice. Keys are matched by name, either spelling of the gateway and message id
        /// keys is accepted, and other keys are ignored. Exceptions, such as a value that cannot be
        /// converted, are traced.
        /// </summary>
        public void OnPushMessage(JObject values)
        {
            try
            {
                TraceIt("OnPushMessage", "MANAGE PUSH DATA", cLogger.enLoggingType.Stream, null);

                // Reset for each push, so that an earlier PLANTCHG does not hide later messages.
                lcIsPushMessageShow = true;

                if (values != null && values.Count > 0)
                {
                    cPushDataEvent myPushData = new cPushDataEvent();
                    foreach (var item in values)
                    {
                        switch (item.Key)
                        {
                            case "gateway_id":
                            case "id_gateway":
                                // Cast of the JSON value to int. A non-numeric value throws and
                                // ends the handling of this push.
                                myPushData.GatewayId = (int)item.Value;
                                break;

                            case "msg_Id":
                            case "id_message":
                                // PLANTCHG keeps its message id and marks a configuration change.
                                // GWSLEEP and the firmware codes blank the id, so nothing is
                                // applied below. Unlisted codes leave MessageId as cPushDataEvent
                                // set it.
                                switch ((string)item.Value)
                                {
                                    case "PLANTCHG":
                                        myPushData.MessageId = (string)item.Value; lcIsPushMessageShow = false;
                                        myPushData.ChangeConfig = true;
                                        break;

                                    case "GWSLEEP":
                                        myPushData.MessageId = string.Empty;
                                        break;

                                    case "FWDLOADERR": //Firmware can't be downloaded
                                    case "FWAVAIL": //Firmware is available for being downloaded
                                    case "FWDLOADED": //Firmware is downloaded
                                    case "FWINSTGO": //Firmware installation go
                                    case "FWINSTOK": //Firmware installation ok
                                    case "FWINSTKO": //Firmware installation ko
                                        myPushData.MessageId = "";
                                        break;

                                    default:
                                        break;
                                }
                                break;

                            default:
                                break;
                        }
                    }

                    // Sleep and firmware notices stop here because their MessageId was set to
                    // empty.
                    if (myPushData.MessageId != "")
                    {
                        // All devices with the push's gateway id. Only the first one is changed,
                        // because every path through the loop body ends with break.
                        IEnumerable<cDeviceThermostatStatus> deviceFinded = lcListDevice.Where(myD => myD.GatewayId == myPushData.GatewayId);
                        if (deviceFinded.Count() > 0)
                        {
                            foreach (cDeviceThermostatStatus myDevice in deviceFinded)
                            {
                                if (myPushData.ChangeConfig)
                                {
                                    // Marks the device so that its configuration is required
                                    // again. A configuration change skips the status handling.
                                    myDevice.MustRequireConfig = true;
                                    break;
                                }

                                if (myPushData.ChangeStatus)
                                {
                                    // For the two remote update modes, the last remote update time
                                    // is moved back by 30 s. Example: for a device checked just
                                    // now, it then reads as updated 30 s ago.
                                    switch (myDevice.ModeUpdate)
                                    {
                                        case cDeviceThermostatStatus.enModeUpdate.UpdatingRemote:
                                        case cDeviceThermostatStatus.enModeUpdate.UpdatedRemote:
                                            DateTime dt = DateTime.Now;
                                            dt = dt.Subtract(new TimeSpan(0, 0, 30));
                                            myDevice.LastDataUpdateRemote = dt;
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceIt("OnPushMessage", ex.Message, cLogger.enLoggingType.Exception, ex);
            }
        }

        /// <summary>
        /// Gets or replaces the static device list. A replacement is therefore seen by every
        /// instance and by the push and DelUser handling.
        /// </summary>
        public ObservableCollection<cDeviceThermostatStatus> ListDevice
        {
            get { return lcListDevice; }
            set { lcListDevice = value; }
        }

        /// <summary>
        /// Looks up a localized text by resource key. ResourceManager.GetString returns null for a
        /// key that does not exist.
        /// </summary>
        public string GetString(string KeyString)
        {
            return Galsarel.App.LibPages.Localization.AppResources.ResourceManager.GetString(KeyString);
        }

        #endregion

        #region "Private function"

        /// <summary>
        /// Manages the push registration with push ID / Device Name.
        /// </summary>
        /// <returns><c>true</c>, if push registration was managed, <c>false</c> otherwise.</returns>
        public async Task<bool> ManagePushRegistration()
        {
            // Logs in when there is no token but stored credentials exist, then, for each cached
            // plant, enables email notices, deletes push subscriptions that carry this device's
            // name and subscribes the push token. Failures for a single plant are only traced. It
            // returns true once the loop ends, and false only without a token, on an Unauthorized
            // login, or on an exception.
            string method = "ManagePushRegistration";

            // The name sent with each subscription falls back to this text when
            // NotManagedFields.DeviceName is empty.
            string deviceName = "Unknown device";
            if (!string.IsNullOrEmpty(NotManagedFields.DeviceName))
            {
                deviceName = NotManagedFields.DeviceName;
            }

            cClientREST myClientREST = null;

            try
            {
                string text = $"========== START MANAGER PUSH CONFIG =========";
                TraceIt(method, text, cLogger.enLoggingType.Stream, null);

                // Without a token there is nothing to register. The loop in startPushRegistration
                // also checks this before it calls.
                if (cAppData.Instance.CurrentPushToken == null || cAppData.Instance.CurrentPushToken == "" )
                {
                    text = string.Format($"Can't register because current push token is null!");
                    TraceIt(method, text, cLogger.enLoggingType.Exception, null);
                    return false;
                }

                // Logs in only when no token is held and stored credentials exist. Only an
                // Unauthorized result stops here; other outcomes go on with whatever token AppData
                // then holds.
                if (String.IsNullOrEmpty(AppData.Token) && !String.IsNullOrEmpty(AppDataLogin.User) && !String.IsNullOrEmpty(AppDataLogin.Password))
                {
                    //Login
                    HttpStatusCode result = (HttpStatusCode)await TryLogin(AppDataLogin.User, AppDataLogin.Password, false);
                    if (result == HttpStatusCode.Unauthorized)
                    {
                        //invalid User/password! Immediate Exit
                        return false;
                    }
                }

                //Prepare param REST header
                Dictionary<string, object> myHeaderParam = new Dictionary<string, object>();
                myHeaderParam.Add("prj_name", AppData.ProjectKey);
                myHeaderParam.Add("auth_token", AppData.Token);
                myHeaderParam.Add("Accept-Language", AppData.CurrentCulture);
                // The client carries the project key, token and language as headers for every call
                // in the loop and is released in finally.
                myClientREST = InitClientRest(AppData.ProjectKey, AppData.Token, AppData.CurrentCulture);

                // PlantGatewaysInfo must be non-null: a null list throws, and after tracing the
                // method returns false.
                foreach (var myPlant in AppData.PlantGatewaysInfo)
                {
                    //EnableEmailNotify
                    cEnabledPushNotifyResult myEnabledEmailNotifyResult = new cEnabledPushNotifyResult();
                    text = string.Format($"Register account {AppDataLogin.User} to notifications for plantID {myPlant.ID} ...");
                    TraceIt(method, text, cLogger.enLoggingType.Stream, null);

                    myEnabledEmailNotifyResult = await myClientREST.EnableEmailNotify(myPlant.ID, AppDataLogin.User);

                    // Both Created and Conflit are logged as a successful registration for email
                    // notices.
                    switch (myEnabledEmailNotifyResult.ResultCode)
                    {
                        case cEnabledPushNotifyResult.enResultCode.Created:
                        case cEnabledPushNotifyResult.enResultCode.Conflit:
                            text = string.Format($"Account:{AppDataLogin.User} registered correctly for email notifications for plant ID:{myPlant.ID}");
                            TraceIt(method, text, cLogger.enLoggingType.Stream, null);
                            break;
                        default:
                            text = string.Format($"Account:{AppDataLogin.User} not registered correctly for email notifications for plant ID:{myPlant.ID} !!! {myEnabledEmailNotifyResult.ResultCode.ToString()}");
                            TraceIt(method, text, cLogger.enLoggingType.Stream, null);
                            break;
                    }

                    //CheckAllPushRegistration/Old device name delete
                    cCheckAllPushRegistrationResult myCheckAllPushRegistrationResult = new cCheckAllPushRegistrationResult();
                    // Lists the plant's push subscriptions. Old ones are removed and a new one
                    // created only on SuccessOk, so any other result skips push registration for
                    // that plant.
                    myCheckAllPushRegistrationResult = await myClientREST.CheckAllPushRegistration(myPlant.ID);
                    switch (myCheckAllPushRegistrationResult.ResultCode)
                    {
                        case cCheckAllPushRegistrationResult.enResultCode.SuccessOk:
                            bool isPut = false;
                            foreach (cCheckAllPushRegistration myRegistration in myCheckAllPushRegistrationResult.CheckAllPushRegistration)
                            {
                                // Each subscription carrying this device's name is deleted before
                                // subscribing again. A failed delete is logged and the loop goes
                                // on.
                                if (myRegistration.DeviceName == NotManagedFields.DeviceName)
                                {
                                    //Delete Old device name
                                    if (await myClientREST.DeletePushNotify(myPlant.ID, myRegistration.PushNotifId) == cClientREST.enDeletePushNotifyResult.SuccessOk)
                                    {
                                        text = string.Format($"Old device name {myRegistration.DeviceName} correctly unsubscribed!");
                                        TraceIt(method, text, cLogger.enLoggingType.Stream, null);
                                    }
                                    else
                                    {
                                        text = string.Format($"Unable to unsubscribe old device name {myRegistration.DeviceName}");
                                        TraceIt(method, text, cLogger.enLoggingType.Stream, null);
                                    }
                                }
                            }

                            //EnabledPushNotify
                            text = string.Format($"Register plant ID:{myPlant.ID} for push notifications...");
                            TraceIt(method, text, cLogger.enLoggingType.Stream, null);

                            // Provider by platform: APNs on iOS, GCM on Android and Windows Phone.
                            cClientREST.enProvider myProvider = Xamarin.Forms.Device.OnPlatform(
                                iOS: cClientREST.enProvider.Apns,
                                Android: cClientREST.enProvider.Gcm,
                                WinPhone: cClientREST.enProvider.Gcm);

                            cEnabledPushNotifyResult myEnabledPushNotifyResult = new cEnabledPushNotifyResult();
                            myEnabledPushNotifyResult.ResultCode = cEnabledPushNotifyResult.enResultCode.Error_Service;
                            myEnabledPushNotifyResult = await myClientREST.EnabledPushNotify(myPlant.ID, myProvider, cAppData.Instance.CurrentPushToken, deviceName, isPut);
                            switch (myEnabledPushNotifyResult.ResultCode)
                            {
                                case cEnabledPushNotifyResult.enResultCode.Created:
                                case cEnabledPushNotifyResult.enResultCode.Conflit:
                                    // With isPut, the plant keeps its stored id. Otherwise the id
                                    // returned by the service is stored on the plant, and
                                    // UnsubscribeDeviceFromPush later uses it to delete the
                                    // subscription.
                                    if (isPut)
                                    {
                                        myEnabledPushNotifyResult.ResourceId = myPlant.PushNotifyId;
                                    }
                                    myPlant.PushNotifyId = myEnabledPushNotifyResult.ResourceId;
                                    text = string.Format($"Plant with ID:{myPlant.ID} registered correctly for push notifications with ResourceID:{myEnabledPushNotifyResult.ResourceId} and DeviceName: {deviceName}");
                                    TraceIt(method, text, cLogger.enLoggingType.Stream, null);
                                    break;
                                default:
                                    //Unable to register Plant ID for push notification. 
                                    text = string.Format($"Unable to register Plant with ID:{myPlant.ID} for push notifications with registrationID:{cAppData.Instance.CurrentPushToken} and DeviceName:{deviceName}!");
                                    TraceIt(method, text, cLogger.enLoggingType.Exception, null);
                                    break;
                            }
                            break;
                        default:
                            text = string.Format($"Unable to retrieve PlantNotifyID for PlantID {myPlant.ID}");
                            TraceIt(method, text, cLogger.enLoggingType.Exception, null);
                            break;
                    }
                }
                // Once all plants are done, the token just used is stored as the registered one,
                // PlantListLocTBupdate is set, and PlantDataChanged is sent to the app.
                AppData.StorePushToken = cAppData.Instance.CurrentPushToken;

                AppData.PlantListLocTBupdate = true;

                Dictionary<string, object> parameters = null;

                OnNotifyApp(enNotifyApp.PlantDataChanged, ref parameters);

                return true;
            }
            catch (Exception ex)
            {
                TraceIt(method, ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
            finally
            {
                // Releases the client on every exit, including the early returns.
                // CleanUpClientRest accepts a null client.
                CleanUpClientRest(ref myClientREST);
            }
        }

        /// <summary>
        /// Unsubscribes a device from push notifications.
        /// </summary>
        public async Task<bool> UnsubscribeDeviceFromPush()
        {
            // Deletes the push subscription of every cached plant by its PushNotifyId. result
            // starts as true and turns false when a delete fails or an exception is thrown. A
            // TokenExpired answer triggers one login with the last valid credentials and one more
            // delete.
            bool result = true;

            try
            {
                string deviceName = NotManagedFields.DeviceName;
                string text = $"Unsubscribing current device from push notifications...";
                TraceIt("UnsubscribeDeviceFromPush", text, cLogger.enLoggingType.Stream, null);

                //First of all we need a valid login
                if (string.IsNullOrEmpty(AppData.Token))
                {
                    //Login
                    HttpStatusCode resultLogin = (HttpStatusCode)await TryLogin(AppDataLogin.LastValidUser, AppDataLogin.LastValidPassword, true);
                }

                // Built after the optional login, so it carries the token held at this point.
                cClientREST clientRest = InitClientRest(AppData.ProjectKey, AppData.Token, AppData.CurrentCulture);

                //Unsubscribe Plants from push notifications
                if (AppData.PlantGatewaysInfo != null)
                {
                    foreach (var plant in AppData.PlantGatewaysInfo)
                    {
                        text = string.Format($"Unsubscribing plant ID:{plant.ID} from push notifications...");
                        TraceIt("UnsubscribeDeviceFromPush", text, cLogger.enLoggingType.Stream, null);

                        // Example: SuccessOk sets PushNotifyId to -1; TokenExpired followed by a
                        // successful login retries once; any other result keeps the id and marks
                        // the whole run as failed.
                        switch (await clientRest.DeletePushNotify(plant.ID, plant.PushNotifyId))
                        {
                            case cClientREST.enDeletePushNotifyResult.SuccessOk:
                                text = String.Format("PlantID:{0} with ResourceID:{1} has been correctly " +
                                                              "unsubscribed from push notifications for DeviceName: {2} with RegistrationID:{3}",
                                                              plant.ID,
                                                              plant.PushNotifyId,
                                                              deviceName,
                                                              AppData.StorePushToken);
                                TraceIt("UnsubscribeDeviceFromPush", text, cLogger.enLoggingType.Stream, null);
                                plant.PushNotifyId = -1;
                                break;

                            case cClientREST.enDeletePushNotifyResult.TokenExpired:
                                // If this login does not return OK, the plant is left as it is and
                                // result is not changed.
                                if ((HttpStatusCode)await TryLogin(AppDataLogin.LastValidUser, AppDataLogin.LastValidPassword, true) == HttpStatusCode.OK)
                                {
                                    if (await clientRest.DeletePushNotify(plant.ID, plant.PushNotifyId) == cClientREST.enDeletePushNotifyResult.SuccessOk)
                                    {
                                        plant.PushNotifyId = -1;
                                    }
                                    else
                                    {
                                        result = false;
                                    }
                                }
                                break;

                            default:
                                text = String.Format("Unable to unsubscribe PlantID:{0}  with ResourceID:{1} from push notifications " +
                                                                       "for DeviceName:{2} with RegistrationID:{3}!",
                                                                       plant.ID,
                                                                       plant.PushNotifyId,
                                                                       deviceName,
                                                                       AppData.StorePushToken);
                                TraceIt("UnsubscribeDeviceFromPush", text, cLogger.enLoggingType.Exception, null);
                                result = false;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                TraceIt("UnsubscribeDeviceFromPush", "Exception occurred", cLogger.enLoggingType.Exception, ex);
                result = false;
            }
            return result;
        }



        #region "NotifyApp"

        /// <summary>
        /// Receives results reported by the pages built in GetPage and reacts per page type. It
        /// starts wizards, opens follow-up pages through GetPage and the Detail navigation stack,
        /// and updates the lists after a user is removed. Result values without a case are ignored.
        /// </summary>
        private void MyPage_FunctionResult(enPagesType PagesType, enPageFunctionResult FunctionResultValue, Dictionary<string, object> Params)
        {
            switch (PagesType)
            {
                #region "Home Page"

                case enPagesType.Status:

                    switch (FunctionResultValue)
                    {
                        // The local commissioning setup runs before the app is notified, so
                        // listeners see it already started.
                        case enPageFunctionResult.CommisioningInit:
                            CommissioningInit();

                            Dictionary<string, object> myParams = null;
                            OnNotifyApp(enNotifyApp.CommissioningInit, ref myParams);
                            break;

                        // The status wizard is initialised with the status kept by Init.
                        case enPageFunctionResult.InitStatusWizard:

                            StatusInit(startingStatus);

                            Dictionary<string, object> myParams2 = null;
                            OnNotifyApp(enNotifyApp.StatusInit, ref myParams2);
                            break;

                        case enPageFunctionResult.InitWizard:
                            WizardInit();

                            Dictionary<string, object> myParams3 = null;
                            OnNotifyApp(enNotifyApp.WizardInit, ref myParams3);
                            break;

                        case enPageFunctionResult.WizardEnd:

                            Dictionary<string, object> myParams4 = null;
                            OnNotifyApp(enNotifyApp.WizardEnd, ref myParams4);

                            // Only a WizardEnd that carries EndCommissioning starts the next
                            // wizard. PrepareStartWizard needs the stored plant and gateway to
                            // exist in the cached list.
                            if (Params != null && Params.Count > 0 && Params.ContainsKey("EndCommissioning"))
                            {
                                StatusInit(startingStatus);

                                PrepareStartWizard();
                            }
                            break;

                        case enPageFunctionResult.LoadWifiInfo:

                            Page pageDevice = null;

                            // GetPage also makes the device page current before it is pushed.
                            if (GetPage(enPagesType.DeviceDevice, ref pageDevice))
                            {
                                cDeviceDevice myPage = (cDeviceDevice)pageDevice;
                                ((NavigableElement)Detail).Navigation.PushAsync(pageDevice);
                            }
                            break;

                        case enPageFunctionResult.LoadStatusFromFwrUpgrade:

                            //Reload data device parameters
                            Dictionary<string, object> myParams5 = null;
                            OnNotifyApp(enNotifyApp.PlantDataChanged, ref myParams5);

                            break;

                        default:
                            break;
                    }
                    break;
                #endregion

                #region "Devices Page"

                case enPagesType.Devices:
                    switch (FunctionResultValue)
                    {
                        case enPageFunctionResult.LoadWifiInfo:

                            Page pageDevice = null;

                            if (GetPage(enPagesType.DeviceDevice, ref pageDevice))
                            {
                                cDeviceDevice myPage = (cDeviceDevice)pageDevice;
                                ((NavigableElement)Detail).Navigation.PushAsync(pageDevice);
                            }
                            break;

                        // Turns the spinner of the upgrade page on. lcCurrentPage must be the
                        // upgrade page, as the Devices case of GetPage leaves it.
                        case enPageFunctionResult.ReadyForUpgrade:

                            ((cDeviceUpgrade)lcCurrentPage).SetContent(cDeviceUpgrade.GridVisible.EnableActivityIndicator);

                            break;

                        default:
                            break;
                    }
                    break;
                #endregion

                #region "Device Users Page"

                case enPagesType.DeviceUsers:
                    switch (FunctionResultValue)
                    {
                        // Needs both the device and its user list in Params. GetPage builds a new
                        // users page and makes it lcCurrentPage before SetData is called.
                        case enPageFunctionResult.DataDeviceReadyView:
                            cDeviceThermostatStatus myDevice = null;
                            ObservableCollection<cUserInvite> myListUserInvite = null;

                            if (Params.ContainsKey("DeviceSelected"))
                            {
                                myDevice = (cDeviceThermostatStatus)Params["DeviceSelected"];
                            }

                            if (Params.ContainsKey("DeviceListUser"))
                            {
                                myListUserInvite = (ObservableCollection<cUserInvite>)Params["DeviceListUser"];
                            }

                            if (myDevice != null && myListUserInvite != null)
                            {
                                Page UsersPage = null;
                                if (GetPage(enPagesType.DeviceUsers, ref UsersPage))
                                {
                                    cDeviceUsers myPageUsers = (cDeviceUsers)UsersPage;
                                    myPageUsers.SetData(myListUserInvite, myDevice);

                                    cDeviceUsers myPageDeviceUsers = (cDeviceUsers)lcCurrentPage;
                                    myPageDeviceUsers.SetData(myListUserInvite, myDevice);
                                }
                            }
                            break;

                        // Opens the invitation form for the selected device and pushes it. Without
                        // DeviceSelected nothing happens.
                        case enPageFunctionResult.NewInvite:
                            if (Params.ContainsKey("DeviceSelected"))
                            {
                                cDeviceThermostatStatus inviteDevice = (cDeviceThermostatStatus)Params["DeviceSelected"];

                                Page InvitePage = null;
                                if (GetPage(enPagesType.NewInvite, ref InvitePage))
                                {
                                    cNewInvite myPageInvite = (cNewInvite)InvitePage;
                                    myPageInvite.SetDevice(inviteDevice);
                                    ((NavigableElement)Detail).Navigation.PushAsync(InvitePage);
                                }
                            }
                            break;

                        // Removes the user from the current users page. When the removed user is
                        // the logged-in account, the device also leaves lcListDevice, its manager
                        // is disconnected and dropped, the app is told plant data changed, and
                        // navigation returns to the root. Otherwise only the spinner is stopped.
                        case enPageFunctionResult.DelUser:
                            if (Params.ContainsKey("InviteUser"))
                            {
                                cUserInvite myUserInvite = (cUserInvite)Params["InviteUser"];

                                cDeviceUsers myPageDeviceUsers = (cDeviceUsers)lcCurrentPage;
                                myPageDeviceUsers.DelUser(myUserInvite);

                                // ToUpper on both sides makes the comparison ignore case. A null
                                // Email or User throws.
                                if (myUserInvite.Email.ToUpper() == AppDataLogin.User.ToUpper())
                                {
                                    if (Params.ContainsKey("DeviceSelected"))
                                    {
                                        cDeviceThermostatStatus invalidDeviceSerial = (cDeviceThermostatStatus)Params["DeviceSelected"];

                                        Guid Id_Marker = invalidDeviceSerial.ID_Marker;
                                        IEnumerable<cDeviceThermostatStatus> deviceFinded = lcListDevice.Where(myD => myD.ID_Marker == Id_Marker);
                                        if (deviceFinded.Count() > 0)
                                        {
                                            // Only the first matching device is handled. The break
                                            // ends the loop, which also stops enumerating a Where
                                            // query over a list that was just changed.
                                            foreach (cDeviceThermostatStatus myDEV in deviceFinded)
                                            {
                                                lcListDevice.Remove(myDEV);

                                                IEnumerable<cDeviceManagerThermostat> myDeviceManager = lcListDeviceMAnager.Where(myDM => myDM.ID_Marker == myDEV.ID_Marker);

                                                if (myDeviceManager.Count() > 0)
                                                {
                                                    // Failures in Disconnect and CleanUp are ignored so
                                                    // the manager is still removed. Only the first
                                                    // matching manager is handled, and PlantDataChanged
                                                    // is sent once.
                                                    foreach (cDeviceManagerThermostat myDM in myDeviceManager)
                                                    {
                                                        try
                                                        {
                                                            myDM.Disconnect();
                                                            myDM.CleanUp();
                                                        }
                                                        catch { }

                                                        try
                                                        {
                                                            lcListDeviceMAnager.Remove(myDM);
                                                        }
                                                        catch { }

                                                        Dictionary<string, object> myParams = new Dictionary<string, object>();
                                                        OnNotifyApp(enNotifyApp.PlantDataChanged, ref myParams);
                                                        break;
                                                    }
                                                }
                                                break;
                                            }
                                        }

                                        ((NavigableElement)Detail).Navigation.PopToRootAsync().Wait();
                                    }
                                }
                                else
                                {
                                    myPageDeviceUsers.StopSpinningOperation();
                                }
                            }
                            break;
                        default:
                            break;
                    }
                    break;
                #endregion

                #region "Device Invite Page"

                case enPagesType.NewInvite:
                    switch (FunctionResultValue)
                    {
                        // Shows the result page modally on the main thread for the invited user.
                        case enPageFunctionResult.InviteOk:
                            if (Params.ContainsKey("InviteUser"))
                            {
                                cUserInvite myUserInvite = (cUserInvite)Params["InviteUser"];

                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    Page ResultPage = null;
                                    if (GetPage(enPagesType.NewInviteResult, ref ResultPage))
                                    {
                                        cNewInviteResult myPage = (cNewInviteResult)ResultPage;
                                        myPage.SetDevice(myUserInvite);

                                        ((NavigableElement)Detail).Navigation.PushModalAsync(ResultPage);
                                    }
                                });
                            }

                            // About 100 ms later, the spinner of whichever page is current at that
                            // moment is stopped. The callback returns false, so the timer fires
                            // once.
                            Device.StartTimer(TimeSpan.FromMilliseconds(100), () =>
                            {
                                (lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();
                                return false;
                            });
                            break;

                        default:
                            break;
                    }
                    break;
                #endregion

                #region "Device Invite Result Page"

                // Closes the result page and then the invitation form, waiting for each pop, so
                // the users page is on top again.
                case enPagesType.NewInviteResult:
                    if (FunctionResultValue == enPageFunctionResult.InviteOk && Params.ContainsKey("InviteUser"))
                    {
                        cUserInvite myUserInvite = (cUserInvite)Params["InviteUser"];

                        ((NavigableElement)Detail).Navigation.PopModalAsync(false).Wait();
                        ((NavigableElement)Detail).Navigation.PopAsync(false).Wait();

                        cDeviceUsers myPageDeviceUsers = (cDeviceUsers)lcCurrentPage;
                    }
                    break;
                #endregion
                default:
                    break;
            }
        }

        /// <summary>
        /// Copies the stored gateway's address, MAC, password and name and the plant's name into
        /// app data, then asks for the Wizard page through MessagingCenter. FirstOrDefault gives
        /// null when the plant or gateway is missing, and the next access then throws.
        /// </summary>
        private void PrepareStartWizard()
        {
            PlantGWsInfo myPlant = cAppData.Instance.PlantGatewaysInfo.FirstOrDefault(p => p.ID == cAppData.Instance.PlantID);
            GWsInfo myGateway = myPlant.Gateways.FirstOrDefault(p => p.ID == cAppData.Instance.GatewayID);

            cAppData.Instance.GatewayID = myGateway.ID;
            cAppData.Instance.Dev_IP = myGateway.IPAddress;
            cAppData.Instance.Dev_MAC = myGateway.MACAddress;
            cAppData.Instance.Dev_Password = myGateway.PwOPEN;
            cAppData.Instance.Dev_Name = myGateway.Name;
            cAppData.Instance.House_Name = myPlant.Name;

            MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.MessageRequestPage.ToString(), enPagesType.Wizard);
        }

        /// <summary>
        /// Handles the client login failure.
        /// </summary>
        /// <returns>First item contains a key in Localization.Resources, second item optional contains command to execute (for example, push logout screen)</returns>
        /// <param name="response">Login result code.</param>
        private Tuple<string, enPageFunctionResult?> HandleFailedLogin(cLoginResult.enResultCode response)
        {
            // Maps a login result code to a message key and, for account problems, a logout
            // action. Example: Gone gives PASSWORD_EXPIRED with LogoutPasswordExpired; Network
            // gives LOGIN_KO_ConnectionUnavailable and no action, so callers only show the
            // message. Codes without a case are treated like Unauthorized.
            string messageKey = string.Empty;
            enPageFunctionResult? tableEntry = null;
            switch (response)
            {
                case cLoginResult.enResultCode.Gone:
                    messageKey = "PASSWORD_EXPIRED";
                    tableEntry = enPageFunctionResult.LogoutPasswordExpired;
                    break;

                case cLoginResult.enResultCode.PreconditionFailed:
                    messageKey = "CONTRACT_EXPIRED";
                    tableEntry = enPageFunctionResult.LogoutSilence;
                    break;

                case cLoginResult.enResultCode.Unauthorized:
                    messageKey = "LOGIN_KO_Unauthourized";
                    tableEntry = enPageFunctionResult.Logout;
                    break;

                case cLoginResult.enResultCode.PasswordExpired:
                    messageKey = "LOGIN_KO_Unauthourized";
                    tableEntry = enPageFunctionResult.Logout;
                    break;

                case cLoginResult.enResultCode.Unavailable: //UserDisabled
                    messageKey = "LOGIN_KO_Unauthourized";
                    tableEntry = enPageFunctionResult.Logout;
                    break;

                case cLoginResult.enResultCode.InternalServerError:
                    messageKey = "LOGIN_KO";
                    break;

                case cLoginResult.enResultCode.Network:
                    messageKey = "LOGIN_KO_ConnectionUnavailable";
                    break;

                case cLoginResult.enResultCode.Error_Service:
                    messageKey = "LOGIN_KO_ServiceUnavailable";
                    break;

                default:
                    messageKey = "LOGIN_KO_Unauthourized";
                    tableEntry = enPageFunctionResult.Logout;
                    break;
            }
            return new Tuple<string, enPageFunctionResult?>(messageKey, tableEntry);
        }

        /// <summary>
        /// Handles requests raised by pages: REST work for the user list, user removal and
        /// invitations, and the firmware upgrade steps. It is async void, so callers do not wait
        /// for it, and exceptions from any branch end up in its outer catch.
        /// </summary>
        private async void MyPage_ActRequest(enPagesType PagesType, enPageRequestType RequestType, Dictionary<string, object> Params)
        {
            try
            {
                switch (PagesType)
                {
                    #region "Devices Page"
                    case enPagesType.Devices:
                        switch (RequestType)
                        {
                            case enPageRequestType.LoadWifiInfo:
                                (lcCurrentPage as cDeviceData)?.SetFunctionResult(enPageFunctionResult.LoadWifiInfo, Params);
                                break;

                            // Loads the users of the current plant. It logs in again with the
                            // stored credentials, fetches the plant's users and reports them to
                            // the current page as DataDeviceReadyView. The device is a new object
                            // holding only AppData.PlantID, not the one in Params; DeviceSelected
                            // only has to be present.
                            case enPageRequestType.PreDisplay:
                                int PlantID = -1;
                                cDeviceThermostatStatus myDevice = null;
                                ObservableCollection<cUserInvite> listUserInvite = new ObservableCollection<cUserInvite>();
                                if (Params.ContainsKey("DeviceSelected"))
                                {
                                    myDevice = new cDeviceThermostatStatus() { PlantID = AppData.PlantID };
                                    PlantID = myDevice.PlantID;
                                }

                                // PlantID stays -1 without DeviceSelected, and a negative stored
                                // plant id also skips the work.
                                if (PlantID >= 0)
                                {

                                    cClientREST myClientRest = null;

                                    cLoginResult successLogin = new cLoginResult();
                                    successLogin.ResultCode = cLoginResult.enResultCode.Error_Service;

                                    try 
                                    {
                                        // The first client has no token, only the project key and
                                        // language, for the login call.
                                        myClientRest = InitClientRest("CRO", string.Empty, AppData.CurrentCulture);
                                        var tmp = await myClientRest.LoginUser(AppDataLogin.User, AppDataLogin.Password, cAppData.Instance.CurrentPushToken);
                                        successLogin = tmp;
                                        switch (successLogin.ResultCode)
                                        {
                                            case cLoginResult.enResultCode.SuccessOk:
                                                AppData.LoginRequired = false;
                                                AppData.Token = successLogin.Token;
                                                myClientRest = InitClientRest("CRO", AppData.Token, AppData.CurrentCulture);
                                                break;

                                            default:
                                                cDeviceData myPageData = lcCurrentPage as cDeviceData;
                                                AppData.Token = String.Empty;
                                                // On failure, the page shows the mapped message with
                                                // the numeric result code appended. A logout action,
                                                // when one is mapped, goes back into
                                                // MyPage_FunctionResult with an empty parameter set.
                                                Tuple<string, enPageFunctionResult?> tuple = HandleFailedLogin(successLogin.ResultCode);
                                                myPageData?.SetlblOpe(tuple.Item1, string.Format(" [code:{0}]", (int)successLogin.ResultCode));
                                                enPageFunctionResult? action = tuple.Item2;
                                                if (action != null)
                                                {
                                                    var args = new Dictionary<string, object>();
                                                    MyPage_FunctionResult(PagesType, (enPageFunctionResult)action, args);
                                                }
                                                break;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        // Any exception in the login counts as a missing
                                        // connection: code 1000 is shown and a warning alert is
                                        // awaited.
                                        AppData.Token = String.Empty;
                                        (lcCurrentPage as cDeviceData)?.SetlblOpe("LOGIN_KO", String.Format(" [code:{0}]", 1000));

                                        await new SyncFusionAlert(AppResources.ALERT_WARNING, AppResources.INTERNET_NOT_AVAILABLE, AppResources.ALERT_ACCEPT).ShowAsync();
                                    }
                                    finally
                                    {
                                        CleanUpClientRest(ref myClientRest);
                                    }

                                    cGetPlantUserInformationResult myPlantUserInformationResult = new cGetPlantUserInformationResult();
                                    myPlantUserInformationResult.ResultCode = cGetPlantUserInformationResult.enResultCode.Error_Service;

                                    if (successLogin.ResultCode == cLoginResult.enResultCode.SuccessOk)
                                    {
                                        try
                                        {
                                            AppData.LoginRequired = false;
                                            myClientRest = InitClientRest("CRO", AppData.Token, AppData.CurrentCulture);
                                            // Result blocks this handler until the user list
                                            // arrives.
                                            myPlantUserInformationResult = myClientRest.GetPlantsUserInformation(PlantID).Result;
                                            switch (myPlantUserInformationResult.ResultCode)
                                            {
                                                case cGetPlantUserInformationResult.enResultCode.SuccessOk:
                                                // SuccessReponseIsError is handled like SuccessOk.
                                                // Each entry becomes an invitation row with name and
                                                // surname joined by a space.
                                                case cGetPlantUserInformationResult.enResultCode.SuccessReponseIsError:
                                                    if (myPlantUserInformationResult.PlantData.Length > 0)
                                                    {
                                                        foreach (cPlantUserInformation myPlantUserInfo in myPlantUserInformationResult.PlantData)
                                                        {
                                                            cUserInvite myUserInvite = new cUserInvite();
                                                            myUserInvite.Name = myPlantUserInfo.Name + " " + myPlantUserInfo.Surname;
                                                            myUserInvite.Email = myPlantUserInfo.Username;
                                                            myUserInvite.UserId = myPlantUserInfo.ID;
                                                            listUserInvite.Add(myUserInvite);
                                                        }
                                                    }
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            TraceIt("MyPage_ActRequest", ex.Message, cLogger.enLoggingType.Exception, ex);
                                        }
                                        finally
                                        {
                                            CleanUpClientRest(ref myClientRest);
                                        }
                                    }

                                    if (successLogin.ResultCode == cLoginResult.enResultCode.SuccessOk)
                                    {
                                        AppData.LoginRequired = false;
                                        Dictionary<string, object> Params2 = new Dictionary<string, object>();
                                        Params2.Add("DeviceSelected", myDevice);
                                        Params2.Add("DeviceListUser", listUserInvite);

                                        (lcCurrentPage as cDeviceData)?.SetFunctionResult(enPageFunctionResult.DataDeviceReadyView, Params2);
                                    }
                                }

                                break;

                            default:
                                break;
                        }
                        break;
                    #endregion

                    #region "Upgrade Page"

                    // Steps of the firmware upgrade requested by the upgrade page.
                    // lcFrwUpdateManager is created on UpdateStart and released on UpdateEnd or
                    // UpdateAbort.
                    case enPagesType.DeviceUpgrade:

                        cDeviceUpgrade myPage = lcCurrentPage as cDeviceUpgrade;

                        switch (RequestType)
                        {
                            case enPageRequestType.StartDwnFrw:

                                // Needs UpdateStart to have created the manager first.
                                lcFrwUpdateManager.StartDwnFrw();
                                myPage?.SetContent(cDeviceUpgrade.GridVisible.DwnFrw);

                                break;

                            case enPageRequestType.StartUpgradeFrw:

                                // StartUpgrade's result picks between the installing view and the
                                // error view, and the spinner stops in both cases.
                                if (lcFrwUpdateManager.StartUpgrade())
                                {
                                    myPage?.SetContent(cDeviceUpgrade.GridVisible.UpgradeFrw);
                                    myPage?.StopSpinningOperation();
                                }
                                else
                                {
                                    myPage?.SetContent(cDeviceUpgrade.GridVisible.UpgradeEndError);
                                    myPage?.StopSpinningOperation();
                                }

                                break;

                            case enPageRequestType.UpdateEnd:
                                CleanUpFrwUpgrade();
                                // Marks the next status request as coming from an upgrade, then
                                // makes the root page current and sends it ConfirmAndContinue with
                                // null parameters.
                                cAppData.Instance.req_pagetype = enPagesType.StatusFromFwrUpgrade;

                                // First item of the Detail navigation stack, the root page. The
                                // stack must not be empty.
                                lcCurrentPage = ((NavigableElement)Detail).Navigation.NavigationStack.First();

                                cPageMasterTypeContent pageEnd = lcCurrentPage as cPageMasterTypeContent;
                                pageEnd?.OnActRequest(enPagesType.DeviceUpgradeEnd, enPageRequestType.ConfirmAndContinue, null);
                                break;

                            case enPageRequestType.UpdateAbort:
                                CleanUpFrwUpgrade();
                                break;
                            case enPageRequestType.UpdateStart:

                                // The upgrade requires Wi-Fi. InitFrwUpgrade contacts the device
                                // at AppData.Dev_IP.
                                if (!DependencyService.Get<cCheckConnectivity>().isWifiConnected())
                                {
                                    myPage?.ShowError(AppResources.CHECK_NETWORK_FW_UPDATE, 2000);
                                    return;
                                }

                                // When an upgrade is already in progress, this request is only
                                // logged.
                                if (lcFrwUpdateManager != null && lcFrwUpdateManager.IsFWUpdateInProgress)
                                {
                                    TraceIt("MyPage_ActRequest", "Duplicated FW update request. A FW update operation is already in progress! Skip current request...", cLogger.enLoggingType.Stream, null);
                                    return;
                                }

                                myPage?.ShowSpinningOperation(AppResources.ResourceManager.GetString("CONNECTING_TO_DEVICE"));

                                // Initialisation runs on a worker thread. On success the page is
                                // given ReadyForUpgrade; on failure an error is shown and the
                                // manager is released.
                                System.Threading.Tasks.Task.Run(() => {
                                    try
                                    {
                                        Task.Delay(100).Wait();

                                        if (InitFrwUpgrade())
                                        {
                                            myPage?.SetFunctionResult(enPageFunctionResult.ReadyForUpgrade, Params);
                                        }
                                        else
                                        {
                                            myPage?.ShowError(AppResources.ResourceManager.GetString("UPGRADE_ERROR_NOTFOUND"), 2000);
                                            CleanUpFrwUpgrade();
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        TraceIt("MyPage_ActRequest", "Error on initializing fwr update", cLogger.enLoggingType.Exception, ex);
                                    }
                                });
                                break;

                            default:
                                break;
                        }
                        break;
                    #endregion

                    #region "Device Users page"

                    case enPagesType.DeviceUsers:
                        switch (RequestType)
                        {
                            // When the current page is not the users page, the navigation root
                            // becomes current before NewInvite is raised on it.
                            case enPageRequestType.NewInvite:

                                cPageMasterTypeContent myPageInvite = lcCurrentPage as cPageMasterTypeContent;
                                if (myPageInvite != null)
                                {
                                    if (!myPageInvite.lcPagesType.Equals(enPagesType.DeviceUsers))
                                    {
                                        lcCurrentPage = ((NavigableElement)Detail).Navigation.NavigationStack.First();
                                    }
                                }

                                cDeviceUsers myPageDevicesUser = lcCurrentPage as cDeviceUsers;
                                myPageDevicesUser?.SetFunctionResult(enPageFunctionResult.NewInvite, Params);
                                break;

                            // Removes a user from a plant on the server after a fresh login, and
                            // needs non-negative plant and user ids from DeviceSelected and
                            // InviteUser. When the removed user matches UserLogin, the plant
                            // leaves the local list: with one plant the list is cleared and
                            // FirstAccess sent, with more only that plant is removed and
                            // PlantRemoved sent. Otherwise the page is given DelUser.
                            case enPageRequestType.DisassociateUser:
                                int myPlantId = -1;
                                int UserId = -1;

                                if (Params.ContainsKey("DeviceSelected"))
                                {
                                    cDeviceThermostatStatus myDevice2 = Params["DeviceSelected"] as cDeviceThermostatStatus;
                                    if (myDevice2 != null)
                                    {
                                        myPlantId = myDevice2.PlantID;
                                    }
                                }

                                if (Params.ContainsKey("InviteUser"))
                                {
                                    cUserInvite myUserInvite2 = Params["InviteUser"] as cUserInvite;
                                    if (myUserInvite2 != null)
                                    {
                                        UserId = myUserInvite2.UserId;
                                    }
                                }

                                if (myPlantId >= 0 && UserId >= 0)
                                {
                                    cDeviceUsers myPageDeactivate = lcCurrentPage as cDeviceUsers;
                                    cClientREST myClientRest = null;
                                    cLoginResult successLogin = new cLoginResult();
                                    successLogin.ResultCode = cLoginResult.enResultCode.Error_Service;

                                    try
                                    {
                                        // Login client without a token, as in the other login
                                        // blocks of this handler.
                                        myClientRest = InitClientRest("CRO", string.Empty, AppData.CurrentCulture);
                                        var tmp = await myClientRest.LoginUser(AppDataLogin.User, AppDataLogin.Password, cAppData.Instance.CurrentPushToken);
                                        successLogin = tmp;
                                        switch (successLogin.ResultCode)
                                        {
                                            case cLoginResult.enResultCode.SuccessOk:
                                                AppData.LoginRequired = false;
                                                AppData.Token = successLogin.Token;
                                                myClientRest = InitClientRest("CRO", AppData.Token, AppData.CurrentCulture);
                                                break;

                                            default:
                                                AppData.Token = String.Empty;
                                                Tuple<string, enPageFunctionResult?> tuple = HandleFailedLogin(successLogin.ResultCode);
                                                myPageDeactivate?.SetlblOpe(tuple.Item1, string.Format(" [code:{0}]", (int)successLogin.ResultCode));
                                                enPageFunctionResult? action = tuple.Item2;
                                                if (action != null)
                                                {
                                                    var args = new Dictionary<string, object>();
                                                    MyPage_FunctionResult(PagesType, (enPageFunctionResult)action, args);
                                                }
                                                break;
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        AppData.Token = String.Empty;
                                        myPageDeactivate?.SetlblOpe("LOGIN_KO", String.Format(" [code:{0}]", 1000));

                                        await new SyncFusionAlert(AppResources.ALERT_WARNING, AppResources.INTERNET_NOT_AVAILABLE, AppResources.ALERT_ACCEPT).ShowAsync();
                                    }
                                    finally
                                    {
                                        CleanUpClientRest(ref myClientRest);
                                    }

                                    cClientREST.enDelUserDisassociate result = cClientREST.enDelUserDisassociate.Error_Service;

                                    if (successLogin.ResultCode == cLoginResult.enResultCode.SuccessOk)
                                    {
                                        try
                                        {
                                            AppData.LoginRequired = false;
                                            AppData.Token = successLogin.Token;
                                            myClientRest = InitClientRest("CRO", AppData.Token, AppData.CurrentCulture);
                                            // The removal runs with a client that carries the
                                            // token just obtained.
                                            result = await (myClientRest.DelUserDisassociate(myPlantId, UserId));

                                            if (result == cClientREST.enDelUserDisassociate.SuccessOk)
                                            {
                                                Dictionary<string, object> parameters = new Dictionary<string, object>();

                                                // Unboxing with (int) requires UserLogin to hold an
                                                // int.
                                                if (Params.ContainsKey("UserLogin") && (int)Params["UserLogin"] == UserId)
                                                {
                                                    // With a single plant the whole list is cleared
                                                    // along with the device password, and the app is
                                                    // told it is back to first access.
                                                    if (cAppData.Instance.PlantGatewaysInfo.Count == 1)
                                                    {
                                                        cAppData.Instance.PlantGatewaysInfo?.Clear();
                                                        cAppData.Instance.Dev_Password = string.Empty;
                                                        OnNotifyApp(enNotifyApp.FirstAccess, ref parameters);
                                                    }
                                                    else if (cAppData.Instance.PlantGatewaysInfo?.Count > 1)
                                                    {
                                                        cAppData.Instance.PlantGatewaysInfo?.Remove(cAppData.Instance.PlantGatewaysInfo.FirstOrDefault(p => p.ID == myPlantId));
                                                        // PlantRemoved is sent on a worker thread, and that
                                                        // send is awaited.
                                                        await Task.Run(() =>
                                                        {
                                                            OnNotifyApp(enNotifyApp.PlantRemoved, ref parameters);
                                                        });

                                                    }
                                                }
                                                else
                                                {
                                                    myPageDeactivate?.SetFunctionResult(enPageFunctionResult.DelUser, Params);
                                                }
                                            }
                                            else
                                            {
                                                // A failed removal shows ERROR_DELETE_INVITE with
                                                // the numeric result code.
                                                myPageDeactivate?.SetlblOpe("ERROR_DELETE_INVITE", String.Format(" [code:{0}]", (int)result));
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            TraceIt("MyPage_ActRequest", ex.Message, cLogger.enLoggingType.Exception, ex);
                                        }
                                        finally
                                        {
                                            CleanUpClientRest(ref myClientRest);
                                        }
                                    }
                                }
                                break;

                            // Reloads the user list as a page appearance would, raising
                            // ManagingPageAppearing so that MyPage_PageAppearing does not start a
                            // second load meanwhile.
                            case enPageRequestType.Refresh:
                                (lcCurrentPage as cPageMasterTypeContent)?.ShowSpinningOperation(AppResources.SCAN_PLANT_USER);

                                ManagingPageAppearing = true;
                                await Task.Factory.StartNew(async () => await DeviceUsersPageAppearing(PagesType, lcCurrentPage))
                                    .ContinueWith(_ => ManagingPageAppearing = false);
                                break;

                            default:
                                break;
                        }
                        break;
                    #endregion

                    #region "New Invite Page"

                    case enPagesType.NewInvite:

                        switch (RequestType)
                        {
                            // Sends an invitation for the given email to the plant of
                            // DeviceSelected after a fresh login. Created leads to InviteOk with
                            // the invited email; Conflit shows that the user is already connected;
                            // other codes show ERROR_CREATE_INVITE with the numeric code.
                            case enPageRequestType.ConfirmAndContinue:
                                int myPlantId = -1;
                                string myEMail = string.Empty;

                                if (Params.ContainsKey("DeviceSelected"))
                                {
                                    cDeviceThermostatStatus DeviceSelected = (cDeviceThermostatStatus)Params["DeviceSelected"];
                                    myPlantId = DeviceSelected.PlantID;
                                }

                                if (Params.ContainsKey("InviteEmail"))
                                {
                                    myEMail = (string)Params["InviteEmail"];
                                }

                                // Both a plant id and a non-empty email are needed before anything
                                // is sent.
                                if (myPlantId >= 0 && myEMail != String.Empty)
                                {
                                    cNewInvite myPageNewUser = lcCurrentPage as cNewInvite;
                                    cClientREST myClientRest = null;
                                    cLoginResult successLogin = new cLoginResult();
                                    successLogin.ResultCode = cLoginResult.enResultCode.Error_Service;
                                    try
                                    {
                                        myClientRest = InitClientRest("CRO", string.Empty, AppData.CurrentCulture);
                                        var tmp = await myClientRest.LoginUser(AppDataLogin.User, AppDataLogin.Password, cAppData.Instance.CurrentPushToken);
                                        successLogin = tmp;
                                        switch (successLogin.ResultCode)
                                        {
                                            case cLoginResult.enResultCode.SuccessOk:
                                                AppData.LoginRequired = false;
                                                AppData.Token = successLogin.Token;
                                                myClientRest = InitClientRest("CRO", AppData.Token, AppData.CurrentCulture);
                                                break;

                                            default:
                                                AppData.Token = String.Empty;

                                                Tuple<string, enPageFunctionResult?> tuple = HandleFailedLogin(successLogin.ResultCode);

                                                myPageNewUser?.SetlblOpe(tuple.Item1, string.Format(" [code:{0}]", (int)successLogin.ResultCode));
                                                enPageFunctionResult? action = tuple.Item2;
                                                if (action != null)
                                                {
                                                    var args = new Dictionary<string, object>();
                                                    MyPage_FunctionResult(PagesType, (enPageFunctionResult)action, args);
                                                }
                                                break;
                                        }
                                    }
                                    catch
                                    {
                                        AppData.Token = String.Empty;
                                        myPageNewUser?.SetlblOpe("LOGIN_KO", String.Format(" [code:{0}]", 1000));
                                    }
                                    finally
                                    {
                                        CleanUpClientRest(ref myClientRest);
                                    }

                                    cCreateInvitationResult myCreateInvitationResult = new cCreateInvitationResult();
                                    myCreateInvitationResult.ResultCode = cCreateInvitationResult.enResultCode.Error_Service;
                                    if (successLogin.ResultCode == cLoginResult.enResultCode.SuccessOk)
                                    {
                                        try
                                        {
                                            AppData.LoginRequired = false;
                                            AppData.Token = successLogin.Token;
                                            myClientRest = InitClientRest("CRO", AppData.Token, AppData.CurrentCulture);
                                            // Result blocks this handler until the server answers
                                            // the invitation request.
                                            myCreateInvitationResult = myClientRest.CreateInvitation(myPlantId, myEMail).Result;
                                            switch (myCreateInvitationResult.ResultCode)
                                            {
                                                case cCreateInvitationResult.enResultCode.SuccessCreated:
                                                    cUserInvite myUserInvite = new cUserInvite();
                                                    myUserInvite.Email = myEMail;
                                                    Dictionary<string, object> inviteParams = new Dictionary<string, object>() {
                                                        {"InviteUser", myUserInvite}
                                                    };
                                                    myPageNewUser?.SetFunctionResult(enPageFunctionResult.InviteOk, inviteParams);
                                                    break;
                                                case cCreateInvitationResult.enResultCode.Conflit:
                                                    myPageNewUser?.SetlblOpe(AppResources.USER_ALREADY_CONNECTED);
                                                    break;
                                                default:
                                                    myPageNewUser?.SetlblOpe("ERROR_CREATE_INVITE", String.Format(" [code:{0}]", (int)myCreateInvitationResult.ResultCode));
                                                    break;
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            TraceIt("MyPage_ActRequest", ex.Message, cLogger.enLoggingType.Exception, ex);
                                        }
                                        finally
                                        {
                                            CleanUpClientRest(ref myClientRest);
                                        }
                                    }
                                }
                                break;
                            default:
                                break;
                        }
                        break;
                    #endregion

                    #region "New Invite Result Page"

                    case enPagesType.NewInviteResult:

                        switch (RequestType)
                        {
                            // Closes the modal result page and the invitation form on the main
                            // thread without waiting for either pop.
                            case enPageRequestType.PreDisplay:
                                Device.BeginInvokeOnMainThread(() => {

                                    ((NavigableElement)Detail).Navigation.PopModalAsync();
                                    ((NavigableElement)Detail).Navigation.PopAsync();

                                });


                                break;
                            default:
                                break;
                        }
                        break;
                    #endregion

                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                TraceIt("MyPage_ActRequest", ex.Message, cLogger.enLoggingType.Exception, ex);
            }
        }
        #endregion


        #region "Manage Invitation"

        /// <summary>
        /// Set while a user list load runs. MyPage_PageAppearing skips loading while it is set, and
        /// the continuation of that load clears it.
        /// </summary>
        private bool ManagingPageAppearing = false;

        /// <summary>
        /// Only the users page triggers work: it becomes current, shows a spinner, and its list is
        /// loaded in the background by DeviceUsersPageAppearing.
        /// </summary>
        private async void MyPage_PageAppearing(enPagesType PagesType, Page CurrentPage)
        {
            //Check if user has got invitation
            if (!ManagingPageAppearing && PagesType == enPagesType.DeviceUsers)
            {
                lcCurrentPage = CurrentPage;

                (lcCurrentPage as cPageMasterTypeContent)?.ShowSpinningOperation(AppResources.ResourceManager.GetString("SCAN_PLANT_USER"));

                ManagingPageAppearing = true;
                await Task.Factory.StartNew(async () => await DeviceUsersPageAppearing(PagesType, CurrentPage))
                    .ContinueWith( _ => ManagingPageAppearing = false);

            }
        }

        ///<summary>
        /// Retrieves all the parameters to view on the page.
        ///</summary>
        private async Task DeviceUsersPageAppearing(enPagesType PagesType, Page CurrentPage)
        {
            // Logs in with the stored credentials and, on success, fetches the users of
            // AppData.PlantID and hands them to the current users page on the main thread. Each
            // login failure code gets its own message and disables the invite button. Unauthorized
            // and PasswordExpired also clear the stored password and ask for the previous page.
            // The spinner of CurrentPage is stopped at the end.
            try
            {
                cLoginResult successLogin = new cLoginResult();
                cGetPlantUserInformationResult myPlantUserInformationResult = new cGetPlantUserInformationResult();
                myPlantUserInformationResult.ResultCode = cGetPlantUserInformationResult.enResultCode.Error_Service;
                ObservableCollection<cUserInvite> listUserInvite = new ObservableCollection<cUserInvite>();
                cDeviceThermostatStatus myDevice = new cDeviceThermostatStatus() { PlantID = AppData.PlantID };
                int myPlantID = myDevice.PlantID;
                // A negative stored plant id skips all the REST work, leaving only the spinner to
                // stop.
                if (myPlantID >= 0)
                {
                    cClientREST myClientRest = null;
                    successLogin.ResultCode = cLoginResult.enResultCode.Error_Service;
                    try
                    {
                        // Login client without a token. It is replaced by a client with the token
                        // on success and released in finally.
                        myClientRest = InitClientRest("CRO", string.Empty, AppData.CurrentCulture);
                        var tmp = await myClientRest.LoginUser(AppDataLogin.User, AppDataLogin.Password, cAppData.Instance.CurrentPushToken);
                        successLogin = tmp;
                        switch (successLogin.ResultCode)
                        {
                            case cLoginResult.enResultCode.SuccessOk:
                                AppData.LoginRequired = false;
                                AppData.Token = successLogin.Token;
                                myClientRest = InitClientRest("CRO", AppData.Token, AppData.CurrentCulture);
                                break;

                            case cLoginResult.enResultCode.Gone: //Device tells server that clients should request a new pass.
                                AppData.Token = String.Empty;

                                Device.BeginInvokeOnMainThread(async () =>
                                {
                                    await new SyncFusionAlert(string.Empty, AppResources.PASSWORD_EXPIRED, AppResources.OK).ShowAsync();
                                });

                                // The last valid password is passed along with
                                // ClearPasswordWhenLoginFailure.
                                Dictionary<string, object> Params2 = new Dictionary<string, object>() {
                                        {"PwdLogin", cAppDataLogin.Instance.LastValidPassword }
                                    };
                                OnNotifyApp(enNotifyApp.ClearPasswordWhenLoginFailure, ref Params2);
                                
                                break;

                            case cLoginResult.enResultCode.PreconditionFailed:
                                AppData.Token = String.Empty;
                                // Direct cast of lcCurrentPage, which must be a users page. The
                                // label and the invite button are changed on the main thread,
                                // while ShowError is called from this worker thread.
                                cDeviceUsers myPageContract = (cDeviceUsers)lcCurrentPage;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageContract.SetlblOpe("CONTRACT_EXPIRED", String.Format(" [code:{0}]", (int)successLogin.ResultCode));
                                });
                                myPageContract.ShowError(AppResources.ResourceManager.GetString("CONTRACT_EXPIRED") +
                                    AppResources.ResourceManager.GetString("LOGOUT_AND_LOGIN"), 2000);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageContract.EnableInviteButton(false);
                                });
                                break;

                            case cLoginResult.enResultCode.Unauthorized:
                                AppData.Token = String.Empty;
                                cDeviceUsers myPageData3 = (cDeviceUsers)lcCurrentPage;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData3.SetlblOpe("LOGIN_KO_Unauthourized", String.Format(" [code:{0}]", (int)successLogin.ResultCode));
                                });
                                myPageData3.ShowError(AppResources.ResourceManager.GetString("LOGIN_KO_Unauthourized"), 2000);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData3.EnableInviteButton(false);
                                });
                                // The password and the last valid password are cleared and saved
                                // before returning to the previous page.
                                cAppDataLogin.Instance.Password = String.Empty;
                                cAppDataLogin.Instance.LastValidPassword = String.Empty;
                                cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                                MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.MessageRequestPreviousPage.ToString(), enPagesType.DeviceConfigInstaller);
                                break;

                            case cLoginResult.enResultCode.PasswordExpired:
                                AppData.Token = String.Empty;
                                Dictionary<string, object> parameters = new Dictionary<string, object>();
                                cDeviceUsers myPageData4 = (cDeviceUsers)lcCurrentPage;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData4.SetlblOpe("LOGIN_KO_InvalidPassword", String.Format(" [code:{0}]", (int)successLogin.ResultCode));
                                });
                                MyPage_FunctionResult(PagesType, enPageFunctionResult.Logout, parameters);
                                myPageData4.ShowError(AppResources.ResourceManager.GetString("LOGIN_KO_InvalidPassword"), 2000);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData4.EnableInviteButton(false);
                                });
                                cAppDataLogin.Instance.Password = String.Empty;
                                cAppDataLogin.Instance.LastValidPassword = String.Empty;
                                cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                                MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.MessageRequestPreviousPage.ToString(), enPagesType.DeviceConfigInstaller);
                                break;

                            case cLoginResult.enResultCode.Unavailable: //UserDisabled:
                                AppData.Token = String.Empty;
                                // Message must be a JSON object. Its RemainingMinutes value is
                                // placed into the UserDisabled text, and a message that does not
                                // parse throws into the catch below.
                                JToken response = JsonConvert.DeserializeObject<JObject>(successLogin.Message)["RemainingMinutes"];
                                Dictionary<string, object> parameters2 = new Dictionary<string, object>();
                                cDeviceUsers myPageData5 = (cDeviceUsers)lcCurrentPage;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData5.SetlblOpe("ACCOUNT_ERROR", String.Format(" [code:{0}]", (int)successLogin.ResultCode));
                                });
                                MyPage_FunctionResult(PagesType, enPageFunctionResult.Logout, parameters2);
                                myPageData5.ShowError(String.Format(AppResources.LOGIN_KO_UserDisabled, response), 2000);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData5.EnableInviteButton(false);
                                });
                                break;

                            case cLoginResult.enResultCode.InternalServerError:
                                AppData.Token = String.Empty;
                                cDeviceUsers myPageData6 = (cDeviceUsers)lcCurrentPage;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData6.SetlblOpe("LOGIN_KO", String.Format(" [code:{0}]", (int)successLogin.ResultCode));
                                });
                                myPageData6.ShowError(AppResources.ResourceManager.GetString("LOGIN_KO_InternalServerError"), 2000);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData6.EnableInviteButton(false);
                                });
                                break;

                            case cLoginResult.enResultCode.Network:
                                AppData.Token = String.Empty;
                                cDeviceUsers myPageData7 = (cDeviceUsers)lcCurrentPage;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData7.SetlblOpe("LOGIN_KO_ConnectionUnavailable", String.Format(" [code:{0}]", (int)successLogin.ResultCode));
                                });
                                myPageData7.ShowError(AppResources.ResourceManager.GetString("LOGIN_KO_ConnectionUnavailable"), 2000);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData7.EnableInviteButton(false);
                                });
                                break;

                            case cLoginResult.enResultCode.Error_Service:
                                AppData.Token = String.Empty;
                                cDeviceUsers myPageData8 = (cDeviceUsers)lcCurrentPage;
                                myPageData8.ShowError(AppResources.ResourceManager.GetString("LOGIN_KO_ServiceUnavailable"), 2000);
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData8.EnableInviteButton(false);
                                });
                                break;

                            default:
                                AppData.Token = String.Empty;
                                cDeviceUsers myPageData = (cDeviceUsers)lcCurrentPage;
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData.SetlblOpe("LOGIN_KO", String.Format(" [code:{0}]", (int)successLogin.ResultCode));
                                });
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    myPageData.EnableInviteButton(false);
                                });
                                myPageData.ShowError(AppResources.ResourceManager.GetString("GENERIC_ERROR"), 2000);
                                break;
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception in the login block, including one raised by the handling
                        // above, is shown as a missing internet connection.
                        AppData.Token = String.Empty;
                        cDeviceUsers myPageDevicesData = (cDeviceUsers)lcCurrentPage;
                        myPageDevicesData.ShowError(AppResources.ResourceManager.GetString("INTERNET_NOT_AVAILABLE"), 2000);
                    }
                    finally
                    {
                        CleanUpClientRest(ref myClientRest);
                    }

                    if (successLogin.ResultCode == cLoginResult.enResultCode.SuccessOk)
                    {
                        try
                        {
                            AppData.LoginRequired = false;

                            myClientRest = InitClientRest("CRO", AppData.Token, AppData.CurrentCulture);

                            // Result blocks this worker thread until the list arrives. Exceptions
                            // are traced together with their inner message.
                            myPlantUserInformationResult = myClientRest.GetPlantsUserInformation(myPlantID).Result;
                            switch (myPlantUserInformationResult.ResultCode)
                            {
                                case cGetPlantUserInformationResult.enResultCode.SuccessOk:
                                case cGetPlantUserInformationResult.enResultCode.SuccessReponseIsError:
                                    if (myPlantUserInformationResult.PlantData.Length > 0)
                                    {
                                        foreach (cPlantUserInformation myPlantUserInfo in myPlantUserInformationResult.PlantData)
                                        {
                                            cUserInvite myUserInvite = new cUserInvite();
                                            myUserInvite.Name = string.Format("{0} {1}", myPlantUserInfo.Name, myPlantUserInfo.Surname);
                                            myUserInvite.Email = myPlantUserInfo.Username;
                                            myUserInvite.UserId = myPlantUserInfo.ID;
                                            
                                            listUserInvite.Add(myUserInvite);
                                        }
                                    }
                                    break;
                                default:
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            TraceIt(_className + ".DeviceUsersPageAppearing", "Exception raised: " + ex.Message + " InnerException: " + ex.InnerException?.Message, cLogger.enLoggingType.Exception, ex);
                        }
                        finally
                        {
                            CleanUpClientRest(ref myClientRest);
                        }
                    }

                    if (successLogin.ResultCode == cLoginResult.enResultCode.SuccessOk)
                    {
                        // The data is set on the main thread, and lcCurrentPage is read there, so
                        // whichever users page is current at that moment receives the list.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            AppData.LoginRequired = false;
                            
                            Dictionary<string, object> Params = new Dictionary<string, object>();
                            Params.Add("DeviceSelected", myDevice);
                            Params.Add("DeviceListUser", listUserInvite);

                            cDeviceUsers myPageDeviceUser = lcCurrentPage as cDeviceUsers;
                            myPageDeviceUser?.SetData(listUserInvite, myDevice);
                        });                        
                    }
                }
            }
            catch (Exception ex)
            {
                TraceIt("DeviceUsersPageAppearing", ex.Message, cLogger.enLoggingType.Exception, ex);
            }
            (CurrentPage as cPageMasterTypeContent).StopSpinningOperation();
        }
        #endregion


        #region "FRW Upgrade"

        /// <summary>
        /// Creates a new update manager, subscribes its log and state events, then starts it with
        /// the stored device address, password and MAC, a new marker id, and 40000 as the second
        /// argument. Returns the manager's result, or false after tracing an exception.
        /// </summary>
        private bool InitFrwUpgrade()
        {
            try
            {
                TraceIt("InitFrwUpgrade", "======= START UPDATE FRW =======", cLogger.enLoggingType.Stream, null);
                
                lcFrwUpdateManager = new cFrwUpdateManager();

                //Install event
                lcFrwUpdateManager.LogIt += this.FrwUpdateManager_LogIt;
                lcFrwUpdateManager.NewState += this.FrwUpdateManager_NewState;

                //Launch the procedure
                return lcFrwUpdateManager.InitFRWUpdate(AppData.Dev_IP, 40000,
                                                      AppData.Dev_Password,
                                                      Guid.NewGuid(), AppData.Dev_MAC);

            }
            catch (Exception ex)
            {
                TraceIt("InitFrwUpgrade", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }
        /// <summary>
        /// Unsubscribes both events, cleans up the manager and drops it. With no manager it only
        /// writes its trace and returns true. An exception is traced and reported as false.
        /// </summary>
        private bool CleanUpFrwUpgrade()
        {
            try
            {
                TraceIt("CleanUpFrwUpgrade", "======= STOP UPDATE FRW =======", cLogger.enLoggingType.Stream, null);

                if (lcFrwUpdateManager != null)
                {
                    //Remove event
                    lcFrwUpdateManager.LogIt -= this.FrwUpdateManager_LogIt;
                    lcFrwUpdateManager.NewState -= this.FrwUpdateManager_NewState;

                    lcFrwUpdateManager.CleanUpFRWUpdate();
                    lcFrwUpdateManager = null;
                }
                return true;
            }
            catch (Exception ex)
            {
                TraceIt("CleanUpFrwUpgrade", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        /// <summary>
        /// Maps each state reported by the update manager to a view of the upgrade page. The work
        /// is queued on the main thread and lcCurrentPage is cast there, so it must still be the
        /// upgrade page when the callback runs. A failure is traced.
        /// </summary>
        private void FrwUpdateManager_NewState(Guid ID_Marker, cFrwUpdateManager.enNewStateProcess NewStateProcess, Dictionary<string, object> Params)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    cDeviceUpgrade myPage = (cDeviceUpgrade)lcCurrentPage;

                    switch (NewStateProcess)
                    {
                        case cFrwUpdateManager.enNewStateProcess.Initialized:

                            myPage.SetContent(cDeviceUpgrade.GridVisible.DisableActivityIndicator);
                            // Initialisation is followed at once by a diagnostic request to the
                            // manager.
                            lcFrwUpdateManager.GetDiagnostic();
                            break;

                        case cFrwUpdateManager.enNewStateProcess.Error_FrwDwnAvail:

                            myPage.SetContent(cDeviceUpgrade.GridVisible.UpgradeEndError);
                            myPage.SetContent(cDeviceUpgrade.GridVisible.DisableActivityIndicator);
                            myPage.SetDataUpgradeEndError(AppResources.UPGRADE_ERROR_NOTFOUND);

                            break;

                        case cFrwUpdateManager.enNewStateProcess.ErrorCommunication:

                            myPage.SetContent(cDeviceUpgrade.GridVisible.UpgradeEndError);
                            myPage.SetDataUpgradeEndError(AppResources.UPGRADE_ERROR_DISCONNECT);

                            break;

                        case cFrwUpdateManager.enNewStateProcess.FrwUpdated:
                            string myFrwVersion = "";
                            if (Params.ContainsKey("KEY_FRW_VERSION"))
                            {
                                // The version is shown with a V: prefix. Without the key the
                                // version text stays empty.
                                myFrwVersion = string.Format("V:{0}", (string)Params["KEY_FRW_VERSION"]);
                            }

                            myPage.SetContent(cDeviceUpgrade.GridVisible.FrwUpdated);
                            myPage.SetDataFrwUpdated(myFrwVersion, DateTime.Now.ToString());

                            break;

                        case cFrwUpdateManager.enNewStateProcess.FrwAvailableToBeDwn:

                            myPage.SetContent(cDeviceUpgrade.GridVisible.FrwDwnAvailable);

                            break;

                        case cFrwUpdateManager.enNewStateProcess.FrwUpdateInvalid:

                            myPage.SetContent(cDeviceUpgrade.GridVisible.UpgradeEndError);
                            myPage.SetDataUpgradeEndError(AppResources.UPGRADE_ERROR_NOT_DWN);

                            break;

                        case cFrwUpdateManager.enNewStateProcess.FrwDwnProgress:
                            // The percentage is 0 when the key is absent. The value must be a
                            // boxed int.
                            int myFrwDwnPercentage = 0;
                            if (Params.ContainsKey("KEY_FRW_DWN_PERCENTAGE"))
                            {
                                myFrwDwnPercentage = (int)Params["KEY_FRW_DWN_PERCENTAGE"];
                            }

                            myPage.SetContent(cDeviceUpgrade.GridVisible.DwnFrw);

                            myPage.ShowProgress(AppResources.UPGRADE_DWN_ACTION_INFO);
                            myPage.UpdateProgress(myFrwDwnPercentage);

                            break;

                        case cFrwUpdateManager.enNewStateProcess.ErrorFrwDwn:

                            myPage.SetContent(cDeviceUpgrade.GridVisible.UpgradeEndError);
                            myPage.SetDataUpgradeEndError(AppResources.UPGRADE_ERROR_DWN_ERROR);
  
                            myPage.StopSpinningOperation();

                            break;

                        case cFrwUpdateManager.enNewStateProcess.FrwDwn:
                            // Release notes are read from Params on a worker thread and applied on
                            // the main thread, where exceptions are ignored.
                            Task.Run(() =>
                            {
                                string MyReleaseNoteText = "";
                                string MyReleaseNoteVersion = "";


                                if (Params.ContainsKey("SpFwVersion"))
                                {
                                    MyReleaseNoteVersion = Params["SpFwVersion"].ToString();
                                }
                                if (Params.ContainsKey("SpReleaseNotes"))
                                {
                                    MyReleaseNoteText = Params["SpReleaseNotes"].ToString();
                                }

                                
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    try
                                    {
                                        myPage.SetRelaseNote(MyReleaseNoteVersion, MyReleaseNoteText);
                                        myPage.SetContent(cDeviceUpgrade.GridVisible.StartUpgrade);

                                        myPage.StopSpinningOperation();
                                    }
                                    catch { }

                                });

                            });
                            break;

                        case cFrwUpdateManager.enNewStateProcess.FrwUpdating:

                            myPage.ShowSpinningOperation(AppResources.UPGRADE_UPDATE_FRW);
                            break;

                        case cFrwUpdateManager.enNewStateProcess.FrwUpgradeProgress:
                            int myFrwUpgradeStepCurrent = 0;
                            int myFrwUpgradeStepTotal = 0;
                            int myPercentage = 0;
                            if (Params.ContainsKey("KEY_FRW_UPGRADE_CURSTEP"))
                            {
                                myFrwUpgradeStepCurrent = (int)Params["KEY_FRW_UPGRADE_CURSTEP"];
                            }
                            if (Params.ContainsKey("KEY_FRW_UPGRADE_TOTSTEP"))
                            {
                                myFrwUpgradeStepTotal = (int)Params["KEY_FRW_UPGRADE_TOTSTEP"];
                            }
                            // Example: step 3 of 12 gives 3 * 100 / 12 = 25, and a total of 0
                            // gives 0 without dividing. Multiplying first keeps integer division
                            // from cutting the result to 0.
                            myPercentage = myFrwUpgradeStepTotal > 0 ? myFrwUpgradeStepCurrent * 100 / myFrwUpgradeStepTotal : 0;

                            myPage.SetContent(cDeviceUpgrade.GridVisible.UpgradeFrw);

                            myPage.ShowProgress(AppResources.UPGRADE_INSTALL_INFO1);
                            myPage.UpdateProgress(myPercentage);

                            break;

                        case cFrwUpdateManager.enNewStateProcess.FrwUpdateError:

                            myPage.SetContent(cDeviceUpgrade.GridVisible.UpgradeEndError);
                            myPage.SetDataUpgradeEndError(AppResources.UPGRADE_ERROR_DURING_INSTALL);

                            myPage.StopSpinningOperation();

                            break;

                        case cFrwUpdateManager.enNewStateProcess.FrwUpgraded:

                            myPage.SetContent(cDeviceUpgrade.GridVisible.UpgradeEnd);
                            myPage.SetDataUpgradeEnd(DateTime.Now.ToString());

                            myPage.StopSpinningOperation();

                            break;

                        case cFrwUpdateManager.enNewStateProcess.FrwUpdateFwError:

                            myPage.SetContent(cDeviceUpgrade.GridVisible.UpgradeEndError);
                            myPage.SetDataUpgradeEndError(AppResources.UPGRADE_ERROR_DURING_INSTALL);

                            myPage.StopSpinningOperation();

                            break;

                        case cFrwUpdateManager.enNewStateProcess.FrwRebooting:

                            myPage.SetContent(cDeviceUpgrade.GridVisible.UpgradeFrw);
                            myPage.SetDataFrwInstallInfo(AppResources.UPGRADE_INSTALL_INFO2);

                            break;

                        case cFrwUpdateManager.enNewStateProcess.FrwRebooted:

                            myPage.SetContent(cDeviceUpgrade.GridVisible.UpgradeFrw);
                            myPage.SetDataFrwInstallInfo(AppResources.UPGRADE_INSTALL_INFO1);

                            break;

                        default:
                            break;
                    }
                }
                catch (Exception ex)
                {
                    TraceIt("FrwUpdateManager_NewState", ex.Message, cLogger.enLoggingType.Exception, ex);
                    cDeviceUpgrade myPage = null;
                    try
                    {
                        myPage = (cDeviceUpgrade)lcCurrentPage;
                    }
                    catch { }
                }
            });
        }

        /// <summary>
        /// Forwards the manager's log lines to TraceIt with an empty method name and the manager's
        /// own log level.
        /// </summary>
        private void FrwUpdateManager_LogIt(Guid ID_Marker, cLogger.enLoggingType LoggingType, string Message)
        {
            TraceIt("", Message, LoggingType, null);
        }

        #endregion

        /// <summary>
        /// Builds a REST client whose headers hold the project key, token and language, each added
        /// only when it is not an empty string, and subscribes its logging. Example: an empty token
        /// leaves out auth_token, as the login calls need. Returns null after tracing if the setup
        /// throws.
        /// </summary>
        private cClientREST InitClientRest(string ProjectKey, string Token, string AcceptLanguage)
        {
            try
            {
                Dictionary<string, object> myHeaderParam = new Dictionary<string, object>();
                if (ProjectKey != "")
                {
                    myHeaderParam.Add("prj_name", ProjectKey);
                }
                if (Token != "")
                {
                    myHeaderParam.Add("auth_token", Token);
                }
                if (AcceptLanguage != "")
                {
                    myHeaderParam.Add("Accept-Language", AcceptLanguage);
                }
                //Init Client REST
                cClientREST myClientREST = new cClientREST();
                myClientREST.LoggingActivity += this.MyClientREST_LoggingActivity;
                // Error logging when the base logging level compares at or above Error, info
                // logging otherwise.
                myClientREST.Logging = base.LoggingLevel >= cLogger.enLoggingType.Error ? cClientREST.enLogging.ErrorLogging : cClientREST.enLogging.InfoLogging;
                myClientREST.SetLogging();
                myClientREST.SetHeaderParam(myHeaderParam);

                return myClientREST;
            }
            catch (Exception ex)
            {
                TraceIt("SetClientRest", ex.Message, cLogger.enLoggingType.Exception, ex);
                return null;
            }
        }

        /// <summary>
        /// Replaces the headers of an existing client. A null client is left alone and still counts
        /// as success; only an exception gives false.
        /// </summary>
        private bool ClintRestSetHeaderParam(ref cClientREST ClientREST, Dictionary<string, object> myHeaderParam)
        {
            try
            {
                if (ClientREST != null)
                {
                    ClientREST.SetHeaderParam(myHeaderParam);
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Detaches the logging handler, turns logging off, disposes the client and clears the
        /// caller's variable through ref. A null reference does nothing, and exceptions are
        /// swallowed and reported as false.
        /// </summary>
        private bool CleanUpClientRest(ref cClientREST ClientREST)
        {
            try
            {
                if (ClientREST != null)
                {
                    ClientREST.LoggingActivity -= this.MyClientREST_LoggingActivity;
                    ClientREST.Logging = cClientREST.enLogging.Off;
                    ClientREST.SetLogging();
                    ClientREST.Dispose();
                    ClientREST = null;
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Maps the client's ErrorLogging to Error and any other level to Info.
        /// </summary>
        private void MyClientREST_LoggingActivity(cClientREST.enLogging LoggingType, string Message)
        {
            TraceIt("RestClient", Message, LoggingType == cClientREST.enLogging.ErrorLogging ? cLogger.enLoggingType.Error : cLogger.enLoggingType.Info, null);
        }
        #endregion
    }
}
