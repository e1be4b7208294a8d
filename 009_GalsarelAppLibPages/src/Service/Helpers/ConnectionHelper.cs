/*
 * Declares the delegate types of the connection service's events, so subscribers can write
 * handlers against these signatures. The status and configuration events also pass the plant the
 * gateway belongs to; the service looks it up and passes null when no plant matches.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using Galsarel.App.Common;
using Galsarel.App.LibPages.XmlStoreData;

namespace Galsarel.App.LibPages.Service.Helpers
{
    /// <summary>
    /// The events of the connection service, as its subscribers' handlers take them.
    /// </summary>
    public static class ConnectionHelper
    {
        public delegate void StatusChangedEventHandler(PlantGWsInfo currentPlant, GWsInfo gateway);

        public delegate void NotifyAppEventHandler(enNotifyApp notifyAppType, Dictionary<string, object> parameters);

        public delegate void ConfigurationChangedEventHandler(GWsInfo gateway, ThermostatConfigurationProvider configurationProvider, PlantGWsInfo currentPlant);

        public delegate void DisconnectedGatewayEventHandler(GWsInfo gateway);

        public delegate void ConnectedGatewayEventHandler(GWsInfo gateway);

        public delegate void NewFirmwareAvailableEventHandler(GatewayConnection gatewayConnection);

        public delegate void FirmwareIsAvailableEvent(int gatewayId);

        public delegate void GatewayConnectionsReplacedEventHandler(ConcurrentDictionary<int, GatewayConnection> gatewayConnections);
    }
}
