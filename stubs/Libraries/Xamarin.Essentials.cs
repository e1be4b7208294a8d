// Stand-in for the Xamarin.Essentials members the app calls (the served package throws on every
// device call here): version tracking, kept in the app's settings file (see Plugin.Settings.cs).
using System.Linq;
using System.Reflection;
using Plugin.Settings;

namespace Xamarin.Essentials
{
    public static class VersionTracking
    {
        const string VersionsKey = "VersionTracking.Versions";

        // The app's version is the version of the program that runs it.
        static readonly string currentVersion = Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "";

        static VersionTracking()
        {
            var versions = (FileSettings.Get(VersionsKey) ?? "").Split('|', System.StringSplitOptions.RemoveEmptyEntries);
            IsFirstLaunchForCurrentVersion = !versions.Contains(currentVersion);
            if (IsFirstLaunchForCurrentVersion)
                FileSettings.Set(VersionsKey, string.Join("|", versions.Append(currentVersion)));
        }

        public static bool IsFirstLaunchForCurrentVersion { get; }

        // The versions are recorded when the class is first used.
        public static void Track()
        {
        }
    }
}
