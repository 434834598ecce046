// Replacement for the M2Mqtt client library's message types (uPLibrary.Networking.M2Mqtt.Messages):
// the QoS levels and the received-message event data this project uses.
using System;

namespace uPLibrary.Networking.M2Mqtt.Messages
{
    /// <summary>
    /// QoS levels as sent on the wire.
    /// </summary>
    public abstract class MqttMsgBase
    {
        public const byte QOS_LEVEL_AT_MOST_ONCE = 0x00;
        public const byte QOS_LEVEL_EXACTLY_ONCE = 0x02;
    }

    /// <summary>
    /// A message received on a subscribed topic; Message is the raw payload.
    /// </summary>
    public class MqttMsgPublishEventArgs : EventArgs
    {
        public MqttMsgPublishEventArgs(string topic, byte[] message)
        {
            Topic = topic;
            Message = message;
        }

        public string Topic { get; private set; }

        public byte[] Message { get; private set; }
    }
}
