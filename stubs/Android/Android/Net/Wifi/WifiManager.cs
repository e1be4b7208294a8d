// Stand-in for Mono.Android's Android.Net.Wifi: the phone's Wi-Fi. It starts connected to the network
// named by the setting GALSAREL_WIFI_SSID (saved as network 0; without it, to a network whose name
// it cannot tell, "<unknown ssid>"). The networks in range are that one and those of the setting
// GALSAREL_WIFI_NETWORKS (names separated by ';'), e.g. a thermostat's "WiFi thermostat 12-b0-f6".
// Enabling a saved network in range connects to it; switched off and on, the Wi-Fi comes back to
// the network it was on; a scan reports the networks in range to the receivers of SCAN_RESULTS. As on
// Android 6 and later, the app removes only the networks it added itself; the user's (the first, and
// those a run or test joins with JoinInSettings, as the user does in the phone's settings) stay saved.
using System.Collections.Generic;
using System.Linq;
using Android.Content;

namespace Android.Net.Wifi
{
    public enum AuthAlgorithmType { Open = 0, Shared = 1 }

    public enum GroupCipherType { Wep40 = 0, Wep104 = 1, Tkip = 2, Ccmp = 3 }

    public enum KeyManagementType { None = 0, WpaPsk = 1 }

    public enum PairwiseCipherType { Tkip = 1, Ccmp = 2 }

    public enum ProtocolType { Wpa = 0, Rsn = 1 }

    public enum WifiStatus { Current = 0, Disabled = 1, Enabled = 2 }

    public class WifiConfiguration : Java.Lang.Object
    {
        // The network's name in double quotes.
        public string Ssid { get; set; }
        public int NetworkId { get; set; } = -1;
        public string PreSharedKey { get; set; }
        public int Priority { get; set; }
        public WifiStatus StatusField { get; set; }
        public string[] WepKeys { get; } = new string[4];
        public int WepTxKeyIndex { get; set; }
        public Java.Util.BitSet AllowedAuthAlgorithms { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedGroupCiphers { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedKeyManagement { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedPairwiseCiphers { get; } = new Java.Util.BitSet();
        public Java.Util.BitSet AllowedProtocols { get; } = new Java.Util.BitSet();
    }

    public class ScanResult : Java.Lang.Object
    {
        internal ScanResult(string ssid)
        {
            Ssid = ssid;
        }

        public string Ssid { get; }

        public string Capabilities => "[ESS]";
    }

    public class WifiInfo : Java.Lang.Object
    {
        internal WifiInfo(string ssid, int networkId)
        {
            SSID = ssid;
            NetworkId = networkId;
        }

        // The network's name in double quotes, or "<unknown ssid>".
        public string SSID { get; }

        public int NetworkId { get; }
    }

    public class WifiManager : Java.Lang.Object
    {
        public const string ScanResultsAvailableAction = "android.net.wifi.SCAN_RESULTS";

        const string UnknownSsid = "<unknown ssid>";

        readonly object locker = new object();
        readonly List<WifiConfiguration> configured = new List<WifiConfiguration>();
        readonly HashSet<int> addedByApp = new HashSet<int>();
        readonly string homeSsid = System.Environment.GetEnvironmentVariable("GALSAREL_WIFI_SSID");
        bool enabled = true;
        bool connected = true;
        int currentId = -1;
        int nextId;

        internal WifiManager()
        {
            if (homeSsid != null)
            {
                currentId = Save(new WifiConfiguration { Ssid = "\"" + homeSsid + "\"" });
            }
        }

        internal bool IsConnected => enabled && connected;

        IEnumerable<string> InRange()
        {
            var others = (System.Environment.GetEnvironmentVariable("GALSAREL_WIFI_NETWORKS") ?? "").Split(';', System.StringSplitOptions.RemoveEmptyEntries);
            return enabled ? others.Prepend(homeSsid).Where(s => s != null).Distinct() : Enumerable.Empty<string>();
        }

        public IList<WifiConfiguration> ConfiguredNetworks
        {
            get
            {
                lock (locker)
                {
                    return configured.ToList();
                }
            }
        }

        public WifiInfo ConnectionInfo
        {
            get
            {
                lock (locker)
                {
                    var network = IsConnected ? configured.Find(c => c.NetworkId == currentId) : null;
                    return new WifiInfo(network?.Ssid ?? UnknownSsid, IsConnected ? currentId : -1);
                }
            }
        }

        public IList<ScanResult> ScanResults => InRange().Select(s => new ScanResult(s)).ToList();

        public int AddNetwork(WifiConfiguration config)
        {
            lock (locker)
            {
                addedByApp.Add(Save(config));
                return config.NetworkId;
            }
        }

        int Save(WifiConfiguration config)
        {
            lock (locker)
            {
                config.NetworkId = nextId++;
                configured.Add(config);
                return config.NetworkId;
            }
        }

        // The user joins a network in the phone's settings: it is saved as the user's (unless saved already) and
        // connected to when in range.
        public bool JoinInSettings(string ssid)
        {
            lock (locker)
            {
                var network = configured.Find(c => c.Ssid == "\"" + ssid + "\"");
                return EnableNetwork(network?.NetworkId ?? Save(new WifiConfiguration { Ssid = "\"" + ssid + "\"" }), true);
            }
        }

        public bool RemoveNetwork(int netId)
        {
            lock (locker)
            {
                if (!addedByApp.Remove(netId))
                {
                    return false;
                }
                if (netId == currentId)
                {
                    connected = false;
                }
                return configured.RemoveAll(c => c.NetworkId == netId) > 0;
            }
        }

        // Connects to the saved network when asked to and it is in range.
        public bool EnableNetwork(int netId, bool attemptConnect)
        {
            lock (locker)
            {
                var network = configured.Find(c => c.NetworkId == netId);
                if (network == null)
                {
                    return false;
                }
                if (attemptConnect && InRange().Contains(network.Ssid.Trim('"')))
                {
                    currentId = netId;
                    connected = true;
                }
                return true;
            }
        }

        public bool Disconnect()
        {
            lock (locker)
            {
                connected = false;
                return true;
            }
        }

        public bool Reconnect() => EnableNetwork(currentId, true);

        public bool SetWifiEnabled(bool enabled)
        {
            lock (locker)
            {
                this.enabled = enabled;
            }
            return true;
        }

        public bool StartScan()
        {
            Context.SendBroadcast(new Intent(ScanResultsAvailableAction));
            return true;
        }
    }
}
