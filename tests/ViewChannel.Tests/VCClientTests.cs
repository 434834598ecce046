/*
 * These integration tests run the VCClient singleton against a live MQTT broker, with a plain
 * MqttClientWrapper acting as the peer station. Each test uses a fresh topic root, and a station
 * address derived from it, so retained announcements and messages from other runs never match. The
 * peer publishes hand-built wire payloads to the message and announcement topics and watches
 * everything under the root, while the station reports what it receives through its
 * MessageReceived event and its contact list. The tests cover joining and leaving, message
 * filtering and sending, a failed join followed by a retry, a handler that throws, and a Dispose
 * that runs while a handler is still blocked.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Mirora.R3D.Common;
using Mirora.R3D.Protocols.Mqtt;
using Xunit;

namespace Mirora.R3D.ViewChannel.Tests
{
    /// <summary>
    /// Needs mosquitto on 127.0.0.1:1883, as ./test.sh starts it. The peer station is a plain MQTT
    /// client speaking the wire format.
    /// </summary>
    public class VCClientTests
    {
        /// <summary>
        /// This is the bound for every wait in the file: one broker read, one contact poll or one
        /// handler pause.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

        private static Dictionary<string, string> Settings(string address, string root, string waitMs)
        {
            return new Dictionary<string, string>
            {
                { "Name", "Tester" }, { "Description", "a station" }, { "Address", address },
                { "MqttServerAddress", "127.0.0.1" }, { "MqttServerPort", "1883" }, { "WaitThreadEndToMs", waitMs },
                { "MessageTopic", root + "/msg" }, { "AnnouncementTopic", root + "/ann" }
            };
        }

        /// <summary>
        /// The payload is built through VCMessage itself, so the peer and the station share the
        /// same serialisation.
        /// </summary>
        private static string Wire(string sender, string receiver, MessageSeverities severity, MessageContentTypes type, string content)
        {
            return new VCMessage(sender, new List<string> { receiver }, severity, type, content).ToString();
        }

        /// <summary>
        /// Broker traffic that is on another topic, that does not parse, or that comes from another
        /// sender is taken and dropped. Each take may wait up to the full timeout, so steady
        /// unrelated traffic can extend the total wait.
        /// </summary>
        private static VCMessage Next(BlockingCollection<MessageReceivedEventArgs> bus, string topic, string sender)
        {
            MessageReceivedEventArgs e;
            VCMessage message;
            while (bus.TryTake(out e, Timeout))
            {
                if (e.Topic == topic && VCMessage.ParseMessage(e.Message, out message).IsSuccess && message.Sender == sender)
                    return message;
            }
            throw new TimeoutException("nothing from " + sender + " on " + topic);
        }

        /// <summary>
        /// Polls every 50 ms until the lookup's success matches the wanted presence, which lets the
        /// same helper wait for a contact to appear or to disappear.
        /// </summary>
        private static IContact WaitForContact(string address, bool present)
        {
            IContact contact = null;
            for (DateTime end = DateTime.Now + Timeout; DateTime.Now < end; Thread.Sleep(50))
            {
                if (VCClient.Instance.GetContactByAddress(address, out contact).IsSuccess == present)
                    return contact;
            }
            throw new TimeoutException(address + (present ? " never appeared" : " never left"));
        }

        [Fact]
        public void StationsExchangeMessagesAndContacts()
        {
            string root = "tests/vc/" + Guid.NewGuid().ToString("N");
            // The address is "T" plus the last eight hex characters of the GUID, so a root ending
            // in 1a2b3c4d gives T1a2b3c4d.
            string me = "T" + root.Substring(root.Length - 8);
            var received = new BlockingCollection<IMessage>();
            EventHandler<VCReceivedMessageEventArgs> onMessage = (s, e) => received.Add(e.Message);
            var bus = new BlockingCollection<MessageReceivedEventArgs>();
            var peer = new MqttClientWrapper();
            peer.MessagePublished += (s, e) => bus.Add(e);
            Assert.True(peer.Connect("127.0.0.1", 1883));
            Assert.True(peer.Subscribe(root + "/#"));
            // Online before the station joins: the station learns it from the retained announcement.
            Assert.True(peer.Publish(root + "/ann", Wire("P1", "ALL", MessageSeverities.ANNOUNCEMENT, MessageContentTypes.ANNOUNCEMENT, "ONLINE;Peer;a peer;P1"), true));

            VCClient client = VCClient.Instance;
            client.MessageReceived += onMessage;
            MethodResult disposed;
            try
            {
                Assert.True(client.Initialize(Settings(me, root, "2000")).IsSuccess);
                IContact contact = WaitForContact("P1", true);
                Assert.Equal("Peer", contact.Name);
                Assert.Equal("a peer", contact.Description);
                // The station also lists itself as a contact, with the name given in its settings.
                Assert.Equal("Tester", WaitForContact(me, true).Name);
                // The station announces itself as ONLINE;name;description;address, the same layout
                // the peer used.
                Assert.Equal("ONLINE;Tester;a station;" + me, Next(bus, root + "/ann", me).Content);

                Assert.True(peer.Publish(root + "/msg", Wire("P1", "P9", MessageSeverities.WARNING, MessageContentTypes.TEXT, "not mine")));
                Assert.True(peer.Publish(root + "/msg", Wire("P1", me, MessageSeverities.WARNING, MessageContentTypes.TEXT, "hi me")));
                IMessage got;
                // The first message handed to the handler must be the one for this station, so the
                // message addressed to P9 has to be filtered out rather than delivered.
                Assert.True(received.TryTake(out got, Timeout));
                Assert.Equal(new object[] { "P1", me, MessageSeverities.WARNING, MessageContentTypes.TEXT, "hi me" },
                    new object[] { got.Sender, got.Receivers[0], got.Severity, got.ContentType, got.Content });

                // SendMessage addresses the message to the contact's address, and the peer sees it
                // with the severity and content type given.
                Assert.True(client.SendMessage(new List<IContact> { contact }, MessageSeverities.CRITICAL, MessageContentTypes.AUDIO, "hi P1").IsSuccess);
                VCMessage sent = Next(bus, root + "/msg", me);
                Assert.Equal(new object[] { "P1", MessageSeverities.CRITICAL, MessageContentTypes.AUDIO, "hi P1" },
                    new object[] { sent.Receivers[0], sent.Severity, sent.ContentType, sent.Content });
                Assert.True(client.Broadcast(MessageSeverities.INFORMATION, MessageContentTypes.TEXT, "all").IsSuccess);
                // A broadcast carries the single receiver ALL.
                Assert.Equal("ALL", Next(bus, root + "/msg", me).Receivers[0]);

                // The peer drops off: the broker publishes its last will, as VCBus words it.
                Assert.True(peer.Publish(root + "/ann", Wire("P1", "ALL", MessageSeverities.ANNOUNCEMENT, MessageContentTypes.ANNOUNCEMENT, "OFFLINE;P1")));
                // The short OFFLINE;P1 form is enough to remove the peer from the station's
                // contacts.
                WaitForContact("P1", false);
            }
            finally
            {
                client.MessageReceived -= onMessage;
                // The result is kept and asserted after the finally block, so a failure inside the
                // try is reported instead of a Dispose failure.
                disposed = client.Dispose();
            }
            Assert.True(disposed.IsSuccess, disposed.ReturnMessage);
            // On a normal Dispose, the station announces OFFLINE with its name, description and
            // address, unlike the short form used for a dropped peer.
            Assert.Equal("OFFLINE;Tester;a station;" + me, Next(bus, root + "/ann", me).Content);
            Assert.Equal((int)ErrorCode.PLUGIN_UNINITIALIZED, client.Broadcast(MessageSeverities.INFORMATION, MessageContentTypes.TEXT, "late").ReturnCode);
            // By the MQTT standard, an empty retained payload clears the retained announcement, so
            // it does not linger on the broker after the test.
            peer.Publish(root + "/ann", "", true);
            peer.Disconnect();
        }

        [Fact]
        public void AFailedJoinCanBeRetried()
        {
            string root = "tests/vc/" + Guid.NewGuid().ToString("N");
            string me = "T" + root.Substring(root.Length - 8);
            Dictionary<string, string> settings = Settings(me, root, "200");
            // An empty message topic makes the subscribe step fail, and Initialize reports
            // CANT_SUBSCRIBE_MESSAGE.
            settings["MessageTopic"] = "";
            VCClient client = VCClient.Instance;
            Assert.Equal((int)ErrorCode.CANT_SUBSCRIBE_MESSAGE, client.Initialize(settings).ReturnCode);

            // Retrying on the same singleton with valid settings must succeed, so the failed join
            // must not leave the client half initialized.
            MethodResult joined = client.Initialize(Settings(me, root, "200"));
            Assert.True(joined.IsSuccess, joined.ReturnMessage);
            Assert.True(client.Dispose().IsSuccess);
            var peer = new MqttClientWrapper();
            Assert.True(peer.Connect("127.0.0.1", 1883));
            peer.Publish(root + "/ann", "", true);
            peer.Disconnect();
        }

        [Fact]
        public void AThrowingHandlerMissesNoLaterMessage()
        {
            string root = "tests/vc/" + Guid.NewGuid().ToString("N");
            string me = "T" + root.Substring(root.Length - 8);
            var received = new BlockingCollection<string>();
            // The handler records each message and then throws, so a delivery loop that stopped on
            // the exception would never deliver the second message.
            EventHandler<VCReceivedMessageEventArgs> onMessage = (s, e) =>
            {
                received.Add(e.Message.Content);
                throw new InvalidOperationException(e.Message.Content);
            };
            VCClient client = VCClient.Instance;
            client.MessageReceived += onMessage;
            Assert.True(client.Initialize(Settings(me, root, "200")).IsSuccess);
            var peer = new MqttClientWrapper();
            Assert.True(peer.Connect("127.0.0.1", 1883));
            string got1, got2 = null;
            try
            {
                Assert.True(peer.Publish(root + "/msg", Wire("P3", me, MessageSeverities.INFORMATION, MessageContentTypes.TEXT, "one")));
                Assert.True(received.TryTake(out got1, Timeout));
                Assert.True(peer.Publish(root + "/msg", Wire("P3", me, MessageSeverities.INFORMATION, MessageContentTypes.TEXT, "two")));
                // The result is not asserted here; got2 is checked only after the handler is
                // removed and the client is disposed.
                received.TryTake(out got2, Timeout);
            }
            finally
            {
                client.MessageReceived -= onMessage;
                client.Dispose();
            }
            Assert.Equal("two", got2);
            peer.Publish(root + "/ann", "", true);
            peer.Disconnect();
        }

        [Fact]
        public void DisposeSucceedsWhileAHandlerStillRuns()
        {
            string root = "tests/vc/" + Guid.NewGuid().ToString("N");
            string me = "T" + root.Substring(root.Length - 8);
            var busy = new ManualResetEventSlim();
            var release = new ManualResetEventSlim();
            // The handler signals that it has started and then blocks until it is released or the
            // timeout runs out, keeping the delivery thread busy.
            EventHandler<VCReceivedMessageEventArgs> onMessage = (s, e) => { busy.Set(); release.Wait(Timeout); };
            VCClient client = VCClient.Instance;
            client.MessageReceived += onMessage;
            Assert.True(client.Initialize(Settings(me, root, "200")).IsSuccess);
            var peer = new MqttClientWrapper();
            Assert.True(peer.Connect("127.0.0.1", 1883));
            Assert.True(peer.Publish(root + "/msg", Wire("P2", me, MessageSeverities.INFORMATION, MessageContentTypes.TEXT, "x")));
            Assert.True(busy.Wait(Timeout));

            // Dispose is called while the handler is still blocked, and must return success
            // without waiting the full timeout for it. The release comes only afterwards, so the
            // handler can finish.
            MethodResult disposed = client.Dispose();
            release.Set();
            client.MessageReceived -= onMessage;
            Assert.True(disposed.IsSuccess, disposed.ReturnMessage);
            peer.Publish(root + "/ann", "", true);
            peer.Disconnect();
        }
    }
}
