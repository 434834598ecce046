/*
 * Adds an MQTT topic and the client wrapper it was made on to a Subscription. Both are fixed once
 * built, while the subscribed flag stays writable for later updates.
 */
using Mirora.R3D.LinkSmartDevices.Linksmart.Entities;
using Mirora.R3D.Protocols.Mqtt;

namespace Mirora.R3D.LinkSmartDevices.Subscriptions
{
    /// <summary>
    /// A topic subscribed on its own broker connection.
    /// </summary>
    internal class MqttSubscription : Subscription
    {
        public MqttSubscription(string id, bool throwEvent, string topic, MqttClientWrapper client, bool isSubscribed, LinkSmartType type)
            : base(id, throwEvent, type)
        {
            Topic = topic;
            Client = client;
            IsSubscribed = isSubscribed;
        }

        public string Topic { get; private set; }

        public MqttClientWrapper Client { get; private set; }

        public bool IsSubscribed { get; set; }
    }
}
