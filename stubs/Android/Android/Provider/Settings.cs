// Stand-in for Mono.Android's Android.Provider.Settings: the settings pages' actions, and the device's
// settings the app reads. The device's name is this machine's; other settings are unset (null).
using Android.Content;

namespace Android.Provider
{
    public static class Settings
    {
        public const string ActionApplicationDetailsSettings = "android.settings.APPLICATION_DETAILS_SETTINGS";
        public const string ActionRequestIgnoreBatteryOptimizations = "android.settings.REQUEST_IGNORE_BATTERY_OPTIMIZATIONS";
        public const string ActionWifiSettings = "android.settings.WIFI_SETTINGS";

        static string Get(string name) => name == "device_name" || name == "bluetooth_name" ? System.Environment.MachineName : null;

        public static class Global
        {
            public static string GetString(ContentResolver resolver, string name) => Get(name);
        }

        public static class Secure
        {
            public static string GetString(ContentResolver resolver, string name) => Get(name);
        }
    }
}
