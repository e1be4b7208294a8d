/*
 * Manages the phone's saved Wi-Fi configurations so the app can join either a thermostat's own
 * open access point or a WPA network, and is registered as the Xamarin.Forms dependency for
 * IWifiMan. SetNetworkSsid looks up or builds a WifiConfiguration (GetWifiConfiguration), adds it
 * (AddNet), enables it (EnableNet) and then confirms the connection by SSID and network id
 * (WaitForNetwork). Scanning registers a BroadcastReceiver that fills the static wiFiNetworks
 * dictionary and signals the static autoEvent; the wait methods also use that event for timed
 * pauses, so a scan and a wait share one signal. Saved SSIDs are always compared in Android's
 * quoted form, so Home is matched as "\"Home\"". Exceptions are caught and logged through TraceIt,
 * and callers get false, -1, null or an empty string instead.
 */
using Android;
using Android.Content;
using Android.Net;
using Android.Net.Wifi;
using Android.OS;
using Android.Runtime;
using Galsarel.App.Common;
using Galsarel.App.Common.Helpers;
using Galsarel.App.Common.Thermostat;
using Galsarel.App.Thermostat.Droid.Helpers;
using Java.IO;
using Java.Lang.Reflect;
using Java.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;

[assembly: Xamarin.Forms.Dependency(typeof(Galsarel.App.Thermostat.Droid.Helpers.WifiMan))]

namespace Galsarel.App.Thermostat.Droid.Helpers
{
    public class WifiMan : IWifiMan
    {
        /// <summary>
        /// Shared by every instance and by the nested receiver: WifiReceiver sets it when scan
        /// results arrive, and WaitForNetwork's background task sets it when it finishes. Each wait
        /// calls Reset first so that a signal left over from an earlier scan or wait cannot end the
        /// new wait at once.
        /// </summary>
        public static AutoResetEvent autoEvent = new AutoResetEvent(false);
        /// <summary>
        /// Picks the security block in GetWifiConfiguration; Wpa and Wpa2 share one case and give
        /// identical configurations.
        /// </summary>
        private enum wifiNetType { ThermostatSap=0, Wpa=1, Wep=2, Wpa2=3 }
        /// <summary>
        /// Written by the background task in WaitForNetwork(string, int) and read by the calling
        /// thread after its wait ends.
        /// </summary>
        bool networkFound = false;
        /// <summary>
        /// Static so that the nested WifiReceiver can reach them; every constructor call overwrites
        /// wifiManager for all instances.
        /// </summary>
        static WifiReceiver wifiReceiver;
        static WifiManager wifiManager;
        cCustomApp_Android cCustom = new cCustomApp_Android();
        /// <summary>
        /// Timeout in milliseconds for a scan, and the pause between reconnect attempts in both
        /// WaitForNetwork overloads.
        /// </summary>
        int changeNetDelay = 10000;
        public WifiMan()
        {
            wifiManager = (WifiManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.WifiService);
        }

