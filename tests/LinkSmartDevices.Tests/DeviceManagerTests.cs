/*
 * Exercises DeviceManager against a local device catalogue and an MQTT broker. Providers are
 * registered under keys of the form "key-<id>": "temperature" is reached over REST and "pressure"
 * over MQTT. Events raised by MessagePublishedReceived go into a blocking queue that NextEvent
 * drains with a timeout. Current reads the REST device directly, which gives a reference value
 * independent of the manager. WaitFor polls a condition for up to 5 seconds, which covers
 * asynchronous MQTT delivery. xUnit builds a new manager for each test and disposes it afterwards.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Devices;
using Mirora.R3D.LinkSmartDevices;
using Mirora.R3D.LinkSmartDevices.Polling;
using Mirora.R3D.Protocols.Mqtt;
using Mirora.R3D.Protocols.Web.Rest;
using Mirora.R3D.TraceManagement;
using Xunit;

namespace Mirora.R3D.LinkSmartDevices.Tests
{
    /// <summary>
    /// Runs against the LinkSmart stand-in (stubs/linksmart, catalogue.json, port 8083) and
    /// mosquitto on 1883, both started by test.sh.
    /// </summary>
    public class DeviceManagerTests : IDisposable
    {
        private const string Rc = "http://127.0.0.1:8083/rc";
        private const string TemperatureUrl = "http://127.0.0.1:8083/devices/temperature";
        private const string PressureTopic = "devices/pressure";

        private readonly DeviceManager _manager = new DeviceManager();
        private readonly BlockingCollection<ReceivedMessageEventArgs> _events = new BlockingCollection<ReceivedMessageEventArgs>();

        public DeviceManagerTests()
        {
            TraceManager.Instance.Initialize(new Dictionary<string, string> { { "mainAuditName", "Audit" }, { "mainErrorName", "Errors" } });
            _manager.MessagePublishedReceived += (sender, e) => _events.Add(e);
        }

        public void Dispose()
        {
            _manager.Dispose();
        }

        /// <summary>
        /// Only the resource catalogue URL and the cache validity period vary; the default period
        /// is 60000 ms, or 60 s.
        /// </summary>
        private static string Config(string rc = Rc, int cacheMs = 60000)
        {
            return $"<Settings><iDevices><ResourceCatalogEndpointUrl>{rc}</ResourceCatalogEndpointUrl>"
                + $"<ServiceCatalogEndpointUrl>http://127.0.0.1:8083/sc</ServiceCatalogEndpointUrl>"
                + $"<CacheValidityPeriod>{cacheMs}</CacheValidityPeriod></iDevices></Settings>";
        }

        private static string Provider(string id, string type = "Resource")
        {
            return $"<DataProvider><LinkSmart><Id>{id}</Id><Type>{type}</Type></LinkSmart></DataProvider>";
        }

        /// <summary>
        /// Each catalogue id is registered under "key-" + id, so the tests address providers by key
        /// and never by catalogue id. Because cacheMs comes first, calls pass either positional
        /// arguments, as in Start(1000, "pressure"), or the named ids argument. Start() with no ids
        /// registers no provider.
        /// </summary>
        private void Start(int cacheMs = 60000, params string[] ids)
        {
            var providers = new Dictionary<string, string>();
            foreach (string id in ids)
            {
                providers.Add("key-" + id, Provider(id));
            }
            Assert.True(_manager.Initialize(Config(cacheMs: cacheMs), providers).IsSuccess);
        }

        private static void Publish(string message)
        {
            var client = new MqttClientWrapper();
            Assert.True(client.Connect("127.0.0.1", 1883));
            Assert.True(client.Publish(PressureTopic, message));
            client.Disconnect();
        }

        /// <summary>
        /// Returns null on timeout instead of failing, so tests can assert that no event came.
        /// </summary>
        private ReceivedMessageEventArgs NextEvent(int ms = 5000)
        {
            ReceivedMessageEventArgs e;
            return _events.TryTake(out e, ms) ? e : null;
        }

        private static string Current()
        {
            // Starts as an empty string because the REST client fills it by reference.
            string value = string.Empty;
            Assert.True(new RestClient().ExecuteGetRequest(TemperatureUrl, "text/plain", ref value).IsSuccess);
            return value;
        }

        /// <summary>
        /// Gives up silently after 5000 ms, about 100 checks 50 ms apart. The caller's own assert
        /// then reports the failure.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition() && watch.ElapsedMilliseconds < 5000)
            {
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void GetDataReadsTheDeviceValueAndAuditsIt()
        {
            Start(ids: "temperature");
            string value;
            Assert.True(_manager.GetData("key-temperature", out value).IsSuccess);
            // The manager's read must match a direct REST read of the same device.
            Assert.Equal(Current(), value);
            string audit;
            // A GetData call is recorded in the main audit, and the record contains "externalData"
            // and "middleware;temperature".
            TraceManager.Instance.MainAudit.GetAuditXml(out audit);
            Assert.Contains("externalData", audit);
            Assert.Contains("middleware;temperature", audit);
        }

        [Fact]
        public void SetDataOverRestChangesTheDeviceValue()
        {
            Start(ids: "temperature");
            // A value unique to this run, so a value left on the device by an earlier run cannot
            // make the test pass.
            string set = "t" + Guid.NewGuid().ToString("N");
            Assert.True(_manager.SetData("key-temperature", set).IsSuccess);
            Assert.Equal(set, Current());
        }

        [Fact]
        public void MqttMessagesRaiseEventsOnlyWhileSubscribedAndFillGetData()
        {
            Start(ids: "pressure");
            Assert.True(_manager.Subscribe("key-pressure").IsSuccess);
            Publish("1013");
            ReceivedMessageEventArgs e = NextEvent();
            Assert.NotNull(e);
            // The event names the provider key, not the MQTT topic.
            Assert.Equal("key-pressure", e.DeviceId);
            Assert.Equal("1013", e.Message);

            // Unsubscribing stops the events but not the reception. The value 990, published after
            // unsubscribing, raises no event within 700 ms, yet GetData returns it.
            Assert.True(_manager.Unsubscribe("key-pressure").IsSuccess);
            Publish("990");
            Assert.Null(NextEvent(700));
            string value;
            Assert.True(_manager.GetData("key-pressure", out value).IsSuccess);
            Assert.Equal("990", value);
        }

        [Fact]
        public void SetDataOverMqttReachesTheTopicsSubscribers()
        {
            Start(ids: "pressure");
            string set = "p" + Guid.NewGuid().ToString("N");
            // For an MQTT provider, SetData publishes to the topic. The manager then receives its
            // own message, which WaitFor waits for because delivery is asynchronous.
            Assert.True(_manager.SetData("key-pressure", set).IsSuccess);
            string value = null;
            WaitFor(() => _manager.GetData("key-pressure", out value).IsSuccess && value == set);
            Assert.Equal(set, value);
        }

        [Fact]
        public void MqttValueExpiresAfterTheCacheValidityPeriod()
        {
            // With a 1000 ms validity period, the value is read while fresh. After 1100 ms it is
            // older than the period, and GetData answers GET_VALUE_FAILED.
            Start(1000, "pressure");
            Publish("1000");
            string value = null;
            WaitFor(() => _manager.GetData("key-pressure", out value).IsSuccess);
            Assert.Equal("1000", value);
            Thread.Sleep(1100);
            Assert.Equal((int)ErrorCode.GET_VALUE_FAILED, _manager.GetData("key-pressure", out value).ReturnCode);
        }

        [Fact]
        public void RestSubscriptionPollsForChangesUntilUnsubscribed()
        {
            Start(ids: "temperature");
            Assert.True(_manager.Subscribe("key-temperature").IsSuccess);
            // A REST subscription raises a first event carrying the current value, then one for
            // each change. The ?. turns a missing event into a failed comparison instead of a null
            // dereference.
            Assert.Equal(Current(), NextEvent()?.Message);

            string set = "t" + Guid.NewGuid().ToString("N");
            Assert.True(_manager.SetData("key-temperature", set).IsSuccess);
            Assert.Equal(set, NextEvent()?.Message);

            Assert.True(_manager.Unsubscribe("key-temperature").IsSuccess);
            // The result is not asserted; the point is that no event follows within 1500 ms.
            _manager.SetData("key-temperature", "after");
            Assert.Null(NextEvent(1500));
        }

        /// <summary>
        /// GetStatus succeeds in every case. Only the status differs, and an entry the catalogue
        /// does not know gives ERROR. Both Resource and Service types resolve.
        /// </summary>
        [Theory]
        [InlineData("temperature", "Resource", DeviceStatus.OK)]
        [InlineData("thermostat", "Service", DeviceStatus.OK)]
        [InlineData("missing", "Resource", DeviceStatus.ERROR)]
        public void GetStatusTellsWhetherTheCatalogueKnowsTheEntry(string id, string type, DeviceStatus expected)
        {
            Start();
            // The result is not checked. For "missing" the add reports failure, yet the key stays
            // registered and GetStatus still answers for it.
            _manager.AddDataProvider("key", Provider(id, type));
            DeviceStatus status;
            Assert.True(_manager.GetStatus("key", out status).IsSuccess);
            Assert.Equal(expected, status);
        }

        [Fact]
        public void AddDataProviderReportsUnknownAndDuplicateProviders()
        {
            Start();
            // After this failed add, the key still exists: GetData answers INVALID_PARAMETER
            // rather than DATA_PROVIDER_NOT_FOUND, and a second add with the same key is reported
            // as a duplicate.
            Assert.Equal((int)ErrorCode.INVALID_DEVICE_PROTOCOLS, _manager.AddDataProvider("key", Provider("missing")).ReturnCode);
            string value;
            Assert.Equal((int)ErrorCode.INVALID_PARAMETER, _manager.GetData("key", out value).ReturnCode);
            Assert.Equal((int)ErrorCode.DATA_PROVIDER_ALREADY_PRESENT, _manager.AddDataProvider("key", Provider("temperature")).ReturnCode);
            Assert.Equal((int)ErrorCode.DATA_PROVIDER_NOT_FOUND, _manager.GetData("other", out value).ReturnCode);
        }

        [Fact]
        public void RemoveDataProviderDropsANeverSubscribedRestProvider()
        {
            Start(ids: "temperature");
            // Once removed, the key is unknown to both GetData and a second RemoveDataProvider.
            Assert.True(_manager.RemoveDataProvider("key-temperature").IsSuccess);
            string value;
            Assert.Equal((int)ErrorCode.DATA_PROVIDER_NOT_FOUND, _manager.GetData("key-temperature", out value).ReturnCode);
            Assert.Equal((int)ErrorCode.DATA_PROVIDER_NOT_FOUND, _manager.RemoveDataProvider("key-temperature").ReturnCode);
        }

        /// <summary>
        /// A poller whose GetResult counts its calls. The counter is incremented atomically because
        /// polling calls it from another thread while the test reads Count.
        /// </summary>
        private class CountingPoller : IPoller
        {
            public int Count;

            public int Interval { get { return 10; } }

            public object GetResult()
            {
                return Interlocked.Increment(ref Count);
            }
        }

        [Fact]
        public void PollingResumesAfterARestartAndEndsAtDispose()
        {
            var poller = new CountingPoller();
            // PollingManager is created by reflection from DeviceManager's assembly, with the
            // poller as its constructor argument, and is driven through IPollingManager.
            var polling = (IPollingManager)Activator.CreateInstance(typeof(DeviceManager).Assembly.GetType("Mirora.R3D.LinkSmartDevices.Polling.PollingManager"), poller);
            polling.Start();
            WaitFor(() => poller.Count > 0);
            // After Stop followed by Start, the count must grow by more than 2 beyond its value at
            // the restart, which shows that polling resumed.
            polling.Stop();
            polling.Start();
            int restarted = poller.Count;
            WaitFor(() => poller.Count > restarted + 2);
            Assert.True(poller.Count > restarted + 2);

            ((IDisposable)polling).Dispose();
            // After Dispose, the count stays the same over 100 ms, so no polling goes on.
            int disposed = poller.Count;
            Thread.Sleep(100);
            Assert.Equal(disposed, poller.Count);
        }

        [Fact]
        public void InitializeRunsOnceAndNeedsValidCatalogueUrls()
        {
            // RegisterDataProviders before Initialize answers UNINITIALIZED.
            Assert.Equal((int)ErrorCode.UNINITIALIZED, _manager.RegisterDataProviders(new Dictionary<string, string>()).ReturnCode);
            // A resource catalogue URL that cannot be parsed makes Initialize fail with the
            // client-failure code. Unreadable settings XML gives 666.
            Assert.Equal((int)ErrorCode.LINKSMART_CLIENT_FAILED, new DeviceManager().Initialize(Config("not a url")).ReturnCode);
            Assert.Equal(666, new DeviceManager().Initialize("<Settings>").ReturnCode);
            Start();
            // After a successful Initialize, a second one is refused.
            Assert.Equal((int)ErrorCode.PLUGIN_ALREADY_INITIALIZED, _manager.Initialize(Config()).ReturnCode);
        }
    }
}
