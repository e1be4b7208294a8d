using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Galsarel.App.Common.CustomApp;
using Galsarel.App.LibPages;
using Galsarel.App.LibPages.Localization;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using RESTsrv.Client;
using Xamarin.Forms;

namespace Galsarel.App.Commissioning
{
    /// <summary>
    /// The members the pieces of cCommissioning call that none of them declares. Where a piece
    /// names a value the class already keeps under another name, the name reads that value.
    /// </summary>
    public partial class cCommissioning
    {
        private const int lccSoftAP_RemoteTimeout = lccTimeOutAnswer;
        // The access point's own password, which a new device answers to.
        private const string lccDefaultOtaPAssword = lccSoftAP_RemotePwd;

        // The flags of a discovery's end (LcDeviceManagerThermostat_BrutalForceEnded).
        private const int EnPassword = 1;
        private const int EnBrutalEnded = 2;
        private int events;

        private bool _isDownloading;
        private string lcLAN_IP;
        private string lcServiceCodeAutoIP;
        private string lcServiceCodeAutoSoftAP;
        private string lcServiceCodeDevice;
        private int BF_test_mode;
        private int lcTickBFUdp;
        private int WaitTimeInMs;
        private cCommissioningConfiguring WaitPageNavBack;

        /// <summary>
        /// The parameters commissioning was started with (the test address of a discovery).
        /// </summary>
        private Dictionary<string, object> Params = new Dictionary<string, object>();

        private string lcSelectedPlantId => _selectedPlantId;
        private string lcDRATAREL_SSID => lcWiFiDataSelcted?.SSID;
        private string lcDRATAREL_SSIDPSW => lcPwdWiFiSelected;
        private string lcPwdWiFi => lcPwdWiFiSelected;
        private string Dev_Password => cAppData.Instance.Dev_Password;
        // The password the device takes once it is associated: the token the cloud gave it.
        private string Dev_ToBeApplyPassword => lcSEC_TOCKEN;
        private ICustomApp _customApp => DependencyService.Get<ICustomApp>();

        private void StopSpinningOperation()
        {
            (lcCurrentPage as cPageMasterTypeContent)?.StopSpinningOperation();
        }

        /// <summary>
        /// Shows the text under the resource key and the share done (0 to 1) on the current page.
        /// </summary>
        private void StatusNotification(string key, double done)
        {
            var page = lcCurrentPage as cPageMasterTypeContent;
            page?.ShowProgress(AppResources.ResourceManager.GetString(key));
            page?.UpdateProgress((int)(done * 100));
        }

        private void SetFunctionResult(enPageFunctionResult result, Dictionary<string, object> resultParams)
        {
            (lcCurrentPage as cPageMasterTypeContent)?.SetFunctionResult(result, resultParams);
        }

        /// <summary>
        /// Hands a page's result, named under cPageProperty.PageFunctionKey, to the result handler.
        /// </summary>
        private void SetFunctionResult(enPagesType pagesType, Dictionary<string, object> resultParams)
        {
            MyPage_FunctionResult(pagesType, (enPageFunctionResult)resultParams[cPageProperty.PageFunctionKey], resultParams);
        }

        private void OnNotifyApp(enNotifyApp notifyAppType, int step, int steps, object sender)
        {
            var notifyParams = new Dictionary<string, object> { { nameof(step), step }, { nameof(steps), steps }, { nameof(sender), sender } };
            OnNotifyApp(notifyAppType, ref notifyParams);
        }

        private void CancelInUpdate()
        {
            lcDeviceManagerThermostat?.StopDiscovery();
        }

        /// <summary>
        /// Connects to the device a discovery found.
        /// </summary>
        private void ConnectToServer(string ipAddress, string macAddress)
        {
            lcIP = ipAddress;
            lcMAC2Find = macAddress;
            lcDeviceManagerThermostat.Connect(ipAddress, isWiFiChange ? Dev_Password : lccSoftAP_RemotePwd, lccSoftAP_RemotePort, false);
        }

        /// <summary>
        /// Puts the configuring page in error: the device's configuration could not be read.
        /// </summary>
        private void SetError()
        {
            (lcCurrentPage as cCommissioningConfiguring)?.SetActionInError();
        }

        /// <summary>
        /// The device took the configuration: the configuring page goes on to the end page.
        /// </summary>
        private void ApplicationParameters_Send()
        {
            SetFunctionResult(enPageFunctionResult.Commissioning_End, new Dictionary<string, object> { { "EndCommissioning", true } });
        }

        /// <summary>
        /// Sends the plant's settings the device held (PlantSetting.json) to the cloud.
        /// </summary>
        private async void TranferToCloud(string plantId)
        {
            cClientREST client = InitClientRest("CRO", lcAppData.Token, lcAppData.CurrentCulture);
            try
            {
                string json = File.ReadAllText(cMacroDevice.getInstance().GetDocumentPath() + "PlantSetting.json");
                await client.PushPlantData(int.Parse(plantId), new PlantSetting().DeserializeJSONFromString<PlantSetting>(json));
            }
            catch (Exception e)
            {
                TraceIt("TranferToCloud", e.Message, cLogger.enLoggingType.Error, e);
            }
            finally
            {
                CleanUpClientRest(ref client);
            }
        }

        /// <summary>
        /// Drops the connection and the step reached, optionally sends the app home, then runs then.
        /// </summary>
        private void ExceptionResetData(bool goHome, Action then)
        {
            lcDeviceManagerThermostat?.Disconnect();
            lcConnectionDratarelStatus = false;
            lcStatusCommissioning = enStatusCommissioning.Unknown;
            if (goHome)
            {
                Dictionary<string, object> notifyParams = null;
                OnNotifyApp(enNotifyApp.GotoHome, ref notifyParams);
            }
            then();
        }

        private void CheckedPermissionLocationAsync()
        {
            AreLocationPermissionsNeeded();
        }

        /// <summary>
        /// The phone's position, asked up to attempts times; null without a fix. PositionChanged
        /// keeps it up to date until the caller stops listening.
        /// </summary>
        private async Task<Position> GetGPSPosition(Dictionary<string, object> locationParams, int attempts)
        {
            IGeolocator geolocator = CrossGeolocator.Current;
            geolocator.PositionChanged += PositionChanged;
            for (int i = 0; i < attempts; i++)
            {
                try
                {
                    return await geolocator.GetPositionAsync();
                }
                catch (Exception e)
                {
                    TraceIt("GetGPSPosition", e.Message, cLogger.enLoggingType.Warning, e);
                }
            }
            return null;
        }

        private void PositionChanged(object sender, PositionEventArgs e)
        {
            _position = e.Position;
        }

        /// <summary>
        /// Shows the page of a step of the frame-driven flow (cCommissioning.WizardSteps).
        /// </summary>
        private void GotoPage(enPageList page, Dictionary<string, object> eventParams)
        {
            Page pageOut = null;
            if (GetPage((enPagesType)page, ref pageOut))
            {
                Device.BeginInvokeOnMainThread(() => Application.Current.MainPage = pageOut);
            }
        }
    }
}