        /// <summary>
        /// Does not test the password against the network. It only adds a WPA configuration when no
        /// saved configuration has this SSID, and it returns true whenever no exception escapes,
        /// whatever AddNet returns.
        /// </summary>
        public bool CheckNetworkSsidPwd(string ssid, string password)
        {
            string method = "CheckNetworkSsidPwd";

            TraceIt(method, $"Skip credentials check, create configuration if missing..", Common.cLogger.enLoggingType.Info);

            try
            {
                WifiConfiguration wfConfig = findWifiNetworkConf(ssid);
                // Built on every call but used only when no saved configuration was found.
                var wpaConfiguration = GetWifiConfiguration(wifiNetType.Wpa, ssid, password);
                if (wfConfig == null)
                {
                    TraceIt(method, $"Adding WifiNet {ssid}", Common.cLogger.enLoggingType.Info);
                    AddNet(wpaConfiguration);
                }
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Returns the highest Priority among saved configurations, or 0 when there are none or the
        /// lookup throws. SetNetworkSsid gives the thermostat configuration this value, so it ties
        /// with the current highest rather than exceeding it.
        /// </summary>
        int FindMaxWifiConfPriority()
        {
            int prio = 0;
            try
            {
                WifiConfiguration wfConfig = new WifiConfiguration();
                foreach (WifiConfiguration network in wifiManager.ConfiguredNetworks)
                {
                    if(network.Priority>prio)
                        prio = network.Priority;
                }

            }
            catch (Exception ex)
            {
                TraceIt("FindMaxWifiConfPriority", $"Error searching WifiNet config: ", Common.cLogger.enLoggingType.Error, ex);
            }

            return prio;
        }

        /// <summary>
        /// EnableNetwork's second argument asks Android to disable the other saved networks. Each
        /// pass tries twice, 2 s apart, and the loop allows up to 4 passes, so a network that never
        /// enables costs 8 calls and about 16 s. On success Reconnect makes the phone associate
        /// with the enabled network.
        /// </summary>
        bool EnableNet(int netId,bool tryConnect)
        {

            string method = "EnableNetwork";

            bool ret = false;
            int retry = 0;
            do
            {

                try
                {
                    ret = wifiManager.EnableNetwork(netId, true);

                    if (!ret)
                    {
                        Task.Delay(2000).Wait();
                        ret = wifiManager.EnableNetwork(netId, true);
                    }

                    if (ret)
                    {
                        TraceIt(method, $"Wifi net correctly set!", Common.cLogger.enLoggingType.Info);
                        wifiManager.Reconnect();
                    }
                    else
                    {
                        TraceIt(method, $"Can't set Wifi net!", Common.cLogger.enLoggingType.Info);
                    }
                }

                catch (Exception e)
                {
                    TraceIt(method, $"Can't set Wifi net!", Common.cLogger.enLoggingType.Error, e);
                }
                retry++;
            } while (!ret && retry < 4);

            return ret;
        }

        /// <summary>
        /// Returns the new network id, -1 on failure, or 1 when the phone is already on a network
        /// whose SSID contains the configuration's quoted Ssid. That 1 only marks success and is
        /// not a real id. Up to 4 passes are made, and each pass repeats the already-connected
        /// check first.
        /// </summary>
        int AddNet(WifiConfiguration wifiConfiguration)
        {
            string method = "AddNet";
            int res = -1;
            var retry = 0;

            do
            {

                if (getCurrentWifiSSID().Contains(wifiConfiguration.Ssid))
                {
                    return 1;
                }

                //Q:29 can't add network
                if ((int)Build.VERSION.SdkInt >= 29)
                    return -1;

                try
                {
                    res = wifiManager.AddNetwork(wifiConfiguration);
                    // A first failure triggers a recovery step: saved entries for this SSID are
                    // cleared, Wi-Fi is switched off and on with a 4 s pause after each switch,
                    // and AddNetwork is retried once within the same pass.
                    if (res == -1)
                    {
                        deleteWifiNetworks(wifiConfiguration.Ssid);
                        wifiManager.SetWifiEnabled(false);
                        Task.Delay(4 * 1000).Wait();
                        wifiManager.SetWifiEnabled(true);
                        Task.Delay(4 * 1000).Wait();
                        res = wifiManager.AddNetwork(wifiConfiguration);
                    }

                    if (res != -1)
                    {
                        TraceIt(method, $"Added WifiNet with id {res} ssid {wifiConfiguration.Ssid} and pass {"*"} ", Common.cLogger.enLoggingType.Info);
                    }
                    else
                    {
                        TraceIt(method, $"Can't add Wifi net!", Common.cLogger.enLoggingType.Info);
                    }
                }
                catch (Exception e)
                {
                    TraceIt(method, $"Can't add Wifi net!", Common.cLogger.enLoggingType.Error, e);
                }
                retry++;
            } while (res == -1 && retry < 4);

            return res;

        }

        /// <summary>
        /// Maps each scanned SSID to its capabilities string. A new dictionary is created at the
        /// start of each scan, and WifiReceiver writes into whichever dictionary is current.
        /// </summary>
        static Dictionary<string, string> wiFiNetworks;

        /// <summary>
        /// Registers the receiver and starts the scan on a pool thread, then blocks for up to
        /// changeNetDelay. The dictionary is returned as it stands at that moment, so a timeout
        /// gives an empty or partial result. When one SSID appears more than once, the first
        /// capabilities string is kept.
        /// </summary>
        public Dictionary<string, string> ScanWifiNetworks()
        {
            wiFiNetworks = new Dictionary<string, string>();
            string method = "ScanWifiNetworks";
            try
            {

                TraceIt(method, $"Start wifi scan ({changeNetDelay} ms max)..", Common.cLogger.enLoggingType.Info);


                // Reset must come before the receiver is registered, or a signal from an earlier
                // scan or wait would end this wait at once.
                autoEvent.Reset();
                Task.Run(() =>
                {
                    //Check the receiver
                    wifiReceiver = new WifiReceiver();
                    Android.App.Application.Context.RegisterReceiver(
                       wifiReceiver,
                       new IntentFilter(WifiManager.ScanResultsAvailableAction));

                    //start scanning
                    wifiManager.StartScan();
                });
                // The result of WaitOne is ignored, so a timeout and a completed scan are told
                // apart only by what the dictionary holds.
                autoEvent.WaitOne(changeNetDelay);

                string list = "";
                foreach (KeyValuePair<string, string> net in wiFiNetworks)
                {
                    list += net.Key + "; ";
                }
                TraceIt(method, $"End wifi scan: {list}", Common.cLogger.enLoggingType.Info);

                return wiFiNetworks;
            }
            catch (Exception e)
            {
                TraceIt(method, $"Error scanning networks: ", Common.cLogger.enLoggingType.Error, e);
            }
            return wiFiNetworks;

        }


        /// <summary>
        /// Makes up to 4 attempts and returns true only after WaitForNetwork confirms the
        /// connection. For a thermostat SSID, every saved thermostat entry is deleted and a fresh
        /// open configuration is added on each attempt. For other SSIDs, an existing saved entry
        /// takes the same enable-and-wait path. When no entry exists but a password is given, a WPA
        /// entry is added and enabled without waiting, and netSetted stays false; the loop then
        /// runs again, and if the entry is now saved, the next pass enables it and waits. Every
        /// path, including an exception, counts exactly one retry.
        /// </summary>
        public bool SetNetworkSsid(string ssid, string password)
        {

            string method = "setNetworkSsid";

            bool netSetted = false;
            int retry = 0;
            int maxRetry = 4;
            WifiConfiguration wfConfig;

            do
            {
                TraceIt(method, $"SetNetworkSsid, try {retry} of {(maxRetry - 1)}", Common.cLogger.enLoggingType.Info);

                try
                {
                    wfConfig = findWifiNetworkConf(ssid);

                    int id = -1;
                    // Thermostat access points are recognised by substring, so any SSID containing
                    // thermostatSapSsid takes this branch.
                    if (ssid.Contains(thermostatSapSsid))
                    {
                        // Old thermostat entries are removed first, so the lookup that follows
                        // normally returns null and a fresh configuration replaces them.
                        deleteWifiNetworks(ssid);
                        wfConfig = findWifiNetworkConf(ssid);

                        if (wfConfig == null)
                        {
                            TraceIt(method, $"Not known Wifi, now adding..", Common.cLogger.enLoggingType.Info);
                            var wifiConfig = GetWifiConfiguration(wifiNetType.ThermostatSap, ssid, password);
                            wifiConfig.Priority = FindMaxWifiConfPriority();
                            id = -1;
                            // Assigning -1 first keeps id at -1 if AddNet throws; the catch then
                            // counts the attempt.
                            id = AddNet(wifiConfig);
                            if (id == -1)
                            {
                                retry++;
                                continue;
                            }

                            // Re-read so that wfConfig carries the NetworkId Android assigned to
                            // the new entry.
                            wfConfig = findWifiNetworkConf(ssid);

                        }
                    }

                    if (wfConfig != null)
                    {
                        TraceIt(method, $"Start set wifi net {wfConfig.Ssid}, id {wfConfig.NetworkId}", Common.cLogger.enLoggingType.Info);

                        // Disconnecting first makes sure the next association is a fresh one to
                        // the enabled network.
                        wifiManager.Disconnect();
                        var netEnabled = EnableNet(wfConfig.NetworkId, true);
                        if (netEnabled)
                        {
                            if(!WaitForNetwork(wfConfig.Ssid, wfConfig.NetworkId))
                            {
                                TraceIt(method, $"Not connected to the needed Wifi!", Common.cLogger.enLoggingType.Error);
                                retry++;
                                continue;
                            }
                            netSetted = true;
                            break;
                        }
                    }
                    else if (password != "")
                    {
                        var wificonf = findWifiNetworkConf(ssid);

                        int netId = -1;
                        if (wificonf == null)
                        {
                            TraceIt(method, $"Not known Wifi {ssid}, now adding..", Common.cLogger.enLoggingType.Info);

                            var wpaConfiguration = GetWifiConfiguration(wifiNetType.Wpa, ssid, password);
                            netId = AddNet(wpaConfiguration);
                        }
                        else
                        {
                            netId = wificonf.NetworkId;
                        }

                        if (netId == -1)
                        {
                            TraceIt(method, $"Can't set WifiNet!", Common.cLogger.enLoggingType.Error);
                            retry++;
                            continue;
                        }

                        wifiManager.Disconnect();
                        var enabled = EnableNet(netId, true);
                    }
                    else
                    {
                        retry++;
                        continue;
                    }
                }
                catch (Exception e)
                {
                    TraceIt(method, $"Error setting WifiNet: ", Common.cLogger.enLoggingType.Error, e);
                }

                retry++;

            } while (retry < maxRetry && !netSetted);

            return netSetted;
        }


        /// <summary>
        /// Requires a saved configuration for the SSID; a netId of -1 means the id is taken from
        /// that configuration. It returns true once EnableNet has been called, whatever EnableNet
        /// returns, and false when the configuration is missing or an exception is thrown. The wait
        /// methods use this return value to decide whether to pause before checking again.
        /// </summary>
        public bool setNetworkSsidNoWait(string ssid, int netId = -1)
        {
            string method = "setNetworkSsidNoWait";
            try
            {
                WifiConfiguration wfConfig = findWifiNetworkConf(ssid);

                if (wfConfig != null)
                {
                    if (netId == -1)
                        netId = wfConfig.NetworkId;

                    TraceIt(method, $"Start set wifi net {wfConfig.Ssid}, id {netId}", Common.cLogger.enLoggingType.Info);

                    //ASP serve un minimo di attesa
                    Task.Delay(2000).Wait();

                    wifiManager.Disconnect();

                    var netEnabled = EnableNet(netId, true);

                    return true;
                }
                else
                {
                    TraceIt(method, $"Can't set Wifi net because config is missing!", Common.cLogger.enLoggingType.Error);
                    return false;
                }


            }
            catch (Exception e)
            {
                TraceIt(method, $"Error setting Wifi net: ", Common.cLogger.enLoggingType.Error, e);
            }
            return false;
        }

        /// <summary>
        /// Removes the saved entry whose quoted SSID and id both match. It returns true when
        /// nothing matched, so "nothing left to delete" counts as success.
        /// </summary>
        bool deleteWifiNetwork(string ssid, int ntId)
        {
            string method = "deleteWifiNetwork";
            bool deleted = false;
            try
            {
                WifiConfiguration wfConfig = new WifiConfiguration();

                int networkId = -1;
                foreach (WifiConfiguration network in wifiManager.ConfiguredNetworks)
                {
                    if (network.Ssid == "\"" + ssid + "\"" && network.NetworkId == ntId)
                    {
                        wfConfig = network;
                        networkId = network.NetworkId;
                    }
                }

                if (networkId != -1)
                {
                    deleted = wifiManager.RemoveNetwork(networkId);
                    if (deleted)
                    {
                        TraceIt(method, $"Deleted wifi network with ssid {ssid} and id {ntId}", Common.cLogger.enLoggingType.Info);
                    }
                }else
                {
                    deleted = true;
                }

            }
            catch (Exception e)
            {
                TraceIt(method, $"Error deleting WifiNet: ", Common.cLogger.enLoggingType.Error, e);

            }
            return deleted;
        }

        /// <summary>
        /// Removes every saved entry with exactly this SSID, or, for a thermostat SSID, every entry
        /// whose SSID contains thermostatSapSsid. The result reflects only the last removal
        /// attempted: if two entries match and the first removal fails but the second succeeds, it
        /// returns true. It also returns true when nothing matched.
        /// </summary>
        bool deleteWifiNetworks(string ssid)
        {
            string method = "deleteWifiNetworks";
            bool deleted = true;
            bool isThermostatSap = ssid.Contains(thermostatSapSsid);

            try
            {
                WifiConfiguration wfConfig = new WifiConfiguration();

                int networkId = -1;
                foreach (WifiConfiguration network in wifiManager.ConfiguredNetworks)
                {
                    networkId = -1;
                    if (network.Ssid == "\"" + ssid + "\"" || (isThermostatSap && network.Ssid.Contains(thermostatSapSsid)))
                    {
                        wfConfig = network;
                        networkId = network.NetworkId;
                    }

                    if (networkId != -1)
                    {
                        deleted = false;
                        deleted = wifiManager.RemoveNetwork(networkId);
                        if (deleted)
                        {
                            TraceIt(method, $"Deleted wifi network with ssid {network.Ssid} and id {networkId}", Common.cLogger.enLoggingType.Info);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TraceIt(method, $"Error deleting WifiNets: ", Common.cLogger.enLoggingType.Error, e);

            }
            return deleted;
        }

        /// <summary>
        /// Returns the first saved entry whose Ssid equals the quoted name. For example, Home
        /// matches the stored "\"Home\"". It returns null when there is no match or the lookup
        /// throws.
        /// </summary>
        private WifiConfiguration findWifiNetworkConf(string ssid)
        {

            try
            {
                WifiConfiguration wfConfig = new WifiConfiguration();

                foreach (WifiConfiguration network in wifiManager.ConfiguredNetworks)
                {
                    if (network.Ssid == "\"" + ssid + "\"")
                    {
                        return network;
                    }
                }
            }
            catch (Exception e)
            {
                TraceIt("findWifiNetworkConf", $"Error finding WifiNet config: ", Common.cLogger.enLoggingType.Error, e);
            }
            return null;
        }
        /// <summary>
        /// Scan-based wait that makes up to 5 scans, each bounded by changeNetDelay. It returns the
        /// first scanned SSID that contains ssidToWaitFor, so Thermo would also match Thermo-2, or
        /// an empty string after 5 misses. After each miss it calls setNetworkSsidNoWait, and only
        /// when that returns true does the next pass wait an extra changeNetDelay first.
        /// </summary>
        public string WaitForNetwork(string ssidToWaitFor)
        {
            string method = "WaitForNetwork";

            TraceIt(method, $"Start wait for net {ssidToWaitFor}", Common.cLogger.enLoggingType.Info);

            var retry = 0;
            bool first = false;
            do
            {
                // False on the first pass, so the first scan starts without a pause.
                if (first)
                {
                    TraceIt(method, $"WaitForNetwork, wait {changeNetDelay} ms..", Common.cLogger.enLoggingType.Info);
                    autoEvent.Reset();
                    autoEvent.WaitOne(changeNetDelay);
                }

                try
                {
                    var wifiNetworks = ScanWifiNetworks();

                    //The wanted net
                    KeyValuePair<string, string> network = wifiNetworks
                    .Where(x => x.Key.Contains(ssidToWaitFor))
                    .FirstOrDefault();

                    if (network.Key != null)
                    {
                        TraceIt(method, $"Network found!", Common.cLogger.enLoggingType.Info);
                        return network.Key;
                    }
                    else
                    {
                        TraceIt(method, $"Network {ssidToWaitFor} not found after scanning!", Common.cLogger.enLoggingType.Info);
                    }
                }
                catch (Exception e)
                {
                    TraceIt(method, $"Error waiting for WifiNet: ", Common.cLogger.enLoggingType.Error, e);

                }

                retry++;
                //After the cycle N times, retry to set the net, then scan again..
                first = setNetworkSsidNoWait(ssidToWaitFor, -1);

            } while (retry < 5);

            TraceIt(method, $"Network not found!", Common.cLogger.enLoggingType.Info);

            return "";
        }

        /// <summary>
        /// Connection-based wait: a background task makes up to 2 checks. A check succeeds when the
        /// current SSID equals the quoted target and either the current network id equals ntId or
        /// the SSID is a thermostat one, in which case the id is not compared. Between the two
        /// checks it calls setNetworkSsidNoWait with ntId. The task sets autoEvent on success and
        /// again when it gives up, so the caller's 178 s wait usually ends early, and the method
        /// returns networkFound.
        /// </summary>
        bool WaitForNetwork(string ssidToWaitFor, int ntId)
        {
            string method = "WaitForNetwork";
            try
            {
                // Configuration SSIDs arrive quoted. Stripping the quotes lets the comparison
                // below add them back exactly once: "\"Home\"" becomes Home and is then compared
                // as "\"Home\"".
                ssidToWaitFor = ssidToWaitFor.Replace("\"", "");
                TraceIt(method, $"Start wait for net {ssidToWaitFor} with id {ntId}", Common.cLogger.enLoggingType.Info);

                autoEvent.Reset();
                networkFound = false;
                Task.Factory.StartNew(() =>
                {
                    var retry = 0;
                    bool first = false;
                    while (retry < 2)
                    {
                        var currId = -1;
                        if (first)
                        {
                            TraceIt(method, $"Wait for network {ssidToWaitFor}, ({changeNetDelay} ms)..", Common.cLogger.enLoggingType.Info);
                            autoEvent.Reset();
                            autoEvent.WaitOne(changeNetDelay);
                        }

                        // An empty string means the phone has no current Wi-Fi SSID, even after
                        // the one retry inside getCurrentWifiSSID.
                        var cssid = getCurrentWifiSSID();

                        if (cssid != "")
                        {
                            if (cssid == "\"" + ssidToWaitFor + "\"")
                            {
                                currId = GetCurrentWifiId();
                                if (currId == ntId || cssid.Contains(thermostatSapSsid))
                                {
                                    TraceIt(method, $"Connected correctly to Network {ssidToWaitFor}!", Common.cLogger.enLoggingType.Info);

                                    networkFound = true;
                                    autoEvent.Set();
                                    break;
                                }
                            }
                        }
                        else
                        {
                            TraceIt(method, $"Not connected to wifi yet!", Common.cLogger.enLoggingType.Info);
                        }

                        retry++;
                        if (retry < 2)
                        {
                            TraceIt(method, $"Wait for network with ID {ntId}, not Right wifi {currId}, try re set!", Common.cLogger.enLoggingType.Info);
                            first = setNetworkSsidNoWait(ssidToWaitFor, ntId);
                        }
                    }

                    autoEvent.Set();
                });

                // 178000 ms is the upper bound on the caller's wait; the background task normally
                // signals well before that.
                autoEvent.WaitOne(178000);
                return networkFound;
            }
            catch (Exception e)
            {
                TraceIt(method, $"Error while waiting for network: ", Common.cLogger.enLoggingType.Error, e);
            }
            return networkFound;
        }

        /// <summary>
        /// Picks the last connected network whose TypeName is "WIFI", falling back to the first
        /// network Android lists. It then binds the whole process to that network, using
        /// BindProcessToNetwork on API 23 and above and the static SetProcessDefaultNetwork below
        /// that.
        /// </summary>
        private void setCurrentWifiAsDefaultCh()
        {
            try
            {
                ConnectivityManager connectivityManager = (ConnectivityManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);
                var networks = connectivityManager.GetAllNetworks();
                Network current = connectivityManager.GetAllNetworks().FirstOrDefault();
                foreach (Network network in networks)
                {
                    NetworkInfo networkInfo = connectivityManager.GetNetworkInfo(network);

                    if (networkInfo.IsConnected && networkInfo.TypeName == "WIFI")
                    {
                        current = network;
                    }
                }

                if ((int)Build.VERSION.SdkInt >= 23)
                {
                    connectivityManager.BindProcessToNetwork(current);
                }
                else
                {
                    ConnectivityManager.SetProcessDefaultNetwork(current);
                }
            }
            catch (Exception e)
            {
                TraceIt("setCurrentWifiAsDefaultCh", $"Error while trying to set wifi as default network: ", Common.cLogger.enLoggingType.Error, e);
            }
        }

        /// <summary>
        /// Returns the SSID reported by cCustom, retrying once after 1 s when it is empty. It
        /// returns an empty string when there is still no SSID or the call throws. The value is
        /// compared elsewhere against quoted SSIDs.
        /// </summary>
        private string getCurrentWifiSSID()
        {
            string method = "getCurrentWifiSSID";
            string cssid = "";
            try
            {
                cssid = cCustom.GetCurrentWiFI();

                if (cssid == "")
                {
                    TraceIt(method, $"Current SSID is null, wait 1s and retry..", Common.cLogger.enLoggingType.Info);
                    Task.Delay(1000).Wait();
                    cssid = cCustom.GetCurrentWiFI();

                    if (cssid == "")
                    {
                        TraceIt(method, $"Current SSID is null newly!", Common.cLogger.enLoggingType.Info);
                    }
                }
            }
            catch(Exception e)
            {
                TraceIt(method, $"Error retrieving the current SSID: ", Common.cLogger.enLoggingType.Error, e);
            }

            if (cssid != "")
            { 
                TraceIt(method, $"Current SSID: {cssid}", Common.cLogger.enLoggingType.Info);
            }
            return cssid;

        }
        /// <summary>
        /// Same pattern for the network id: -1 triggers one retry after 1 s, and -1 is returned
        /// when there is still no id or the call throws.
        /// </summary>
        private int GetCurrentWifiId()
        {
            string method = "getCurrentWifiId";
            int cssid = -1;
            try
            {
                cssid = cCustom.GetCurrentWiFIid();
                if (cssid == -1)
                {
                    TraceIt(method, $"Current Id is null, wait 1s and retry..", Common.cLogger.enLoggingType.Info);
                    Task.Delay(1000).Wait();
                    cssid = cCustom.GetCurrentWiFIid();
                }
            }
            catch (Exception e)
            {
                TraceIt(method, $"Error retrieving the current Id: ", Common.cLogger.enLoggingType.Error, e);
            }

            TraceIt(method, $"Current Id: {cssid}", Common.cLogger.enLoggingType.Info);
            return cssid;
        }
        /// <summary>
        /// Calls the hidden getMobileDataEnabled method of ConnectivityManager through Java
        /// reflection. Any failure, including the method not existing on the device, is logged and
        /// reported as false.
        /// </summary>
        public static bool GetMobileDataEnabled(Context paramContext)
        {
            try
            {
                ConnectivityManager localConnectivityManager = (ConnectivityManager)paramContext.GetSystemService(Android.Content.Context.ConnectivityService);
                Java.Lang.Reflect.Method localMethod
                        = ((Java.Lang.Object)localConnectivityManager).Class.GetMethod("getMobileDataEnabled",
                                new Java.Lang.Class[0]);
                return (bool)localMethod.Invoke(localConnectivityManager, new Java.Lang.Object[0]);
            }
            catch (Exception localException)
            {
                TraceIt("GetMobileDataEnabled", $"Error checking if mobileDataIsEnabled: ", Common.cLogger.enLoggingType.Error, localException);
                return false;
            }
        }

        /// <summary>
        /// Builds a configuration that has not yet been added to Android. The SSID is quoted, the
        /// status is set to Disabled, and the bit sets chosen by wifiNet are filled in. It returns
        /// null if building throws.
        /// </summary>
        private WifiConfiguration GetWifiConfiguration(wifiNetType wifiNet, string ssid = "", string password = "")
        {


            try
            {
                var wifiConfig = new WifiConfiguration();

                wifiConfig.Ssid = "\"" + ssid + "\"";
                wifiConfig.StatusField = WifiStatus.Disabled;

                switch (wifiNet)
                {

                    // The thermostat access point is treated as open: Open authentication and no
                    // key management, so no password is used even though protocol and cipher bits
                    // are set.
                    case wifiNetType.ThermostatSap:
                        wifiConfig.AllowedAuthAlgorithms.Set((int)AuthAlgorithmType.Open);
                        wifiConfig.AllowedKeyManagement.Set((int)KeyManagementType.None);

                        wifiConfig.AllowedProtocols.Set((int)ProtocolType.Rsn);
                        wifiConfig.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Tkip);
                        wifiConfig.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Ccmp);
                        wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Ccmp);
                        wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Tkip);
                        break;


                    case wifiNetType.Wep:
                        wifiConfig.AllowedKeyManagement.Set((int)KeyManagementType.None);
                        wifiConfig.AllowedProtocols.Set((int)ProtocolType.Rsn);
                        wifiConfig.AllowedProtocols.Set((int)ProtocolType.Wpa);
                        wifiConfig.AllowedAuthAlgorithms.Set((int)AuthAlgorithmType.Open);
                        wifiConfig.AllowedAuthAlgorithms.Set((int)AuthAlgorithmType.Shared);
                        wifiConfig.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Tkip);
                        wifiConfig.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Ccmp);
                        wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Wep40);
                        wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Wep104);

