/*
 * Drives the thermostat settings screens and the weekly-program wizard. It builds each page,
 * receives what the page reports, and turns that into navigation, app notifications, or background
 * work against the cloud service and the thermostat gateway. GetPage creates a page through
 * PageFactory with four callbacks into this class and records it in lcCurrentPage.
 * MyPage_FunctionResult pushes or pops pages on Detail.Navigation or raises NotifyApp.
 * MyPage_ActRequest starts tasks that call the REST client (logging in again and retrying once
 * after a failed call), write configuration XML and send it to a gateway through
 * IConnectionService. Spinners and messages go to whatever page lcCurrentPage holds at that
 * moment, and Detail must be assigned before any page asks for navigation.
 */
using Autofac;
using Galsarel.App.Common;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Commons.Controls.PopUps;
using Galsarel.App.LibPages.Commons.Infrastructure;
using Galsarel.App.LibPages.Enums;
using Galsarel.App.LibPages.Factory;
using Galsarel.App.LibPages.Localization;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.Settings.ViewModels;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.LibPages.Wizard.ViewModels;
using Galsarel.App.LibPages.XmlStoreData;
using RESTsrv.Client;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Galsarel.App.ProfilesWizard
{

    /// <summary>
    /// Keeps only two page references, lcCurrentPage and Detail. Every page it creates calls back
    /// into the private handlers below, so one instance is the hub for the whole settings and
    /// wizard flow and must outlive the pages it builds.
    /// </summary>
    public class ProfileWizardManager
    {
        /// <summary>
        /// Prefix that TraceIt adds to a sender name. Several handlers also join it with their
        /// method name before calling TraceIt.
        /// </summary>
        private const string ClassName = "ProfileWizardManager";
        #region Private fields
        /// <summary>
        /// Params key for a bool that marks a consent check started from the location toggle. It is
        /// read when a CheckGeolocationConsent request arrives and copied into the parameters of
        /// the repeated request after consent is saved, so the second pass still knows the toggle
        /// started it.
        /// </summary>
        private const string LocationServiceToggleInteraction = "locationServiceToggleInteraction";
        /// <summary>
        /// The page that receives spinners, success and error messages. GetPage sets it to each
        /// newly built page before the caller pushes it, and MyPage_PageAppearing sets it again
        /// whenever a page shows, so after a pop it points back at the page underneath. Background
        /// tasks read it when they report, not when they start, unless they capture it first as
        /// some handlers below do.
        /// </summary>
        private Page lcCurrentPage;
        private Page _Detail;
        /// <summary>
        /// Read only by InitClientRest to choose the REST client's log level, so a change affects
        /// clients built afterwards, not one already in use.
        /// </summary>
        private cLogger.enLoggingType _LoggingLevel;
        /// <summary>
        /// The gateway channel used for every configuration, profile, state and delete message in
        /// this class. It is assigned only in the constructor.
        /// </summary>
        private readonly IConnectionService _connectionService;
        /// <summary>
        /// Sent as the file content when a program is deleted from a gateway, together with that
        /// program's file name; see the DeleteProgram request of the program list.
        /// </summary>
        protected string DeleteProfileContent = "ERASE";
        #endregion

        /// <summary>
        /// Selects what HandleUserNotifications does with lcCurrentPage: show or hide the spinner,
        /// or show a timed success or error message.
        /// </summary>
        protected enum enSpinningWheel
        {
            Success,
            Error,
            Start,
            Stop,
        }

        #region Constructor

        /// <summary>
        /// Resolves the connection service once from the platform DependencyService. Every gateway
        /// call in this class goes through that one instance.
        /// </summary>
        public ProfileWizardManager()
        {
            this._connectionService = DependencyService.Get<IConnectionService>();
        }
        #endregion

        #region public fields

        /// <summary>
        /// Set to cAppData.Instance when the manager is created. Later code reads both this field
        /// and cAppData.Instance for the token, plant and culture; the two give the same values
        /// only while Instance is still the same object.
        /// </summary>
        internal cAppData lcAppData = cAppData.Instance;

        public cLogger.enLoggingType LoggingLevel
        {
            get
            {
                return this._LoggingLevel;
            }
            set
            {
                this._LoggingLevel = value;
            }
        }

        /// <summary>
        /// Navigation host for every push and pop in this class. If it is still null when a page
        /// reports a result, the access throws inside MyPage_FunctionResult, the exception is
        /// logged there, and the page stays where it is.
        /// </summary>
        public Page Detail
        {
            get
            {
                return this._Detail;
            }
            set
            {
                this._Detail = value;
            }
        }

        #endregion

        #region Event --> NotifyApp
        /// <summary>
        /// The dictionary is passed by ref, so a handler may replace it. The callers in this class
        /// build a fresh dictionary for each call and do not read it back afterwards.
        /// </summary>
        public delegate void NotifyAppEventHandler(enNotifyApp NotifyAppType, ref Dictionary<string, System.Object> Params);
        public event NotifyAppEventHandler NotifyApp;

        /// <summary>
        /// Copies the event to a local before the null check, so a handler removed between the
        /// check and the call cannot cause a null invocation. With no subscriber the notification
        /// is simply dropped.
        /// </summary>
        void OnNotifyApp(enNotifyApp NotifyAppType, ref Dictionary<string, System.Object> Params)
        {
            NotifyAppEventHandler notifyApp = NotifyApp;
            if (notifyApp != null)
            {
                notifyApp(NotifyAppType, ref Params);
            }
        }
        #endregion

        /// <summary>
        /// Every branch acts only when lcCurrentPage is a cPageMasterTypeContent; for any other
        /// page, or null, the call does nothing at all. errorCode is passed on only for Error.
        /// Success messages are given 2000 and errors 3000 as their display value. Callers on
        /// background threads call this directly, so the page methods themselves must cope with
        /// being called off the main thread.
        /// </summary>
        void HandleUserNotifications(string message, enSpinningWheel operation, string errorCode = "")
        {
            switch (operation)
            {
                case enSpinningWheel.Start:
                    (lcCurrentPage as cPageMasterTypeContent)?.ShowSpinningOperation(message);
                    break;
                case enSpinningWheel.Stop:
                    (lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();
                    break;
                case enSpinningWheel.Success:
                    (lcCurrentPage as cPageMasterTypeContent)?.ShowSuccess(message, 2000);
                    break;
                case enSpinningWheel.Error:
                    (lcCurrentPage as cPageMasterTypeContent)?.ShowError(message, errorCode, 3000);
                    break;
            }
        }

        /// <summary>
        /// Builds the page for pagesType and hands it back through pageOut, returning true; it does
        /// not push it, callers do that. Each page is wired to the same four handlers of this
        /// class, so whatever the page reports lands in MyPage_FunctionResult or MyPage_ActRequest
        /// keyed by its page type. A type without a case returns false and leaves pageOut and
        /// lcCurrentPage untouched. An exception is passed to NotifyApp listeners as an
        /// ErrorMessage, and the method also returns false.
        /// </summary>
        public bool GetPage(enPagesType pagesType, ref Page pageOut)
        {
            try
            {
                switch (pagesType)
                {

                    // Every case follows the same two steps. A new page type needs a case here
                    // and, to do anything, matching cases in the two handlers below.
                    case enPagesType.Settings:
                        pageOut = PageFactory.GetPage<SettingsMainViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        // Recording the page here, before the caller pushes it, means messages
                        // raised during the push already go to the new page.
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.SettingsThermostat:
                        pageOut = PageFactory.GetPage<SettingsThermostatViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.StartWizard:
                        pageOut = PageFactory.GetPage<StartWizardViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.StartWizardNewPrograms:
                        pageOut = PageFactory.GetPage<StartWizardNewProgramsViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.SelectProgramType:
                        pageOut = PageFactory.GetPage<SelectProgramTypeViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.SetWakeUpTime:
                        pageOut = PageFactory.GetPage<SetWakeUpTimeViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.SetAwayTime:
                        pageOut = PageFactory.GetPage<SetAwayTimeViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.SetWeekDays:
                        pageOut = PageFactory.GetPage<SetWeekDaysViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.SetTemperatureProgram:
                        pageOut = PageFactory.GetPage<SetTemperatureProgramViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.SummaryProgram:
                        pageOut = PageFactory.GetPage<SummaryProgramViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.EditProgram:
                        pageOut = PageFactory.GetPage<EditProgramViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.EditDay:
                        pageOut = PageFactory.GetPage<EditDayViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.AddTimeSlot:
                        pageOut = PageFactory.GetPage<AddTimeSlotViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.ThermostatPrograms:
                        pageOut = PageFactory.GetPage<ThermostatProgramsViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.NewPrograms:
                        pageOut = PageFactory.GetPage<NewProgramsViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.CopyPrograms:
                        pageOut = PageFactory.GetPage<CopyProgramsViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.ResetTemperatureView:
                        pageOut = PageFactory.GetPage<ResetTemperatureViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.SettingsBacklight:
                        pageOut = PageFactory.GetPage<SettingsBacklightViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.AdvancedSettings:
                        pageOut = PageFactory.GetPage<AdvancedSettingsViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    case enPagesType.SettingsLocationServices:
                        pageOut = PageFactory.GetPage<SettingsLocationServicesViewModel>(pagesType, MyPage_FunctionResult, MyPage_ActRequest, MyPage_PageAppearing, MyPage_PageDisappearing);
                        lcCurrentPage = pageOut;
                        break;
                    default:
                        return false;
                }

                // Clears the back-button text that this page contributes to pages pushed on top of
                // it in a NavigationPage.
                NavigationPage.SetBackButtonTitle(lcCurrentPage, string.Empty);
                return true;
            }
            catch (Exception ex)
            {
                // The exception object itself is handed over under this key; listeners decide how
                // to show it.
                Dictionary<string, object> Params = new Dictionary<string, object>() { { "Exception_Parameter", ex } };
                NotifyApp(enNotifyApp.ErrorMessage, ref Params);
                return false;
            }
        }

        /// <summary>
        /// Maps what a page reported to the next step. Most results build the next page with
        /// GetPage and push it, ResumeRequested pops the current page, and save-type results raise
        /// NotifyApp for the app to handle. Push and pop tasks are started without being awaited,
        /// so this method returns before navigation finishes, and only exceptions thrown
        /// synchronously reach the catch. Results that a page type does not list are ignored.
        /// </summary>
        void MyPage_FunctionResult(enPagesType PagesType, enPageFunctionResult FunctionResultValue, Dictionary<string, System.Object> Params)
        {
            try
            {
                switch (PagesType)
                {
                    case enPagesType.Settings:
                        {
                            switch (FunctionResultValue)
                            {
                                // The request carries no data; the app's NotifyApp handler does
                                // the work.
                                case enPageFunctionResult.LocationServiceToggle:

                                    Dictionary<string, System.Object> ParamsT = new Dictionary<string, object>();
                                    OnNotifyApp(enNotifyApp.RequestLocationServices, ref ParamsT);
                                    break;

                                // Opens the thermostat settings page for one gateway. The id is
                                // read from Params["GatewayId"] as text: a value of 12 or "12"
                                // gives 12, while a missing key, null Params or text such as "abc"
                                // leaves -1.
                                case enPageFunctionResult.ThermostatServices:

                                    Page thermostatServicesPage = null;

                                    if (GetPage(enPagesType.SettingsThermostat, ref thermostatServicesPage))
                                    {

                                        int selGWId = -1;

                                        if (Params != null && Params.ContainsKey("GatewayId") && int.TryParse(Params["GatewayId"].ToString(), out int id))
                                        {
                                            selGWId = id;
                                        }

                                        // The view model comes from the Bootstrapper container and
                                        // receives the gateway id before the page is pushed.
                                        Bootstrapper.InstanceOf<SettingsThermostatViewModel>().SetProperties(selGWId);

                                        this.Detail.Navigation.PushAsync(thermostatServicesPage);
                                    }
                                    break;
                                // Reached with the dictionary that the Refresh request builds
                                // further down, holding "consent", "PlantData" and
                                // "GeolocalizedDevices". Params must not be null here, and
                                // PlantData must be present and be a cGetPlant. A missing or
                                // wrongly typed entry throws, the outer catch logs it, and the
                                // page is not opened.
                                case enPageFunctionResult.LocationServices:

                                    Page myPage = null;
                                    bool isConsentOk = false;
                                    if (Params.ContainsKey("consent"))
                                    {
                                        isConsentOk = (bool)Params["consent"];
                                    }
                                    // Resolved before the page is built; the property writes
                                    // queued for the main thread below go to this instance.
                                    SettingsLocationServicesViewModel vm = Bootstrapper.Instance.Container.Resolve<SettingsLocationServicesViewModel>();

                                    if (GetPage(enPagesType.SettingsLocationServices, ref myPage))
                                    {

                                        cGetPlant plant = (cGetPlant)Params["PlantData"];
                                        cGetDevices[] geoDev = (cGetDevices[])Params["GeolocalizedDevices"];

                                        ObservableCollection<DeviceListViewItem> tempDevices = new ObservableCollection<DeviceListViewItem>();
                                        // A null device array is treated as an empty one, so the
                                        // page still opens, with an empty list.
                                        foreach (cGetDevices oneDev in geoDev ?? new cGetDevices[0])
                                        {
                                            DeviceListViewItem tempDev = new DeviceListViewItem();
                                            tempDev.Name = oneDev.DeviceDescription;
                                            tempDev.DeviceName = oneDev.DeviceName;
                                            tempDev.RegistrationID = oneDev.RegistrationId;
                                            tempDev.Provider = oneDev.Provider;
                                            // Both flags arrive as text and are true only for
                                            // exactly "1"; "0", "" or "true" give false.
                                            tempDev.InOut = (oneDev.InOut.Equals("1") ? true : false);
                                            tempDev.IsEnabled = (oneDev.Enable.Equals("1") ? true : false);
                                            // Marks the device as belonging to the logged-in user
                                            // by an exact, case-sensitive match of user names.
                                            if (oneDev.UserName.Equals(cAppDataLogin.Instance.User))
                                            {
                                                tempDev.IsCurrentUserLogged = true;
                                            }
                                            // A device's switch is usable only when all three
                                            // conditions hold: the device is the current user's,
                                            // the plant has geolocation on (GeolocEnable 1), and
                                            // consent was given. With consent false every switch
                                            // is disabled, even on the user's own device.
                                            tempDev.IsControlEnabled = tempDev.IsCurrentUserLogged && plant.GeolocEnable == 1 && isConsentOk;
                                            tempDev.UserGeolocId = oneDev.UserGeolocId;
                                            tempDevices.Add(tempDev);
                                        }

                                        // Page and view model changes touch the UI, so they are
                                        // queued for the main thread. The push is started first,
                                        // and the view model is filled without waiting for it to
                                        // finish.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            this.Detail.Navigation.PushAsync(myPage);
                                            // True when the view model's current LocationIsEnabled
                                            // disagrees with the plant. For example,
                                            // LocationIsEnabled true and GeolocEnable 0 compare as
                                            // true == false, so the flag becomes true.
                                            vm.SkipUserGeolocationConsentPrompt = !(vm.LocationIsEnabled == (plant.GeolocEnable == 1));
                                            vm.SetValuesNoUser(true, plant.PlantName, plant.Threshold, plant.Address, tempDevices, plant.Lat, plant.Lng);
                                            // Editing in the page follows the consent flag read
                                            // from the user record.
                                            vm.UserCanEdit = isConsentOk;
                                            vm.SetValuesNoUser(plant.GeolocEnable == 1);
                                            // Broadcasts the plant's geolocation state, paired
                                            // with false, under the ForcedLocationServicesState
                                            // message name to subscribers registered with an
                                            // object sender.
                                            MessagingCenter.Send<object, Tuple<bool, bool>>(this, CommunicationMessage.ForcedLocationServicesState.ToString(), new Tuple<bool, bool>(plant.GeolocEnable == 1, false));
                                        });
                                    }
                                    break;
                                // Navigation to the Start page is requested by message rather than
                                // pushed here. MessagingCenter delivers it only to subscribers
                                // registered with a string sender type and an enPagesType
                                // argument.
                                case enPageFunctionResult.lcCommisioning:
                                    MessagingCenter.Send(string.Empty, CommunicationMessage.Cross_NavigateRequested.ToString(), enPagesType.Start);
                                    break;

                            }
                        }
                        break;
                    case enPagesType.SettingsThermostat:
                        {
                            switch (FunctionResultValue)
                            {
                                // This result is accepted from the thermostat settings page and
                                // ignored.
                                case enPageFunctionResult.LocationServices:
                                    break;
                                // The Wi-Fi and plant requests leave this flow entirely by asking,
                                // through MessagingCenter, for the Start page or the global home
                                // page.
                                case enPageFunctionResult.eGotoWifiSetting:
                                    MessagingCenter.Send(string.Empty, CommunicationMessage.Cross_NavigateRequested.ToString(), enPagesType.Start);
                                    break;
                                case enPageFunctionResult.eGotoPlantFromSetting:
                                    MessagingCenter.Send(string.Empty, CommunicationMessage.Cross_NavigateRequested.ToString(), enPagesType.cHomeGlobalPage);
                                    break;
                                // Save and calibration are handed to the app with empty parameter
                                // dictionaries; nothing is saved here.
                                case enPageFunctionResult.SaveRequested:
                                    Dictionary<string, System.Object> ParamsT = new Dictionary<string, object>();
                                    OnNotifyApp(enNotifyApp.SaveThermostat, ref ParamsT);
                                    break;
                                case enPageFunctionResult.CalibrationRequested:
                                    Dictionary<string, System.Object> calibrationParams = new Dictionary<string, object>();
                                    OnNotifyApp(enNotifyApp.CalibrationRequested, ref calibrationParams);
                                    break;
                                case enPageFunctionResult.BacklightRequested:
                                    Page backlightPage = null;

                                    // Backlight and advanced settings are pushed from here. Their
                                    // Save requests come back through MyPage_ActRequest, which
                                    // pops them once the gateway accepts.
                                    if (GetPage(enPagesType.SettingsBacklight, ref backlightPage))
                                    {
                                        this.Detail.Navigation.PushAsync(backlightPage);
                                    }
                                    break;
                                case enPageFunctionResult.AdvancedRequested:
                                    Page advancedPage = null;

                                    if (GetPage(enPagesType.AdvancedSettings, ref advancedPage))
                                    {
                                        this.Detail.Navigation.PushAsync(advancedPage);
                                    }
                                    break;
                                case enPageFunctionResult.ProgramRequested:
                                    // Unlike the neighbouring cases, listeners receive a null
                                    // dictionary for this notification.
                                    Dictionary<string, System.Object> programparam = null;
                                    OnNotifyApp(enNotifyApp.ProgramRequested, ref programparam);

                                    break;
                                case enPageFunctionResult.eGotoDeviceCommand:
                                    // The firmware update page (003's Devices).
                                    MessagingCenter.Send(string.Empty, CommunicationMessage.Cross_NavigateRequested.ToString(), enPagesType.Devices);
                                    break;
                            }
                        }
                        break;
                    // The first wizard page and its variant opened from the program list share one
                    // set of transitions.
                    case enPagesType.StartWizard:
                    case enPagesType.StartWizardNewPrograms:
                        switch (FunctionResultValue)
                        {                           
                            case enPageFunctionResult.ProgramType:
                                Page selectPTPage = null;
                                if (GetPage(enPagesType.SelectProgramType, ref selectPTPage))
                                {
                                    this.Detail.Navigation.PushAsync(selectPTPage);
                                }
                                break;

                            case enPageFunctionResult.TimePeriodsRequested:
                                Page timePeriodsPage = null;
                                if (GetPage(enPagesType.NewPrograms, ref timePeriodsPage))
                                {
                                    this.Detail.Navigation.PushAsync(timePeriodsPage);
                                }
                                break;

                            // The reset request opens the copy-programs page.
                            case enPageFunctionResult.ResetPeriodsRequested:
                                Page copyProgramsPage = null;
                                if (GetPage(enPagesType.CopyPrograms, ref copyProgramsPage))
                                {
                                    this.Detail.Navigation.PushAsync(copyProgramsPage);
                                }
                                break;
                        }
                        break;
                    // From here the wizard advances one page per result: program type, wake-up
                    // time, away time, week days, temperature program, summary.
                    case enPagesType.SelectProgramType:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.ProgramTypeSelected:
                                Page wakeUpPage = null;

                                if (this.GetPage(enPagesType.SetWakeUpTime, ref wakeUpPage))
                                {
                                    this.Detail.Navigation.PushAsync(wakeUpPage);
                                }
                                break;
                        }
                        break;
                    // Besides advancing to the away-time page, this page can also jump straight to
                    // the week-days or temperature page, skipping steps.
                    case enPagesType.SetWakeUpTime:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.ResumeRequested:
                                // ResumeRequested on each wizard and editor page pops just that
                                // page, returning to the one beneath it.
                                this.Detail.Navigation.PopAsync();
                                break;
                            case enPageFunctionResult.WakeUpTimeSelected:

                                Page awwayTimePage = null;

                                if (this.GetPage(enPagesType.SetAwayTime, ref awwayTimePage))
                                {
                                    this.Detail.Navigation.PushAsync(awwayTimePage);
                                }
                                break;
                            case enPageFunctionResult.AwayTimeRequested:
                                Page indoorTimePage = null;
                                if (this.GetPage(enPagesType.SetWeekDays, ref indoorTimePage))
                                {
                                    this.Detail.Navigation.PushAsync(indoorTimePage);
                                }
                                break;
                            case enPageFunctionResult.WeekDaysRequested:
                                Page tempProgramPage = null;

                                if (this.GetPage(enPagesType.SetTemperatureProgram, ref tempProgramPage))
                                {
                                    this.Detail.Navigation.PushAsync(tempProgramPage);
                                }
                                break;
                        }
                        break;
                    // ExitRequested from this page, from the week-days page and from the
                    // temperature page all lead to the summary page.
                    case enPagesType.SetAwayTime:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.ResumeRequested:
                                this.Detail.Navigation.PopAsync();
                                break;
                            case enPageFunctionResult.AwayTimeRequested:
                                Page indoorTimePage = null;
                                if (this.GetPage(enPagesType.SetWeekDays, ref indoorTimePage))
                                {
                                    this.Detail.Navigation.PushAsync(indoorTimePage);
                                }
                                break;
                            case enPageFunctionResult.WeekDaysRequested:
                                Page tempProgramPage = null;

                                if (this.GetPage(enPagesType.SetTemperatureProgram, ref tempProgramPage))
                                {
                                    this.Detail.Navigation.PushAsync(tempProgramPage);
                                }
                                break;
                            case enPageFunctionResult.ExitRequested:
                                Page summaryPage = null;

                                if (this.GetPage(enPagesType.SummaryProgram, ref summaryPage))
                                {
                                    this.Detail.Navigation.PushAsync(summaryPage);
                                }
                                break;
                        }
                        break;
                    case enPagesType.SetWeekDays:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.ResumeRequested:
                                this.Detail.Navigation.PopAsync();
                                break;
                            case enPageFunctionResult.WeekDaysRequested:
                                Page temperatureProgramPage = null;

                                if (this.GetPage(enPagesType.SetTemperatureProgram, ref temperatureProgramPage))
                                {
                                    this.Detail.Navigation.PushAsync(temperatureProgramPage);
                                }
                                break;
                            case enPageFunctionResult.ExitRequested:
                                Page summaryPage = null;

                                if (this.GetPage(enPagesType.SummaryProgram, ref summaryPage))
                                {
                                    this.Detail.Navigation.PushAsync(summaryPage);
                                }
                                break;
                        }
                        break;
                    case enPagesType.SetTemperatureProgram:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.ResumeRequested:
                                this.Detail.Navigation.PopAsync();
                                break;
                            case enPageFunctionResult.ExitRequested:
                                Page summaryPage = null;

                                if (this.GetPage(enPagesType.SummaryProgram, ref summaryPage))
                                {
                                    this.Detail.Navigation.PushAsync(summaryPage);
                                }
                                break;
                        }
                        break;
                    // ProgramSaved from the summary, editor and new-program pages raises one
                    // ProgramSaved notification. The profile itself is sent by the SendProgram
                    // request in MyPage_ActRequest, and SetActiveProfileToGateway raises
                    // ProgramSaved on the current page once that is done.
                    case enPagesType.SummaryProgram:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.EditPeriod:
                                Page editProgramPage = null;

                                if (this.GetPage(enPagesType.EditProgram, ref editProgramPage))
                                {
                                    this.Detail.Navigation.PushAsync(editProgramPage);
                                }
                                break;
                            case enPageFunctionResult.ProgramSaved:
                                Dictionary<string, System.Object> savedParams = new Dictionary<string, object>();
                                OnNotifyApp(enNotifyApp.ProgramSaved, ref savedParams);
                                break;
                        }
                        break;
                    case enPagesType.EditProgram:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.ResumeRequested:
                                this.Detail.Navigation.PopAsync();
                                break;
                            // ProgramSaved has the same effect from the editor as from the summary
                            // page.
                            case enPageFunctionResult.ProgramSaved:
                                Dictionary<string, System.Object> savedParams = new Dictionary<string, object>();
                                OnNotifyApp(enNotifyApp.ProgramSaved, ref savedParams);
                                break;
                            case enPageFunctionResult.EditDayRequested:
                                Page editDayPage = null;

                                if (this.GetPage(enPagesType.EditDay, ref editDayPage))
                                {
                                    this.Detail.Navigation.PushAsync(editDayPage);
                                }
                                break;
                        }
                        break;
                    case enPagesType.EditDay:
                        switch (FunctionResultValue)
                        {
                            // Only adding a slot is handled for the day editor; other results from
                            // it are ignored.
                            case enPageFunctionResult.AddTimeSlotRequested:
                                Page addTimeSlotPage = null;

                                if (this.GetPage(enPagesType.AddTimeSlot, ref addTimeSlotPage))
                                {
                                    this.Detail.Navigation.PushAsync(addTimeSlotPage);
                                }
                                break;
                        }
                        break;
                    case enPagesType.AddTimeSlot:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.ResumeRequested:
                                this.Detail.Navigation.PopAsync();
                                break;
                        }
                        break;
                    // The program list can activate, edit, add and reset programs. Activation is
                    // only reported to the app here; the gateway change itself comes through the
                    // SetActiveProgram request.
                    case enPagesType.ThermostatPrograms:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.ResumeRequested:
                                this.Detail.Navigation.PopAsync();
                                break;
                            // Only the notification is raised; the gateway is not contacted here.
                            case enPageFunctionResult.ActiveProfileSelected:
                                Dictionary<string, System.Object> activeProfileParams = new Dictionary<string, object>();
                                OnNotifyApp(enNotifyApp.ActiveProfileSelected, ref activeProfileParams);
                                break;
                            case enPageFunctionResult.EditPeriod:
                                Page editProgramPage = null;

                                if (this.GetPage(enPagesType.EditProgram, ref editProgramPage))
                                {
                                    this.Detail.Navigation.PushAsync(editProgramPage);
                                }
                                break;
                            // Adding a program reuses the wizard start page in its NewPrograms
                            // variant.
                            case enPageFunctionResult.BasePageResultAddProgramMirror:
                                Page newProgramPage = null;

                                if (this.GetPage(enPagesType.StartWizardNewPrograms, ref newProgramPage))
                                {
                                    this.Detail.Navigation.PushAsync(newProgramPage);
                                }
                                break;
                            case enPageFunctionResult.ResetTemperatureRequested:
                                Page resetTemperaturePage = null;

                                if (this.GetPage(enPagesType.ResetTemperatureView, ref resetTemperaturePage))
                                {
                                    this.Detail.Navigation.PushAsync(resetTemperaturePage);
                                }
                                break;
                        }
                        break;
                    case enPagesType.NewPrograms:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.ResumeRequested:
                                this.Detail.Navigation.PopAsync();
                                break;
                            // New programs open the same day editor as existing ones.
                            case enPageFunctionResult.EditDayRequested:
                                Page editDayPageC = null;

                                if (this.GetPage(enPagesType.EditDay, ref editDayPageC))
                                {
                                    this.Detail.Navigation.PushAsync(editDayPageC);
                                }
                                break;
                            case enPageFunctionResult.ProgramSaved:
                                Dictionary<string, System.Object> savedParams = new Dictionary<string, object>();
                                OnNotifyApp(enNotifyApp.ProgramSaved, ref savedParams);
                                break;
                        }
                        break;
                    case enPagesType.CopyPrograms:
                        switch (FunctionResultValue)
                        {
                            // The copy page opens the program editor for the copied periods.
                            case enPageFunctionResult.EditPeriod:
                                Page copyPeriodsPage = null;

                                if (this.GetPage(enPagesType.EditProgram, ref copyPeriodsPage))
                                {
                                    this.Detail.Navigation.PushAsync(copyPeriodsPage);
                                }
                                break;
                            case enPageFunctionResult.ResumeRequested:
                                this.Detail.Navigation.PopAsync();
                                break;
                        }
                        break;
                    case enPagesType.ResetTemperatureView:
                        switch (FunctionResultValue)
                        {
                            case enPageFunctionResult.ResumeRequested:
                                // Unlike the other pops, this one is posted to the main thread, so
                                // the result may be raised from a background task.
                                Device.BeginInvokeOnMainThread(() => this.Detail.Navigation.PopAsync());
                                break;
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged; the page gets no message, and navigation stays as it
                // was.
                this.TraceIt("ProfileWizardManager.MyPage_FunctionResult", "Exception occurred! " + ex.Message, cLogger.enLoggingType.Error);
            }
        }

        /// <summary>
        /// Handles requests that need work beyond navigation. Almost every branch starts a
        /// background task and returns at once. The task reports progress and outcome through
        /// HandleUserNotifications on lcCurrentPage, and gateway replies arrive through the success
        /// and failure callbacks passed to the connection service. A request type a page does not
        /// list is ignored, and exceptions raised synchronously here are rethrown to the page.
        /// </summary>
        void MyPage_ActRequest(enPagesType PagesType, enPageRequestType RequestType, Dictionary<string, System.Object> Params)
        {
            const string method = "MyPage_ActRequest";

            try
            {
                switch (PagesType)
                {
                    case enPagesType.Settings:
                        switch (RequestType)
                        {
                            // Gathers what the location-services page needs (user consent, plant
                            // data and geolocated devices) and passes it back to the settings
                            // view.
                            case enPageRequestType.Refresh:
                                HandleUserNotifications(AppResources.OPERATION_IN_PROGRESS, enSpinningWheel.Start);

                                // StartNew with an async lambda returns a task wrapping a task,
                                // and the outer one completes at the first await; nothing here
                                // waits on either.
                                Task.Factory.StartNew(async () =>
                                {
                                    // The task checks every 2 s until plant retrieval finishes,
                                    // before any server call is made.
                                    while (Constants.RetrievingPlants)
                                    {
                                        await Task.Delay(2000);
                                    }

                                    // The spinner is hidden while a login may run, since TryLogin
                                    // shows its own, and is restarted before the user-info call.
                                    HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                    try
                                    {
                                        // With no token a login is attempted first. If it fails,
                                        // the task ends here, and the message shown by TryLogin is
                                        // the only feedback.
                                        if (string.IsNullOrEmpty(cAppData.Instance.Token))
                                        {
                                            if ((await TryLogin()).ResultCode != cLoginResult.enResultCode.OK)
                                            {
                                                return;
                                            }
                                        }

                                        // This client is built with the fixed project key and the
                                        // current token, and the same headers are set again from
                                        // lcAppData on the next line. The retry paths below build
                                        // their clients from cAppData.Instance.ProjectKey instead.
                                        cClientREST client = InitClientRest("CRO", cAppData.Instance.Token, cAppData.Instance.CurrentCulture);
                                        Dictionary<string, object> headerParams = new Dictionary<string, object>
                                        {
                                            { "prj_name", "CRO" },
                                            { "auth_token", lcAppData.Token },
                                            { "Accept-Language", lcAppData.CurrentCulture }
                                        };
                                        client.SetHeaderParam(headerParams);
                                        HandleUserNotifications(AppResources.OPERATION_IN_PROGRESS, enSpinningWheel.Start);

                                        // Each server call here follows one pattern. On a failed
                                        // result, log in again, build a new client with the fresh
                                        // token, and repeat the call once. A second failure falls
                                        // through to the error message; there is no further retry.
                                        cGetUserInfoResult userInfo = await client.GetUserInfo();
                                        if (!userInfo.ResultCode.Equals(cGetUserInfoResult.enResultCode.OK))
                                        {
                                            if ((await TryLogin()).ResultCode != cLoginResult.enResultCode.OK)
                                            {
                                                return;
                                            }
                                            client = InitClientRest(cAppData.Instance.ProjectKey, cAppData.Instance.Token, cAppData.Instance.CurrentCulture);
                                            userInfo = await client.GetUserInfo();
                                        }

                                        if (userInfo.ResultCode.Equals(cGetUserInfoResult.enResultCode.OK))
                                        {
                                            // Consent is true only when PrivacyGeolocalization is
                                            // exactly 1; 0 or any other value gives false.
                                            Dictionary<string, object> geoParam = new Dictionary<string, object>
                                            {
                                                { "consent", userInfo.UserData.PrivacyGeolocalization == 1 }
                                            };

                                            cGetPlantDataResult plantData = await client.GetPlantData(cAppData.Instance.PlantID);
                                            if (!plantData.ResultCode.Equals(cGetPlantDataResult.enResultCode.OK))
                                            {
                                                if ((await TryLogin()).ResultCode != cLoginResult.enResultCode.OK)
                                                {
                                                    return;
                                                }
                                                client = InitClientRest(cAppData.Instance.ProjectKey, cAppData.Instance.Token, cAppData.Instance.CurrentCulture);
                                                plantData = await client.GetPlantData(cAppData.Instance.PlantID);
                                            }

                                            if (plantData.ResultCode.Equals(cGetPlantDataResult.enResultCode.OK))
                                            {
                                                geoParam.Add("PlantData", plantData.PlantData);
                                                // The device call has no login retry.
                                                cGetDevicesGeolcalizedDataResult devicesData = await client.GetDevicesGeolocalizedData(cAppData.Instance.PlantID);
                                                // Devices may be null when that call fails. The
                                                // settings page then opens with no devices.
                                                geoParam.Add("GeolocalizedDevices", devicesData?.DevicesData);
                                                // The data is delivered only if the settings main
                                                // view is still current; if the user has moved on,
                                                // it is dropped. It is passed as a LocationServices
                                                // result with the same keys that the Settings case
                                                // of MyPage_FunctionResult reads.
                                                Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    if (lcCurrentPage is SettingsMainView settingsView)
                                                    {
                                                        settingsView.OnFunctionResult(settingsView.lcPagesType, enPageFunctionResult.LocationServices, geoParam);
                                                    }
                                                });
                                            }
                                            else
                                            {
                                                HandleUserNotifications(AppResources.OPERATION_FAILED, enSpinningWheel.Error);
                                            }
                                        }
                                        else
                                        {
                                            HandleUserNotifications(AppResources.OPERATION_FAILED, enSpinningWheel.Error);
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        TraceIt(method, "Exception occurred!" + ex.Message, cLogger.enLoggingType.Error, ex);
                                        HandleUserNotifications(AppResources.OPERATION_FAILED, enSpinningWheel.Error);
                                    }

                                    // Runs after the success path and the handled failures alike.
                                    // Early returns after a failed login skip it; by then TryLogin
                                    // has already stopped the spinner on the page.
                                    HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                });
                                break;
                        }
                        break;
                    case enPagesType.SettingsThermostat:
                        // Renames a gateway. The new name is saved on the server first, then
                        // written into the local configuration file and sent to the gateway. The
                        // request is ignored unless Params holds both GatewayId and the device
                        // name.
                        if (RequestType == enPageRequestType.Save && Params != null && Params.ContainsKey("GatewayId") && Params.ContainsKey(cGlobalConst.lccDeviceName))
                        {
                            Task.Factory.StartNew(async () =>
                            {
                                try
                                {
                                    if (string.IsNullOrEmpty(cAppData.Instance.Token))
                                    {
                                        if ((await TryLogin()).ResultCode != cLoginResult.enResultCode.OK)
                                        {
                                            return;
                                        }
                                    }

                                    HandleUserNotifications(AppResources.OPERATION_IN_PROGRESS, enSpinningWheel.Start);

                                    cClientREST client = InitClientRest(cAppData.Instance.ProjectKey, cAppData.Instance.Token, cAppData.Instance.CurrentCulture);
                                    cGatewayNameUpd gatewayName = new cGatewayNameUpd
                                    {
                                        Description = Params[cGlobalConst.lccDeviceName].ToString()
                                    };
                                    // GatewayId is parsed from its text form: 7 or "7" gives 7,
                                    // and anything unparsable gives -1.
                                    int gatewayId = int.TryParse(Params["GatewayId"].ToString(), out int parsedId) ? parsedId : -1;

                                    // The plant and gateway ids go to the server as text.
                                    cClientREST.enUpdateDataUserResult updateResult = await client.ModifyGatewayName(gatewayName, cAppData.Instance.PlantID.ToString(), gatewayId.ToString());
                                    if (!updateResult.Equals(cClientREST.enUpdateDataUserResult.OK))
                                    {
                                        if ((await TryLogin()).ResultCode != cLoginResult.enResultCode.OK)
                                        {
                                            return;
                                        }
                                        client = InitClientRest(cAppData.Instance.ProjectKey, cAppData.Instance.Token, cAppData.Instance.CurrentCulture);
                                        updateResult = await client.ModifyGatewayName(gatewayName, cAppData.Instance.PlantID.ToString(), gatewayId.ToString());
                                    }

                                    if (updateResult.Equals(cClientREST.enUpdateDataUserResult.OK))
                                    {
                                        // Built before SaveToXml writes the new name; the failure
                                        // callback saves it back over the file.
                                        ThermostatConfigurationProvider backupConfiguration = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, gatewayId);
                                        ThermostatConfigurationProvider lcConfData = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, lcAppData.PlantID, gatewayId)
                                        {
                                            Friendly_name = Params[cGlobalConst.lccDeviceName].ToString()
                                        };

                                        // Must happen before sending, because
                                        // ConnectAndSendConfigurationToGWMain reads the file at
                                        // ConfigurationPath rather than this object's properties.
                                        lcConfData.SaveToXml();

                                        await ConnectAndSendConfigurationToGWMain(lcConfData, gatewayId, () =>
                                        {
                                            HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                            // On iOS the success message is delayed by one second
                                            // through a one-shot timer, the same pattern as in
                                            // SetActiveProfileToGateway. Returning false stops the
                                            // timer after its first tick.
                                            if (Device.RuntimePlatform == "iOS")
                                            {
                                                Device.StartTimer(new TimeSpan(0, 0, 1), () =>
                                                {
                                                    HandleUserNotifications(AppResources.OPERATION_COMPLETED, enSpinningWheel.Success);
                                                    return false;
                                                });
                                            }
                                            else
                                            {
                                                HandleUserNotifications(AppResources.OPERATION_COMPLETED, enSpinningWheel.Success);
                                            }
                                        },
                                        (errorCode) =>
                                        {
                                            backupConfiguration.SaveToXml();

                                            HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                            // The gateway error code is mapped to a resource key
                                            // by Constants.nackDescriFromCode. If no resource has
                                            // that key, GetString returns null and the error text
                                            // is null.
                                            string errorMsg = AppResources.ResourceManager.GetString(Constants.nackDescriFromCode(errorCode).ToString());
                                            HandleUserNotifications(errorMsg, enSpinningWheel.Error);
                                        });
                                    }
                                    else
                                    {
                                        // The server rename failed even after the retry. Nothing
                                        // local was written yet, so there is nothing to restore.
                                        HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                        HandleUserNotifications(AppResources.OPERATION_FAILED, enSpinningWheel.Error);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                    TraceIt(ClassName + method, "Exception occurred!", cLogger.enLoggingType.Error, ex);
                                }
                            });
                        }
                        break;
                    case enPagesType.SettingsLocationServices:
                        // Checks the user's geolocation consent on the server and, if it is
                        // missing, asks for it. When the user agrees, the consent is saved and the
                        // same request is issued again, which then takes the consent-given branch.
                        if (RequestType == enPageRequestType.CheckGeolocationConsent)
                        {
                            Task.Factory.StartNew(async () =>
                            {
                                if (string.IsNullOrEmpty(cAppData.Instance.Token))
                                {
                                    if ((await TryLogin()).ResultCode != cLoginResult.enResultCode.OK)
                                    {
                                        return;
                                    }
                                }

                                // Same client setup as the Refresh request above, including the
                                // second header set.
                                cClientREST resTclient = InitClientRest("CRO", cAppData.Instance.Token, cAppData.Instance.CurrentCulture);
                                Dictionary<string, object> headerParams = new Dictionary<string, object>
                                {
                                    { "prj_name", "CRO" },
                                    { "auth_token", lcAppData.Token },
                                    { "Accept-Language", lcAppData.CurrentCulture }
                                };
                                resTclient.SetHeaderParam(headerParams);
                                HandleUserNotifications(AppResources.OPERATION_IN_PROGRESS, enSpinningWheel.Start);

                                cGetUserInfoResult userInfo = await resTclient.GetUserInfo();
                                // The spinner is hidden as soon as the first reply arrives, before
                                // any login retry.
                                HandleUserNotifications(string.Empty, enSpinningWheel.Stop);

                                if (!userInfo.ResultCode.Equals(cGetUserInfoResult.enResultCode.OK))
                                {
                                    if ((await TryLogin()).ResultCode != cLoginResult.enResultCode.OK)
                                    {
                                        return;
                                    }
                                    resTclient = InitClientRest("CRO", cAppData.Instance.Token, cAppData.Instance.CurrentCulture);
                                    userInfo = await resTclient.GetUserInfo();
                                }

                                if (userInfo.ResultCode.Equals(cGetUserInfoResult.enResultCode.OK))
                                {
                                    // A missing key or null Params means the check did not come
                                    // from the toggle. A present key must hold a bool, or the cast
                                    // throws.
                                    bool interactionFromToggle = false;
                                    if (Params != null && Params.ContainsKey(LocationServiceToggleInteraction))
                                    {
                                        interactionFromToggle = (bool)Params[LocationServiceToggleInteraction];
                                    }

                                    // Only the values 0 and 1 lead anywhere: 0 asks for consent, 1
                                    // enables editing, and any other value does nothing.
                                    if (userInfo.UserData.PrivacyGeolocalization == 0)
                                    {
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            Dictionary<string, object> consentParams = new Dictionary<string, object>();

                                            // The alert is shown only after the spinner has
                                            // finished stopping. On iOS a further 1000 ms pause
                                            // follows before the alert appears.
                                            if (lcCurrentPage is cPageMasterTypeContent page)
                                            {
                                                await page.StopSpinningOperationAsync();
                                            }

                                            if (Device.RuntimePlatform == "iOS")
                                            {
                                                await Task.Delay(TimeSpan.FromMilliseconds(1000));
                                            }

                                            SyncFusionAlert consentAlert = new SyncFusionAlert(AppResources.ALERT_WARNING_LP, AppResources.ALERT_GIVE_GEOLOCALIZATION_CONSENT_NO_CONTRACT, AppResources.YES_LP, AppResources.NO_LP);
                                            bool consentOk = await consentAlert.ShowAsync();

                                            if (consentOk)
                                            {
                                                HandleUserNotifications(AppResources.OPERATION_IN_PROGRESS, enSpinningWheel.Start);
                                                // The consent flag is set on the fetched user
                                                // record, which is then sent back whole using the
                                                // client from the earlier call.
                                                userInfo.UserData.PrivacyGeolocalization = 1;

                                                cClientREST.enUpdateDataUserResult updateResult = await resTclient.ModifyUser(userInfo.UserData);
                                                if (updateResult.Equals(cClientREST.enUpdateDataUserResult.OK))
                                                {
                                                    TraceIt(method, "User consent updated successfully!", cLogger.enLoggingType.Info);
                                                    consentParams.Add("consent", true);
                                                    if (interactionFromToggle)
                                                    {
                                                        consentParams.Add(LocationServiceToggleInteraction, interactionFromToggle);
                                                    }
                                                    HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                                    // Worked trace for a toggle tap: consent is 0, the
                                                    // user answers yes, the update succeeds, and the
                                                    // request repeats with consent true and the toggle
                                                    // key true. The new user info now reads 1, so the
                                                    // branch below sets UserCanEdit and runs
                                                    // UpdatePlantGeolocalization. The consent key itself
                                                    // is not read by that branch.
                                                    MyPage_ActRequest(enPagesType.SettingsLocationServices, enPageRequestType.CheckGeolocationConsent, consentParams);
                                                }
                                                else
                                                {
                                                    TraceIt(method, "Failed to update user consent: " + updateResult.ToString(), cLogger.enLoggingType.Error);
                                                    HandleUserNotifications(AppResources.OPERATION_FAILED, enSpinningWheel.Error);
                                                }
                                            }
                                            else
                                            {
                                                // On a refusal from the toggle, the consent prompt
                                                // is suppressed first, and then the toggle is set to
                                                // the opposite of LocationIsEnabled. A refusal
                                                // outside the toggle, or while another page is
                                                // current, changes nothing.
                                                SettingsLocationServicesView locationView = lcCurrentPage as SettingsLocationServicesView;
                                                if (locationView != null && interactionFromToggle)
                                                {
                                                    locationView.ViewModel.SkipUserGeolocationConsentPrompt = true;
                                                    locationView.SetLocationToggleValue(!locationView.ViewModel.LocationIsEnabled);
                                                }
                                            }
                                        });
                                    }
                                    else if (userInfo.UserData.PrivacyGeolocalization == 1)
                                    {
                                        Device.BeginInvokeOnMainThread(async () =>
                                        {
                                            // Works only while the location-services page is
                                            // current; otherwise the consent result is not
                                            // applied.
                                            SettingsLocationServicesViewModel locationVm = (lcCurrentPage as SettingsLocationServicesView)?.ViewModel;
                                            if (locationVm != null)
                                            {
                                                locationVm.UserCanEdit = true;
                                                if (interactionFromToggle)
                                                {
                                                    await locationVm.UpdatePlantGeolocalization();
                                                }
                                            }
                                        });
                                    }
                                }
                                else
                                {
                                    HandleUserNotifications(AppResources.OPERATION_FAILED, enSpinningWheel.Error);
                                }
                            });
                        }
                        break;
                    // These wizard pages send no requests that need handling here.
                    case enPagesType.StartWizard:
                        break;
                    case enPagesType.SelectProgramType:
                        break;
                    case enPagesType.SetWakeUpTime:
                        break;
                    case enPagesType.SetAwayTime:
                        break;
                    case enPagesType.SetWeekDays:
                        break;
                    case enPagesType.SetTemperatureProgram:
                        // Saves the home, away and night setpoints for heating and cooling into
                        // the gateway configuration and sends it. The spinner starts on the
                        // calling thread before the task is queued.
                        if (RequestType == enPageRequestType.Save)
                        {
                            HandleUserNotifications(AppResources.CONNECTING_TO_DEVICE, enSpinningWheel.Start);
                            Task.Run(async () =>
                            {
                                // Read before anything is changed, and written back at the end if
                                // the send did not succeed.
                                ThermostatConfigurationProvider backup = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);
                                // Captured now so the success callback addresses this page even if
                                // lcCurrentPage has changed by then.
                                ViewBase view = (ViewBase)lcCurrentPage;
                                bool sendConfigurationOk = false;
                                ThermostatConfigurationProvider lcConfData = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);

                                // If the configuration could not be loaded from its file, nothing
                                // is sent. The flag stays false, so the backup and failure message
                                // below apply.
                                if (lcConfData != null && lcConfData.LoadedFromFile)
                                {
                                    SetTemperatureProgramViewModel temperatureVm = Bootstrapper.InstanceOf<SetTemperatureProgramViewModel>();

                                    // Values are stored as text with five decimals in the
                                    // invariant culture, so 21.5 becomes "21.50000" whatever the
                                    // device's number format. When IsCelsius is false, each value
                                    // first goes through DataCommon.FahrenheitToCelsius.
                                    if (temperatureVm.IsCelsius)
                                    {
                                        lcConfData.Heating_day_temperature = temperatureVm.HeatHomeTemperature.ToString("f5", CultureInfo.InvariantCulture);
                                        lcConfData.Heating_away_temperature = temperatureVm.HeatAwayTemperature.ToString("f5", CultureInfo.InvariantCulture);
                                        lcConfData.Heating_night_temperature = temperatureVm.HeatNightTemperature.ToString("f5", CultureInfo.InvariantCulture);
                                        lcConfData.Cooling_day_temperature = temperatureVm.CoolHomeTemperature.ToString("f5", CultureInfo.InvariantCulture);
                                        lcConfData.Cooling_away_temperature = temperatureVm.CoolAwayTemperature.ToString("f5", CultureInfo.InvariantCulture);
                                        lcConfData.Cooling_night_temperature = temperatureVm.CoolNightTemperature.ToString("f5", CultureInfo.InvariantCulture);
                                    }
                                    else
                                    {
                                        lcConfData.Heating_day_temperature = DataCommon.FahrenheitToCelsius(temperatureVm.HeatHomeTemperature).ToString("f5", CultureInfo.InvariantCulture);
                                        lcConfData.Heating_away_temperature = DataCommon.FahrenheitToCelsius(temperatureVm.HeatAwayTemperature).ToString("f5", CultureInfo.InvariantCulture);
                                        lcConfData.Heating_night_temperature = DataCommon.FahrenheitToCelsius(temperatureVm.HeatNightTemperature).ToString("f5", CultureInfo.InvariantCulture);
                                        lcConfData.Cooling_day_temperature = DataCommon.FahrenheitToCelsius(temperatureVm.CoolHomeTemperature).ToString("f5", CultureInfo.InvariantCulture);
                                        lcConfData.Cooling_away_temperature = DataCommon.FahrenheitToCelsius(temperatureVm.CoolAwayTemperature).ToString("f5", CultureInfo.InvariantCulture);
                                        lcConfData.Cooling_night_temperature = DataCommon.FahrenheitToCelsius(temperatureVm.CoolNightTemperature).ToString("f5", CultureInfo.InvariantCulture);
                                    }

                                    lcConfData.SaveToXml();

                                    // sendConfigurationOk is set only by the success callback and
                                    // is read after the await returns.
                                    await ConnectAndSendConfigurationToGWMain(lcConfData, cAppData.Instance.GatewayID, () =>
                                    {
                                        sendConfigurationOk = true;
                                        HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                        // ExitRequested for SetTemperatureProgram is the result
                                        // for which the SetTemperatureProgram case of
                                        // MyPage_FunctionResult pushes the summary page.
                                        Device.BeginInvokeOnMainThread(() => view.OnFunctionResult(enPagesType.SetTemperatureProgram, enPageFunctionResult.ExitRequested, null));
                                    },
                                    (errorCode) =>
                                    {
                                        // The error callback only reports the code. Restoring the
                                        // backup is left to the check below, which also adds the
                                        // generic failure message.
                                        HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                        string errorMsg = AppResources.ResourceManager.GetString(Constants.nackDescriFromCode(errorCode).ToString());
                                        HandleUserNotifications(errorMsg, enSpinningWheel.Error);
                                    });
                                }

                                // Covers a file that failed to load and a send that did not
                                // succeed alike: the earlier file contents are written back and a
                                // generic failure is shown.
                                if (!sendConfigurationOk)
                                {
                                    backup.SaveToXml();
                                    HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                    HandleUserNotifications(AppResources.OPERATION_FAILED, enSpinningWheel.Error);
                                }
                            });
                        }
                        break;
                    // The three program pages share one send path. justCreated is always true from
                    // here, so SetActiveProfileToGateway activates the program only when the
                    // gateway reports program 0 as active.
                    case enPagesType.SummaryProgram:
                    case enPagesType.EditProgram:
                    case enPagesType.NewPrograms:
                        switch (RequestType)
                        {
                            case enPageRequestType.SendProgram:
                                SendProfileToGateway(Params, PagesType, true);
                                break;
                        }
                        break;
                    case enPagesType.EditDay:
                        break;
                    case enPagesType.ThermostatPrograms:
                        switch (RequestType)
                        {
                            case enPageRequestType.SetActiveProgram:
                                // Makes a program the active one on a gateway. Both keys must be
                                // present, the gateway must parse to a non-zero id, and the
                                // program number must not be -1; otherwise the request is only
                                // logged. For GatewayId "5" and program_number "3" the call
                                // becomes SetActiveProfileToGateway(5, 3, false, true, false), so
                                // a failure also clears the initial selection on the list.
                                Task.Run(() =>
                                {
                                    int profileID = -1;
                                    int gatewayID = 0;

                                    if (Params.Count == 0 || !Params.ContainsKey("GatewayId") || !Params.ContainsKey("program_number"))
                                    {
                                        TraceIt(ClassName + method, "Params does not contain ProfileID! Skip...", cLogger.enLoggingType.Error);
                                        return;
                                    }

                                    _ = int.TryParse(Params["GatewayId"].ToString(), out gatewayID);
                                    _ = int.TryParse(Params["program_number"].ToString(), out profileID);

                                    if (profileID == -1 || gatewayID == 0)
                                    {
                                        TraceIt(ClassName + method, "Gateway : " + gatewayID + " or profile: " + profileID + " incorrectly passed!", cLogger.enLoggingType.Error);
                                        return;
                                    }

                                    SetActiveProfileToGateway(gatewayID, profileID, false, true, false);
                                });
                                break;
                            // Resends the stored configuration file without changing it. On
                            // success the list page pops itself through a ResumeRequested result.
                            case enPageRequestType.Save:
                                Task.Run(async () =>
                                {
                                    ViewBase view = (ViewBase)lcCurrentPage;
                                    // Here the spinner starts inside the task, unlike the
                                    // temperature save, which starts it before queueing.
                                    HandleUserNotifications(AppResources.OPERATION_IN_PROGRESS, enSpinningWheel.Start);

                                    ThermostatConfigurationProvider lcConfData = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, lcAppData.PlantID, cAppData.Instance.GatewayID);

                                    await ConnectAndSendConfigurationToGWMain(lcConfData, cAppData.Instance.GatewayID, () =>
                                    {
                                        HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                        // The page is popped on the main thread.
                                        Device.BeginInvokeOnMainThread(() => view.OnFunctionResult(view.lcPagesType, enPageFunctionResult.ResumeRequested, null));
                                    },
                                    (errorCode) =>
                                    {
                                        HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                        string errorMsg = AppResources.ResourceManager.GetString(Constants.nackDescriFromCode(errorCode).ToString());
                                        HandleUserNotifications(errorMsg, enSpinningWheel.Error);
                                    });
                                });
                                break;
                            // Runs on the calling thread. For program number "3" and gateway 5,
                            // the file name is "device_program_profile_3.xml", the topic is
                            // "device_profile/03/set" and the index is 3. A number that is not a
                            // string or is empty, or a gateway that does not parse to a non-zero
                            // id, skips the send.
                            case enPageRequestType.DeleteProgram:
                                string programNumber = string.Empty;
                                int programGatewayId = 0;

                                if (Params.ContainsKey(cGlobalConst.lccProgramNumber) && Params.ContainsKey("GatewayId"))
                                {
                                    programNumber = Params[cGlobalConst.lccProgramNumber] as string;
                                    int.TryParse(Params["GatewayId"].ToString(), out programGatewayId);
                                }

                                if (!string.IsNullOrEmpty(programNumber) && programGatewayId != 0)
                                {
                                    HandleUserNotifications(AppResources.OPERATION_IN_PROGRESS, enSpinningWheel.Start);

                                    string programId = programNumber.PadLeft(2, '0');
                                    string programFileName = string.Format("device_program_profile_{0}.xml", programNumber);
                                    Dictionary<string, string> deleteParams = new Dictionary<string, string>
                                    {
                                        { "thermostat_file_content", DeleteProfileContent },
                                        { "thermostat_file_name", programFileName }
                                    };

                                    int programIndex = -1;
                                    // If the padded id does not parse, TryParse leaves the index
                                    // at 0.
                                    int.TryParse(programId, out programIndex);

                                    // The returned task is not awaited, so the spinner stop below
                                    // runs right after the message is handed off, and completion
                                    // is reported by the callbacks. A successful delete is
                                    // broadcast as ProgramDeleted.
                                    _connectionService.SendMessageToGateway(programGatewayId, false, "device_profile/" + programId + "/set", enCommandContent.SetCommMsg,
                                        GatewayInteractionStatus.DeleteProgram, deleteParams, programIndex, () =>
                                        {
                                            HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                            HandleUserNotifications(AppResources.OPERATION_COMPLETED, enSpinningWheel.Success);
                                            MessagingCenter.Send<string>(string.Empty, CommunicationMessage.ProgramDeleted.ToString());
                                        },
                                        (errorCode) =>
                                        {
                                            HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                            string errorMsg = AppResources.ResourceManager.GetString(Constants.nackDescriFromCode(errorCode).ToString());
                                            HandleUserNotifications(errorMsg, enSpinningWheel.Error);
                                        });
                                }

                                // This is also the only effect when the parameters were
                                // incomplete.
                                HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                break;
                        }
                        break;
                    case enPagesType.SettingsBacklight:
                        switch (RequestType)
                        {
                            case enPageRequestType.Save:

                                // Brightness and touch-lock are required together; without both,
                                // the request is ignored. Their values are stored as the text
                                // ToString gives.
                                if (Params.ContainsKey(cGlobalConst.lccBrightnessLevel) && Params.ContainsKey(cGlobalConst.lccLockTouchInterface))
                                {
                                    Task.Run(async () =>
                                    {
                                        try
                                        {
                                            HandleUserNotifications(AppResources.OPERATION_IN_PROGRESS, enSpinningWheel.Start);

                                            ThermostatConfigurationProvider backupConfiguration = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);
                                            // The new object is filled from Params before
                                            // SaveToXml, while the backup was built first from the
                                            // same file.
                                            ThermostatConfigurationProvider lcConfData = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID)
                                            {
                                                Stand_by_brightness = Params[cGlobalConst.lccBrightnessLevel].ToString(),
                                                Key_user_interface_enable = Params[cGlobalConst.lccLockTouchInterface].ToString()
                                            };

                                            lcConfData.SaveToXml();
                                            // On success the spinner stops and the page is popped
                                            // on the main thread. On failure both the view model
                                            // and the file are restored from the backup taken
                                            // before the change.
                                            await ConnectAndSendConfigurationToGWMain(
                                                lcConfData,
                                                cAppData.Instance.GatewayID, 
                                                () => Device.BeginInvokeOnMainThread(async () =>
                                                {
                                                    HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                                    await Detail.Navigation.PopAsync();
                                                }), 
                                                (errorCode) =>
                                                {
                                                    // The view model is rolled back too, so the page's
                                                    // values match the restored file.
                                                    Bootstrapper.InstanceOf<SettingsBacklightViewModel>().RestoreFromBackup(backupConfiguration);
                                                    backupConfiguration.SaveToXml();

                                                    HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                                    string errorMsg = AppResources.ResourceManager.GetString(Constants.nackDescriFromCode(errorCode).ToString());
                                                    HandleUserNotifications(errorMsg, enSpinningWheel.Error);
                                                });
                                        }
                                        catch (Exception ex)
                                        {
                                            HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                            TraceIt(ClassName + method, "Exception occurred!", cLogger.enLoggingType.Error, ex);
                                        }
                                    });
                                }
                                break;
                        }
                        break;
                    case enPagesType.AdvancedSettings:

                        switch (RequestType)
                        {
                            case enPageRequestType.Save:

                                // All seven settings must be present; if any one is missing, the
                                // request is dropped without a message.
                                if (!Params.ContainsKey(cGlobalConst.lccHeatingSystemTemperature)
                                    || !Params.ContainsKey(cGlobalConst.lccCoolingSystemTemperature)
                                    || !Params.ContainsKey(cGlobalConst.lccTemperatureFormatSet)
                                    || !Params.ContainsKey(cGlobalConst.lccBeepStatusSet)
                                    || !Params.ContainsKey(cGlobalConst.lccHeatingTemperatureSet)
                                    || !Params.ContainsKey(cGlobalConst.lccCoolingTemperatureSet)
                                    || !Params.ContainsKey(cGlobalConst.lccVibrationStatusSet))
                                {
                                    // no func on advanced settings missing setting
                                }

                                else
                                {
                                    Task.Run(async () =>
                                    {
                                        try
                                        {
                                            HandleUserNotifications(AppResources.OPERATION_IN_PROGRESS, enSpinningWheel.Start);

                                            // Read first, as in the other save paths, and written
                                            // back by the failure callback.
                                            ThermostatConfigurationProvider backupConfiguration = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);

                                            ThermostatConfigurationProvider lcConfData = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);

                                            if (Params.ContainsKey(cGlobalConst.lccHeatingTemperatureSet))
                                            {
                                                // The setpoint must arrive as a boxed decimal. Any
                                                // other type makes the cast throw, which the catch
                                                // below reports as a failure.
                                                decimal heatSetpoint = (decimal)Params[cGlobalConst.lccHeatingTemperatureSet];
                                                lcConfData.Heating_protection_temperature = heatSetpoint.ToString("f5", CultureInfo.InvariantCulture);
                                            }

                                            if (Params.ContainsKey(cGlobalConst.lccCoolingTemperatureSet))
                                            {
                                                decimal coolSetpoint = (decimal)Params[cGlobalConst.lccCoolingTemperatureSet];
                                                lcConfData.Cooling_protection_temperature = coolSetpoint.ToString("f5", CultureInfo.InvariantCulture);
                                            }

                                            // Format, bands, buzzer and haptic values are stored
                                            // as their ToString text.
                                            lcConfData.Temperature_format = Params[cGlobalConst.lccTemperatureFormatSet].ToString();
                                            lcConfData.Heating_regulation_band = Params[cGlobalConst.lccHeatingSystemTemperature].ToString();
                                            lcConfData.Cooling_regulation_band = Params[cGlobalConst.lccCoolingSystemTemperature].ToString();
                                            lcConfData.Buzzer_enable = Params[cGlobalConst.lccBeepStatusSet].ToString();
                                            lcConfData.Haptic_enable = Params[cGlobalConst.lccVibrationStatusSet].ToString();

                                            // Calibration is optional. It is parsed with the
                                            // device's culture and then stored invariantly: in a
                                            // comma-decimal culture, "1,5" becomes "1.50000". Text
                                            // that does not parse leaves the stored calibration as
                                            // it was.
                                            if (Params.ContainsKey(cGlobalConst.lccCalibrateTemperature))
                                            {
                                                if (decimal.TryParse(Params[cGlobalConst.lccCalibrateTemperature].ToString(), NumberStyles.Any,
                                                    CultureInfo.CurrentCulture, out var calibrate))
                                                {
                                                    lcConfData.Ambient_temperature_calibration = calibrate.ToString("f5", CultureInfo.InvariantCulture);
                                                }
                                            }

                                            lcConfData.SaveToXml();

                                            // Success pops the advanced page; failure writes the
                                            // backup back and shows the mapped error.
                                            await ConnectAndSendConfigurationToGWMain(lcConfData, cAppData.Instance.GatewayID,
                                                () => Device.BeginInvokeOnMainThread(() =>
                                                {
                                                    HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                                    Detail.Navigation.PopAsync();
                                                }),
                                                (errorCode) =>
                                                {
                                                    backupConfiguration.SaveToXml();

                                                    HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                                    string errorMsg = AppResources.ResourceManager.GetString(Constants.nackDescriFromCode(errorCode).ToString());
                                                    HandleUserNotifications(errorMsg, enSpinningWheel.Error);
                                                });
                                        }
                                        catch (Exception ex)
                                        {
                                            TraceIt(ClassName + method, "Exception while setting configuration!", cLogger.enLoggingType.Error, ex);
                                            HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                            HandleUserNotifications(AppResources.OPERATION_FAILED, enSpinningWheel.Error);
                                        }
                                    });
                                }

                                break;
                            // Clears the ambient calibration and sends it. The page stays open,
                            // and on success the view model's calibration state is reset to
                            // NoCalibration.
                            case enPageRequestType.ResetCalibration:

                                Task.Run(async () =>
                                {
                                    try
                                    {
                                        HandleUserNotifications(AppResources.OPERATION_IN_PROGRESS, enSpinningWheel.Start);

                                        ThermostatConfigurationProvider backup = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);
                                    
                                        ThermostatConfigurationProvider lcConfData = new ThermostatConfigurationProvider(cAppDataLogin.Instance.User, cAppData.Instance.PlantID, cAppData.Instance.GatewayID);
                                    
                                        // The literal "0.0" is written as is, not through the
                                        // five-decimal formatting used elsewhere.
                                        lcConfData.Ambient_temperature_calibration = "0.0";

                                        lcConfData.SaveToXml();
                                        await ConnectAndSendConfigurationToGWMain(lcConfData, 
                                            cAppData.Instance.GatewayID, 
                                            () =>
                                            {
                                                HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                                HandleUserNotifications(AppResources.OPERATION_COMPLETED, enSpinningWheel.Success);
                                                // Runs only on success; on failure the calibration
                                                // state shown by the view model is left unchanged.
                                                Bootstrapper.InstanceOf<AdvancedSettingsViewModel>().CalibrationSteps = CalibrationStatus.NoCalibration;
                                            },
                                            (errorCode) =>
                                            {
                                                backup.SaveToXml();

                                                HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                                string errorMsg = AppResources.ResourceManager.GetString(Constants.nackDescriFromCode(errorCode).ToString());
                                                HandleUserNotifications(errorMsg, enSpinningWheel.Error);
                                            });
                                    }
                                    catch (Exception ex)
                                    {
                                        TraceIt(ClassName + method, "Exception while setting configuration!", cLogger.enLoggingType.Error, ex);
                                        HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                                        HandleUserNotifications(AppResources.OPERATION_FAILED, enSpinningWheel.Error);
                                    }
                                });

                                break;

                        }

                        break;
                }
            }
            catch (Exception ex)
            {
                // Rethrows to the page that raised the request.
                throw ex;
            }
        }

        /// <summary>
        /// Sends the configuration file to a gateway on the device_configuration/set topic. The
        /// content comes from the file at ConfigurationPath, so callers must call SaveToXml first;
        /// unsaved property changes are not sent. The index -1 is passed, and success and failure
        /// are handed to the connection service to call back.
        /// </summary>
        protected async Task ConnectAndSendConfigurationToGWMain(ThermostatConfigurationProvider configurationProvider, int gatewayId = 0, 
            System.Action success = null, System.Action<int> failure = null)
        {
            // ISaveAndLoad is resolved on every call.
            string ConfigRefresh = DependencyService.Get<ISaveAndLoad>().LoadText(configurationProvider.ConfigurationPath);

            Dictionary<string, string> lcParameters = new Dictionary<string, string>
            {
                { "thermostat_file_content", ConfigRefresh }
            };
            await _connectionService.SendMessageToGateway(gatewayId, false, "device_configuration/set", enCommandContent.SetCommMsg,
                    GatewayInteractionStatus.SetConfig, lcParameters, -1, success, failure);
        }

        /// <summary>
        /// Sends one program profile to a gateway and then, on success, decides whether to make it
        /// active. Params must hold a TimelineItemsDataProvider and a GatewayId that is a boxed
        /// int. A string "5" or a missing key returns silently, without a message.
        /// </summary>
        protected void SendProfileToGateway(Dictionary<string, object> Params, enPagesType pageType, bool justCreated)
        {
            string method = "SendProfileToGateway";

            if (!Params.ContainsKey("TimelineItemsDataProvider") || !Params.ContainsKey("GatewayId"))
            {
                return;
            }

            object Tdp = Params["TimelineItemsDataProvider"];

            TimelineItemsDataProvider dataProvider = Tdp as TimelineItemsDataProvider;

            if (dataProvider == null)
            {
                return;
            }

            Tdp = Params["GatewayId"];
            if (!(Tdp is int gatewayID))
            {
                return;
            }

            string filePath = dataProvider.FilePath;

            string ConfigRefresh = DependencyService.Get<ISaveAndLoad>().LoadText(filePath);

            // A missing or empty file, or text containing "<is_program_profile_valid>FALSE", is
            // rejected with the invalid-profile message. The check is a case-sensitive substring
            // search.
            if (string.IsNullOrEmpty(ConfigRefresh) || ConfigRefresh.Contains("<is_program_profile_valid>FALSE"))
            {
                HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                HandleUserNotifications(AppResources.INVALID_PROFILE, enSpinningWheel.Error);
                return;
            }

            // Ids are padded to at least two digits: 7 gives "07", 12 stays "12", and 123 stays
            // "123".
            string profileID = dataProvider.ProfileId.ToString().PadLeft(2, '0');

            string ProfileIDAsString = profileID.PadLeft(2, '0');
            Dictionary<string, string> ProfileParams = new Dictionary<string, string>
                {
                    { "thermostat_file_content", ConfigRefresh }
                };

            // Started on the thread pool and not awaited, so the caller returns before the gateway
            // answers. On success the flow continues into SetActiveProfileToGateway with
            // justCreated passed through and goToSettingsPage true.
            Task.Run(async () => await _connectionService.SendMessageToGateway(gatewayID, false, "device_profile/" + ProfileIDAsString + "/set",
                enCommandContent.SetCommMsg, GatewayInteractionStatus.UpdateProgram, ProfileParams, -1, () =>
                {
                    HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                    SetActiveProfileToGateway(gatewayID, dataProvider.ProfileId, justCreated, false, true);
                }, (errorCode) =>
                {
                    HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                    string errorMsg = AppResources.ResourceManager.GetString(Constants.nackDescriFromCode(errorCode).ToString());
                    HandleUserNotifications(errorMsg, enSpinningWheel.Error);
                    TraceIt(ClassName + "." + method, "Unable to send profile " + ProfileIDAsString + ". Error = " + errorCode, cLogger.enLoggingType.Error);
                }));
        }

        /// <summary>
        /// Decides from the gateway's last known status whether the program must be activated. With
        /// justCreated it is activated only if the gateway currently runs program 0; otherwise it
        /// is activated unless the gateway already runs profileID. Trace: Program_number 2 with
        /// profileID 2 sends nothing, while Program_number 2 with profileID 4 sends. A missing
        /// status gives no activation when justCreated, and a no-device-connection error otherwise.
        /// </summary>
        protected void SetActiveProfileToGateway(int gatewayID, int profileID, bool justCreated = false, bool failureDeselectNeeded = false, bool goToSettingsPage = false)
        {
            // Null when there is no connection or no status for this gateway.
            cThermostatStatus lcStatus = _connectionService.GetGatewayConnection(gatewayID)?.Gateway?.Status;

            // Captured once, so the messages and the ProgramSaved result below go to this page
            // even if lcCurrentPage changes meanwhile.
            ViewBase view = lcCurrentPage as ViewBase;

            bool needToActivateProfile = false;

            if (justCreated)
            {
                if (lcStatus?.Program_number == 0)
                {
                    needToActivateProfile = true;
                }
            }
            else if (!(lcStatus?.Program_number == profileID))
            {
                needToActivateProfile = true;
            }

            if (needToActivateProfile)
            {
                TraceIt("ProfileWizardManager.ConnectAndSetActiveProfileToGW", "needToActivateProfile = true. Calling SetActiveProfile()...", cLogger.enLoggingType.Info);
                // The spinner text tells the user the active program is being sent; it is stopped
                // in both callbacks and in the no-status branch.
                HandleUserNotifications(AppResources.SENDING_ACTIVE_PROGRAM, enSpinningWheel.Start);

                // Changes are made on the object returned by Clone, not on the gateway's status
                // object.
                var statusCopy = lcStatus?.Clone();

                if (statusCopy != null)
                {
                    // The state sent asks the gateway to run profileID in week-program mode with
                    // date and time marked valid. DeviceManager builds the message fields from
                    // this object.
                    statusCopy.Program_number = profileID;
                    statusCopy.Mode = Constants.enMode.WeekProgram;
                    statusCopy.Use_date_and_time_validity = Constants.enValidity.Valid;

                    _connectionService.SendMessageToGateway(gatewayID, false, "device_state/set", enCommandContent.SetStatusCommMsg, GatewayInteractionStatus.SetModality, _connectionService.DeviceManager.getParamsForSetModality(statusCopy), -1, () =>
                     {
                         // success
                         TraceIt("ProfileWizardManager.ConnectAndSetActiveProfileToGW", "Profile correctly set.", cLogger.enLoggingType.Info);
                         HandleUserNotifications(string.Empty, enSpinningWheel.Stop);

                         // workaround for IOS alert messages restylying after the timeout. forums.xamarin.com/discussion/110514/right-alert-scheduled-to-appear-after-another-already-did-appear
                        // issue with IOS: messages displays immediately, then again on the higher quality after a second
                        if (Device.RuntimePlatform == "iOS")
                         {
                             Device.StartTimer(new TimeSpan(0, 0, 1), () => 
                             {
                                 view?.ShowSuccess(AppResources.OPERATION_COMPLETED, 2000);
                                 return false;
                             });
                         }
                         else
                         {
                             view?.ShowSuccess(AppResources.OPERATION_COMPLETED, 2000);
                         }

                         // ProgramSaved on the summary, editor or new-program page is turned into
                         // a ProgramSaved notification by MyPage_FunctionResult.
                         if (goToSettingsPage)
                         {
                             view?.OnFunctionResult(view.lcPagesType, enPageFunctionResult.ProgramSaved, null);
                         }
                     }, (errorCode) =>
                     {
                         // Only the program-list path sets this flag, so a failed activation
                         // clears that list's initial selection.
                         if (failureDeselectNeeded)
                         {
                             MessagingCenter.Send<string>(string.Empty, CommunicationMessage.ClearInitialSelectedProgram.ToString());
                         }
                         HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                         string errorMsg = AppResources.ResourceManager.GetString(Constants.nackDescriFromCode(errorCode).ToString());
                         HandleUserNotifications(errorMsg, enSpinningWheel.Error);
                         TraceIt("ProfileWizardManager.ConnectAndSetActiveProfileToGW", "Unable to set profile " + profileID + ". Error = " + errorCode, cLogger.enLoggingType.Error);
                     });
                }
                else
                {
                    // Activation was needed, but there is no status to base the new state on.
                    HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                    HandleUserNotifications(AppResources.NO_DEVICE_CONNECTION, enSpinningWheel.Error);
                }
            }
            else
            {
                // The gateway already runs this program, or, for a new program, its status is
                // missing or reports a program other than 0; nothing is sent. The ProgramSaved
                // result is still raised when requested.
                TraceIt("ProfileWizardManager.ConnectAndSetActiveProfileToGW", "mustOverwriteProfile = false. Skip SetActiveProfile().", cLogger.enLoggingType.Info);
                HandleUserNotifications(string.Empty, enSpinningWheel.Stop);
                if (goToSettingsPage)
                {
                    view?.OnFunctionResult(view.lcPagesType, enPageFunctionResult.ProgramSaved, null);
                }
            }
        }

        /// <summary>
        /// Keeps lcCurrentPage pointing at the visible page, which matters after a pop. Every page
        /// except StartWizardNewPrograms has its spinner stopped on appearing, and the page is cast
        /// to ViewBase for that.
        /// </summary>
        void MyPage_PageAppearing(enPagesType PagesType, Page CurrentPage)
        {
            if (!PagesType.Equals(enPagesType.StartWizardNewPrograms))
                (CurrentPage as ViewBase).StopSpinningOperation();

            lcCurrentPage = CurrentPage;
        }

        /// <summary>
        /// Wired to every page by GetPage, but does nothing.
        /// </summary>
        void MyPage_PageDisappearing(enPagesType PagesType, Page CurrentPage)
        {

        }

        /// <summary>
        /// Prefixes the sender with the class name unless it already contains
        /// "ProfileWizardManager.". For example, "TryLogin" becomes
        /// "ProfileWizardManager.TryLogin", while "ProfileWizardManager.MyPage_FunctionResult" is
        /// kept as is.
        /// </summary>
        void TraceIt(string sender, string message, cLogger.enLoggingType logLevel, Exception e = null)
        {
            if (sender.Contains(ClassName + "."))
            {
                cLogger.TraceIt(sender, message, logLevel, Utils.GetCurrentTime(), e, false);
            } 
            else
            {
                cLogger.TraceIt(ClassName + "." + sender, message, logLevel, Utils.GetCurrentTime(), e, false);
            }
        }

        /// <summary>
        /// Builds a REST client whose headers include only the non-empty values among project key,
        /// token and language. For example, the empty token used by TryLogin leaves out auth_token.
        /// Any exception is logged, and the method then returns null.
        /// </summary>
        cClientREST InitClientRest(string ProjectKey, string Token, string AcceptLanguage)
        {
            try
            {
                Dictionary<string, object> lcParam = new Dictionary<string, object>();

                if (ProjectKey != "" && ProjectKey != null)
                {
                    lcParam.Add("prj_name", ProjectKey);
                }
                if (Token != "" && Token != null)
                {
                    lcParam.Add("auth_token", Token);
                }
                if (AcceptLanguage != "" && AcceptLanguage != null)
                {
                    lcParam.Add("Accept-Language", AcceptLanguage);
                }

                cClientREST lcClientREST = new cClientREST();

                // Client log output is forwarded through MyClientREST_LoggingActivity to this
                // class's LogIt event.
                lcClientREST.LoggingActivity += MyClientREST_LoggingActivity;
                // A level at or above Error selects error-only logging for the client; lower
                // levels select info logging.
                lcClientREST.Logging = _LoggingLevel >= cLogger.enLoggingType.Error ? cClientREST.enLogging.ErrorLogging : cClientREST.enLogging.InfoLogging;
                lcClientREST.SetLogging();
                lcClientREST.SetHeaderParam(lcParam);

                return lcClientREST;
            }
            catch (Exception ex)
            {
                TraceIt("SetClientRest", ex.Message, cLogger.enLoggingType.Error, ex);
                return null;
            }
        }

        /// <summary>
        /// Maps the client's two log kinds onto Error and Info.
        /// </summary>
        void MyClientREST_LoggingActivity(cClientREST.enLogging LoggingType, string Message)
        {
            OnLogIt(LoggingType == cClientREST.enLogging.ErrorLogging ? cLogger.enLoggingType.Error : cLogger.enLoggingType.Info, Message);
        }

        /// <summary>
        /// Logs in with the stored user name, password and push token, but only when the current
        /// page can show a spinner; otherwise it returns the preset ErrorServiceNotAvailable result
        /// without a network call. On OK the new token is stored in cAppData and saved. Each
        /// failure code has its own handling, and every path returns the result, so callers stop on
        /// anything but OK.
        /// </summary>
        private async Task<cLoginResult> TryLogin()
        {
            cLoginResult loginRes = new cLoginResult{ResultCode = cLoginResult.enResultCode.ErrorServiceNotAvailable};

            if (lcCurrentPage is cPageMasterTypeContent currentPage)
            {
                try
                {
                    // The client is built without a token, so no auth_token header is sent with
                    // the login.
                    cClientREST tClient = InitClientRest("CRO", string.Empty, cAppData.Instance.CurrentCulture);

                    currentPage.ShowSpinningOperation(AppResources.OPERATION_IN_PROGRESS);
                    loginRes = await tClient.LoginUser(cAppDataLogin.Instance.User, cAppDataLogin.Instance.Password, cAppData.Instance.CurrentPushToken);
                    currentPage.StopSpinningOperation();

                    if (loginRes.ResultCode.Equals(cLoginResult.enResultCode.OK))
                    {
                        // The token is written through lcAppData, and then the whole
                        // cAppData.Instance is saved.
                        lcAppData.LoginRequired = false;
                        lcAppData.Token = loginRes.Token;

                        cAppData.SaveAppData(cAppData.Instance);

                        return loginRes;
                    }

                    // A missing connection only shows a short message; the stored credentials stay
                    // as they are.
                    if (loginRes.ResultCode.Equals(cLoginResult.enResultCode.ErrorConnectionNotAvailable))
                    {
                        currentPage.ShowError(AppResources.LOGIN_KO_ConnectionUnavailable, 2000);
                    }
                    else if (loginRes.ResultCode.Equals(cLoginResult.enResultCode.ErrorWrongUserPwd) || loginRes.ResultCode.Equals(cLoginResult.enResultCode.ErrorWrongCompanyPwd))
                    {
                        // A rejected password is wiped from the stored login data before the
                        // alert. After the alert, the app is asked by message to show the Login
                        // page.
                        cAppDataLogin.Instance.Password = string.Empty;
                        cAppDataLogin.Instance.LastValidPassword = string.Empty;
                        cAppDataLogin.SaveAppData(cAppDataLogin.Instance);
                        
                        SyncFusionAlert alert = new SyncFusionAlert(string.Empty,
                            loginRes.ResultCode.Equals(cLoginResult.enResultCode.ErrorWrongUserPwd) ? AppResources.COMMISSIONING_ERROR_PORTAL_UNAUTHORIZED : AppResources.PWD_CHANGED,
                            AppResources.OK, null);
                        await alert.ShowAsync();

                        MessagingCenter.Send<object, enPagesType>(this, CommunicationMessage.ErrorLogin.ToString(), enPagesType.Login);
                    }
                    else if (loginRes.ResultCode.Equals(cLoginResult.enResultCode.AccountPerishableErrorDetail))
                    {
                        SyncFusionAlert alert = new SyncFusionAlert(string.Empty, AppResources.PASSWORD_EXPIRED_LP, AppResources.OK, null);
                        await alert.ShowAsync();

                        // The last valid password is handed to the change-password request under
                        // the PwdLogin key.
                        Dictionary<string, object> Params = new Dictionary<string, object>() { { "PwdLogin", cAppDataLogin.Instance.LastValidPassword } };

                        NotifyApp(enNotifyApp.ShowChangePassword, ref Params);
                    }
                    else
                    {
                        // Any other result code gets a generic failure message.
                        currentPage.ShowError(AppResources.OPERATION_FAILED, 2000);
                    }

                    return loginRes;
                }
                catch (Exception ex)
                {
                    // After an exception, the method returns whatever loginRes held, which may
                    // still be the preset ErrorServiceNotAvailable.
                    currentPage.StopSpinningOperation();
                    TraceIt("TryLogin", ex.Message, cLogger.enLoggingType.Error, ex);
                }
            }

            return loginRes;
        }


        #region Event --> LogIt
        /// <summary>
        /// Carries log lines from the REST clients created by InitClientRest; with no subscriber
        /// they are dropped.
        /// </summary>
        public delegate void LogItEventHandler(cLogger.enLoggingType LoggingType, string Message);
        public event LogItEventHandler LogIt;

        void OnLogIt(cLogger.enLoggingType LoggingType, string Message)
        {
            LogItEventHandler logIt = LogIt;
            if (logIt != null)
            {
                logIt(LoggingType, Message);
            }
        }
        #endregion
    }
}
