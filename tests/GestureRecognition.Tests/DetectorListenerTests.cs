/*
 * Drives DetectorListener through the plug-in loader's device manager. Gesture messages are
 * published over MQTT, and the test checks that they come back as GestureDetected events. The
 * constructor, which xUnit runs again for every test, sets up tracing, loads the device settings
 * from the output folder and registers a data provider under the key that Initialize is later
 * given. The event handler pushes each event argument into a blocking queue, so the test thread
 * can wait with a timeout for an event that arrives on another thread. The state tests pin the
 * code returned for each call made in the wrong state.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using Mirora.R3D.Common;
using Mirora.R3D.Core.Plugin;
using Mirora.R3D.Protocols.Mqtt;
using Mirora.R3D.TraceManagement;
using Xunit;

namespace Mirora.R3D.GestureRecognitionPlugin.Tests
{
    /// <summary>
    /// Runs against the LinkSmart stand-in (its "gesture" resource on topic devices/gesture) and
    /// mosquitto, both started by test.sh; the device manager comes from the plug-in loader.
    /// </summary>
    public class DetectorListenerTests : IDisposable
    {
        /// <summary>
        /// Links the two halves of the setup: it is the key the data provider is registered under,
        /// and the value passed to Initialize as "GestureRecognitionId".
        /// </summary>
        private const string Key = "gestures";
        private readonly DetectorListener _detector = new DetectorListener();
        /// <summary>
        /// Holds events raised on the receiving thread until the test thread takes them with
        /// TryTake and a timeout.
        /// </summary>
        private readonly BlockingCollection<EventArgs> _gestures = new BlockingCollection<EventArgs>();

        public DetectorListenerTests()
        {
            TraceManager.Instance.Initialize(new Dictionary<string, string> { { "mainAuditName", "Audit" }, { "mainErrorName", "Errors" } });
            // Settings.xml must sit next to the test assembly, because it is read from
            // AppContext.BaseDirectory.
            PluginLoader.Initialize("IDevices", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Settings.xml")));
            PluginLoader.MiddlewareIntegration.AddDataProvider(Key, "<DataProvider><LinkSmart><Id>gesture</Id><Type>Resource</Type></LinkSmart></DataProvider>");
            // Null event arguments are queued as well, which lets the test notice an event raised
            // without a gesture.
            _detector.GestureDetected += (sender, e) => _gestures.Add(e);
        }

        public void Dispose()
        {
            // Disposes the detector even when a test has already disposed it; the result is
            // ignored here.
            _detector.Dispose();
        }

        /// <summary>
        /// Opens a separate connection for each message, so publishing never depends on the
        /// detector's own connection.
        /// </summary>
        private static void Publish(string message)
        {
            var client = new MqttClientWrapper();
            Assert.True(client.Connect("127.0.0.1", 1883));
            Assert.True(client.Publish("devices/gesture", message));
            client.Disconnect();
        }

        [Fact]
        public void PublishedGestureIsDetectedUntilStopped()
        {
            Assert.True(_detector.Initialize(new Dictionary<string, string> { { "GestureRecognitionId", Key } }).IsSuccess);
            Assert.True(_detector.StartDetect().IsSuccess);

            Publish("<Event><ID>7</ID><Gesture>swipe</Gesture><SourceID>cam1</SourceID><TimeStamp>12:00</TimeStamp></Event>");
            Assert.True(_gestures.TryTake(out EventArgs e, TimeSpan.FromSeconds(10)));
            var gesture = Assert.IsType<GestureDetectedEvent>(e);
            // All four fields are joined with '|' so that one assert compares them at once.
            Assert.Equal("7|swipe|cam1|12:00", string.Join("|", gesture.EventId, gesture.GestureId, gesture.SourceId, gesture.Timestamp));

            // A message carrying only an ID still raises GestureDetected, but its argument is
            // null.
            Publish("<Event><ID>8</ID></Event>");
            Assert.True(_gestures.TryTake(out e, TimeSpan.FromSeconds(10)));
            Assert.Null(e);

            // After StopDetect, a valid message produces nothing within a 2-second wait.
            Assert.True(_detector.StopDetect().IsSuccess);
            Publish("<Event><ID>9</ID><Gesture>tap</Gesture><SourceID>cam1</SourceID><TimeStamp>12:01</TimeStamp></Event>");
            Assert.False(_gestures.TryTake(out e, TimeSpan.FromSeconds(2)));
        }

        [Fact]
        public void EachCallInTheWrongStateGivesItsCode()
        {
            Assert.Equal((int)ErrorCode.PLUGIN_UNINITIALIZED, _detector.StartDetect().ReturnCode);
            Assert.Equal((int)ErrorCode.PLUGIN_UNINITIALIZED, _detector.StopDetect().ReturnCode);
            // A failed Initialize, here with no provider id, leaves the detector uninitialized, so
            // the next Initialize still succeeds.
            Assert.Equal((int)ErrorCode.PROVIDER_ID_PARAM_MISSING, _detector.Initialize(new Dictionary<string, string>()).ReturnCode);

            Assert.True(_detector.Initialize(new Dictionary<string, string> { { "GestureRecognitionId", Key } }).IsSuccess);
            Assert.Equal((int)ErrorCode.PLUGIN_ALREADY_INITIALIZED, _detector.Initialize(new Dictionary<string, string> { { "GestureRecognitionId", Key } }).ReturnCode);
            // Once initialized but not yet started, StopDetect answers ALREADY_STOPPED rather than
            // failing.
            Assert.Equal((int)ErrorCode.ALREADY_STOPPED, _detector.StopDetect().ReturnCode);
            Assert.True(_detector.StartDetect().IsSuccess);
            Assert.Equal((int)ErrorCode.ALREADY_STARTED, _detector.StartDetect().ReturnCode);
            // Dispose returns the detector to the uninitialized state, so a second Dispose answers
            // PLUGIN_UNINITIALIZED.
            Assert.True(_detector.Dispose().IsSuccess);
            Assert.Equal((int)ErrorCode.PLUGIN_UNINITIALIZED, _detector.Dispose().ReturnCode);
        }

        [Fact]
        public void UnknownProviderCannotBeStarted()
        {
            // Initialize accepts a key that has no registered provider. The lookup fails only at
            // StartDetect, and the detector stays stopped afterwards.
            Assert.True(_detector.Initialize(new Dictionary<string, string> { { "GestureRecognitionId", "nobody" } }).IsSuccess);
            Assert.False(_detector.StartDetect().IsSuccess);
            Assert.Equal((int)ErrorCode.ALREADY_STOPPED, _detector.StopDetect().ReturnCode);
        }
    }
}
