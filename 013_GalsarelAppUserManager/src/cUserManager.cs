/*
 * Builds the user-management pages of the app, calls the REST client for device geolocation
 * settings, and merges the server's plant and device lists into the shared app data. GetPage makes
 * one page per page type, hands it the same three handlers (FunctionResult, ActRequest,
 * PageAppearing) and stores it in the static current-page field. SaveUserGeolocalizedRest and
 * GetPlantsDevices each create a REST client from the app data's token and culture and release it
 * in a finally block. GetPlantsDevices passes a successful reply to UpdAppData, which changes the
 * plants list of the cAppData singleton in place and then asks the app to refresh its sub-menu.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Galsarel.App.Common;
using Galsarel.App.Common.Helpers;
using Xamarin.Forms;
using System.Threading.Tasks;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Factory;
using Galsarel.App.LibPages.Help.ViewModels;
using Galsarel.App.LibPages.Invitation;
using Galsarel.App.LibPages.Service;
using Galsarel.App.LibPages.UserManager.ViewModel;
using Galsarel.App.LibPages.ViewModel;
using Galsarel.App.UserManager.Helpers;
using RESTsrv.Client;

namespace Galsarel.App.UserManager
{
    /// <summary>
    /// classe cUserManager
    /// </summary>
    public partial class cUserManager
    {
        private const string ClassName = "cUserManager"; // nome della classe
        /// <summary>
        /// Static, so it is shared by every cUserManager instance. Each recognised branch of
        /// GetPage sets it, and the back-button step after the switch relies on it holding the page
        /// just built.
        /// </summary>
        private static Page _lcCurrentPage;

        private int _lastContractV;

        /// <summary>
        /// Created unsignalled in the constructor, so any wait on it blocks until something calls
        /// Set.
        /// </summary>
        private readonly ManualResetEvent _contractResetEvent;

        /// <summary>
        /// Passed as the user to the UserInfo and ForgotPwdStep1 pages.
        /// </summary>
        private cUser _lcUser;

        protected ManualResetEvent MreOperationInProgress;

        /// <summary>
        /// Resolved once in the constructor from the Xamarin.Forms DependencyService.
        /// </summary>
        private readonly ILoginUser _loginUserHelper;

        /// <summary>
        /// Gets the current loggin level
        /// </summary>
        public cLogger.enLoggingType LoggingLevel
        {
            get { return _loggingLevel; }
            set { _loggingLevel = value; }
        }

        private ILocationService _locationService;

        /// <summary>
        /// Points at the cAppData singleton. The REST methods read Token and CurrentCulture from
        /// it, and UpdAppData adds to and removes from its PlantGatewaysInfo list.
        /// </summary>
        private cAppData _lcAppData = cAppData.Instance;

        private IConnectionService _connectionService;

        protected int TimeoutInviteOperation = 7000;

        private IRetryBlock _retryBlock;
        private const int NumberOfTrials = 3;

        private int _presentedRememberMeInvitationCount = 0;

        private bool _plantsListNeedsUpdating;

        private const int SetEventTime = 100000;

        /// <summary>
        /// costruttore
        /// </summary>
        public cUserManager()
        {
            // DependencyService.Get looks up the platform implementations registered with
            // Xamarin.Forms, so each platform supplies its own login and connection services.
            _loginUserHelper = DependencyService.Get<ILoginUser>();
            _connectionService = DependencyService.Get<IConnectionService>();
            // Starts non-signalled (false), so nothing waiting on this event continues until it is
            // set.
            _contractResetEvent = new ManualResetEvent(false);

        }

        /// <summary>
        /// CurrentPage
        /// </summary>
        public Page Detail
        {
            get
            {
                return _detail;
            }

            set
            {
                _detail = value;
            }
        }

        /// <summary>
        /// metodo di init dell'app
        /// </summary>
        public bool Init()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                TraceIt("Init", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }

        }

        /// <summary>
        /// Chiude/dealloca tutto quello che c'è da chiudere/deallocare...
        /// </summary>
        /// <returns></returns>
        public bool Cleanup()
        {
            try
            {
                return true;
            }
            catch (Exception ex)
            {
                TraceIt("Cleanup", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
        }

        private Page _detail;
        private cLogger.enLoggingType _loggingLevel;

        /// <summary>
        /// metodo x GetPage
        /// </summary>
        /// <param name="pagesType"></param>
        /// <param name="pageOut"></param>
        /// <returns></returns>
        public bool GetPage(enPagesType pagesType, ref Page pageOut, Dictionary<string, object> Parameters = null)
        {
            // Reads the singleton again on every call, so later REST calls and UpdAppData on this
            // instance use the current app data.
            _lcAppData = cAppData.Instance;
            // Declared outside the try because only the catch block uses it, to pass the exception
            // by ref to NotifyApp.
            System.Collections.Generic.Dictionary<string, object> parameters;
 

            try
            {
                TraceIt("GetPage", string.Format("Get PagesType:{0}", pagesType), cLogger.enLoggingType.Log, null);
                // Pages are built in two ways. Factory pages get the three handlers as arguments.
                // Directly built pages are cast to cPageMasterTypeContent so the handlers can be
                // added to its events by hand. Every recognised branch stores the result in
                // _lcCurrentPage.
                switch (pagesType)
                {
                    case enPagesType.Help:
                        pageOut = PageFactory.GetPage<LibPages.Help.ViewModels.HelpViewModel>(
                            pagesType,
                            MyPage_FunctionResult,
                            MyPage_ActRequest,
                            MyPage_PageAppearing,
                            null);
                        _lcCurrentPage = pageOut;
                        break;
                    case enPagesType.HelpReportProblem:
                        pageOut = PageFactory.GetPage<LibPages.Help.ViewModels.ReportProblemViewModel>(
                            pagesType,
                            MyPage_FunctionResult,
                            MyPage_ActRequest,
                            MyPage_PageAppearing,
                            null);
                        _lcCurrentPage = pageOut;
                        break;
                    case enPagesType.About:
                        pageOut = PageFactory.GetPage<LibPages.UserManager.ViewModel.AboutViewModel>(
                            pagesType,
                            MyPage_FunctionResult,
                            MyPage_ActRequest,
                            MyPage_PageAppearing,
                            null);

                        _lcCurrentPage = pageOut;
                        break;
                    case enPagesType.Splash:
                        // A directly built page gets no handlers from a factory, so without the
                        // three += lines below, its results, requests and appearing events would
                        // not reach this class.
                        pageOut = new LibPages.cSplash(pagesType);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent mySplash = (LibPages.cSplash)pageOut;
                        mySplash.FunctionResult += MyPage_FunctionResult;
                        mySplash.ActRequest += MyPage_ActRequest;
                        mySplash.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.Login:
                        pageOut = new LibPages.cLogin(pagesType);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent myLogin = (LibPages.cLogin)pageOut;
                        myLogin.FunctionResult += MyPage_FunctionResult;
                        myLogin.ActRequest += MyPage_ActRequest;
                        myLogin.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.ChangePwd:
                        pageOut = new LibPages.cChangePwd(pagesType);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent myChangePwd = (LibPages.cChangePwd)pageOut;
                        myChangePwd.FunctionResult += MyPage_FunctionResult;
                        myChangePwd.ActRequest += MyPage_ActRequest;
                        myChangePwd.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.ChangePwdCurrPwd:
                        pageOut = new LibPages.cChangePwd(pagesType);
                        _lcCurrentPage = pageOut;

                        // ChangePwdCurrPwd builds the same cChangePwd page as ChangePwd. The only
                        // difference is this call, which passes it the password stored at login.
                        LibPages.cChangePwd pwdChanged = (LibPages.cChangePwd)pageOut;
                        pwdChanged.HideCurrentPwdLabel(cAppDataLogin.Instance.Password);

                        //register page event and methods...
                        cPageMasterTypeContent myChangePwdCurrPwd = (LibPages.cChangePwd)pageOut;
                        myChangePwdCurrPwd.FunctionResult += MyPage_FunctionResult;
                        myChangePwdCurrPwd.ActRequest += MyPage_ActRequest;
                        myChangePwdCurrPwd.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.LogOut:
                        pageOut = new LibPages.cLogOut(pagesType);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent myLogOut = (LibPages.cLogOut)pageOut;
                        myLogOut.FunctionResult += MyPage_FunctionResult;
                        myLogOut.ActRequest += MyPage_ActRequest;
                        myLogOut.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.DelUserStep0:
                        pageOut = PageFactory.GetPage<LibPages.UserManager.ViewModel.DeleteUserPreconfirmationViewModel>(
                            pagesType,
                            MyPage_FunctionResult,
                            MyPage_ActRequest,
                            MyPage_PageAppearing,
                            null);
                        // After the page is built, the view model instance from the Bootstrapper
                        // is told SetUserData(false). The ?. skips the call if no instance is
                        // returned.
                        Bootstrapper.InstanceOf<DeleteUserPreconfirmationViewModel>()?.SetUserData(false);
                        _lcCurrentPage = pageOut;
                        break;
                    case enPagesType.DelUserStep1:
                        // DelUserStep1 is shown with the cDelUserStep2 class, wired the same way
                        // as the other direct pages.
                        pageOut = new LibPages.cDelUserStep2(pagesType);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent myDelUser = (LibPages.cDelUserStep2)pageOut;
                        myDelUser.FunctionResult += MyPage_FunctionResult;
                        myDelUser.ActRequest += MyPage_ActRequest;
                        myDelUser.PageAppearing += MyPage_PageAppearing;
                        break;

                    case enPagesType.ResetPwd:
                        pageOut = new LibPages.cResetPwd(pagesType);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent myResetPwd = (LibPages.cResetPwd)pageOut;
                        myResetPwd.FunctionResult += MyPage_FunctionResult;
                        myResetPwd.ActRequest += MyPage_ActRequest;
                        myResetPwd.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.RegUserStep1:
                        // cUserInfo serves two page types. Here it is CreateUser with no user. The
                        // UserInfo branch uses UpdateUserData and passes _lcUser.
                        pageOut = new LibPages.cUserInfo(pagesType, LibPages.cUserInfo.enActionToDo.CreateUser, null);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent myRegUser = (LibPages.cUserInfo)pageOut;
                        myRegUser.FunctionResult += MyPage_FunctionResult;
                        myRegUser.ActRequest += MyPage_ActRequest;
                        myRegUser.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.RegUserStep2:
                        // cCreateUserStep2 serves three page types, told apart by the action:
                        // CreateUser here, UpdateContract for ActivateAccount, and UpdateUserData
                        // with _lcUser for ForgotPwdStep1.
                        pageOut = new LibPages.cCreateUserStep2(pagesType, LibPages.cCreateUserStep2.enActionToDo.CreateUser, null);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent myRegUserStep2 = (LibPages.cCreateUserStep2)pageOut;
                        myRegUserStep2.FunctionResult += MyPage_FunctionResult;
                        myRegUserStep2.ActRequest += MyPage_ActRequest;
                        myRegUserStep2.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.RegUserStep3:
                        // cCreateUserStep3 is shared with ForgotPwdStep2, which passes
                        // UpdateUserData instead of CreateUser.
                        pageOut = new LibPages.cCreateUserStep3(pagesType, LibPages.cCreateUserStep3.enActionToDo.CreateUser);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent myRegUserStep3 = (LibPages.cCreateUserStep3)pageOut;
                        myRegUserStep3.FunctionResult += MyPage_FunctionResult;
                        myRegUserStep3.ActRequest += MyPage_ActRequest;
                        myRegUserStep3.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.ActivateAccount:
                        pageOut = new LibPages.cCreateUserStep2(pagesType, LibPages.cCreateUserStep2.enActionToDo.UpdateContract, null);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent myActivateAccount = (LibPages.cCreateUserStep2)pageOut;
                        myActivateAccount.FunctionResult += MyPage_FunctionResult;
                        myActivateAccount.ActRequest += MyPage_ActRequest;
                        myActivateAccount.PageAppearing += MyPage_PageAppearing;
                        break;


                    case enPagesType.UserInfo:
                        pageOut = new LibPages.cUserInfo(pagesType, LibPages.cUserInfo.enActionToDo.UpdateUserData, _lcUser);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent myUserInfo = (LibPages.cUserInfo)pageOut;
                        myUserInfo.FunctionResult += MyPage_FunctionResult;
                        myUserInfo.ActRequest += MyPage_ActRequest;
                        myUserInfo.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.ForgotPwdStep1:
                        pageOut = new LibPages.cCreateUserStep2(pagesType, LibPages.cCreateUserStep2.enActionToDo.UpdateUserData, _lcUser);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent myForgotPwdStep1 = (LibPages.cCreateUserStep2)pageOut;
                        myForgotPwdStep1.FunctionResult += MyPage_FunctionResult;
                        myForgotPwdStep1.ActRequest += MyPage_ActRequest;
                        myForgotPwdStep1.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.ForgotPwdStep2:
                        pageOut = new LibPages.cCreateUserStep3(pagesType, LibPages.cCreateUserStep3.enActionToDo.UpdateUserData);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent myForgotPwdStep2 = (LibPages.cCreateUserStep3)pageOut;
                        myForgotPwdStep2.FunctionResult += MyPage_FunctionResult;
                        myForgotPwdStep2.ActRequest += MyPage_ActRequest;
                        myForgotPwdStep2.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.Account:
                        pageOut = PageFactory.GetPage<LibPages.UserManager.ViewModel.AccountViewModel>(
                            pagesType,
                            MyPage_FunctionResult,
                            MyPage_ActRequest,
                            MyPage_PageAppearing,
                            null);
                        _lcCurrentPage = pageOut;
                        break;
                    case enPagesType.InvitationReceived:
                    // Both page types fall through to one cInvitationReceived page, which is given
                    // the page type that was requested.
                    case enPagesType.cDevicesListInvitation:
                        pageOut = new cInvitationReceived(pagesType);
                        _lcCurrentPage = pageOut;

                        //register page event and methods...
                        cPageMasterTypeContent _myInvitationReceived = (cInvitationReceived)pageOut;
                        _myInvitationReceived.FunctionResult += MyPage_FunctionResult;
                        _myInvitationReceived.ActRequest += MyPage_ActRequest;
                        _myInvitationReceived.PageAppearing += MyPage_PageAppearing;
                        break;
                    case enPagesType.AccountNotFederated:
                        // The federation branches also set _lcCurrentPage, so the
                        // back-button title set below goes to the page just built.
                        pageOut = PageFactory.GetPage<LibPages.Federation.ViewModels.UserNotFederatedViewModel>(
                            pagesType,
                            MyPage_FunctionResult,
                            MyPage_ActRequest,
                            MyPage_PageAppearing,
                            null);
                        _lcCurrentPage = pageOut;
                        break;
                    
                    case enPagesType.AccountFederated:
                        // The federation pages below (except AccountNotFederated) cast the factory
                        // result to their view class to set Params. Parameters defaults to null
                        // and is assigned as is. If the factory returns another type, the cast
                        // throws and the catch reports it.
                        pageOut = PageFactory.GetPage<LibPages.Federation.ViewModels.BsUserFederatedViewModel>(
                            pagesType,
                            MyPage_FunctionResult,
                            MyPage_ActRequest,
                            MyPage_PageAppearing,
                            null);
                        ((LibPages.Federation.Views.BsUserFederatedView)pageOut).Params = Parameters;
                        _lcCurrentPage = pageOut;
                        break;
                    case enPagesType.TermsAndCond:
                        pageOut = PageFactory.GetPage<LibPages.Federation.ViewModels.TermsAndCondViewModel>(
                            pagesType,
                            MyPage_FunctionResult,
                            MyPage_ActRequest,
                            MyPage_PageAppearing,
                            null);
                        ((LibPages.Federation.Views.TermsAndCondView)pageOut).Params = Parameters;
                        _lcCurrentPage = pageOut;
                        break;
                    case enPagesType.FederationSuccess:
                        pageOut = PageFactory.GetPage<LibPages.Federation.ViewModels.FederationSuccessViewModel>(
                            pagesType,
                            MyPage_FunctionResult,
                            MyPage_ActRequest,
                            MyPage_PageAppearing,
                            null);
                        ((LibPages.Federation.Views.FederationSuccessView)pageOut).Params = Parameters;
                        _lcCurrentPage = pageOut;
                        break;
                    case enPagesType.AcceptTermsAndCond:
                        pageOut = PageFactory.GetPage<LibPages.Federation.ViewModels.AcceptTermsAndCondViewModel>(
                            pagesType,
                            MyPage_FunctionResult,
                            MyPage_ActRequest,
                            MyPage_PageAppearing,
                            null);
                        ((LibPages.Federation.Views.AcceptTermsAndCondView)pageOut).Params = Parameters;
                        _lcCurrentPage = pageOut;
                        break;

                    // Unknown page types return false before the back-button step. The caller's
                    // pageOut and the static current page are left unchanged.
                    default:
                        return false; //page non riconosciuta, esco...
                }

                // Sets an empty back-button title on the page just built. This is correct only
                // because every branch above updated _lcCurrentPage.
                NavigationPage.SetBackButtonTitle(_lcCurrentPage, string.Empty);

                return true;
            }
            catch (Exception ex)
            {
                // The page may already be assigned to pageOut if the exception came after
                // construction, such as a failed Params cast. The exception is stored under
                // "Exception_Parameter" and sent to the app as UnhandledException.
                TraceIt("GetPage", ex.Message, cLogger.enLoggingType.Exception, ex);
                parameters = new Dictionary<string, object>{
                        {"Exception_Parameter", ex}
                    };
                NotifyApp(enNotifyApp.UnhandledException, ref parameters);
                return false;
            }

        }

        /// <summary>
        /// 
        /// </summary>
        /// <param name="plantId"></param>
        /// <param name="deviceName"></param>
        /// <param name="deviceDescription"></param>
        /// <param name="devRegistrationId"></param>
        /// <param name="isOutStatus"></param>
        /// <returns></returns>
        public async Task<bool> SaveUserGeolocalizedRest(int plantId, string deviceName, string deviceDescription, string devRegistrationId, bool isOutStatus, bool isPut = false, int devEnable = 0)
        {
            // The client is created before the try, so an exception from InitClientRest reaches
            // the caller instead of the catch. Once the try starts, the finally always releases
            // the client.
            cClientREST myClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);
            try
            {
                // Device.OnPlatform takes its values in iOS, Android, Windows Phone order, so iOS
                // uses BsC2D and the other platforms use BsREST.
                cClientREST.enProvider prov = Device.OnPlatform(cClientREST.enProvider.BsC2D, cClientREST.enProvider.BsREST, cClientREST.enProvider.BsREST);
                // The in/out flag is sent as the string "1" or "0". devEnable and isPut are passed
                // through unchanged.
                cSaveUserGeolocalizedResult res = await myClientRest.SaveUserGeolocalizedRest(plantId, deviceName, deviceDescription, devRegistrationId, isOutStatus ? "1" : "0", devEnable, prov, isPut);

                // Only a result code that equals 200 as an int counts as success. Any other code
                // returns false. A null result raises NullReferenceException, which the catch
                // turns into false.
                return (int)res.ResultCode == 200;
            }
            catch (Exception ex)
            {
                TraceIt("SaveUserGeolocalizedRest", ex.Message, cLogger.enLoggingType.Exception, ex);
                return false;
            }
            finally
            {
                CleanUpClientRest(ref myClientRest);
            }
        }

        /// <summary>
        /// retrieve PlantsDevicesList from remote...
        /// </summary>
        /// <returns></returns>
        public async Task<cGetPlantsDevicesGeolcalizedDataResult.enResultCode> GetPlantsDevices()
        {

            cClientREST myClientRest = InitClientRest("CRO", _lcAppData.Token, _lcAppData.CurrentCulture);

            cGetPlantsDevicesGeolcalizedDataResult resData = null;
            // This starting value is what the method returns on success. So when the server
            // replies Success and the merge works, the caller receives OK, not Success.
            cGetPlantsDevicesGeolcalizedDataResult.enResultCode resCode = cGetPlantsDevicesGeolcalizedDataResult.enResultCode.OK;

            try
            {
                cClientREST.enProvider prov = Device.OnPlatform<cClientREST.enProvider>(cClientREST.enProvider.BsC2D, cClientREST.enProvider.BsREST, cClientREST.enProvider.BsREST);
                resData = await myClientRest.GetPlantsDevicesGeolocalizedData();
                // Each of the three checks below is a distinct failure, but all of them return
                // GenericError to the caller. Only the trace text tells them apart.
                if (resData == null)
                {
                    TraceIt("GetPlantsDevices", "Null result from GetDeviceDataRest!!", cLogger.enLoggingType.Error, null);
                    return cGetPlantsDevicesGeolcalizedDataResult.enResultCode.GenericError;
                }

                if (resData.ResultCode != cGetPlantsDevicesGeolcalizedDataResult.enResultCode.Success)
                {
                    TraceIt("GetPlantsDevices", string.Format("Some plant/device response error! - resultCode_{0}", resData.ResultCode), cLogger.enLoggingType.Error, null);
                    return cGetPlantsDevicesGeolcalizedDataResult.enResultCode.GenericError;
                }

                // Even when the merge returns false, UpdAppData has already changed app data and
                // sent RefreshSubMenu.
                if (!UpdAppData(resData))
                {
                    TraceIt("GetPlantsDevices", "Some data aggiornamento failed!", cLogger.enLoggingType.Error, null);
                    return cGetPlantsDevicesGeolcalizedDataResult.enResultCode.GenericError;
                }

                return resCode;
            }
            catch (Exception ex)
            {
                TraceIt("GetPlantsDevices", ex.Message, cLogger.enLoggingType.Exception, ex);
                var myVars = new Dictionary<string, object> { { "Exception_Parameter", ex } };
                // The exception is passed to the app in a dictionary under "Exception_Parameter",
                // the same key GetPage uses.
                NotifyApp(enNotifyApp.UnhandledException, ref myVars);

                return cGetPlantsDevicesGeolcalizedDataResult.enResultCode.GenericError;
            }
            finally
            {
                CleanUpClientRest(ref myClientRest);
            }
        }

        /// <summary>
        /// Works in two passes over the received list. The first copies values onto matching local
        /// plants and devices. The second removes local plants and devices the server no longer
        /// reports. Returns false if any step threw. The sub-menu refresh at the end runs in every
        /// case.
        /// </summary>
        private bool UpdAppData(cGetPlantsDevicesGeolcalizedDataResult recData)
        {
            bool res = true;

            try
            {
                //update AppData...
                foreach (var myPlant in recData.PlantsDevicesData)
                {
                    // The try is per plant, so a bad plant entry sets res to false while the
                    // remaining plants are still updated.
                    try
                    {
                        // PlantId arrives as a string. A value such as "12" matches local plant ID
                        // 12. A non-numeric value throws FormatException, which the per-plant
                        // catch handles.
                        var appDataPlants = _lcAppData.PlantGatewaysInfo.Find(plant_ => plant_.ID == int.Parse(myPlant.PlantId));
                        if (appDataPlants != null)
                        {
                            //do update...
                            appDataPlants.GeolocEnable = int.Parse(myPlant.Abilitato);
                            appDataPlants.Threshold = int.Parse(myPlant.Threshold);
                            foreach (var dev in myPlant.DeviceList)
                            {
                                // The device is matched by DeviceName inside the same plant.
                                // List.Find returns the first match, so only one local device with
                                // a repeated name is updated.
                                var appDataDev = _lcAppData.PlantGatewaysInfo.Find(plant_ => plant_.ID == int.Parse(myPlant.PlantId)).Devices.Find(dev_ => dev_.DeviceName == dev.DeviceName);
                                if (appDataDev != null)
                                {
                                    appDataDev.DeviceDescription = dev.DeviceDescription;
                                    appDataDev.Enable = dev.Enable;
                                    appDataDev.RegistrationId = dev.RegistrationId;
                                    appDataDev.InOut = dev.InOut;
                                    appDataDev.UserName = dev.UserName;
                                }
                                else
                                {
                                    // A plant or device the server reports but local data lacks is
                                    // not added. Instead LoginRequired is set, so a new login can
                                    // rebuild the list, and the sub-menu is refreshed right away.
                                    TraceIt("updAppData", "A device is missing in the last saved AppData, a login will be forced when app will be in use!", cLogger.enLoggingType.Exception, null);
                                    cAppData.Instance.LoginRequired = true;
                                    var myVars = new Dictionary<string, object>();
                                    OnNotifyApp(enNotifyApp.RefreshSubMenu, ref myVars);
                                }
                            }
                        }
                        else
                        {
                            TraceIt("updAppData", "A plant is missing in the last saved AppData, a login will be forced when app will be in use!", cLogger.enLoggingType.Exception, null);
                            cAppData.Instance.LoginRequired = true;
                            var myVars = new Dictionary<string, object>();
                            OnNotifyApp(enNotifyApp.RefreshSubMenu, ref myVars);
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceIt("updAppData", ex.Message, cLogger.enLoggingType.Exception, ex);
                        res = false;
                    }

                }
                //do delete of deleted plans/dev if any...
                List<PlantGWsInfo> plantsToDel = new List<PlantGWsInfo>();
                // Plants and devices to drop are collected first and removed after the loops,
                // because removing from a List while enumerating it with foreach throws
                // InvalidOperationException.
                foreach (PlantGWsInfo appDataPlant in _lcAppData.PlantGatewaysInfo)
                {
                    bool plantFound = false;
                    // index follows the position of plantsDevs in PlantsDevicesData, so the
                    // matching entry's DeviceList can be read by index below.
                    int index = -1;
                    foreach (cGetPlantsDevices plantsDevs in recData.PlantsDevicesData)
                    {
                        index++;
                        // This int.Parse is outside the per-plant try. A bad PlantId here jumps to
                        // the outer catch and stops the removal pass partway through.
                        if (int.Parse(plantsDevs.PlantId) == appDataPlant.ID)
                        {
                            plantFound = true;
                            List<DEVsInfo> devsToDel = new List<DEVsInfo>();
                            foreach (DEVsInfo appDataDev in appDataPlant.Devices)
                            {
                                bool devFound = false;
                                // Each local device is checked against every received device.
                                // devFound stays true once any name matches.
                                foreach (cDevice recDev in recData.PlantsDevicesData[index].DeviceList)
                                {
                                    if (recDev.DeviceName == appDataDev.DeviceName)
                                    {
                                        devFound = true;
                                    }
                                }
                                if (!devFound)
                                {
                                    devsToDel.Add(appDataDev);
                                }
                            }
                            foreach (DEVsInfo myDev in devsToDel)
                            {
                                appDataPlant.Devices.Remove(myDev);
                            }
                        }
                    }
                    // A local plant absent from the received list is removed. For example, with
                    // local IDs 1, 2 and 3 and received IDs 1 and 3, plant 2 is dropped. An empty
                    // received list removes every local plant.
                    if (!plantFound)
                    {
                        plantsToDel.Add(appDataPlant);
                    }
                }
                foreach (PlantGWsInfo plant in plantsToDel)
                {
                    _lcAppData.PlantGatewaysInfo.Remove(plant);
                }

            }
            catch (Exception ex)
            {
                TraceIt("UpdAppData", ex.Message, cLogger.enLoggingType.Exception, ex);
                res = false;
            }


            // Sent after both passes whatever res is, in addition to any refreshes sent during the
            // first pass.
            var varsX = new Dictionary<string, object>();
            OnNotifyApp(enNotifyApp.RefreshSubMenu, ref varsX);
            return res;
        }
    }

}
