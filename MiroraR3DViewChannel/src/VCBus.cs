using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;

using Mirora.R3D.Common;
using Mirora.R3D.Protocols;
using Mirora.R3D.Protocols.Mqtt;

namespace Mirora.R3D.ViewChannel
{
    /// <summary>
    /// Event argument for Received message event: a new message is arrived from the Mqtt bus
    /// </summary>
    public class VCReceivedMessageEventArgs : EventArgs
    {
        /// <summary>
        /// Every message raised in this file is a VCMessage.
        /// </summary>
        public IMessage Message { get; set; }
    }

    /// <summary>
    /// Represents the ViewChannel bus used like the low level bus transport 
    /// </summary>
    class VCBus : IProtocol
    {
        #region Fields
        /// <summary>
        /// The field is volatile so that the unlocked read in Instance sees a fully published
        /// object.
        /// </summary>
        private static volatile VCBus instance;

        /// <summary>
        /// Thread Threading.Thread che si occupa di consumare le incoming messages causando il rilevamento dell'evento MessageReceived
        /// </summary>
        private Thread _dispatcherThread;

        /// <summary>
        /// Thread Threading.Thread che si occupa di trasmettere i messaggi
        /// </summary>
        private Thread _senderThread;

        /// <summary>
        /// Segnala il termine della thread che consuma la coda di arrivo
        /// </summary>
        private ManualResetEvent _stopEvent;

        /// <summary>
        /// Segnala l'arrivo di un messaggio per la thread che consuma la coda di arrivo
        /// </summary>
        private ManualResetEvent _newInMessageEvent;

        /// <summary>
        /// Segnala l'arrivo di un messaggio per la thread che consuma la coda di uscita
        /// </summary>
        private ManualResetEvent _newOutMessageEvent;

        /// <summary>
        /// Segnala il termine del ciclo di consumo della coda di ingresso
        /// </summary>
        private ManualResetEvent _dispatcherEndEvent;

        /// <summary>
        /// Segnala il termine del ciclo di consumo della coda di uscita
        /// </summary>
        private ManualResetEvent _senderEndEvent;

        /// <summary>
        /// Indirizzo base del server Mqtt
        /// </summary>
        private string _mqttServerAddress;

        /// <summary>
        /// Porta del server Mqtt
        /// </summary>
        private Int32 _mqttServerPort;

        /// <summary>
        /// Messaggio LastWill inviato in caso di improvvisa scomparsa dell'utente
        /// </summary>
        private string _willMessage;
        
        /// <summary>
        /// Istanza della classe che si occupa di interfacciarsi col broker
        /// </summary>
        private MqttClientWrapper _mqttClient = null;

        /// <summary>
        /// Accesso alla coda dei messaggi in arrivo
        /// </summary>
        private readonly object _lockInQueue = new object();

        /// <summary>
        /// Accesso alla coda dei messaggi in uscita
        /// </summary>
        private readonly object _lockOutQueue = new object();

        /// <summary>
        /// Accesso al segnale di arrivo dei messaggi Incoming
        /// </summary>
        private readonly object _lockNewInMessageEvent = new object();

        /// <summary>
        /// Accesso al segnale di arrivo dei messaggi Outgoing
        /// </summary>
        private readonly object _lockNewOutMessageEvent = new object();

        /// <summary>
        /// Messaggi scambiati tra i nodi, phisical topic
        /// </summary>
        private string _messageTopic;

        /// <summary>
        /// Messaggi di annuncio che arrivano dai nodi, phisical topic
        /// </summary>
        private string _announcementTopic;

        /// <summary>
        /// Indirizzo del nodo che rappresenta la Postazione
        /// </summary>
        private string _myAddress;

        /// <summary>
        /// Timeout usato nelle WaitFor ai fini della terminazione della classe
        /// </summary>
        private Int32 _waitThreadEndTimeoutMs;
        
        /// <summary>
        /// Coda dei messaggo incoming...
        /// </summary>
        private PriorityQueue<VCMessage> _messageInQueue;

        /// <summary>
        /// Coda dei messaggio outgoing...
        /// </summary>
        private PriorityQueue<VCMessage> _messageOutQueue;

        /// <summary>
        /// true se ancora collegati al bus, false altrimenti...
        /// </summary>
        private bool _isConnected;

        /// <summary>
        /// True se il modulo e' stato inizializzato, false altrimenti
        /// </summary>
        private bool _isInitialized;

        #endregion

        #region Costructor
        /// <summary>
        /// Classe singleton...
        /// </summary>
        private VCBus()
        {
        }
        #endregion

