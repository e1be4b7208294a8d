// Stand-in for the Xam.Plugin.Connectivity package (Plugin.Connectivity, not served). Connectivity is
// the device's: connected unless the setting GALSAREL_NETWORK is "none".
using System;

namespace Plugin.Connectivity.Abstractions
{
    public class ConnectivityChangedEventArgs : EventArgs
    {
        public bool IsConnected { get; set; }
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public class Connectivity
    {
        public bool IsConnected => Environment.GetEnvironmentVariable("GALSAREL_NETWORK") != "none";

        // The setting is read at each call; nothing here changes it while the program runs.
        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }

    public static class CrossConnectivity
    {
        public static Connectivity Current { get; } = new Connectivity();
    }
}
