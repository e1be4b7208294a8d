/*
 * Defines the contract an MQTT client plugin meets: connecting, disconnecting, subscribing and
 * publishing return bool, while connection changes, arriving messages and log output come back
 * through events.
 */
using System;

namespace MQTT.Plugin.Abstractions
{
    public interface IMQTT
    {
        Guid ID_Marker { get; set; }
        enLoggingType LoggingLevel { get; set; }
        /// <summary>
        /// Only the broker address and client id are required; TLS is off by default.
        /// </summary>
        bool TryConnect(string ConnectionString, string clientId, string username = null, string password = null, bool enableTls = false, byte[] pfxCertificate = null, string pfxPassword = null);
        bool DisconnectServer();
        bool RegisterSubscriptions(string Topic, QoS_ QoS);
        bool UnRegisterSubscriptions(string Topic);
        bool Publish(string Topic, string Payload, QoS_ QoS, bool retained);
        event EventHandler<ConnectEventArgs> Connect;
        event EventHandler<DisconnectEventArgs> Disconnect;
        event EventHandler<PublishArrivedEventArgs> PublishArrived;
        event EventHandler<LogItEventArgs> LogIt;
    }
}