                        // A key made only of hex digits is stored bare, and any other key is
                        // quoted so Android reads it as ASCII. For example, 1A2B3C4D5E is stored
                        // as is, while secret becomes "\"secret\"".
                        if (IsHexString(password))
                            wifiConfig.WepKeys[0] = password;
                        else
                            wifiConfig.WepKeys[0] = "\"" + password + "\"";


                        // Key slot 0 is the only slot filled, so it is also the slot used for
                        // sending.
                        wifiConfig.WepTxKeyIndex = 0;
                        break;
                    case wifiNetType.Wpa:
                    case wifiNetType.Wpa2:
                        wifiConfig.AllowedProtocols.Set((int)ProtocolType.Rsn);
                        wifiConfig.AllowedProtocols.Set((int)ProtocolType.Wpa);

                        wifiConfig.AllowedKeyManagement.Set((int)KeyManagementType.WpaPsk);
                        wifiConfig.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Tkip);
                        wifiConfig.AllowedPairwiseCiphers.Set((int)PairwiseCipherType.Ccmp);
                        wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Wep40);
                        wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Wep104);
                        wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Ccmp);
                        wifiConfig.AllowedGroupCiphers.Set((int)GroupCipherType.Tkip);
                        // Android expects an ASCII passphrase in quotes, so the password is
                        // wrapped the same way as the SSID.
                        wifiConfig.PreSharedKey = "\"" + password + "\"";
                        break;


                }

                return wifiConfig;
            }
            catch (Exception e)
            {
                TraceIt("GetWifiConfiguration", $"Error compiling configuration for Wifi net: ", Common.cLogger.enLoggingType.Error, e);

            }
            return null;
        }
        /// <summary>
        /// Returns true when every character is 0-9, a-f or A-F. An empty string also returns true,
        /// because the loop never runs.
        /// </summary>
        private bool IsHexString(string str)
        {
            try
            {
                foreach (char c in str)
                {
                    bool isHexChar = ((c >= '0' && c <= '9') ||
                                  (c >= 'a' && c <= 'f') ||
                                  (c >= 'A' && c <= 'F'));
                    if (!isHexChar)
                    {
                        return false;
                    }
                }
                return true;

            }
            catch (Exception e)
            {
                TraceIt("IsHexString", $"Error checking string: ", Common.cLogger.enLoggingType.Error, e);
            }
            return false;
        }

        /// <summary>
        /// Substring used to recognise thermostat access points. It is matched with Contains, so
        /// any SSID that includes it gets the thermostat handling.
        /// </summary>
        const string thermostatSapSsid = "WiFi thermostat";

        /// <summary>
        /// Handles the scan-results broadcast that ScanWifiNetworks registers for, and depends on
        /// that method having set wiFiNetworks and wifiReceiver first. It adds each SSID not yet
        /// present, unregisters itself so that later scans do not write again, and then releases
        /// the waiting scan. If something throws before autoEvent.Set, the scan instead waits out
        /// its full timeout.
        /// </summary>
        private class WifiReceiver : BroadcastReceiver
        {
            public override void OnReceive(Android.Content.Context context, Intent intent)
            {

                try
                {
                    IList<ScanResult> scanResults = wifiManager.ScanResults;

                    foreach (ScanResult scan in scanResults)
                    {
                        if (!wiFiNetworks.Keys.Contains(scan.Ssid))
                        {
                            wiFiNetworks.Add(scan.Ssid, scan.Capabilities);

                        }
                    }

                    //Stop receiving updates
                    Android.App.Application.Context.UnregisterReceiver(wifiReceiver);
                    autoEvent.Set();
                }
                catch (Exception e)
                {
                    TraceIt("OnReceive", $"Error parsing broadcast event: ", Common.cLogger.enLoggingType.Error, e);
                }
            }
        }


        /// <summary>
        /// Prefixes the sender with the class name, so "AddNet" is logged as "WifiMan.AddNet" with
        /// the current time from Utils.
        /// </summary>
        public static void TraceIt(string sender, string message, Common.cLogger.enLoggingType loggingType, Exception e = null)
        {
            cLogger.TraceIt("WifiMan." + sender, message, loggingType, Utils.GetCurrentTime(), e, false);
        }
    }
}
