// Stand-in for Mono.Android's Android.Content.PM package information and the manifest values the
// app's [Activity] sets. The app's version name is the version of its assembly.
using System;
using System.Reflection;
using Android.App;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum ScreenOrientation
    {
        Portrait = 1
    }

    [Flags]
    public enum PackageInfoFlags
    {
    }

    public sealed class PackageInfo : Java.Lang.Object
    {
        internal PackageInfo(string versionName)
        {
            VersionName = versionName;
        }

        public string VersionName { get; }
    }

    public class PackageManager : Java.Lang.Object
    {
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != Application.Package)
            {
                throw new Java.Lang.Exception("android.content.pm.PackageManager$NameNotFoundException: " + packageName);
            }
            var app = Application.App;
            return new PackageInfo(app?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion ?? app?.GetName().Version?.ToString());
        }
    }
}
