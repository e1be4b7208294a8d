using System;
using System.Threading;
using Galsarel.App.Common;
using Galsarel.App.DeviceManager.Thermostat;

namespace Galsarel.App.LibPages.Service
{
    /// <summary>
    /// A thermostat's connections: the local one (its own device manager, on the local network)
    /// and whether it is reached through the MQTT broker under its main topic.
    /// </summary>
    public class GatewayConnection
    {
        public GatewayConnection(GWsInfo gateway)
        {
            Gateway = gateway;
            MQTT_MainTopic = ConnectionService.MainTopic(gateway);
            DeviceManager = new cDeviceManagerThermostat(gateway.ID.ToString());
        }

        public GWsInfo Gateway { get; set; }

        public bool LocalConnection { get; set; }

        public bool MQTTConnection { get; set; }

        public string MQTT_MainTopic { get; }

        /// <summary>
        /// The local connection's device manager.
        /// </summary>
        public cDeviceManagerThermostat DeviceManager { get; }

        /// <summary>
        /// A firmware update was received (Item1) and alerted to the user (Item2).
        /// </summary>
        public Tuple<bool, bool> FirmwareUpdateReceivedAndAlerted { get; set; } = new Tuple<bool, bool>(false, false);

        /// <summary>
        /// One message to the gateway at a time: its answer is awaited before the next is sent.
        /// </summary>
        internal readonly SemaphoreSlim Sending = new SemaphoreSlim(1, 1);
    }
}
