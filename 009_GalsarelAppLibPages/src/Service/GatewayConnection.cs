namespace Galsarel.App.LibPages.Service
{
    /// <summary>
    /// A thermostat's connections: whether it is reached over the local network and over MQTT.
    /// (Only what ThermostatTime reads so far; the connection service fills it in.)
    /// </summary>
    public class GatewayConnection
    {
        public bool LocalConnection { get; set; }
        public bool MQTTConnection { get; set; }
    }
}