        #region Singleton
        /// <summary>
        /// Pseudo-costruttore esterno, istanzia la classe solo alla prima richiesta...
        /// </summary>
        /// <returns>Restituisce il riferimento alla classe globale...</returns>
        public static VCBus Instance
        {
            get
            {
                // This is double-checked locking. The outer test skips the lock once the instance
                // exists. The inner test stops two threads that both saw null from each creating
                // an instance.
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new VCBus();
                    }
                }
                return instance;
            }

        }
        /// <summary>
        /// The static initializer runs before Instance is first used, so syncRoot is set before
        /// anything locks on it.
        /// </summary>
        private static Object syncRoot = new Object();
        #endregion

        #region Private Methods

        /// <summary>
        /// Legge e controlla le impostazioni dei parametri trasferiti...
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private MethodResult SetSettings(IDictionary<string, string> parameters)
        {
            // Every setting is required. The first one that is missing or unparsable returns
            // INVALID_PARAMETER. Settings read before it stay assigned, and
            // settings after it keep their old values.
            string value; // New Option
            // C'è l'indirizzo del broker?
            if (parameters.TryGetValue("MqttServerAddress", out value))
                _mqttServerAddress = value;
            else
                return new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, "MqttServerAddress parameter not found");

            Int32 number;
            // The inner else belongs to TryParse and the outer else belongs to TryGetValue.
            if (parameters.TryGetValue("MqttServerPort", out value))
                if (Int32.TryParse(value, out number))
                    _mqttServerPort = number;
                else
                    return new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, "MqttServerPort must be a valid int");
            else
                return new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, "MqttServerPort parameter not found");

            // This timeout, in milliseconds, bounds how long Dispose waits for the two worker
            // threads.
            if (parameters.TryGetValue("WaitThreadEndToMs", out value))
                if (Int32.TryParse(value, out number))
                    _waitThreadEndTimeoutMs = number;
                else
                    return new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, "WaitThreadEndToMs must be a valid int");
            else
                return new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, "WaitThreadEndToMs parameter not found");

            if (parameters.TryGetValue("MessageTopic", out value))
                _messageTopic = value;
            else
                return new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, "MessageTopic parameter not found");

            if (parameters.TryGetValue("AnnouncementTopic", out value))
                _announcementTopic = value;
            else
                return new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, "AnnouncementTopic parameter not found");

            if (parameters.TryGetValue("Address", out value))
                _myAddress = value;
            else
                return new MethodResult((Int32)ErrorCode.INVALID_PARAMETER, "Address parameter not found");

            // The last-will payload is an ANNOUNCEMENT addressed to "ALL" with content "OFFLINE;"
            // plus this address, e.g. "OFFLINE;WS01" for address WS01. It is handed to Connect so
            // the broker can publish it if the link drops without a clean disconnect.
            _willMessage = 
                new VCMessage(_myAddress, new List<string>() { "ALL" }, MessageSeverities.ANNOUNCEMENT, MessageContentTypes.ANNOUNCEMENT, "OFFLINE;" + _myAddress.ToString()).ToString();

            return new MethodResult((Int32)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
        }

        /// <summary>
        /// Si apre sul bus mqtt
        /// </summary>
        /// <returns></returns>
        private MethodResult ConnectToMqtt()
        {
            // A second call while connected returns CLIENT_ALREADY_CONNECTED and
            // creates no new client.
            if (!_isConnected)
            {
                _mqttClient = new MqttClientWrapper();

                if (!_mqttClient.Connect(_myAddress, _mqttServerAddress, _mqttServerPort, _willMessage, _announcementTopic))
                    return new MethodResult((Int32)ErrorCode.CONNECTION_MQTT_FAILED, ErrorCode.CONNECTION_MQTT_FAILED.ToDescriptionString());
                else
                {
                    // The handler is attached only after Connect succeeds. On failure _isConnected
                    // stays false.
                    _mqttClient.MessagePublished += new MqttClientWrapper.MessagePublishedHandler(Mqtt_MessagePublished);

                    _isConnected = true;
                    return new MethodResult((Int32)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.CLIENT_ALREADY_CONNECTED, ErrorCode.CLIENT_ALREADY_CONNECTED.ToDescriptionString());
        }

        /// <summary>
        /// Si chiude sul bus mqtt
        /// </summary>
        /// <returns></returns>
        private MethodResult DisconnectFromMqtt()
        {
            if (_isConnected)
            {
                // If Disconnect fails, _isConnected stays true and the handler stays attached.
                if (!_mqttClient.Disconnect())
                    return new MethodResult((Int32)ErrorCode.CONNECTION_MQTT_FAILED, ErrorCode.CONNECTION_MQTT_FAILED.ToDescriptionString());
                else
                {
                    // Removing a new delegate instance works because delegates compare equal when
                    // their target and method match.
                    _mqttClient.MessagePublished -= new MqttClientWrapper.MessagePublishedHandler(Mqtt_MessagePublished);

                    _isConnected = false;
                    return new MethodResult((Int32)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.CLIENT_DICONNECTED, ErrorCode.CLIENT_DICONNECTED.ToDescriptionString());
        }

        /// <summary>
        /// Accoda il messaggio da trasmettere al bus
        /// </summary>
        /// <param name="message"></param>
        private void EnqueueMessageToSend(VCMessage message)
        {
            // The message is queued before the event is set, so the sender always finds it when it
            // wakes.
            EnqueueMessageSync(message, _messageOutQueue, _lockOutQueue);
            SetEventSync(_newOutMessageEvent, _lockNewOutMessageEvent);
        }

        /// <summary>
        /// Dispatcher della coda in ingresso...
        /// </summary>
        private void DispatcherProc()
        {
            ManualResetEvent endEvent = _dispatcherEndEvent;
            try
            {
                bool isExitEvent = false;
                // The order matters. WaitAny returns the lowest signalled index, so a pending stop
                // wins over a pending message.
                WaitHandle[] waitingFor = new WaitHandle[] { _stopEvent, _newInMessageEvent };

                while (!isExitEvent)
                {
                    switch (WaitHandle.WaitAny(waitingFor))
                    {
                        case 0: // stopEvent: exit from the thread
                            isExitEvent = true;
                            break;

                        case 1: // newEvent:
                            ConsumeInQueue();
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
            // This is reached after a stop, or after an exception swallowed above. An exception
            // from ConsumeInQueue, other than one thrown by a MessageReceived handler, ends this
            // thread. Dispose waits on this event, held locally as Dispose clears the field.
            endEvent.Set();
        }

        /// <summary>
        /// Sender della coda di uscita...
        /// </summary>
        private void SenderProc()
        {
            ManualResetEvent endEvent = _senderEndEvent;
            try
            {
                bool isExitEvent = false;
                WaitHandle[] waitingFor = new WaitHandle[] { _stopEvent, _newOutMessageEvent };

                while (!isExitEvent)
                {
                    switch (WaitHandle.WaitAny(waitingFor))
                    {
                        case 0: // stopEvent: send what is queued (the offline announcement), then exit
                            ConsumeOutQueue();
                            isExitEvent = true;
                            break;

                        case 1: // newEvent:
                            ConsumeOutQueue();
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }
            // This is reached after a stop, or after an exception from ConsumeOutQueue, such as
            // one from Publish. Either way the sender loop is over. Dispose waits on this event.
            endEvent.Set();
        }

        /// <summary>
        /// Consuma la coda dei messaggi in arrivo...
        /// </summary>
        private void ConsumeInQueue()
        {
            // The loop drains the whole queue and checks for stop before each message, so shutdown
            // does not wait for the queue to empty. Messages left over stay queued. The
            // new-message event is manual-reset, so it is reset before the drain, otherwise WaitAny
            // would keep returning at once; a message queued during the drain sets it again.
            // reset the event and lock
            ResetEventSync(_newInMessageEvent, _lockNewInMessageEvent);
            while (_messageInQueue.Count() > 0)
            {
                // shutdown requested
                if (_stopEvent.WaitOne(0))
                {
                    break;
                }

                VCMessage message = null;

                // Fetch a message
                if ((message = DequeueMessageSync(_messageInQueue, _lockInQueue)) != null)
                {
                    // Process all MessageReceived events
                    VCReceivedMessageEventArgs args = new VCReceivedMessageEventArgs();
                    args.Message = message;
                    // Handlers run on the dispatcher thread, one message at a time, lowest-sorting
                    // message first. A handler's exception ends neither this drain nor the thread.
                    try
                    {
                        DispatchMessage(args);
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Consuma la coda dei messaggi in uscita...
        /// </summary>
        private void ConsumeOutQueue()
        {
            // reset the event and lock
            ResetEventSync(_newOutMessageEvent, _lockNewOutMessageEvent);
            while (_messageOutQueue.Count() > 0)
            {
                VCMessage message = null;

                // Fetch a message
                if ((message = DequeueMessageSync(_messageOutQueue, _lockOutQueue)) != null)
                {
                    // By default a message goes to the message topic and is not retained.
                    string topic = _messageTopic;
                    Boolean isRetained = false;

                    // UGLY check per il topic e il retain
                    if (message.ContentType == MessageContentTypes.ANNOUNCEMENT)
                    {
                        // Announcements go to the announcement topic with retain set, so the
                        // broker keeps the last one and hands it to subscribers that join later.
                        topic = _announcementTopic;
                        isRetained = true;
                    }

                    // Publish runs outside the queue lock, so other threads can enqueue while a
                    // send is in progress.
                    _mqttClient.Publish(topic, message.ToString(), isRetained);
                }
            }
        }

        /// <summary>
        /// Riceve il messaggio dal broker Mqtt: la coda e' in sola lettura
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Mqtt_MessagePublished(object sender, MessageReceivedEventArgs e)
        {
            VCMessage message = null;
            // Messages that fail ParseMessage, or whose receivers hold neither this address nor
            // "ALL", are dropped without any signal to the caller.
            if (VCMessage.ParseMessage(e.Message, out message).IsSuccess && message.Receivers != null
                && (message.Receivers.Contains("ALL") || message.Receivers.Contains(_myAddress)))
            {
                EnqueueMessageSync(message, _messageInQueue, _lockInQueue);
                SetEventSync(_newInMessageEvent, _lockNewInMessageEvent);
            }
        }
        #endregion

        #region Critical Sections
        /// <summary>
        /// Each shared object has its own lock. The queues need these locks because PriorityQueue
        /// does no locking of its own.
        /// </summary>
        private void ResetEventSync(ManualResetEvent mre, object lockObj)
        {
            lock (lockObj)
            {
                mre.Reset();
            }
        }

        private void SetEventSync(ManualResetEvent mre, object lockObj)
        {
            lock (lockObj)
            {
                mre.Set();
            }
        }

        /// <summary>
        /// The queue must not be empty. Both consumers check Count() before calling.
        /// </summary>
        private VCMessage DequeueMessageSync(PriorityQueue<VCMessage> queue, object lockObj)
        {
            VCMessage msg = null;
            lock (lockObj)
            {
                msg = queue.Dequeue();
            }
            return msg;
        }

        private void EnqueueMessageSync(VCMessage msg, PriorityQueue<VCMessage> queue, object lockObj)
        {
            lock (lockObj)
            {
                queue.Enqueue(msg);
            }

        }
        #endregion

        #region Public Events and Methods
        /// <summary>
        /// Messaggi in arrivo da qualche nodo sull'interfaccia del Bus
        /// </summary>
        public event EventHandler<VCReceivedMessageEventArgs> AnnouncementReceived;

        /// <summary>
        /// Messaggi in arrivo da qualche nodo sull'interfaccia del Bus
        /// </summary>
        public event EventHandler<VCReceivedMessageEventArgs> MessageReceived;

        /// <summary>
        /// virtual func che dispatcha l'evento verso i listener
        /// </summary>
        /// <param name="e"></param>
        protected virtual void DispatchMessage(VCReceivedMessageEventArgs e)
        {
            // Copying the delegate to a local stops a concurrent unsubscribe from nulling it
            // between the test and the call. Announcements go to their own event.
            EventHandler<VCReceivedMessageEventArgs> handler = e.Message.ContentType == MessageContentTypes.ANNOUNCEMENT ? AnnouncementReceived : MessageReceived;
            if (handler != null)
                handler(this, e);
        }

        /// <summary>
        /// Inizializza la classe ed apre il canale con il bus
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public MethodResult Initialize(IDictionary<string, string> parameters)
        {
            // _isInitialized becomes true only after every step succeeds. Any failure returns
            // early with it still false.
            if (!_isInitialized)
            {
                try
                {
                    MethodResult res;

                    // Lettura dei parametri
                    if (!(res = SetSettings(parameters)).IsSuccess)
                        return res;

                    // Queues and events are created before ConnectToMqtt attaches
                    // Mqtt_MessagePublished, because an incoming message enqueues into
                    // _messageInQueue and sets _newInMessageEvent.
                    _messageInQueue = new PriorityQueue<VCMessage>();
                    _messageOutQueue = new PriorityQueue<VCMessage>();

                    _stopEvent = new ManualResetEvent(false);
                    _newInMessageEvent = new ManualResetEvent(false);
                    _newOutMessageEvent = new ManualResetEvent(false);

                    _dispatcherEndEvent = new ManualResetEvent(false);
                    _senderEndEvent = new ManualResetEvent(false);

                    _dispatcherThread = new Thread(new ThreadStart(DispatcherProc));
                    _senderThread = new Thread(new ThreadStart(SenderProc));

                    // Connessione al bus Mqtt con i paramteri definiti in SetSettings
                    if (!(res = ConnectToMqtt()).IsSuccess)
                        return res;

                    // Subscribing to all reserved MQTT topic; a failure closes the connection again,
                    // so a later Initialize can connect
                    if (!_mqttClient.Subscribe(_announcementTopic))
                    {
                        DisconnectFromMqtt();
                        return new MethodResult((Int32)ErrorCode.CANT_SUBSCRIBE_ANNOUNCEMENT, ErrorCode.CANT_SUBSCRIBE_ANNOUNCEMENT.ToDescriptionString());
                    }
                    if (!_mqttClient.Subscribe(_messageTopic))
                    {
                        DisconnectFromMqtt();
                        return new MethodResult((Int32)ErrorCode.CANT_SUBSCRIBE_MESSAGE, ErrorCode.CANT_SUBSCRIBE_MESSAGE.ToDescriptionString());
                    }

                    // The threads start only after both subscriptions succeed.
                    _dispatcherThread.Start();
                    _senderThread.Start();

                    _isInitialized = true;

                    return new MethodResult((Int32)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }
                catch (Exception e)
                {
                    return new MethodResult((Int32)ErrorCode.EXCEPTION, e.ToString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.PLUGIN_ALREADY_INITIALIZED, ErrorCode.PLUGIN_ALREADY_INITIALIZED.ToDescriptionString());
        }

        public MethodResult Dispose()
        {
            if (_isInitialized)
            {
                try
                {
                    // The stop event is manual-reset and stays set, so both threads see it, both
                    // in WaitAny and in the dispatcher's check before each message.
                    _stopEvent.Set();

                    // This waits at most _waitThreadEndTimeoutMs for both end events. A late thread
                    // ends by itself at its next check of the stop event.
                    WaitHandle.WaitAll(new WaitHandle[] { _dispatcherEndEvent, _senderEndEvent }, _waitThreadEndTimeoutMs);

                    // Unsubscribing to all reserved MQTT topic
                    if (!_mqttClient.Unsubscribe(_announcementTopic))
                        return new MethodResult((Int32)ErrorCode.CANT_UNSUBSCRIBE_ANNOUNCEMENT, ErrorCode.CANT_UNSUBSCRIBE_ANNOUNCEMENT.ToDescriptionString());
                    if (!_mqttClient.Unsubscribe(_messageTopic))
                        return new MethodResult((Int32)ErrorCode.CANT_UNSUBSCRIBE_MESSAGE, ErrorCode.CANT_UNSUBSCRIBE_MESSAGE.ToDescriptionString());

                    // Disconnessione dal bus MQTT con i paramteri definiti in SetSettings
                    MethodResult res;
                    // Fields are cleared only after a successful disconnect. On failure the object
                    // stays initialized.
                    if ((res = DisconnectFromMqtt()).IsSuccess)
                    {
                        _messageInQueue = null;
                        _messageOutQueue = null;

                        _stopEvent = null;
                        _newInMessageEvent = null;
                        _newOutMessageEvent = null;

                        _dispatcherEndEvent = null;
                        _senderEndEvent = null;

                        _dispatcherThread = null;
                        _senderThread = null;

                        _isInitialized = false;

                        return new MethodResult((Int32)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                    }
                    else
                        return res;
                }
                catch (Exception e)
                {
                    return new MethodResult((Int32)ErrorCode.EXCEPTION, e.ToString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        /// <summary>
        /// Send di un messaggio interno
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public MethodResult Send(IMessage message)
        {
            if (_isInitialized)
            {
                try
                {
                    // The sender is always overwritten with this node's address. An IMessage that
                    // is not a VCMessage fails the cast and is returned as EXCEPTION.
                    message.Sender = _myAddress;
                    EnqueueMessageToSend((VCMessage)message);

                    return new MethodResult((Int32)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }
                catch (Exception e)
                {
                    return new MethodResult((Int32)ErrorCode.EXCEPTION, e.ToString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        public MethodResult Send(IList<string> receiversAddresses, MessageSeverities severity, MessageContentTypes type, string content)
        {
            if (_isInitialized)
            {
                try
                {
                    // Any IList of addresses is copied into the List<string> the message holds.
                    return Send(new VCMessage(_myAddress, receiversAddresses?.ToList(), severity, type, content));
                }
                catch (Exception e)
                {
                    return new MethodResult((Int32)ErrorCode.EXCEPTION, e.ToString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }
        #endregion
    }
}
