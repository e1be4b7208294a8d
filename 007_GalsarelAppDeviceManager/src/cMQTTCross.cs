/*
 * Gives the app one shared MQTT client, built lazily on first use, and implements it on MQTTnet
 * with protocol 3.1.1. Each operation blocks the calling thread until MQTTnet's task ends, turns
 * its result into a bool, and logs failures instead of throwing. MQTTnet's connect, disconnect and
 * message callbacks are relayed as the base class's events tagged with ID_Marker, so messages
 * arrive only after TryConnect has succeeded and RegisterSubscriptions has been called for their
 * topic.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MQTT.Plugin.Abstractions;
using MqttLib.Core.Messages;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Protocol;

namespace MQTT.Plugin
{
    /// <summary>
    /// The MQTT plugin's entry point: one client for the whole app (015's cMQTT on MQTTnet).
    /// </summary>
    public static class cMQTTCross
    {
        /// <summary>
        /// Lazy's default mode is thread-safe, so concurrent first reads of Current still create
        /// only one cMQTTnet.
        /// </summary>
        private static readonly Lazy<IMQTT> _current = new Lazy<IMQTT>(() => new cMQTTnet());

        public static IMQTT Current { get { return _current.Value; } }
    }

    /// <summary>
    /// MQTT 3.1.1 over MQTTnet. Calls wait for the broker's answer; a refused connection raises
    /// Disconnect with the CONNACK code (MqttConnackEventArgs) as its EVT.
    /// </summary>
    internal class cMQTTnet : cMQTT
    {
        private readonly MqttClientFactory _factory = new MqttClientFactory();
        /// <summary>
        /// Created once in the constructor and reused by every connect and disconnect, so the event
        /// handlers attached below stay in place across reconnects.
        /// </summary>
        private readonly IMqttClient _client;

        public cMQTTnet()
        {
            _client = _factory.CreateMqttClient();
            _client.ConnectedAsync += e =>
            {
                OnConnect(new ConnectEventArgs(ID_Marker));
                return Task.CompletedTask;
            };
            _client.DisconnectedAsync += e =>
            {
                // ConnectResult is null when an established connection drops, so that case counts
                // as Success and the event carries a null EVT; only a refused connect carries a
                // CONNACK code.
                MqttClientConnectResultCode code = e.ConnectResult?.ResultCode ?? MqttClientConnectResultCode.Success;
                OnDisconnect(new DisconnectEventArgs(ID_Marker, code == MqttClientConnectResultCode.Success ? null : new MqttConnackEventArgs(ConnackCode(code))));
                return Task.CompletedTask;
            };
            _client.ApplicationMessageReceivedAsync += e =>
            {
                // Subscribers receive the topic and the payload as text decoded by MQTTnet, not
                // the raw bytes.
                OnPublishArrived(new PublishArrivedEventArgs(ID_Marker, e.ApplicationMessage.Topic, e.ApplicationMessage.ConvertPayloadToString()));
                return Task.CompletedTask;
            };
        }

        /// <summary>
        /// ConnectionString is the broker's address, "tcp://host:port".
        /// </summary>
        public override bool TryConnect(string ConnectionString, string clientId, string username = null, string password = null, bool enableTls = false, byte[] pfxCertificate = null, string pfxPassword = null)
        {
            try
            {
                Uri broker = new Uri(ConnectionString);
                MqttClientOptionsBuilder options = _factory.CreateClientOptionsBuilder()
                    .WithTcpServer(broker.Host, broker.Port)
                    .WithProtocolVersion(MqttProtocolVersion.V311)
                    .WithClientId(clientId)
                    .WithCredentials(username, password);
                if (enableTls)
                {
                    // The CA environment variable and the client certificate are read only when
                    // TLS is enabled; without TLS both are ignored.
                    options.WithTlsOptions(tls =>
                    {
                        tls.UseTls(true);
                        // A run's own broker: the CA named by GALSAREL_MQTT_CA (a PEM file) is the root trusted instead of the system's.
                        string ca = Environment.GetEnvironmentVariable("GALSAREL_MQTT_CA");
                        if (!string.IsNullOrEmpty(ca))
                            tls.WithTrustChain(new X509Certificate2Collection(X509CertificateLoader.LoadCertificateFromFile(ca)));
                        if (pfxCertificate != null)
                            tls.WithClientCertificates(new[] { X509CertificateLoader.LoadPkcs12(pfxCertificate, pfxPassword) });
                    });
                }
                // Waits for the broker's answer; any code but Success returns false, and an
                // exception, such as an unreachable host, is logged and also returns false.
                MqttClientConnectResult result = _client.ConnectAsync(options.Build()).GetAwaiter().GetResult();
                Log(result.ResultCode == MqttClientConnectResultCode.Success ? enLoggingType.InfoLogging : enLoggingType.ErrorLogging, $"Connect to {ConnectionString}: {result.ResultCode}");
                return result.ResultCode == MqttClientConnectResultCode.Success;
            }
            catch (Exception ex)
            {
                Log(enLoggingType.ErrorLogging, $"Connect to {ConnectionString}: {ex.Message}");
                return false;
            }
        }

        public override bool DisconnectServer()
        {
            try
            {
                // Blocks until MQTTnet has closed the connection; the same client object is used
                // by a later TryConnect.
                _client.DisconnectAsync(_factory.CreateClientDisconnectOptionsBuilder().Build()).GetAwaiter().GetResult();
                return true;
            }
            catch (Exception ex)
            {
                Log(enLoggingType.ErrorLogging, "Disconnect: " + ex.Message);
                return false;
            }
        }

        public override bool RegisterSubscriptions(string Topic, QoS_ QoS)
        {
            try
            {
                // The QoS_ value is cast straight to MQTTnet's level, so its numbers must be 0, 1
                // or 2 to mean the same thing.
                MqttClientSubscribeResult result = _client.SubscribeAsync(_factory.CreateSubscribeOptionsBuilder().WithTopicFilter(Topic, (MqttQualityOfServiceLevel)QoS).Build()).GetAwaiter().GetResult();
                Log(enLoggingType.InfoLogging, $"Subscribe {Topic}: {result.Items.First().ResultCode}");
                // Granted codes are 0 to 2, the granted QoS, and any higher code is a refusal, so
                // one refused filter makes this false; only the first item's code is logged.
                return result.Items.All(i => i.ResultCode <= MqttClientSubscribeResultCode.GrantedQoS2);
            }
            catch (Exception ex)
            {
                Log(enLoggingType.ErrorLogging, $"Subscribe {Topic}: {ex.Message}");
                return false;
            }
        }

        public override bool UnRegisterSubscriptions(string Topic)
        {
            try
            {
                MqttClientUnsubscribeResult result = _client.UnsubscribeAsync(_factory.CreateUnsubscribeOptionsBuilder().WithTopicFilter(Topic).Build()).GetAwaiter().GetResult();
                // True only when every filter's unsubscribe code is Success.
                return result.Items.All(i => i.ResultCode == MqttClientUnsubscribeResultCode.Success);
            }
            catch (Exception ex)
            {
                Log(enLoggingType.ErrorLogging, $"Unsubscribe {Topic}: {ex.Message}");
                return false;
            }
        }

        public override bool Publish(string Topic, string Payload, QoS_ QoS, bool retained)
        {
            try
            {
                MqttApplicationMessage message = new MqttApplicationMessageBuilder().WithTopic(Topic).WithPayload(Payload)
                    .WithQualityOfServiceLevel((MqttQualityOfServiceLevel)QoS).WithRetainFlag(retained).Build();
                // At QoS 1 and 2, IsSuccess reflects the broker's acknowledgement; at QoS 0 there
                // is no acknowledgement to wait for.
                return _client.PublishAsync(message).GetAwaiter().GetResult().IsSuccess;
            }
            catch (Exception ex)
            {
                Log(enLoggingType.ErrorLogging, $"Publish {Topic}: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// MQTTnet reads a 3.1.1 CONNACK return code into its own result code; this gives the
        /// return code back (1 to 5).
        /// </summary>
        private static MqttConnectionResponse ConnackCode(MqttClientConnectResultCode code)
        {
            // Codes outside the five named cases pass through as their MQTTnet number.
            switch (code)
            {
                case MqttClientConnectResultCode.UnsupportedProtocolVersion: return (MqttConnectionResponse)1;
                case MqttClientConnectResultCode.ClientIdentifierNotValid: return MqttConnectionResponse.RejectedIdentifier;
                case MqttClientConnectResultCode.ServerUnavailable: return (MqttConnectionResponse)3;
                case MqttClientConnectResultCode.BadUserNameOrPassword: return (MqttConnectionResponse)4;
                case MqttClientConnectResultCode.NotAuthorized: return MqttConnectionResponse.RejectedNotAuthorised;
                default: return (MqttConnectionResponse)(int)code;
            }
        }

        private void Log(enLoggingType type, string message)
        {
            // Raises LogIt only when logging is on and the message's type is at least
            // LoggingLevel; e.g. with LoggingLevel set above InfoLogging, the info lines from
            // TryConnect and RegisterSubscriptions are dropped.
            if (LoggingLevel != enLoggingType.NoLogging && type >= LoggingLevel)
                OnLogIt(new LogItEventArgs(ID_Marker, type, message));
        }
    }
}
