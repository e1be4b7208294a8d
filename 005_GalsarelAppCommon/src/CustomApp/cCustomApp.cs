/*
 * Abstract base for the platform-specific app services behind ICustomApp. It declares browser and
 * Wi-Fi access, device and app information, permission checks and requests, the location service,
 * analytics logging, app termination and the last known location. All of these are abstract
 * members, so each platform subclass must implement every one of them.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Galsarel.App.Common.CustomApp
{
    public abstract class cCustomApp : ICustomApp
    {
        public abstract void StartBrowser(string URL);

        public abstract bool StartWIFiSettings();

        public abstract string GetCurrentWiFI();

        public abstract Task<string> GetCurrentWifiAsync();

        public abstract int GetCurrentWiFIid();

        public abstract string GetDeviceVersion();

        public abstract string GetDeviceCountry();

        public abstract string GetDeviceLanguage();

        public abstract string GetAppVersion();

        public abstract bool IsPhonePermissionGranted();

        public abstract bool IsDataPermissionGranted();

        public abstract bool IsIgnoreBatteryPermissionGranted();

        /// <summary>
        /// Returns a map from name to granted state, and the implementing subclass chooses the
        /// keys.
        /// </summary>
        public abstract Dictionary<string, bool> AreLocationPermissionsGranted();

        public abstract LocationAuthType GetLocationPermission();

        public abstract bool RequestPhonePermission();

        public abstract bool RequestIgnoreBatteryPermission();

        public abstract bool RequestDataPermission();

        public abstract bool RequestLocationPermission();

        public abstract bool RequestLocationBackgroundPermission();

        public abstract bool ShouldShowRequestPermissionRationale(enPhonePermissionTypes _PermissionType);

        public abstract void OpenPermissionSettings();

        public abstract void StartLocationService();

        public abstract void StopLocationService();

        public abstract void KillApp();

        /// <summary>
        /// Details and Connection default to empty strings when they are omitted.
        /// </summary>
        public abstract void FirebaseLogEvent(enFirebaseEvents LogEvent, string Details = "", string Connection = "");

        public abstract void FirebaseSetPageName(string PageName);

        /// <summary>
        /// Location values come back keyed by name, and the subclass decides the key set.
        /// </summary>
        public abstract Dictionary<string, double> GetLastKnownLocation();

        public abstract bool IsCurrentSdkStoragePneeded();
    }
}
