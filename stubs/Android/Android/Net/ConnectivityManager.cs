// Stand-in for Mono.Android's Android.Net connectivity (ConnectivityManager, Network, NetworkInfo) and
// Uri. The phone's network is its Wi-Fi (see WifiManager): connected while the Wi-Fi is, unless the
// setting GALSAREL_NETWORK is "none" (as for Plugin.Connectivity's stand-in).
using Android.Content;
using Android.Net.Wifi;

namespace Android.Net
{
    public enum ConnectivityType
    {
        Mobile = 0,
        Wifi = 1
    }

    public sealed class Network : Java.Lang.Object
    {
        internal Network()
        {
        }
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo()
        {
        }

        public bool IsConnected => true;

        public ConnectivityType Type => ConnectivityType.Wifi;

        public string TypeName => "WIFI";
    }

    public class ConnectivityManager : Java.Lang.Object
    {
        readonly Network wifi = new Network();

        internal ConnectivityManager()
        {
        }

        bool Connected => System.Environment.GetEnvironmentVariable("GALSAREL_NETWORK") != "none" && ((WifiManager)App.Application.Context.GetSystemService(Context.WifiService)).IsConnected;

        public NetworkInfo ActiveNetworkInfo => Connected ? new NetworkInfo() : null;

        public Network[] GetAllNetworks() => Connected ? new[] { wifi } : new Network[0];

        public NetworkInfo GetNetworkInfo(Network network) => network == wifi && Connected ? new NetworkInfo() : null;

        // There is one network, which the process uses already.
        public bool BindProcessToNetwork(Network network) => true;

        public static bool SetProcessDefaultNetwork(Network network) => true;
    }

    public sealed class Uri : Java.Lang.Object
    {
        readonly string uriString;

        Uri(string uriString)
        {
            this.uriString = uriString;
        }

        public static Uri Parse(string uriString) => new Uri(uriString);

        public override string ToString() => uriString;
    }
}
