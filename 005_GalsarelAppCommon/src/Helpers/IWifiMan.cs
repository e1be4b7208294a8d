/*
 * Declares Wi-Fi calls to check credentials, scan networks into a string map, join with an
 * optional password and wait for an SSID.
 */
using System.Collections.Generic;

namespace Galsarel.App.Common.Helpers
{
    public interface IWifiMan
    {
        bool CheckNetworkSsidPwd(string ssid, string password);
        Dictionary<string, string> ScanWifiNetworks();
        bool SetNetworkSsid(string ssid, string password = "");
        string WaitForNetwork(string ssidToWaitFor);
    }
}
