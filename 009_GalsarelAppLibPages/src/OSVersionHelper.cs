namespace Galsarel.App.LibPages
{
    /// <summary>
    /// The Android version (API level) the app runs on: the Android head sets it; 0 elsewhere.
    /// </summary>
    public static class OSVersionHelper
    {
        public static int AndroidOSVersion { get; set; }
    }
}
