/*
 * Declares the device-side contract that shared app code calls for browser, Wi-Fi, permission,
 * location, event logging and app-lifetime operations; the interface holds no state and fixes no
 * call order, so each implementation decides how these calls behave.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using Galsarel.App.Common.Helpers;
using System.Threading.Tasks;
using Galsarel.App.LibPages;

namespace Galsarel.App.Common.CustomApp
{
    public interface ICustomApp
    {
        void StartBrowser(string URL);
        bool StartWIFiSettings();
        string GetCurrentWiFI();
        /// <summary>
        /// Awaitable counterpart of GetCurrentWiFI; both hand back the current network as a string.
        /// </summary>
        Task<string> GetCurrentWifiAsync();
        int GetCurrentWiFIid();
        string GetDeviceVersion();
        string GetDeviceCountry();
        string GetDeviceLanguage();
        string GetAppVersion();
        bool IsPhonePermissionGranted();
        bool IsDataPermissionGranted();
        bool IsIgnoreBatteryPermissionGranted();
        bool RequestPhonePermission();
        bool RequestIgnoreBatteryPermission();
        bool RequestDataPermission();
        bool ShouldShowRequestPermissionRationale(enPhonePermissionTypes _PermissionType);
        bool RequestLocationPermission();
        bool RequestLocationBackgroundPermission();
        Dictionary<string, bool> AreLocationPermissionsGranted();
        LocationAuthType GetLocationPermission();
        void OpenPermissionSettings();
        void StartLocationService();
        void StopLocationService();
        void KillApp();
        /// <summary>
        /// Details and Connection default to empty strings, so a caller may log an event with only
        /// its type.
        /// </summary>
        void FirebaseLogEvent(enFirebaseEvents LogEvent, string Details = "", string Connection = "");
        void FirebaseSetPageName(string PageName);
        Dictionary<string, double> GetLastKnownLocation();
        bool IsCurrentSdkStoragePneeded();
    }

}
