// Stand-in for the MqttLib types the app reads (not served): the broker's CONNACK answer carried
// by a disconnect. The values are the MQTT 3.1.1 CONNACK return codes.
using System;

namespace MqttLib.Core.Messages
{
    public enum MqttConnectionResponse
    {
        RejectedIdentifier = 2,
        RejectedNotAuthorised = 5
    }

    public class MqttConnackEventArgs : EventArgs
    {
        public MqttConnackEventArgs(MqttConnectionResponse connectionResponse)
        {
            ConnectionResponse = connectionResponse;
        }

        public MqttConnectionResponse ConnectionResponse { get; }
    }
}
