// Stand-in for Mono.Android's Android.Content.Context, the base of the application, activities and
// services: the device's system services (one of each per process), broadcast receivers, and
// starting activities, which this device records instead of opening (browser, settings pages...).
using System.Collections.Generic;
using Android.App;
using Android.App.Job;
using Android.Content.PM;
using Android.Content.Res;
using Android.Locations;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string WifiService = "wifi";

        static readonly Dictionary<string, Java.Lang.Object> services = new Dictionary<string, Java.Lang.Object>
        {
            [ConnectivityService] = new ConnectivityManager(),
            [LocationService] = new LocationManager(),
            [NotificationService] = new NotificationManager(),
            [PowerService] = new PowerManager(),
            [WifiService] = new WifiManager(),
            ["jobscheduler"] = new JobScheduler()
        };

        static readonly List<KeyValuePair<BroadcastReceiver, IntentFilter>> receivers = new List<KeyValuePair<BroadcastReceiver, IntentFilter>>();

        // Every intent an activity was started with, oldest first.
        public static readonly List<Intent> StartedActivities = new List<Intent>();

        protected Context()
        {
        }

        protected Context(System.IntPtr javaReference, Runtime.JniHandleOwnership transfer) : base(javaReference, transfer)
        {
        }

        public AssetManager Assets { get; } = new AssetManager();

        public ContentResolver ContentResolver { get; } = new ContentResolver();

        public PackageManager PackageManager { get; } = new PackageManager();

        public string PackageName => Application.Package;

        public Java.Lang.Object GetSystemService(string name) => services.TryGetValue(name, out var service) ? service : null;

        public void StartActivity(Intent intent)
        {
            lock (StartedActivities)
            {
                StartedActivities.Add(intent);
            }
        }

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers)
            {
                receivers.Add(new KeyValuePair<BroadcastReceiver, IntentFilter>(receiver, filter));
            }
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                receivers.RemoveAll(r => r.Key == receiver);
            }
        }

        // Delivers a broadcast to the receivers registered for its action, on the main thread.
        internal static void SendBroadcast(Intent intent)
        {
            List<BroadcastReceiver> targets;
            lock (receivers)
            {
                targets = receivers.FindAll(r => r.Value.Action == intent.Action).ConvertAll(r => r.Key);
            }
            foreach (var receiver in targets)
            {
                Looper.OnMainThread(() => receiver.OnReceive(Application.Context, intent));
            }
        }
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }
}

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
    }
}
