using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Mirora.R3D.Protocols.Mqtt;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using Xunit;

namespace Mirora.R3D.Protocols.Tests
{
    /// <summary>
    /// Needs mosquitto on 127.0.0.1 (plain 1883, TLS 8883) with its certificates in the folder
    /// MQTT_CERTS names, as ./test.sh starts it.
    /// </summary>
    public class MqttTests
    {
        private const string Host = "127.0.0.1";
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        [Fact]
        public void WrapperDeliversMessagesAndRetainedOnes()
        {
            string topic = "tests/" + Guid.NewGuid().ToString("N");
            var received = new BlockingCollection<MessageReceivedEventArgs>();
            var publisher = new MqttClientWrapper();
            var subscriber = new MqttClientWrapper();
            subscriber.MessagePublished += (s, e) => received.Add(e);

            Assert.True(publisher.Connect(Host, 1883));
            Assert.True(publisher.Publish(topic + "/kept", "retained", true));
            Assert.True(subscriber.Connect("sub" + Guid.NewGuid().ToString("N"), Host, 1883, "gone", topic + "/will"));
            Assert.True(subscriber.Subscribe(topic + "/#"));
            Assert.True(publisher.Publish(topic + "/live", "héllo"));

            MessageReceivedEventArgs e1, e2;
            Assert.True(received.TryTake(out e1, Timeout));
            Assert.True(received.TryTake(out e2, Timeout));
            Assert.Equal(topic + "/kept", e1.Topic);
            Assert.Equal("retained", e1.Message);
            Assert.Equal(topic + "/live", e2.Topic);
            Assert.Equal("héllo", e2.Message);

            Assert.True(subscriber.Unsubscribe(topic + "/#"));
            Assert.True(publisher.Publish(topic + "/live", "after"));
            Assert.False(received.TryTake(out e1, TimeSpan.FromMilliseconds(300)));
            Assert.True(publisher.Publish(topic + "/kept", "", true));
            Assert.True(subscriber.Disconnect());
            Assert.True(publisher.Disconnect());
        }

        [Fact]
        public void WrapperReportsFailuresAsFalse()
        {
            var closed = new MqttClientWrapper();
            Assert.False(closed.Connect(Host, 1));
            Assert.False(closed.Subscribe("tests/x"));
            Assert.False(closed.Publish("tests/x", "x"));
            Assert.False(new MqttClientWrapper().Disconnect());
        }

        /// <summary>
        /// The validation callback alone decides trust, as the AR app's controllers rely on.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TlsClientTrustsWhatTheCallbackAccepts(bool trustCa)
        {
            string certs = Environment.GetEnvironmentVariable("MQTT_CERTS");
            Assert.False(string.IsNullOrEmpty(certs), "MQTT_CERTS is unset: run ./test.sh");
            var ca = X509Certificate2.CreateFromPem(File.ReadAllText(Path.Combine(certs, "ca.crt")));
            RemoteCertificateValidationCallback callback = (sender, certificate, chain, errors) =>
            {
                if (!trustCa)
                    return false;
                var caChain = new X509Chain();
                caChain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
                caChain.ChainPolicy.CustomTrustStore.Add(ca);
                caChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                return caChain.Build(new X509Certificate2(certificate));
            };
            var client = new MqttClient("localhost", 8883, true, ca, null, MqttSslProtocols.TLSv1_2, callback);

            if (!trustCa)
            {
                Assert.ThrowsAny<Exception>(() => client.Connect(Guid.NewGuid().ToString("N"), "test", "test"));
                Assert.False(client.IsConnected);
                return;
            }
            string topic = "tests/" + Guid.NewGuid().ToString("N");
            var received = new BlockingCollection<MqttMsgPublishEventArgs>();
            client.MqttMsgPublishReceived += (s, e) => received.Add(e);
            client.Connect(Guid.NewGuid().ToString("N"), "test", "test");
            Assert.True(client.IsConnected);
            client.Subscribe(new string[] { topic }, new byte[] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE });
            client.Publish(topic, Encoding.UTF8.GetBytes("over tls"), MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, false);

            MqttMsgPublishEventArgs e;
            Assert.True(received.TryTake(out e, Timeout));
            Assert.Equal(topic, e.Topic);
            Assert.Equal("over tls", Encoding.UTF8.GetString(e.Message));
            client.Disconnect();
            Assert.False(client.IsConnected);
        }
    }
}
