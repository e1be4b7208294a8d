using System;

namespace Galsarel.App.DeviceManager
{
    /// <summary>
    /// The arguments of the device manager's events.
    /// </summary>
    public class cDeviceManagerEventsArgs
    {
        /// <summary>
        /// The end of a discovery: the address and MAC found, and whether it ran on a test address.
        /// </summary>
        public class cBrutalForceStop : EventArgs
        {
            public string m_IP { get; set; }
            public string m_mac { get; set; }
            public bool m_IsTestMode { get; set; }
        }
    }
}
