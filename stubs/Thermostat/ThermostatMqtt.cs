// Stand-in for the thermostat (a device): its side of the cloud's MQTT broker (TLS; its gateway id and
// its password as the broker's user and password). Under its main topic plant/{plant}/gwid/{gateway}/
// it takes the app's requests from the ".../set" topics and answers each as on TCP: the frames on the
// request's topic without "/set", a NackMsg's code on ".../err". It keeps its state, diagnostic and
// configuration on device_state, device_diagnostic and device_configuration (retained), says "ONLINE"
// on connection_state ("OFFLINE" when it goes, or as its will) and sends its state's events on device_state.
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Formatter;
using OWN.Common;

namespace Thermostat
{
    public partial class ThermostatDevice
    {
        private IMqttClient _mqtt;

        private string MainTopic => $"plant/{_settings.PlantId}/gwid/{_settings.GatewayId}/";

        private void StartMqtt()
        {
            Uri broker = new Uri(_settings.MqttUrl);
            MqttClientFactory factory = new MqttClientFactory();
            _mqtt = factory.CreateMqttClient();
            _mqtt.ApplicationMessageReceivedAsync += e =>
            {
                Request(e.ApplicationMessage.Topic, e.ApplicationMessage.ConvertPayloadToString());
                return Task.CompletedTask;
            };
            MqttClientOptions options = factory.CreateClientOptionsBuilder()
                .WithTcpServer(broker.Host, broker.Port)
                .WithProtocolVersion(MqttProtocolVersion.V311)
                .WithClientId("thermostat-" + _settings.GatewayId)
                .WithCredentials(_settings.GatewayId.ToString(), _password)
                .WithWillTopic(MainTopic + "connection_state").WithWillPayload("OFFLINE").WithWillRetain()
                .WithTlsOptions(tls => tls.UseTls().WithTrustChain(new X509Certificate2Collection(X509CertificateLoader.LoadCertificateFromFile(_settings.MqttCa))))
                .Build();
            _mqtt.ConnectAsync(options).GetAwaiter().GetResult();
            _mqtt.SubscribeAsync(MainTopic + "#").GetAwaiter().GetResult();
            List<string> events = new List<string>();
            Publish("device_state", Answer(new OWNMessage { ActionID = "device_state", Type = "GET" }, events)[0], true);
            Publish("device_diagnostic", Answer(new OWNMessage { ActionID = "device_diagnostic", Type = "GET" }, events)[0], true);
            OWNMessage configuration = new OWNMessage { ActionID = "device_file", Type = "GET" };
            configuration.Params["file_name"] = "device_configuration.xml";
            Publish("device_configuration", Answer(configuration, events)[0], true);
            Publish("connection_state", "ONLINE", true);
        }

        private void StopMqtt()
        {
            Publish("connection_state", "OFFLINE", true);
            _mqtt.DisconnectAsync().GetAwaiter().GetResult();
            _mqtt.Dispose();
        }

        /// <summary>A message on its main topic: a request when its topic ends in "/set".</summary>
        private void Request(string topic, string payload)
        {
            if (!topic.StartsWith(MainTopic) || !topic.EndsWith("/set"))
            {
                return;
            }
            string category = topic.Substring(MainTopic.Length, topic.Length - MainTopic.Length - "/set".Length);
            List<string> events = new List<string>();
            foreach (string reply in Answer(OWNMessage.Parse(payload), events))
            {
                OWNMessage message = OWNMessage.Parse(reply);
                if (message.ActionID == cCommon.constX_V3_NackMsg)
                    Publish(category + "/err", message.Params["Code"], false);
                else
                    Publish(category, reply, false);
            }
            Broadcast(events);
        }

        /// <summary>Sends a frame or text under its main topic, when connected to the broker.</summary>
        private void Publish(string category, string payload, bool retained)
        {
            _mqtt?.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(MainTopic + category).WithPayload(payload).WithRetainFlag(retained).Build()).GetAwaiter().GetResult();
        }
    }
}
