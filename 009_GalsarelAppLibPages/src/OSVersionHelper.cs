namespace Galsarel.App.LibPages
{
    public static class OSVersionHelper
    {
        /// <summary>
        /// The Android API level the app runs on, as the Android head gives it; 0 elsewhere.
        /// </summary>
        public static int AndroidOSVersion { get; set; }
    }
}
