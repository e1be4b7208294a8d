using System;

namespace Galsarel.App.LibPages.Commons.EventArg
{
    /// <summary>
    /// Used when gateway is deleted or status is Unreachable
    /// </summary>
    public class DisconnectedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the gateway id that use to identify the changed gateway
        /// </summary>
        public int GatewayId { get; set; }
    }
}
