/*
 * Android implementation of the app's platform services: Wi-Fi identity, last known location,
 * device and app version data, runtime permission checks and requests, analytics events, and
 * launching the browser, a PDF viewer, Wi-Fi settings and app settings. Wi-Fi lookups go through
 * two matching helpers that poll the connectivity service up to three times before reading the
 * Wi-Fi connection info. Permission checks branch on the Android API level and treat everything as
 * granted before runtime permissions existed. Permission requests are fire-and-forget calls on the
 * current activity, and the user's answers arrive later through that activity. Many members catch
 * their own exceptions and return an empty, false or -1 value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Galsarel.App.Common;
using Android.Net.Wifi;
using Android.Locations;
using Galsarel.App.Common.CustomApp;
using AndroidX.Core.Content;
using Galsarel.App.Common.Thermostat;
using Android.Graphics;
using System.Net.Http;
using Plugin.CurrentActivity;
using Xamarin.Essentials;
using Android.Runtime;
using Android.Util;
using Android.Content;
using Device = Xamarin.Forms.Device;
using static Galsarel.App.Common.cAppData;
using static Galsarel.App.Common.Thermostat.Constants;
using Android.Net;
using System.IO;

using Environment = Android.OS.Environment;
using AndroidX.Core.App;
using static Galsarel.App.Common.cLogger;
using Plugin.Permissions.Abstractions;
using Plugin.DeviceInfo.Abstractions;
using DeviceInfo = Plugin.DeviceInfo.CrossDeviceInfo;
using it.calravia.thermostat;

[assembly: Xamarin.Forms.Dependency(typeof(Galsarel.App.Thermostat.Droid.cCustomApp_Android))]

namespace Galsarel.App.Thermostat.Droid
{
    /// <summary>
    /// The assembly-level Xamarin.Forms Dependency attribute registers this class, so
    /// DependencyService can supply it to shared code. Its methods work from the application
    /// context or the current activity and keep no instance state apart from the read-only
    /// permission arrays.
    /// </summary>
    public class cCustomApp_Android : cCustomApp
    {
        /// <summary>
        /// RequestPhonePermission sends all of these in one request: phone state, both location
        /// levels, external storage and the battery-optimisation exemption.
        /// </summary>
        readonly string[] _PhonePermission = { Android.Manifest.Permission.ReadPhoneState, Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation, Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.RequestIgnoreBatteryOptimizations};

        /// <summary>
        /// Kept apart from the foreground location pair; RequestLocationBackgroundPermission sends
        /// it alone.
        /// </summary>
        readonly string[] _BackgroundPermission = { Android.Manifest.Permission.AccessBackgroundLocation }; 

        /// <summary>
        /// The foreground location pair that RequestLocationPermission sends;
        /// AreLocationPermissionsGranted checks the same two.
        /// </summary>
        readonly string[] _LocationPermissions = { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation};

        /// <summary>
        /// Sent by RequestDataPermission. IsDataPermissionGranted checks back only the storage
        /// entry, and only below Android 10. The battery entry is checked through PowerManager
        /// instead.
        /// </summary>
        readonly string[] _DataPermissions = { Android.Manifest.Permission.WriteExternalStorage, Android.Manifest.Permission.RequestIgnoreBatteryOptimizations};

        /// <summary>
        /// Sent by RequestIgnoreBatteryPermission. It holds the battery-optimisation permission
        /// followed by two vendor activity names, passed as plain strings in the same request
        /// array.
        /// </summary>
        readonly string[] _IgnoreBatteryPermissions = {Android.Manifest.Permission.RequestIgnoreBatteryOptimizations, "com.huawei.systemmanager.optimize.process.ProtectActivity", "com.huawei.systemmanager/com.huawei.systemmanager.optimize.process.ProtectActivity" } ;


        /// <summary>
        /// Returns the SSID from GetWifiInfo, or an empty string when there is no connection info
        /// or any step throws. The blocking helper can hold the caller for about three seconds
        /// while the device is offline.
        /// </summary>
        public override string GetCurrentWiFI()
        {
            string wifiSSID = string.Empty;
            try
            {
                WifiInfo wifiInfo = GetWifiInfo();
                if (wifiInfo != null)
                {
                    return wifiInfo.SSID;
                }
            }

            catch (Exception)
            {

            }

            return wifiSSID;
        }


        /// <summary>
        /// Awaitable twin of GetCurrentWiFI with the same results. It is built on GetWifiInfoAsync,
        /// so the offline waits use Task.Delay without blocking the calling thread.
        /// </summary>
        public override async Task<string> GetCurrentWifiAsync()
        {            
            string ssid = string.Empty;
            try
            {
                WifiInfo wifiInfo = await GetWifiInfoAsync();
                if (wifiInfo != null)
                {
                    return wifiInfo.SSID;
                }
            }
            catch (Exception)
            {

            }

            return ssid;


        }


        /// <summary>
        /// Gives the Android network id of the current connection. -1 means no Wi-Fi info was
        /// available or the lookup threw.
        /// </summary>
        public override int GetCurrentWiFIid()
        {
            try
            {
                WifiInfo wifiInfo = GetWifiInfo();
                if (wifiInfo != null)
                {
                    return wifiInfo.NetworkId;
                }
            }
            catch (Exception)
            {

            }
            return -1;
        }


        /// <summary>
        /// Polls connectivity up to three times while offline, waiting 1.5 seconds between tries,
        /// and reads WifiManager.ConnectionInfo as soon as an active connection is reported.
        /// Offline trace: retry 0 waits and becomes 1; retry 1 waits and becomes 2; retry 2 skips
        /// the wait and becomes 3. The loop then ends and null is returned after about 3 seconds.
        /// Any exception is swallowed, and the last value of wifiInfo is returned.
        /// </summary>
        private async Task<WifiInfo> GetWifiInfoAsync()
        {
            WifiInfo wifiInfo = null;
            try
            {
                int retry = 0;

                bool isOnline;
                do
                {
                    var connectivityManager = (ConnectivityManager)Android.App.Application.Context.
                       GetSystemService(Android.Content.Context.ConnectivityService);


                    // The active network is read again on every pass, so a connection that comes
                    // up during a wait is seen on the next try.
                    NetworkInfo activeConnection = connectivityManager.ActiveNetworkInfo;
                    isOnline = (activeConnection != null) && activeConnection.IsConnected;

                    if (isOnline)
                    {
                        WifiManager wifiManager = (WifiManager)Android.App.Application.Context.
                        GetSystemService(Android.Content.Context.WifiService);

                        wifiInfo = wifiManager.ConnectionInfo;
                        // Continue jumps to the while test, which is false when online. The loop
                        // therefore ends, and the null or empty-SSID info falls through to the
                        // final return instead of being retried.
                        if (wifiInfo == null || Android.Text.TextUtils.IsEmpty(wifiInfo.SSID))
                        {
                            continue;
                        }
                        else
                        {

                            return wifiInfo;
                        }
                    }

                    else
                    {

                        // Only the first two offline passes wait, so no delay follows the third
                        // and last check.
                        if (retry < 2)
                        {
                            await Task.Delay(1500);
                        }
                        retry++;
                    }

                } while (!isOnline && retry < 3);
            }
            catch (Exception)
            {


            }

            return wifiInfo;
        }


        /// <summary>
        /// Blocking copy of GetWifiInfoAsync with the same retry logic. It waits with
        /// Task.Delay(1500).Wait(), so it stalls the calling thread for up to about three seconds
        /// when offline. A change to either copy belongs in the other too.
        /// </summary>
        private WifiInfo GetWifiInfo()
        {

            WifiInfo wifiInfo = null;
            try
            {
                int retry = 0;

                bool isOnline;
                do
                {
                    var connectivityManager = (ConnectivityManager)Android.App.Application.Context.
                       GetSystemService(Android.Content.Context.ConnectivityService);


                    NetworkInfo activeConnection = connectivityManager.ActiveNetworkInfo;
                    isOnline = (activeConnection != null) && activeConnection.IsConnected;

                    if (isOnline)
                    {
                        WifiManager wifiManager = (WifiManager)Android.App.Application.Context.
                        GetSystemService(Android.Content.Context.WifiService);

                        wifiInfo = wifiManager.ConnectionInfo;
                        if (wifiInfo == null || Android.Text.TextUtils.IsEmpty(wifiInfo.SSID))
                        {
                            continue;
                        }
                        else
                        {

                            return wifiInfo;
                        }
                    }

                    else
                    {

                        if (retry < 2)
                        {
                            Task.Delay(1500).Wait();
                        }
                        retry++;
                    }

                } while (!isOnline && retry < 3);
            }
            catch (Exception)
            {


            }

            return wifiInfo;
        }

        /// <summary>
        /// Returns the last know location o the smarthone
        /// </summary>
        public override Dictionary<string, double> GetLastKnownLocation()
        {
            // Stays empty unless a fix with an accuracy value is found, so callers must check for
            // the latitude and longitude keys rather than assume them.
            Dictionary<string, double> dictionary = new Dictionary<string, double>();
            try
            {
                LocationManager locationManager = (LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService);
                Criteria criteria = new Criteria();
                // The Criteria sets no requirements, and enabledOnly is true, so the best provider
                // among the enabled ones is chosen.
                string bestProvider = locationManager.GetBestProvider(criteria, true);
                // Returns only the cached fix and does not request a new one. When there is none,
                // location is null and the next line throws; the catch logs this and the method
                // returns an empty result.
                Android.Locations.Location location = locationManager.GetLastKnownLocation(bestProvider);
                double lat = location.Latitude;
                double lon = location.Longitude;
                // A fix without an accuracy value is dropped entirely, which leaves the dictionary
                // empty.
                if (location.HasAccuracy)
                {
                    dictionary.Add(Constants.Latitude, lat);
                    dictionary.Add(Constants.Longitude, lon);
                }
            }
            catch (Exception exc)
            {

                cLogger.TraceIt("CustomAppImplement.GetLastKnownLocation", "Error: ", enLoggingType.Exception, Utils.GetCurrentTime(), exc);
            }

            return dictionary;
        }


        /// <summary>
        /// URLs whose text contains ".pdf" anywhere go through a download-and-view path. Every
        /// other URL goes to whichever app handles ACTION_VIEW for it. Failures are logged and not
        /// reported to the caller.
        /// </summary>
        public override void StartBrowser(string URL)
        {
            try
            {
                if (URL.Contains(".pdf"))
                {
                    var uri = new System.Uri(URL);
                    var httpClient = new HttpClient(new HttpClientHandler()) { BaseAddress = uri };
                    // Blocks on .Result until the whole file has been downloaded into memory.
                    var thePdf = httpClient.GetByteArrayAsync(uri).Result;

                    // The file is saved in the public Downloads folder under the last path segment
                    // of the URL and overwrites any file of the same name; for example,
                    // ".../docs/manual.pdf" becomes Downloads/manual.pdf.
                    var folder = Environment.GetExternalStoragePublicDirectory(Environment.DirectoryDownloads).AbsolutePath;
                    var fileName = System.IO.Path.GetFileName(URL);
                    var filePath = System.IO.Path.Combine(folder, fileName);
                    File.WriteAllBytes(filePath, thePdf);

                    Java.IO.File _file = new Java.IO.File(filePath);
                    _file.SetReadable(true);
                    // Wraps the file in a content URI through the app's FileProvider authority,
                    // because another app cannot be handed a raw file path to read.
                    Android.Net.Uri fileUriActual = AndroidX.Core.Content.FileProvider.GetUriForFile(Android.App.Application.Context, "it.calravia.thermostat.fileprovider", _file);
                    Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView);
                    // SetFlags replaces all earlier flags, so after these two calls only
                    // GrantReadUriPermission is set, which lets the viewer read the content URI.
                    // AddFlags below then adds NewTask.
                    intent.SetFlags(Android.Content.ActivityFlags.ClearTop);
                    intent.SetFlags(Android.Content.ActivityFlags.GrantReadUriPermission);
                    intent.SetDataAndType(fileUriActual, "application/pdf");
                    // NewTask is required because the activity is started from the application
                    // context, not from an activity.
                    intent.AddFlags(Android.Content.ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(intent);
                }
                else
                {
                    Android.Net.Uri uri = Android.Net.Uri.Parse(URL);

                    Android.Content.Intent intent = new Android.Content.Intent(Android.Content.Intent.ActionView, uri);
                    intent.AddFlags(Android.Content.ActivityFlags.NewTask);
                    Android.App.Application.Context.StartActivity(intent);

                }

            }
            catch (Exception exc)
            {

                cLogger.TraceIt("CustomAppImplement.StartBrowser", "Error: ", enLoggingType.Exception, Utils.GetCurrentTime(), exc);
            }
        }





        /// <summary>
        /// Opens the system Wi-Fi settings screen. True means the start request was issued; false
        /// means it threw and the error was logged.
        /// </summary>
        public override bool StartWIFiSettings()
        {
            try
            {
                Android.Content.Intent intent = new Android.Content.Intent(Android.Provider.Settings.ActionWifiSettings);
                intent.AddFlags(Android.Content.ActivityFlags.NewTask);
                Android.App.Application.Context.StartActivity(intent);
                return true;
            }
            catch (Exception ex)
            {

                cLogger.TraceIt("CustomAppImplement.StartWIFiSettings", "Error: ", enLoggingType.Exception, Utils.GetCurrentTime(), ex);
                return false;
            }
        }



        /// <summary>
        /// Returns the Android release string, such as "12", or an empty string on failure.
        /// </summary>
        public override string GetDeviceVersion()
        {
            try
            {
                string V = Android.OS.Build.VERSION.Release;                
                return V;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Country here and language below come from the JVM default locale, so they follow the
        /// device locale at the time of the call.
        /// </summary>
        public override string GetDeviceCountry()
        {
            try
            {
                return (Java.Util.Locale.Default.Country);
            }
            catch
            {
                return "";
            }
        }

        public override string GetDeviceLanguage()
        {
         
            try
            {                
                return (Java.Util.Locale.Default.Language);
            }
            catch
            {
                return "";
            }
        }


        public override string GetAppVersion()
        {
            try
            {
                var context = Android.App.Application.Context;

                var appVersion = context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;

                string appVersionString = "";
                try
                {
                    appVersionString = string.Format("{0}.{1}.{2}", appVersion.Split(new Char[] { '.' })[0], appVersion.Split(new Char[] { '.' })[1], appVersion.Split(new Char[] { '.' })[2]);
                }
                catch { }

                return appVersionString;

            }
            catch
            {
                return "";
            }
        }



        /// <summary>
        /// Below Android 6, permissions are granted at install, so true is returned without a
        /// check. When READ_PHONE_STATE is granted, the method also calls SetDeviceName, so every
        /// successful check also saves app data.
        /// </summary>
        public override bool IsPhonePermissionGranted()
        {
            try
            {

                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
                {

                    if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.ReadPhoneState) != Android.Content.PM.Permission.Granted)
                    {                     
                        return false;
                    }
                    else
                    {
                        //useful to set DeviceInfo before it is used
                        SetDeviceName();
                        return true;
                    }
                }
                else
                {
                    return true;
                }

            }
            catch (Exception)
            {
                return false;
            }

        }


        /// <summary>
        /// Checks storage only when IsCurrentSdkStoragePneeded says it is needed, which is below
        /// Android 10. On Android 10 and later, and below Android 6, it reports true without
        /// checking.
        /// </summary>
        public override bool IsDataPermissionGranted()
        {
            try
            {

                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
                {
                    if (IsCurrentSdkStoragePneeded())
                    {

                        if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.WriteExternalStorage) != Android.Content.PM.Permission.Granted)
                        {

                            return false;
                        }

                        return true;
                    }
                    else
                    {
                        return true;
                    }
                }
                else
                {
                    return true;
                }

            }
            catch (Exception)
            {
                return false;
            }

        }
        /// <summary>
        /// Uses PowerManager to see whether the app is already exempt from battery optimisation. A
        /// missing PowerManager counts as not exempt. Versions before Android 6 lack the feature
        /// and count as exempt.
        /// </summary>
        public override bool IsIgnoreBatteryPermissionGranted()
        {
            try
            {
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
                {
                    var powerManager = (Android.OS.PowerManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.PowerService);
                    if (powerManager == null || !powerManager.IsIgnoringBatteryOptimizations(Android.App.Application.Context.PackageName))
                        {
                    
                            return false;
                    
                        }

                        return true;                   
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }



        /// <summary>
        /// Runs MainActivity.SetDeviceIdDescri and then saves cAppData.Instance through
        /// Settings.SaveAppData. Only IsPhonePermissionGranted calls it, after the phone permission
        /// is confirmed.
        /// </summary>
        private void SetDeviceName()
        {

            MainActivity.SetDeviceIdDescri();
            Settings.SaveAppData(cAppData.Instance);
        }


        /// <summary>
        /// Logs first, because killing the process ends it at once and nothing after that call
        /// runs.
        /// </summary>
        public override void KillApp()
        {
            cLogger.TraceIt("cCustomApp", "KillApp", enLoggingType.Info, Utils.GetCurrentTime());
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
        }

        /// <summary>
        /// Does nothing when analytics are disabled. Otherwise it logs an event named after the
        /// enum value, with Details and Connection as string parameters that default to empty.
        /// </summary>
        public override void FirebaseLogEvent(enFirebaseEvents LogEvent, string Details = "", string Connection = "")
        {
            if (cGlobalConst.isAnalyticsEnabled)
            {
                Firebase.Analytics.FirebaseAnalytics firebaseAnalytics = Firebase.Analytics.FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);

                var bundle = new Android.OS.Bundle();
                bundle.PutString("Details", Details);
                bundle.PutString("Connection", Connection);

                firebaseAnalytics.LogEvent(LogEvent.ToString(), bundle);
            }
        }



        /// <summary>
        /// Sets both the screen name and the screen class to PageName on the current activity,
        /// again only when analytics are enabled.
        /// </summary>
        public override void FirebaseSetPageName(string PageName)
        {
            if (cGlobalConst.isAnalyticsEnabled)
            {
 
                Firebase.Analytics.FirebaseAnalytics firebaseAnalytics = Firebase.Analytics.FirebaseAnalytics.GetInstance(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity);
                firebaseAnalytics.SetCurrentScreen(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, PageName, PageName);

            }
        }



        /// <summary>
        /// Request code 0 comes back with the user's answer in the activity's permission result
        /// callback. A true result only means the request was sent, not that anything was granted.
        /// </summary>
        public override bool RequestPhonePermission()
        {
            try
            {

                int PermissionKey = 0;
                ActivityCompat.RequestPermissions(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, _PhonePermission, PermissionKey);

                return true;
            }
            catch (Exception ex)
            {

                cLogger.TraceIt("cCustomApp.RequestPhonePermission", "Exception :", enLoggingType.Exception, Utils.GetCurrentTime(), ex);

                return false;
            }

        }

        /// <summary>
        /// Builds a map keyed "CoarseLocation", "FineLocation" and "BackgroundLocation".
        /// FineLocation is checked only when coarse is denied, so when coarse is granted that key
        /// is absent. BackgroundLocation appears only on Android 10 and later. Below Android 6,
        /// both foreground keys are true. An exception returns whatever entries were added so far.
        /// </summary>
        public override Dictionary<string, bool> AreLocationPermissionsGranted()
        {
            Dictionary<string, bool> retVal = new Dictionary<string, bool>();

            try
            {
                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.M)
                {

                    if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.AccessCoarseLocation) != Android.Content.PM.Permission.Granted)
                    {
                        retVal.Add("CoarseLocation", false);
                        if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.AccessFineLocation) != Android.Content.PM.Permission.Granted)
                        {
                            retVal.Add("FineLocation", false);
                        }
                        else
                        {
                            retVal.Add("FineLocation", true);
                        }

                    }
                    else
                    {
                        retVal.Add("CoarseLocation", true);

                    }

                    // Background location is a separate permission from Android 10 (Q) on. Before
                    // that it is not added, and GetLocationPermission treats its absence as
                    // granted.
                    if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.Q)
                    {
                        if (ContextCompat.CheckSelfPermission(Android.App.Application.Context, Android.Manifest.Permission.AccessBackgroundLocation) != Android.Content.PM.Permission.Granted)
                        {
                            retVal.Add("BackgroundLocation", false);

                        }
                        else
                        {
                            retVal.Add("BackgroundLocation", true);

                        }
                    }
                }
                else
                {
                    retVal.Add("FineLocation", true);
                    retVal.Add("CoarseLocation", true);

                }

                return retVal;

            }
            catch (Exception)
            {
                return retVal;
            }

        }

        /// <summary>
        /// Always with the background permission (implied before Android 10), WhenInUse with the
        /// foreground ones only, Never without them.
        /// </summary>
        public override LocationAuthType GetLocationPermission()
        {
            // A missing key counts as false for the foreground pair, so coarse granted with no
            // FineLocation key still passes. Example: Android 11 with coarse granted and
            // background denied gives WhenInUse.
            Dictionary<string, bool> granted = AreLocationPermissionsGranted();
            if (!granted.GetValueOrDefault("CoarseLocation") && !granted.GetValueOrDefault("FineLocation"))
            {
                return LocationAuthType.Never;
            }
            return granted.GetValueOrDefault("BackgroundLocation", true) ? LocationAuthType.Always : LocationAuthType.WhenInUse;
        }

        /// <summary>
        /// Uses request code 1, the same as RequestLocationPermission, so the result callback
        /// cannot tell the two requests apart by code alone.
        /// </summary>
        public override bool RequestLocationBackgroundPermission()
        {
            try
            {
                int PermissionKey = 1;
                ActivityCompat.RequestPermissions(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, _BackgroundPermission, PermissionKey);



                return true;
            }
            catch (Exception ex)
            {

                cLogger.TraceIt("cCustomApp.RequestLocationPermission", "Exception :", enLoggingType.Exception, Utils.GetCurrentTime(), ex);

                return false;
            }

        }

        /// <summary>
        /// Asks for coarse and fine location together under request code 1.
        /// </summary>
        public override bool RequestLocationPermission()
        {
            try
            {
                int PermissionKey = 1;
                ActivityCompat.RequestPermissions(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, _LocationPermissions, PermissionKey);



                return true;
            }
            catch (Exception ex)
            {

                cLogger.TraceIt("cCustomApp.RequestLocationPermission", "Exception :", enLoggingType.Exception, Utils.GetCurrentTime(), ex);

                return false;
            }

        }

        /// <summary>
        /// Request code 2, covering storage and the battery-optimisation exemption.
        /// </summary>
        public override bool RequestDataPermission()
        {
            try
            {
                int PermissionKey = 2;
                ActivityCompat.RequestPermissions(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, _DataPermissions, PermissionKey);



                return true;
            }
            catch (Exception ex)
            {

                cLogger.TraceIt("cCustomApp.RequestDataPermission", "Exception :", enLoggingType.Exception, Utils.GetCurrentTime(), ex);

                return false;
            }

        }

        /// <summary>
        /// Request code 3.
        /// </summary>
        public override bool RequestIgnoreBatteryPermission()
        {
            try
            {

              int  PermissionKey = 3;
                ActivityCompat.RequestPermissions(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, _IgnoreBatteryPermissions, PermissionKey);



                return true;
            }
            catch (Exception ex)
            {

                cLogger.TraceIt("cCustomApp.RequestIgnoreBatteryPermission", "Exception :", enLoggingType.Exception, Utils.GetCurrentTime(), ex);

                return false;
            }


        }
        /// <summary>
        /// Maps a permission type to Android's rationale flag, which is true when the user has
        /// denied the permission before without blocking further prompts. The Location case needs
        /// every listed permission to have the flag, including background location from API 29.
        /// Unknown types return false.
        /// </summary>
        public override bool ShouldShowRequestPermissionRationale(enPhonePermissionTypes _PermissionType)
        {
            switch (_PermissionType)
            {

                case enPhonePermissionTypes.Phone:
                    return RequestPermissionRationale(Android.Manifest.Permission.ReadPhoneState);
                case enPhonePermissionTypes.FineLocation:
                    return RequestPermissionRationale(Android.Manifest.Permission.AccessFineLocation);
                case enPhonePermissionTypes.CoarseLocation:
                    return RequestPermissionRationale(Android.Manifest.Permission.AccessCoarseLocation);
                case enPhonePermissionTypes.Location:
                    if ((int)Android.OS.Build.VERSION.SdkInt >= 29)
                    {
                        return RequestPermissionRationale(Android.Manifest.Permission.AccessFineLocation) &&
                    RequestPermissionRationale(Android.Manifest.Permission.AccessCoarseLocation) &&
                    RequestPermissionRationale(Android.Manifest.Permission.AccessBackgroundLocation);
                    }
                    else
                    {
                        return RequestPermissionRationale(Android.Manifest.Permission.AccessFineLocation) &&
                    RequestPermissionRationale(Android.Manifest.Permission.AccessCoarseLocation);
                    }
                case enPhonePermissionTypes.BackgroundLocation:
                    return RequestPermissionRationale(Android.Manifest.Permission.AccessBackgroundLocation);

                case enPhonePermissionTypes.Data:
                    return RequestPermissionRationale(Android.Manifest.Permission.WriteExternalStorage);
                default:
                    return false;
            }
        }

        /// <summary>
        /// True only below Android 10 (Q), which are the versions on which IsDataPermissionGranted
        /// checks the external storage permission.
        /// </summary>
        public override bool IsCurrentSdkStoragePneeded()
        {
            bool retVal = false;

            if (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.Q)
            {
                retVal = true;
            }

            return retVal;
        }

        /// <summary>
        /// Asks ActivityCompat using the current activity, so it relies on an activity being
        /// available.
        /// </summary>
        private bool RequestPermissionRationale(string _PermissionType)
        {


            return ActivityCompat.ShouldShowRequestPermissionRationale(Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity, _PermissionType);
        }




        /// <summary>
        /// Chooses the MainActivity scheduler helper by API level: the OldTv variant below 21, the
        /// other from 21 on. StopLocationService uses the same test, so each stop matches the
        /// start.
        /// </summary>
        public override void StartLocationService()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt < 21)//LOLLIPOP
            {
                MainActivity.StartJobSchedulerForLocOldTv();                
            }
            else
            {
                MainActivity.StartJobSchedulerForLoc();                
            }
        }

        public override void StopLocationService()
        {
            if ((int)Android.OS.Build.VERSION.SdkInt < 21)//LOLLIPOP
            {
                MainActivity.StopJobSchedulerForLocOldTv();


            }
            else
            {
                MainActivity.StopJobSchedulerForLoc();
            }
        }

        /// <summary>
        /// Opens this app's page in system settings, where the user can grant permissions that were
        /// denied permanently. NewTask is added, and nothing happens when there is no current
        /// activity.
        /// </summary>
        public override void OpenPermissionSettings()
        {
            Intent settingsIntent = new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName));
            settingsIntent.AddCategory(Intent.CategoryDefault);            
            settingsIntent.AddFlags(ActivityFlags.NewTask);
            var activity = CrossCurrentActivity.Current.Activity;
            activity?.StartActivity(settingsIntent);
        }



    }
}
