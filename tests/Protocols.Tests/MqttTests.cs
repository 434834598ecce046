/*
 * Round-trips messages through MqttClientWrapper on a topic unique to each run. A retained message
 * published before the subscriber connects must arrive first, then a live one. Unsubscribing must
 * stop delivery. The retained message is cleared at the end so that it does not stay on the
 * broker. A second test checks that every operation on an unconnected wrapper reports false
 * instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Text;
using Mirora.R3D.Protocols.Mqtt;
using Xunit;

namespace Mirora.R3D.Protocols.Tests
{
    /// <summary>
    /// Needs mosquitto on 127.0.0.1:1883, as ./test.sh starts it.
    /// </summary>
    public class MqttTests
    {
        private const string Host = "127.0.0.1";
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        [Fact]
        public void WrapperDeliversMessagesAndRetainedOnes()
        {
            // A fresh topic per run keeps retained messages from other runs out of the "#"
            // subscription.
            string topic = "tests/" + Guid.NewGuid().ToString("N");
            var received = new BlockingCollection<MessageReceivedEventArgs>();
            var publisher = new MqttClientWrapper();
            var subscriber = new MqttClientWrapper();
            subscriber.MessagePublished += (s, e) => received.Add(e);

            Assert.True(publisher.Connect(Host, 1883));
            Assert.True(publisher.Publish(topic + "/kept", "retained", true));
            // This Connect overload also takes a client id, a will message ("gone") and its will
            // topic.
            Assert.True(subscriber.Connect("sub" + Guid.NewGuid().ToString("N"), Host, 1883, "gone", topic + "/will"));
            Assert.True(subscriber.Subscribe(topic + "/#"));
            Assert.True(publisher.Publish(topic + "/live", "héllo"));

            MessageReceivedEventArgs e1, e2;
            // The retained message is delivered on subscribing, so it arrives before the live one
            // published afterwards. "héllo" checks that non-ASCII text survives.
            Assert.True(received.TryTake(out e1, Timeout));
            Assert.True(received.TryTake(out e2, Timeout));
            Assert.Equal(topic + "/kept", e1.Topic);
            Assert.Equal("retained", e1.Message);
            Assert.Equal(topic + "/live", e2.Topic);
            Assert.Equal("héllo", e2.Message);

            Assert.True(subscriber.Unsubscribe(topic + "/#"));
            Assert.True(publisher.Publish(topic + "/live", "after"));
            // After unsubscribing, a publish on the same topic produces nothing within 300 ms.
            Assert.False(received.TryTake(out e1, TimeSpan.FromMilliseconds(300)));
            // Publishing an empty retained payload clears the retained message for that topic on
            // the broker.
            Assert.True(publisher.Publish(topic + "/kept", "", true));
            Assert.True(subscriber.Disconnect());
            Assert.True(publisher.Disconnect());
        }

        [Fact]
        public void WrapperReportsFailuresAsFalse()
        {
            var closed = new MqttClientWrapper();
            // Connecting to port 1 fails. Subscribe and Publish on that unconnected wrapper return
            // false, and so does Disconnect on a wrapper that never connected.
            Assert.False(closed.Connect(Host, 1));
            Assert.False(closed.Subscribe("tests/x"));
            Assert.False(closed.Publish("tests/x", "x"));
            Assert.False(new MqttClientWrapper().Disconnect());
        }
    }
}
