using System;
using System.Text;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace Mirora.R3D.Protocols.Mqtt
{
    /// <summary>
    /// MQTT client over plain TCP with text payloads. Every call reports success as a bool and
    /// never throws; messages go and are subscribed with QoS 2.
    /// </summary>
    public class MqttClientWrapper
    {
        public delegate void MessagePublishedHandler(object sender, MessageReceivedEventArgs e);

        /// <summary>
        /// Raised on the client's receive thread for each message on a subscribed topic.
        /// </summary>
        public event MessagePublishedHandler MessagePublished;

        private MqttClient _client;

        /// <summary>
        /// Connects under a new random client id, with no last-will message.
        /// </summary>
        public bool Connect(string host, int port)
        {
            return Connect(Guid.NewGuid().ToString("N"), host, port, null, null);
        }

        /// <summary>
        /// Connects with a clean session. When willTopic is given, the broker publishes
        /// willMessage there, retained, if the connection drops without a Disconnect.
        /// </summary>
        public bool Connect(string clientId, string host, int port, string willMessage, string willTopic)
        {
            try
            {
                _client = new MqttClient(host, port, false, null, null, MqttSslProtocols.None, null);
                _client.MqttMsgPublishReceived += Client_MqttMsgPublishReceived;
                _client.Connect(clientId, null, null, true, MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE, willTopic != null,
                    willTopic, willMessage ?? string.Empty, true, 60);
                return _client.IsConnected;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Subscribe(string topic)
        {
            try
            {
                _client.Subscribe(new string[] { topic }, new byte[] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Unsubscribe(string topic)
        {
            try
            {
                _client.Unsubscribe(new string[] { topic });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Publish(string topic, string message)
        {
            return Publish(topic, message, false);
        }

        /// <summary>
        /// With retain set, the broker keeps the message and hands it to later subscribers.
        /// </summary>
        public bool Publish(string topic, string message, bool retain)
        {
            try
            {
                _client.Publish(topic, Encoding.UTF8.GetBytes(message), MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE, retain);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool Disconnect()
        {
            try
            {
                _client.Disconnect();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void Client_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
        {
            MessagePublishedHandler handler = MessagePublished;
            if (handler != null)
                handler(this, new MessageReceivedEventArgs(e.Topic, Encoding.UTF8.GetString(e.Message)));
        }
    }
}
