// Stand-in for Mono.Android's Android.OS.Build and BuildVersionCodes: this device runs Android 10 (API 29),
// or the API level of the setting GALSAREL_ANDROID_SDK (e.g. 28, Android 9).
namespace Android.OS
{
    public enum BuildVersionCodes
    {
        LollipopMr1 = 22,
        M = 23,
        O = 26,
        Q = 29
    }

    public static class Build
    {
        public static class VERSION
        {
            public static string Release => "10";

            public static BuildVersionCodes SdkInt => (BuildVersionCodes)int.Parse(System.Environment.GetEnvironmentVariable("GALSAREL_ANDROID_SDK") ?? "29");
        }
    }
}
