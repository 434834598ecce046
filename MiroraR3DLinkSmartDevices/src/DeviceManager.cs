/*
 * Bridges caller-named data providers to LinkSmart catalogue entries, and reads, writes and
 * watches their values over MQTT or REST. Most public calls look up the provider, ask the
 * LinkSmartClient for the entry's protocol list, and then try those protocols in order, stopping
 * at the first that succeeds. MQTT reads come from a cache. Long-lived client connections, one per
 * LinkSmart id and topic, fill that cache. REST reads and writes send one request each, and REST
 * subscriptions run a polling manager. Incoming data from both is raised through
 * MessagePublishedReceived. The subscription lists are shared between caller code and callbacks
 * under two lock objects. Initialize has to succeed before the other calls, and Dispose tears down
 * the stored subscriptions.
 */
using Newtonsoft.Json;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Devices;
using Mirora.R3D.Common.Serialization;
using Mirora.R3D.LinkSmartDevices.Caching;
using Mirora.R3D.LinkSmartDevices.Configuration;
using Mirora.R3D.LinkSmartDevices.Entities.DataProvider;
using Mirora.R3D.LinkSmartDevices.Linksmart;
using Mirora.R3D.LinkSmartDevices.Linksmart.Entities;
using Mirora.R3D.LinkSmartDevices.Log;
using Mirora.R3D.LinkSmartDevices.Polling;
using Mirora.R3D.LinkSmartDevices.Subscriptions;
using Mirora.R3D.Protocols.Mqtt;
using Mirora.R3D.Protocols.Web.Rest;
using Mirora.R3D.TraceManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mirora.R3D.LinkSmartDevices
{
    /// <summary>
    /// Nearly all state is created in Initialize. Apart from GetLog, a call made before it either
    /// returns UNINITIALIZED or fails into its EXCEPTION result when a field is still null.
    /// </summary>
    public class DeviceManager : IDevices
    {
        public const string RC_ENDPOINT_PARAM_NAME = "ResourceCatalogEndpointUrl";
        public const string SC_ENDPOINT_PARAM_NAME = "ServiceCatalogEndpointUrl";
        public const string CACHE_VALIDITY_PERIOD_PARAM_NAME = "CacheValidityPeriod";

        /// <summary>
        /// Matched against Protocol.Type in string switches, which compare ordinally and
        /// case-sensitively, so a type of "mqtt" would fall to the default branch.
        /// </summary>
        public const string MQTT_PROTOCOL_NAME = "MQTT";
        public const string REST_PROTOCOL_NAME = "REST";

        /// <summary>
        /// A protocol entry must list this method before MQTT is used for reading, writing or
        /// subscribing; unsubscribing does not check it.
        /// </summary>
        public const string MQTT_PUB_METHOD_NAME = "PUB";

        public const int GET_SYNC_TIMEOUT_MS = 5000;

        public const string RC_ENDPOINT_URL_DEFAULT = "http://localhost:8081/rc";
        public const string SC_ENDPOINT_URL_DEFAULT = "http://localhost:8082/sc";
        /// <summary>
        /// 3600000 ms is one hour (60 × 60 × 1000).
        /// </summary>
        public const int CACHE_VALIDITY_PERIOD_MS_DEFAULT = 3600000;

        /// <summary>
        /// Built in Initialize from the configured catalogue endpoints. Every protocol lookup and
        /// GetStatus query goes back to it, and this class keeps no copy of the protocol lists.
        /// </summary>
        private LinkSmartClient _linkSmartClient;
        /// <summary>
        /// Holds one entry per LinkSmart id and topic pair, and each entry owns its own connected
        /// MQTT client. It is guarded by _syncReceivedMessageEvent because the message handler
        /// searches it from the client's callback.
        /// </summary>
        private List<MqttSubscription> _mqttSubscriptions;
        /// <summary>
        /// Holds one entry per LinkSmart id, and each entry owns a running PollingManager. It is
        /// guarded by _syncPollingAction, which RestPollingAction also takes.
        /// </summary>
        private List<RestSubscription> _restSubscriptions;

        /// <summary>
        /// Both locks stay null until Initialize, and both callbacks test for null first. Results
        /// arriving before then are dropped instead of hitting lock on null, which throws
        /// ArgumentNullException.
        /// </summary>
        private object _syncReceivedMessageEvent = null;
        private object _syncPollingAction = null;

        /// <summary>
        /// Holds the latest MQTT payload per subscription, keyed by LinkSmart id followed directly
        /// by topic. For example, id "lamp1" and topic "home/lamp" give the key "lamp1home/lamp".
        /// The cache is built with the configured CacheValidityPeriod as its lifetime.
        /// </summary>
        private CacheDictionary<string> _mqttCache;

        private Settings _config;

        /// <summary>
        /// Keyed by the caller's provider id, and each value names the LinkSmart id and type used
        /// for catalogue lookups. Nothing stops several keys from pointing at the same LinkSmart
        /// id.
        /// </summary>
        private Dictionary<string, DataProvider> _dataProviders;
        /// <summary>
        /// Becomes true only after the catalogue client initialises. Nothing in this class sets it
        /// back to false.
        /// </summary>
        private bool _isInitialized = false;

        /// <summary>
        /// Raised from the MQTT message handler and from REST polling. For MQTT the id in the
        /// arguments is a provider key, falling back to the LinkSmart id; for REST it is always the
        /// LinkSmart id.
        /// </summary>
        public event EventHandler<ReceivedMessageEventArgs> MessagePublishedReceived;

        /// <summary>
        /// Returns false in two cases: the URL does not give a host and a numeric port, or Connect
        /// throws. The exception text goes only to EasyLog, so callers see just the bool.
        /// </summary>
        private bool ConnectToMqtt(string url, MqttClientWrapper client)
        {
            string host;
            int port;

            if (GetHostnamePortFromUrl(url, out host, out port))
            {
                EasyLog.Log($"client.Connect {host}:{port}");

                bool connectionResult = false;

                try
                {
                    connectionResult = client.Connect(host, port);
                }
                catch (Exception ex)
                {
                    EasyLog.Log(ex.ToString());
                }

                return connectionResult;
            }

            return false;
        }

        private bool GetHostnamePortFromUrl(string url, out string hostname, out int port)
        {
            hostname = string.Empty;
            port = -1;
            string[] splittedUrl = url.Split(':');

            // A bare host with no colon returns false, leaving the host empty and the port at -1.
            if (splittedUrl.Count() >= 2)
            {
                hostname = splittedUrl[splittedUrl.Count() == 3 ? 1 : 0].Replace("/", "");
                return int.TryParse(splittedUrl[splittedUrl.Count() == 3 ? 2 : 1], out port);
            }
            return false;
        }

        /// <summary>
        /// Queries the catalogue that matches the type on every call. Null means the catalogue had
        /// no such entry, or the type is Device or unknown. Callers turn null into their own error
        /// codes, INVALID_DEVICE_PROTOCOLS or INVALID_PARAMETER depending on the method.
        /// </summary>
        private IList<Protocol> GetProtocols(string lsId, LinkSmartType lsType)
        {
            IList<Protocol> protocols = null;

            switch (lsType)
            {
                case LinkSmartType.Resource:
                    {
                        Resource res = null;
                        if ((res = _linkSmartClient.GetResource(lsId)) != null)
                        {
                            protocols = res.Protocols;
                        }
                        break;
                    }
                case LinkSmartType.Service:
                    {
                        Service serv = null;
                        if ((serv = _linkSmartClient.GetService(lsId)) != null)
                        {
                            protocols = serv.Protocols;
                        }
                        break;
                    }
                case LinkSmartType.Device:
                default:
                    {
                        return null;
                    }
            }

            return protocols;
        }

        /// <summary>
        /// Tries the protocols in list order until one yields a value. MQTT needs the PUB method
        /// and only reads the cache, so it succeeds only after a message has arrived for that id
        /// and topic. REST needs GET and makes a live request. Other types are passed over.
        /// </summary>
        private bool GetValueByProtocols(string id, IList<Protocol> protocols, out string value)
        {
            bool result = false;
            value = string.Empty;
            // The !result test ends the loop at the first success, so when both MQTT and REST are
            // listed and both could answer, the one listed first supplies the value.
            for (int i = 0; !result && i < protocols.Count(); i++)
            {
                switch (protocols[i].Type)
                {
                    case MQTT_PROTOCOL_NAME:
                        if (protocols[i].Methods.Contains(MQTT_PUB_METHOD_NAME))
                        {
                            result = GetValueThroughMqtt(id, protocols[i].Endpoint.Topic, out value);
                        }
                        break;

                    case REST_PROTOCOL_NAME:
                        if (protocols[i].Methods.Contains("GET"))
                        {
                            result = GetValueThroughRest(protocols[i].Endpoint.Url, protocols[i].ContentTypes, out value);
                        }
                        break;
                    default:
                        break;
                }
            }

            return result;
        }

        /// <summary>
        /// Makes no network call. The value is whatever Client_MessagePublished last stored under
        /// id plus topic, and an empty payload counts the same as no value.
        /// </summary>
        private bool GetValueThroughMqtt(string id, string topic, out string value)
        {
            value = _mqttCache.Get(id + topic);
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The content type defaults to text/plain only when the list is null. An empty list makes
        /// FirstOrDefault return null, so no request is sent and the method returns false; an empty
        /// URL also returns false.
        /// </summary>
        private bool GetValueThroughRest(string url, IList<string> contentTypes, out string value)
        {
            RestClient client = null;
            string contentType = "text/plain";
            value = string.Empty;

            if (contentTypes != null)
            {
                contentType = contentTypes.FirstOrDefault();
            }

            if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(contentType))
            {
                if ((client = new RestClient()) != null)
                {
                    return client.ExecuteGetRequest(url, contentType, ref value).IsSuccess;
                }
            }

            return false;
        }

        /// <summary>
        /// throwEvent decides whether incoming MQTT messages raise events or are only cached, and
        /// skipRest leaves REST unpolled. Registration passes throwEvent false with skipRest true;
        /// Subscribe passes true with false. An empty list returns false.
        /// </summary>
        private bool SubscribeByProtocols(IList<Protocol> protocols, string id, bool throwEvent, bool skipRest, LinkSmartType lsType)
        {
            bool result = false;
            if (protocols.Count > 0)
            {
                // The !result test stops at the first protocol that reports success, so the
                // catalogue's protocol order decides which transport is set up.
                for (int i = 0; !result && i < protocols.Count(); i++)
                {
                    switch (protocols[i].Type)
                    {
                        case MQTT_PROTOCOL_NAME:
                            if (protocols[i].Methods.Contains(MQTT_PUB_METHOD_NAME))
                            {
                                result = SubscribeToMqttTopic(id, protocols[i].Endpoint.Url, protocols[i].Endpoint.Topic, throwEvent, lsType);
                            }
                            break;
                        case REST_PROTOCOL_NAME:
                            // A REST entry that is skipped, or that lacks GET, still sets true and
                            // ends the loop. For that reason a REST-only provider counts as
                            // initialised at registration without any poller running.
                            if (!skipRest && protocols[i].Methods.Contains("GET"))
                            {
                                result = SubscribeToRest(id, protocols[i].Endpoint.Url, lsType);
                            }
                            else
                            {
                                result = true;
                            }
                            break;
                        default:
                            // Other types leave result false and the loop goes on to the next
                            // entry.
                            result = false;
                            break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// The first call for an id and topic opens a dedicated client connection. Later calls
        /// reuse the stored subscription, update ThrowEvent, and subscribe again only when
        /// IsSubscribed is false. Once Dispose has set the list to null, this returns false.
        /// </summary>
        private bool SubscribeToMqttTopic(string id, string url, string topic, bool throwEvent, LinkSmartType lsType)
        {
            bool result = false;
            MqttSubscription sub = null;
            if (_mqttSubscriptions != null)
            {
                if ((sub = _mqttSubscriptions.SingleOrDefault(e => e.Id == id && e.Topic == topic)) == null)
                {
                    MqttClientWrapper client = null;
                    if ((client = new MqttClientWrapper()) != null)
                    {
                        if (ConnectToMqtt(url, client))
                        {
                            EasyLog.Log("SubscribeToMqttTopic: OK ConnectToMqtt");
                            // The handler is attached before Subscribe, so messages that arrive as
                            // soon as the broker accepts the subscription still reach the cache.
                            client.MessagePublished += new MqttClientWrapper.MessagePublishedHandler(Client_MessagePublished);
                            if (client.Subscribe(topic))
                            {
                                EasyLog.Log("SubscribeToMqttTopic: OK Subscribe");
                                sub = new MqttSubscription(id, throwEvent, topic, client, true, lsType);
                                // Taken because Client_MessagePublished searches this list under
                                // the same lock.
                                lock (_syncReceivedMessageEvent)
                                {
                                    _mqttSubscriptions.Add(sub);
                                }
                                result = true;
                            }
                            else
                            {
                                // After a failed subscribe the connection is closed and nothing is
                                // stored, so a later call starts again with a new client.
                                client.Disconnect();
                            }
                        }
                        else
                        {
                            EasyLog.Log("SubscribeToMqttTopic: KO ConnectToMqtt");
                        }
                    }
                }
                else
                {
                    // Registration and then Subscribe land here for the same id and topic, which
                    // switches ThrowEvent from false to true without reconnecting.
                    sub.ThrowEvent = throwEvent;
                    result = !sub.IsSubscribed ? sub.Client.Subscribe(topic) : true;
                }
            }
            return result;
        }

        /// <summary>
        /// Starts one poller per LinkSmart id. An id that already has a poller returns false, so a
        /// repeated Subscribe on a provider whose only protocol is REST reports
        /// SUBSCRIPTION_FAILED. A null list after Dispose also returns false.
        /// </summary>
        private bool SubscribeToRest(string id, string url, LinkSmartType lsType)
        {
            bool result = false;

            if (_restSubscriptions != null && !_restSubscriptions.Exists(e => e.Id == id))
            {
                PollingManager manager = new PollingManager(new UrlPoller(id, url));
                RestSubscription restSub = new RestSubscription(id, true, manager, lsType);
                // The entry is added before the handler is registered and Start is called, so the
                // first poll result can already find it in RestPollingAction.
                lock (_syncPollingAction)
                {
                    _restSubscriptions.Add(restSub);
                }
                manager.SubscribeForPollingUpdates(new Action<object>(RestPollingAction));
                manager.Start();
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Writes through the first protocol that accepts the data. MQTT needs PUB and publishes on
        /// the entry's topic; REST needs POST. An empty list, or no entry with the needed method,
        /// returns false.
        /// </summary>
        private bool SetValueByProtocols(IList<Protocol> protocols, string data)
        {
            bool result = false;
            if (protocols.Count > 0)
            {
                for (int i = 0; !result && i < protocols.Count(); i++)
                {
                    switch (protocols[i].Type)
                    {
                        case MQTT_PROTOCOL_NAME:
                            if (protocols[i].Methods.Contains(MQTT_PUB_METHOD_NAME))
                            {
                                result = SetDataThroughMqtt(protocols[i].Endpoint.Url, protocols[i].Endpoint.Topic, data);
                            }
                            break;
                        case REST_PROTOCOL_NAME:
                            if (protocols[i].Methods.Contains("POST"))
                            {
                                result = SetDataThroughRest(protocols[i].Endpoint.Url, protocols[i].ContentTypes, data);
                            }
                            break;
                        default:
                            result = false;
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Uses a short-lived connection for each write instead of any subscription client: it
        /// connects, publishes, then disconnects. The publish result is returned whatever the
        /// disconnect does.
        /// </summary>
        private bool SetDataThroughMqtt(string url, string topic, string data)
        {
            bool result = false;
            MqttClientWrapper client = null;
            if ((client = new MqttClientWrapper()) != null)
            {
                if (ConnectToMqtt(url, client))
                {
                    result = client.Publish(topic, data);
                    client.Disconnect();
                }
            }
            return result;
        }

        /// <summary>
        /// Follows the same content-type rule as the REST read: a null list means text/plain, and
        /// an empty list means no request. The response body lands in resultStr and is discarded;
        /// only IsSuccess is returned.
        /// </summary>
        private bool SetDataThroughRest(string url, IList<string> contentTypes, string data)
        {
            RestClient client = null;
            string contentType = "text/plain";

            if (contentTypes != null)
            {
                contentType = contentTypes.FirstOrDefault();
            }

            if (!string.IsNullOrEmpty(url) && !string.IsNullOrEmpty(contentType))
            {
                if ((client = new RestClient()) != null)
                {
                    string resultStr = string.Empty;
                    return client.ExecutePostRequest(url, contentType, data, ref resultStr).IsSuccess;
                }
            }

            return false;
        }

        /// <summary>
        /// With isDispose true, MQTT connections are closed and their entries removed; with false,
        /// MQTT events are only muted. REST polling for the id is stopped and removed in both
        /// modes. Stops at the first protocol that reports success.
        /// </summary>
        private bool UnsubscribeByProtocols(string deviceId, IList<Protocol> protocols, bool isDispose)
        {
            bool result = false;
            if (protocols.Count > 0)
            {
                for (int i = 0; !result && i < protocols.Count(); i++)
                {
                    switch (protocols[i].Type)
                    {
                        case MQTT_PROTOCOL_NAME:
                            result = UnsubscribeFromMqttTopic(deviceId, protocols[i].Endpoint.Topic, isDispose);
                            break;
                        case REST_PROTOCOL_NAME:
                            result = UnsubscribeFromRest(deviceId);
                            break;
                        default:
                            result = false;
                            break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// With isDispose false only ThrowEvent is cleared. The connection stays open and keeps
        /// filling the cache, so GetData still works and a later Subscribe turns events back on
        /// without reconnecting. A missing entry or a null list counts as success.
        /// </summary>
        private bool UnsubscribeFromMqttTopic(string id, string topic, bool isDispose)
        {
            if (_mqttSubscriptions != null)
            {
                MqttSubscription sub = null;
                if ((sub = _mqttSubscriptions.SingleOrDefault(e => e.Id == id && e.Topic == topic)) != null)
                {
                    if (isDispose)
                    {
                        if (sub.IsSubscribed)
                        {
                            // IsSubscribed is cleared only when the broker accepts the
                            // unsubscribe; the disconnect below runs either way.
                            if (sub.Client.Unsubscribe(topic))
                            {
                                sub.IsSubscribed = false;
                            }
                        }
                        // The entry is removed only when Disconnect succeeds. Otherwise false is
                        // returned and the entry stays in the list.
                        if (sub.Client.Disconnect())
                        {
                            lock (_syncReceivedMessageEvent)
                            {
                                _mqttSubscriptions.Remove(sub);
                            }
                            return true;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        sub.ThrowEvent = false;
                        return true;
                    }
                }
                else
                {
                    return true;
                }
            }
            return true;
        }

        /// <summary>
        /// Stops the poller, then detaches the handler and drops the entry. An id with no poller
        /// counts as success; only a null list, as after Dispose, gives false.
        /// </summary>
        private bool UnsubscribeFromRest(string id)
        {
            if (_restSubscriptions != null)
            {
                RestSubscription sub = null;
                if ((sub = _restSubscriptions.SingleOrDefault(e => e.Id == id)) != null)
                {
                    sub.Manager.Stop();
                    // A new delegate over the same instance and method compares equal to the one
                    // passed in SubscribeToRest.
                    sub.Manager.UnsubscribeFromPollingUpdates(new Action<object>(RestPollingAction));
                    lock (_syncPollingAction)
                    {
                        _restSubscriptions.Remove(sub);
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes one externalData audit event per GetData read. The event holds the start time,
        /// the LinkSmart id as request, the value or the GET_VALUE_FAILED text as response, a
        /// middleware-tagged provider field, and the stop time. If StartEvent fails, nothing is
        /// recorded and GetData goes on normally.
        /// </summary>
        private void LogDataRequest(string linkSmartId, string returnedValue, DateTime start, DateTime stop)
        {
            string traceKey = string.Empty;
            // LOG Start
            if (TraceManager.Instance.MainAudit.StartEvent("externalData", false, out traceKey).IsSuccess)
            {
                // Both timestamps come from DateTime.Now, local time, and are formatted with the
                // current culture's default pattern.
                TraceManager.Instance.MainAudit.TraceEventInfo(traceKey, "start", start.ToString());
                TraceManager.Instance.MainAudit.TraceEventInfo(traceKey, "request", linkSmartId);
                TraceManager.Instance.MainAudit.TraceEventInfo(traceKey, "response", returnedValue);
                TraceManager.Instance.MainAudit.TraceEventInfo(traceKey, "dataProvider", $"middleware;{linkSmartId}");
                TraceManager.Instance.MainAudit.TraceEventInfo(traceKey, "stop", stop.ToString());
                TraceManager.Instance.MainAudit.StopEvent(traceKey);
            }
            // LOG Stop
        }

        /// <summary>
        /// Matches the subscription on its own client and topic, so ids sharing a topic each receive
        /// the message. The cache is refreshed even while events are off, which keeps GetData
        /// values current.
        /// </summary>
        private void Client_MessagePublished(object sender, MessageReceivedEventArgs e)
        {
            if (_syncReceivedMessageEvent != null)
            {
                lock (_syncReceivedMessageEvent)
                {
                    MqttSubscription subscription = null;
                    if ((subscription = _mqttSubscriptions.Find(i => i.Topic == e.Topic && i.Client == sender)) != null)
                    {
                        _mqttCache.Add(subscription.Id + subscription.Topic, e.Message);

                        // Handlers run inside the lock, so a slow handler holds up other incoming
                        // messages and any subscribe or unsubscribe that needs the list. A handler
                        // calling back on the same thread can re-enter, because Monitor locks are
                        // re-entrant.
                        if (subscription.ThrowEvent && MessagePublishedReceived != null) {

                            // The event carries the provider key registered for this LinkSmart id, the
                            // first one found when several share it. If no provider maps to it, the
                            // LinkSmart id is used instead.
                            MessagePublishedReceived(this, new ReceivedMessageEventArgs(_dataProviders.FirstOrDefault(p => p.Value.LinkSmart.Id == subscription.Id).Key ?? subscription.Id, e.Message));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Called by each PollingManager with a PollingResult, and the subscription is found by the
        /// result's Id. A result with no matching subscription, for example after its poller was
        /// removed, is ignored. LastValue advances only while ThrowEvent is true.
        /// </summary>
        private void RestPollingAction(object data)
        {
            PollingResult message = (PollingResult)data;
            if (_syncPollingAction != null)
            {
                lock (_syncPollingAction)
                {
                    RestSubscription thisSub = null;
                    if ((thisSub = _restSubscriptions.Find(i => i.Id == message.Id)) != null)
                    {
                        // String != compares contents, so identical payloads from successive polls
                        // raise no event.
                        if (thisSub.LastValue != message.Data)
                        {
                            if (thisSub.ThrowEvent)
                            {
                                thisSub.LastValue = message.Data;
                                if (MessagePublishedReceived != null)
                                {
                                    MessagePublishedReceived(this, new ReceivedMessageEventArgs(thisSub.Id, message.Data));
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs once. A second call returns PLUGIN_ALREADY_INITIALIZED and keeps the existing state. Any
        /// exception, including one from reading the settings file, is returned as code 666 with
        /// the full exception text.
        /// </summary>
        public MethodResult Initialize(string configurationFile, Dictionary<string, string> dataProvidersInfoList)
        {
            MethodResult result = null;

            if (!_isInitialized)
            {
                try
                {
                    // A failed read or parse throws into the catch below, which leaves
                    // _isInitialized false so Initialize can be called again.
                    _config = XmlSerializer<Settings>.Deserialize(configurationFile);

                    _mqttSubscriptions = new List<MqttSubscription>();
                    _restSubscriptions = new List<RestSubscription>();

                    // The lock objects are created together with the lists and before any
                    // subscription can exist, which is what the callbacks' null checks rely on.
                    _syncReceivedMessageEvent = new object();
                    _syncPollingAction = new object();

                    // CacheValidityPeriod is read as milliseconds, so a configured 3600000 gives a
                    // one-hour lifetime.
                    _mqttCache = new CacheDictionary<string>(TimeSpan.FromMilliseconds(_config.iDevices.CacheValidityPeriod));

                    _dataProviders = new Dictionary<string, DataProvider>();

                    if ((_linkSmartClient = new LinkSmartClient(_config.iDevices.ResourceCatalogEndpoint, _config.iDevices.ServiceCatalogueEndpoint)) != null)
                    {
                        if (_linkSmartClient.Init())
                        {
                            // Set before the providers are registered, because
                            // RegisterDataProviders returns UNINITIALIZED while this is false.
                            _isInitialized = true;
                            if (dataProvidersInfoList != null)
                            {
                                result = RegisterDataProviders(dataProvidersInfoList);
                            }
                            else
                            {
                                // A null provider list still leaves the manager initialised. The
                                // result carries code 0 with this text instead of an ErrorCode
                                // value.
                                result = new MethodResult(0, "Could not register data providers");
                            }
                        }
                        else
                        {
                            // The fields assigned above have already been replaced; a later
                            // Initialize call replaces them again.
                            result = new MethodResult((int)ErrorCode.LINKSMART_CLIENT_FAILED, ErrorCode.LINKSMART_CLIENT_FAILED.ToDescriptionString());
                        }
                    }
                    else
                    {
                        result = new MethodResult((int)ErrorCode.LINKSMART_CLIENT_FAILED, ErrorCode.LINKSMART_CLIENT_FAILED.ToDescriptionString());
                    }


                }
                catch (Exception e)
                {
                    result = new MethodResult((int)ErrorCode.EXCEPTION, e.ToString());
                }
            }
            else
            {
                result = new MethodResult((int)ErrorCode.PLUGIN_ALREADY_INITIALIZED, ErrorCode.PLUGIN_ALREADY_INITIALIZED.ToDescriptionString());
            }

            return result;
        }

        public MethodResult Initialize(string configurationFile)
        {
            // Initialises with no providers, which takes the code-0 branch of the overload above.
            return Initialize(configurationFile, null);
        }

        /// <summary>
        /// Register new data providers
        /// </summary>
        /// <param name="dataProvidersInfoList">Provider identifiers mapped to their XML representation</param>
        /// <returns></returns>
        public MethodResult RegisterDataProviders(Dictionary<string, string> dataProvidersInfoList)
        {
            MethodResult result = null;

            // Each entry is parsed, looked up, and subscribed with events off and REST skipped.
            // Keys already present and entries that parse to null are skipped without error. An
            // entry whose lookup or subscription fails is still stored. The result is SUCCESS
            // unless something throws, and entries handled before the throw stay registered.
            if (_isInitialized)
            {
                try
                {

                    DataProvider data = null;
                    IList<Protocol> protocols = null;

                    foreach (var dataProvider in dataProvidersInfoList)
                    {
                        if (!_dataProviders.ContainsKey(dataProvider.Key))
                        {
                            if ((data = XmlSerializer<DataProvider>.Deserialize(dataProvider.Value)) != null)
                            {
                                // Starts false, so a failed lookup or subscription leaves the
                                // provider marked as such. RemoveDataProvider then skips
                                // unsubscribing for it.
                                data.IsInitialized = false;
                                if ((protocols = GetProtocols(data.LinkSmart.Id, data.LinkSmart.Type)) != null)
                                {
                                    EasyLog.Log("RegisterDataProviders: GetProtocols OK");
                                    if (SubscribeByProtocols(protocols, data.LinkSmart.Id, false, true, data.LinkSmart.Type))
                                    {
                                        EasyLog.Log("RegisterDataProviders: SubscribeByProtocols OK");
                                        data.IsInitialized = true;
                                    }
                                    else
                                    {
                                        EasyLog.Log("RegisterDataProviders: SubscribeByProtocols KO");
                                    }
                                }
                                else
                                {
                                    EasyLog.Log("RegisterDataProviders: GetProtocols KO");
                                }
                                // Stored whether or not the subscription worked, so a later
                                // registration under the same key is skipped by the ContainsKey
                                // check.
                                _dataProviders.Add(dataProvider.Key, data);
                            }
                        }
                    }

                    result = new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }
                catch (Exception e)
                {
                    result = new MethodResult((int)ErrorCode.EXCEPTION, e.ToString());
                }
            }
            else
            {
                result = new MethodResult((int)ErrorCode.UNINITIALIZED, ErrorCode.UNINITIALIZED.ToDescriptionString());
            }
            return result;
        }

        /// <summary>
        /// Before Initialize the lists are null, so the first Count throws and the catch returns
        /// EXCEPTION with the message only. Afterwards both lists are null. Providers stay in
        /// _dataProviders and _isInitialized stays true.
        /// </summary>
        public MethodResult Dispose()
        {
            try
            {
                IList<Protocol> protocols = null;

                // Counts down because the unsubscribe helpers remove entries from this list during
                // the loop, which would shift later indices if it counted up.
                for (int i = _mqttSubscriptions.Count - 1; i >= 0; i--)
                {
                    if ((protocols = GetProtocols(_mqttSubscriptions[i].Id, _mqttSubscriptions[i].LinksmartType)) != null)
                    {
                        UnsubscribeByProtocols(_mqttSubscriptions[i].Id, protocols, true);
                    }
                    else
                    {
                        // When the catalogue no longer lists the entry, the stored id and topic
                        // are used directly, so the connection can still be closed.
                        UnsubscribeFromMqttTopic(_mqttSubscriptions[i].Id, _mqttSubscriptions[i].Topic, true);
                    }
                }

                _mqttSubscriptions = null;
                protocols = null;

                for (int i = _restSubscriptions.Count - 1; i >= 0; i--)
                {
                    if ((protocols = GetProtocols(_restSubscriptions[i].Id, _restSubscriptions[i].LinksmartType)) != null)
                    {
                        UnsubscribeByProtocols(_restSubscriptions[i].Id, protocols, true);
                    }
                    else
                    {
                        UnsubscribeFromRest(_restSubscriptions[i].Id);
                    }
                }

                _restSubscriptions = null;


                return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
            }
            catch (Exception ex)
            {
                return new MethodResult((int)ErrorCode.EXCEPTION, ex.Message);
            }

        }

        /// <summary>
        /// Register new data provider
        /// </summary>
        /// <param name="providerId">Device unique identifier</param>
        /// <param name="xml">XML representation</param>
        /// <returns></returns>
        public MethodResult AddDataProvider(string providerId, string xml)
        {
            // Before Initialize, _dataProviders is null, so the ContainsKey call throws and the
            // catch returns EXCEPTION with just the message.
            try
            {
                // check if null or empty
                if (!string.IsNullOrEmpty(providerId) && !string.IsNullOrEmpty(xml))
                {
                    // check if already existent
                    if (!_dataProviders.ContainsKey(providerId))
                    {
                        // The provider is stored before subscribing. If the subscription fails or
                        // the resource is missing, it stays registered with IsInitialized false,
                        // and a second Add returns DATA_PROVIDER_ALREADY_PRESENT.
                        DataProvider myNewProvider = null;

                        // A parse result of null is reported as DATA_PROVIDER_PARSING_ERROR, and
                        // nothing is stored.
                        if ((myNewProvider = XmlSerializer<DataProvider>.Deserialize(xml)) != null)
                        {
                            myNewProvider.IsInitialized = false;
                            _dataProviders.Add(providerId, myNewProvider);

                            IList<Protocol> protocols = null;

                            if ((protocols = GetProtocols(myNewProvider.LinkSmart.Id, myNewProvider.LinkSmart.Type)) != null)
                            {
                                myNewProvider.IsInitialized = SubscribeByProtocols(protocols, myNewProvider.LinkSmart.Id, false, true, myNewProvider.LinkSmart.Type);
                                return myNewProvider.IsInitialized ? new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString()) : new MethodResult((int)ErrorCode.SUBSCRIPTION_FAILED, ErrorCode.SUBSCRIPTION_FAILED.ToDescriptionString());
                            }
                            else
                            {
                                return new MethodResult((int)ErrorCode.INVALID_DEVICE_PROTOCOLS, ErrorCode.INVALID_DEVICE_PROTOCOLS.ToDescriptionString());
                            }
                        }
                        else
                        {
                            return new MethodResult((int)ErrorCode.DATA_PROVIDER_PARSING_ERROR, ErrorCode.DATA_PROVIDER_PARSING_ERROR.ToDescriptionString());
                        }
                    }
                    else
                    {
                        return new MethodResult((int)ErrorCode.DATA_PROVIDER_ALREADY_PRESENT, ErrorCode.DATA_PROVIDER_ALREADY_PRESENT.ToDescriptionString());
                    }
                }
                else
                {
                    return new MethodResult((int)ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString());
                }
            }
            catch (Exception e)
            {
                return new MethodResult((int)ErrorCode.EXCEPTION, e.Message);
            }
        }

        public MethodResult RemoveDataProvider(string providerId)
        {
            try
            {
                // check if null or empty
                if (!string.IsNullOrEmpty(providerId))
                {
                    DataProvider thisProvider = null;
                    if (!_dataProviders.TryGetValue(providerId, out thisProvider))
                    {
                        return new MethodResult((int)ErrorCode.DATA_PROVIDER_NOT_FOUND, ErrorCode.DATA_PROVIDER_NOT_FOUND.ToDescriptionString());
                    }

                    if (thisProvider != null)
                    {
                        // The provider is dropped before unsubscribing, so it is gone even when
                        // the unsubscribe fails and UNSUSCRIBE_FAILED is returned.
                        _dataProviders.Remove(providerId);
                        // A provider that never finished subscribing skips the catalogue lookup
                        // and returns SUCCESS at once.
                        if (thisProvider.IsInitialized)
                        {
                            IList<Protocol> protocols = null;
                            if ((protocols = GetProtocols(thisProvider.LinkSmart.Id, thisProvider.LinkSmart.Type)) != null)
                            {
                                // Uses isDispose true, so MQTT connections are closed and removed
                                // instead of muted as in Unsubscribe.
                                return UnsubscribeByProtocols(thisProvider.LinkSmart.Id, protocols, true) ? new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString()) : new MethodResult((int)ErrorCode.UNSUSCRIBE_FAILED, ErrorCode.UNSUSCRIBE_FAILED.ToDescriptionString());
                            }
                            else
                            {
                                return new MethodResult((int)ErrorCode.INVALID_DEVICE_PROTOCOLS, ErrorCode.INVALID_DEVICE_PROTOCOLS.ToDescriptionString());
                            }
                        }
                        else
                        {
                            return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                        }
                    }
                    else
                    {
                        return new MethodResult((int)ErrorCode.DATA_PROVIDER_NOT_FOUND, ErrorCode.DATA_PROVIDER_NOT_FOUND.ToDescriptionString());
                    }
                }
                else
                {
                    return new MethodResult((int)ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString());
                }


            }
            catch (Exception e)
            {
                return new MethodResult((int)ErrorCode.EXCEPTION, e.Message);
            }
        }

        /// <summary>
        /// status starts at ERROR and stays there on every non-success return. On success it is OK
        /// only when the catalogue still returns the entry, so a SUCCESS result can carry ERROR.
        /// Providers typed Device, or of unknown type, return INVALID_TYPE.
        /// </summary>
        public MethodResult GetStatus(string providerId, out DeviceStatus status)
        {
            MethodResult result = null;
            status = DeviceStatus.ERROR;

            try
            {
                // check if null or empty
                if (!string.IsNullOrEmpty(providerId))
                {
                    // Check if already registered  
                    DataProvider thisProvider = null;
                    if (!_dataProviders.TryGetValue(providerId, out thisProvider))
                    {
                        return new MethodResult((int)ErrorCode.DATA_PROVIDER_NOT_FOUND, ErrorCode.DATA_PROVIDER_NOT_FOUND.ToDescriptionString());
                    }

                    switch (thisProvider.LinkSmart.Type)
                    {
                        case LinkSmartType.Resource:
                            status = _linkSmartClient.GetResource(thisProvider.LinkSmart.Id) != null ? DeviceStatus.OK : DeviceStatus.ERROR;
                            break;
                        case LinkSmartType.Service:
                            status = _linkSmartClient.GetService(thisProvider.LinkSmart.Id) != null ? DeviceStatus.OK : DeviceStatus.ERROR;
                            break;
                        case LinkSmartType.Device:
                        default:
                            return new MethodResult((int)ErrorCode.INVALID_TYPE, ErrorCode.INVALID_TYPE.ToDescriptionString());
                    }

                    result = new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }
                else
                {
                    result = new MethodResult((int)ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString());
                }
            }
            catch (Exception e)
            {
                result = new MethodResult((int)ErrorCode.EXCEPTION, e.Message);
            }

            return result;
        }

        /// <summary>
        /// Reads from the first usable protocol: an MQTT entry gives the last cached message, and a
        /// REST entry gives a live GET. The start time is taken before validation. Audit records
        /// are written only after a protocol read has been tried. The catch returns only the
        /// exception message.
        /// </summary>
        public MethodResult GetData(string providerId, out string value)
        {
            MethodResult result = null;
            value = string.Empty;

            IList<Protocol> protocols = null;

            DateTime start = DateTime.Now;
            try
            {
                // check if null or empty
                if (!string.IsNullOrEmpty(providerId))
                {
                    // Check if already registered  
                    DataProvider thisProvider = null;
                    if (!_dataProviders.TryGetValue(providerId, out thisProvider))
                    {
                        return new MethodResult((int)ErrorCode.DATA_PROVIDER_NOT_FOUND, ErrorCode.DATA_PROVIDER_NOT_FOUND.ToDescriptionString());
                    }

                    if ((protocols = GetProtocols(thisProvider.LinkSmart.Id, thisProvider.LinkSmart.Type)) != null)
                    {
                        // An entry with an empty protocol list is reported as
                        // INVALID_DEVICE_PROTOCOLS and leaves no audit record.
                        if (protocols.Count > 0)
                        {
                            if (GetValueByProtocols(thisProvider.LinkSmart.Id, protocols, out value))
                            {

                                LogDataRequest(thisProvider.LinkSmart.Id, value, start, DateTime.Now);
                                result = new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                            }
                            else
                            {
                                LogDataRequest(thisProvider.LinkSmart.Id, ErrorCode.GET_VALUE_FAILED.ToDescriptionString(), start, DateTime.Now);
                                result = new MethodResult((int)ErrorCode.GET_VALUE_FAILED, ErrorCode.GET_VALUE_FAILED.ToDescriptionString());
                            }
                        }
                        else
                        {
                            result = new MethodResult((int)ErrorCode.INVALID_DEVICE_PROTOCOLS, ErrorCode.INVALID_DEVICE_PROTOCOLS.ToDescriptionString());
                        }
                    }
                    else
                    {
                        // A catalogue miss here returns INVALID_PARAMETER, not
                        // INVALID_DEVICE_PROTOCOLS.
                        result = new MethodResult((int)ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString());
                    }

                }
                else
                {
                    result = new MethodResult((int)ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString());
                }
            }
            catch (Exception e)
            {
                result = new MethodResult((int)ErrorCode.EXCEPTION, e.Message);
            }

            return result;
        }

        /// <summary>
        /// Writes data through the first protocol that accepts it, MQTT with PUB or REST with POST.
        /// The data itself is not validated here. A catalogue miss returns INVALID_PARAMETER, and a
        /// list with no usable entry returns SET_VALUE_FAILED.
        /// </summary>
        public MethodResult SetData(string providerId, string data)
        {
            MethodResult result = null;
            IList<Protocol> protocols = null;
            try
            {
                // check if null or empty
                if (!string.IsNullOrEmpty(providerId))
                {
                    // Check if already registered  
                    DataProvider thisProvider = null;
                    if (!_dataProviders.TryGetValue(providerId, out thisProvider))
                    {
                        return new MethodResult((int)ErrorCode.DATA_PROVIDER_NOT_FOUND, ErrorCode.DATA_PROVIDER_NOT_FOUND.ToDescriptionString());
                    }

                    if ((protocols = GetProtocols(thisProvider.LinkSmart.Id, thisProvider.LinkSmart.Type)) != null)
                    {
                        if (protocols.Count > 0)
                        {
                            result = SetValueByProtocols(protocols, data) ? new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString()) : new MethodResult((int)ErrorCode.SET_VALUE_FAILED, ErrorCode.SET_VALUE_FAILED.ToDescriptionString());
                        }
                        else
                        {
                            result = new MethodResult((int)ErrorCode.INVALID_DEVICE_PROTOCOLS, ErrorCode.INVALID_DEVICE_PROTOCOLS.ToDescriptionString());
                        }

                    }
                    else
                    {
                        result = new MethodResult((int)ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString());
                    }
                }
                else
                {
                    result = new MethodResult((int)ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString());
                }
            }
            catch (Exception e)
            {
                result = new MethodResult((int)ErrorCode.EXCEPTION, e.Message);
            }

            return result;
        }

        /// <summary>
        /// Turns events on. An MQTT subscription made at registration is reused with ThrowEvent
        /// set, and REST polling starts here because skipRest is false. Registration alone never
        /// raises MessagePublishedReceived, though GetData can already read MQTT values from the
        /// cache.
        /// </summary>
        public MethodResult Subscribe(string providerId)
        {
            MethodResult result = null;
            IList<Protocol> protocols = null;

            try
            {
                // check if null or empty
                if (!string.IsNullOrEmpty(providerId))
                {
                    // Check if already registered  
                    DataProvider thisProvider = null;
                    if (!_dataProviders.TryGetValue(providerId, out thisProvider))
                    {
                        return new MethodResult((int)ErrorCode.DATA_PROVIDER_NOT_FOUND, ErrorCode.DATA_PROVIDER_NOT_FOUND.ToDescriptionString());
                    }

                    if ((protocols = GetProtocols(thisProvider.LinkSmart.Id, thisProvider.LinkSmart.Type)) != null)
                    {
                        result = SubscribeByProtocols(protocols, thisProvider.LinkSmart.Id, true, false, thisProvider.LinkSmart.Type) ? new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString()) : new MethodResult((int)ErrorCode.SUBSCRIPTION_FAILED, ErrorCode.SUBSCRIPTION_FAILED.ToDescriptionString());
                    }
                    else
                    {
                        result = new MethodResult((int)ErrorCode.INVALID_DEVICE_PROTOCOLS, ErrorCode.INVALID_DEVICE_PROTOCOLS.ToDescriptionString());
                    }
                }
                else
                {
                    result = new MethodResult((int)ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString());
                }
            }
            catch (Exception e)
            {
                result = new MethodResult((int)ErrorCode.EXCEPTION, e.Message);
            }

            return result;
        }

        /// <summary>
        /// MQTT is muted rather than torn down: the connection stays and the cache keeps updating.
        /// REST polling for the id is stopped and its entry removed. Unlike Subscribe, a catalogue
        /// miss returns INVALID_PARAMETER.
        /// </summary>
        public MethodResult Unsubscribe(string providerId)
        {
            MethodResult result = null;
            IList<Protocol> protocols = null;

            try
            {
                // check if null or empty
                if (!string.IsNullOrEmpty(providerId))
                {
                    // Check if already registered  
                    DataProvider thisProvider = null;
                    if (!_dataProviders.TryGetValue(providerId, out thisProvider))
                    {
                        return new MethodResult((int)ErrorCode.DATA_PROVIDER_NOT_FOUND, ErrorCode.DATA_PROVIDER_NOT_FOUND.ToDescriptionString());
                    }

                    if ((protocols = GetProtocols(thisProvider.LinkSmart.Id, thisProvider.LinkSmart.Type)) != null)
                    {
                        result = UnsubscribeByProtocols(thisProvider.LinkSmart.Id, protocols, false) ? new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString()) : new MethodResult((int)ErrorCode.UNSUSCRIBE_FAILED, ErrorCode.UNSUSCRIBE_FAILED.ToDescriptionString());
                    }
                    else
                    {
                        result = new MethodResult((int)ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString());
                    }
                }
                else
                {
                    result = new MethodResult((int)ErrorCode.INVALID_PARAMETER, ErrorCode.INVALID_PARAMETER.ToDescriptionString());
                }
            }
            catch (Exception e)
            {
                result = new MethodResult((int)ErrorCode.EXCEPTION, e.Message);
            }

            return result;
        }

        /// <summary>
        /// Returns the text gathered by EasyLog, which includes the connection messages and
        /// exception texts logged by ConnectToMqtt and the subscribe and registration helpers.
        /// </summary>
        public string GetLog()
        {
            return EasyLog.GetLog();
        }
    }
}
