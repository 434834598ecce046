// Replacement for the M2Mqtt client library (uPLibrary.Networking.M2Mqtt), which is not served
// here: the members this project calls, handed on to MQTTnet over plain TCP or TLS.
using System;
using System.Buffers;
using System.Linq;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet;
using MQTTnet.Formatter;
using MQTTnet.Protocol;
using uPLibrary.Networking.M2Mqtt.Messages;

namespace uPLibrary.Networking.M2Mqtt
{
    /// <summary>
    /// SSL/TLS protocol used by a secure connection; None leaves the choice to the system.
    /// </summary>
    public enum MqttSslProtocols
    {
        None,
        TLSv1_2
    }

    /// <summary>
    /// MQTT 3.1.1 client. Every call blocks until the broker has answered it; a failed connection
    /// or a call on a closed one throws.
    /// </summary>
    public class MqttClient
    {
        /// <summary>
        /// Delegate of the event raised for each message received on a subscribed topic.
        /// </summary>
        public delegate void MqttMsgPublishEventHandler(object sender, MqttMsgPublishEventArgs e);

        /// <summary>
        /// Raised on the client's receive thread for each message published on a subscribed topic.
        /// </summary>
        public event MqttMsgPublishEventHandler MqttMsgPublishReceived;

        private readonly IMqttClient _client;
        private readonly MqttClientOptionsBuilder _options;

        /// <summary>
        /// Client of the broker at brokerHostName:brokerPort. When secure, the connection is TLS
        /// with the given protocol: the validation callback decides whether the broker's
        /// certificate is trusted, else a chain up to caCert, else the system's store; clientCert,
        /// when given, is offered to the broker.
        /// </summary>
        public MqttClient(string brokerHostName, int brokerPort, bool secure, X509Certificate caCert, X509Certificate clientCert,
            MqttSslProtocols sslProtocol, RemoteCertificateValidationCallback userCertificateValidationCallback)
        {
            _client = new MqttClientFactory().CreateMqttClient();
            _client.ApplicationMessageReceivedAsync += OnApplicationMessageReceived;
            _options = new MqttClientOptionsBuilder()
                .WithTcpServer(brokerHostName, brokerPort)
                .WithProtocolVersion(MqttProtocolVersion.V311);
            if (secure)
            {
                _options.WithTlsOptions(tls =>
                {
                    tls.UseTls()
                        .WithTargetHost(brokerHostName)
                        .WithSslProtocols(sslProtocol == MqttSslProtocols.TLSv1_2 ? SslProtocols.Tls12 : SslProtocols.None);
                    if (userCertificateValidationCallback != null)
                        tls.WithCertificateValidationHandler(e => userCertificateValidationCallback(this, e.Certificate, e.Chain, e.SslPolicyErrors));
                    else if (caCert != null)
                        tls.WithTrustChain(new X509Certificate2Collection(new X509Certificate2(caCert)));
                    if (clientCert != null)
                        tls.WithClientCertificates(new[] { new X509Certificate2(clientCert) });
                });
            }
        }

        /// <summary>
        /// True while the connection to the broker is open.
        /// </summary>
        public bool IsConnected
        {
            get { return _client.IsConnected; }
        }

        /// <summary>
        /// Connects with a clean session; user and password may be null.
        /// </summary>
        public byte Connect(string clientId, string username, string password)
        {
            return Connect(clientId, username, password, false, MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, false, null, null, true, 60);
        }

        /// <summary>
        /// Connects; with willFlag set the broker publishes willMessage on willTopic when the
        /// connection drops without a Disconnect. Returns the accepted code, 0.
        /// </summary>
        public byte Connect(string clientId, string username, string password, bool willRetain, byte willQosLevel, bool willFlag,
            string willTopic, string willMessage, bool cleanSession, ushort keepAlivePeriod)
        {
            _options.WithClientId(clientId)
                .WithCleanSession(cleanSession)
                .WithKeepAlivePeriod(TimeSpan.FromSeconds(keepAlivePeriod));
            if (username != null)
                _options.WithCredentials(username, password);
            if (willFlag)
            {
                _options.WithWillTopic(willTopic)
                    .WithWillPayload(willMessage)
                    .WithWillQualityOfServiceLevel((MqttQualityOfServiceLevel)willQosLevel)
                    .WithWillRetain(willRetain);
            }
            Wait(() => _client.ConnectAsync(_options.Build(), CancellationToken.None));
            return 0;
        }

        /// <summary>
        /// Subscribes to each topic with the QoS level at the same index; returns the packet id.
        /// </summary>
        public ushort Subscribe(string[] topics, byte[] qosLevels)
        {
            var builder = new MqttClientFactory().CreateSubscribeOptionsBuilder();
            for (int i = 0; i < topics.Length; i++)
                builder.WithTopicFilter(topics[i], (MqttQualityOfServiceLevel)qosLevels[i]);
            return Wait(() => _client.SubscribeAsync(builder.Build(), CancellationToken.None)).PacketIdentifier;
        }

        public ushort Unsubscribe(string[] topics)
        {
            var builder = new MqttClientFactory().CreateUnsubscribeOptionsBuilder();
            foreach (string topic in topics)
                builder.WithTopicFilter(topic);
            return Wait(() => _client.UnsubscribeAsync(builder.Build(), CancellationToken.None)).PacketIdentifier;
        }

        /// <summary>
        /// Publishes the payload; returns the packet id, 0 for QoS 0.
        /// </summary>
        public ushort Publish(string topic, byte[] message, byte qosLevel, bool retain)
        {
            var publishResult = Wait(() => _client.PublishBinaryAsync(topic, message, (MqttQualityOfServiceLevel)qosLevel, retain, CancellationToken.None));
            return publishResult.PacketIdentifier ?? 0;
        }

        public void Disconnect()
        {
            Wait(() => _client.DisconnectAsync(new MqttClientDisconnectOptions(), CancellationToken.None));
        }

        private Task OnApplicationMessageReceived(MqttApplicationMessageReceivedEventArgs e)
        {
            MqttMsgPublishEventHandler handler = MqttMsgPublishReceived;
            if (handler != null)
                handler(this, new MqttMsgPublishEventArgs(e.ApplicationMessage.Topic, e.ApplicationMessage.Payload.ToArray()));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs the call on the thread pool and blocks until it ends, so no continuation waits for
        /// the caller's synchronization context while the caller blocks.
        /// </summary>
        private static void Wait(Func<Task> call)
        {
            Task.Run(call).GetAwaiter().GetResult();
        }

        private static T Wait<T>(Func<Task<T>> call)
        {
            return Task.Run(call).GetAwaiter().GetResult();
        }
    }
}
