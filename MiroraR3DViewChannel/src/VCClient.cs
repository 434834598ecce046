using System;
using System.Collections.Generic;
using System.Linq;

using Mirora.R3D.Common;

namespace Mirora.R3D.ViewChannel
{
    /// <summary>
    /// Classe rappresentante il client ViewChannel  
    /// </summary>
    public class VCClient: IViewChannel, IContactList
    {
        #region Fields

        /// <summary>
        /// This uses the same double-checked singleton as VCBus. volatile lets the unlocked read
        /// see a fully published instance.
        /// </summary>
        private static volatile VCClient instance;
        private static Object syncRoot = new Object();

        /// <summary>
        /// Classe contenente lo stato del bus ViewChannel
        /// </summary>
        private Boolean _isInitialized;
        private VCNetwork _vcnetwork;
        #endregion

        #region Constructor
        /// <summary>
        /// Classe singleton...
        /// </summary>
        private VCClient()
        {
        }
        #endregion
        #region Singleton
        /// <summary>
        /// Pseudo-costruttore esterno, istanzia la classe solo alla prima richiesta...
        /// </summary>
        /// <returns>Restituisce il riferimento alla classe globale...</returns>
        public static VCClient Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new VCClient();
                    }
                }
                return instance;
            }

        }
        #endregion
        
        #region Public Events and Methods
        /// <summary>
        /// Messaggi in arrivo dal bus locale, evento a cui sottoscriversi...
        /// </summary>
        /// 
        public event EventHandler<VCReceivedMessageEventArgs> MessageReceived;

        /// <summary>
        /// This re-raises VCBus messages with this client as the sender. The local copy keeps a
        /// concurrent unsubscribe from nulling the delegate between the test and the call.
        /// </summary>
        private void OnMessageReceived(object sender, VCReceivedMessageEventArgs e)
        {
            EventHandler<VCReceivedMessageEventArgs> handler = MessageReceived;
            if (handler != null)
                handler(this, e);
        }
        /// <summary>
        /// Inizializza la classe ed apre la connessione al bus
        /// </summary>
        /// <param name="parameters"></param>
        /// <returns></returns>
        /// 
        public MethodResult Initialize(Dictionary<string, string> parameters)
        {
            //// Block Guard pattern
            if (!_isInitialized)
            {
                // The order is: the network, then the bus, then the handler, then the online
                // announcement; the network listens first so it hears the retained announcement
                // the bus gets on subscribing. _isInitialized becomes true only when all of them
                // succeed. A step that fails undoes the earlier steps, so Initialize can be retried.
                try
                {
                    MethodResult res;

                    _vcnetwork = new VCNetwork();
                    // Network Bus read only...
                    if (!(res = _vcnetwork.Initialize(parameters)).IsSuccess)
                        return res;

                    // Lettura dei parametri
                    if (!(res = VCBus.Instance.Initialize(parameters)).IsSuccess)
                    {
                        _vcnetwork.Dispose();
                        return res;
                    }
                    // The handler is attached only after the bus has initialized successfully.
                    VCBus.Instance.MessageReceived += OnMessageReceived;

                    if (!(res = _vcnetwork.AnnounceOnline()).IsSuccess)
                    {
                        VCBus.Instance.MessageReceived -= OnMessageReceived;
                        VCBus.Instance.Dispose();
                        _vcnetwork.Dispose();
                        return res;
                    }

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

        /// <summary>
        /// Chiude il canale di comunicazione con il bus...
        /// </summary>
        /// <returns></returns>
        /// 
        public MethodResult Dispose()
        {
            if (_isInitialized)
            {
                // Shutdown runs in the reverse order of Initialize. The offline announcement goes
                // first, while the bus is still connected, and the bus is disposed last.
                try
                {
                    // Announcing offline suo proprio canale
                    MethodResult res;
                    // A retry after the bus failed to dispose finds the network already gone.
                    if (_vcnetwork != null && !(res = _vcnetwork.AnnounceOffline()).IsSuccess)
                        return res;

                    // Chiudo il canale di comunica
                    VCBus.Instance.MessageReceived -= OnMessageReceived;
                    if (_vcnetwork != null && !(res = _vcnetwork.Dispose()).IsSuccess)
                        return res;
                    // _vcnetwork is cleared only after its Dispose succeeds.
                    _vcnetwork = null;
                    
                    if (!(res = VCBus.Instance.Dispose()).IsSuccess)
                        return res;

                    _isInitialized = false;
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

        /// <summary>
        /// Viene richiamata dalla postazione per spedire verso il bus locale il messaggio...
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public MethodResult SendMessage(IMessage message)
        {
            // Every public method returns PLUGIN_UNINITIALIZED before
            // Initialize has succeeded or after Dispose has succeeded.
            if (_isInitialized)
            {
                try
                {
                    // The bus overwrites message.Sender with this node's address.
                    return VCBus.Instance.Send(message);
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
        /// Semplificato comodo dalla postazione per trasmettere un messaggio...
        /// </summary>
        /// <param name="receiversAddresses"></param>
        /// <param name="severity"></param>
        /// <param name="type"></param>
        /// <param name="content"></param>
        /// <returns></returns>
        public MethodResult SendMessage(List<string> receiversAddresses, MessageSeverities severity, MessageContentTypes type, string content)
        {
            if (_isInitialized)
            {
                try
                {
                    return VCBus.Instance.Send(receiversAddresses, severity, type, content);
                }
                catch (Exception e)
                {
                    return new MethodResult((Int32)ErrorCode.EXCEPTION, e.ToString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        public MethodResult SendMessage(List<IContact> receiversContacts, MessageSeverities severity, MessageContentTypes type, string content)
        {
            if (_isInitialized)
            {
                try
                {
                    // Only each contact's Address is sent.
                    return VCBus.Instance.Send(receiversContacts.Select(i => i.Address).ToList(), severity, type, content);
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
        /// Inoltra un messaggio a tutte le postazioni presenti nel canale, Address del destinatario è: ALL appunto tutti...
        /// ...ovviamente esegue "sbiecando" il campo dei desinatari a: ALL
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public MethodResult Broadcast(IMessage message)
        {
            if (_isInitialized)
            {
                try
                {
                    // Sostituisco a tutti i receivers della lista uno solo: ALL, hard-coded voglio rimarcarlo in maniera palese
                    message.Receivers = new List<string>() { "ALL" };
                    // The caller's message object is changed, because its Receivers list has
                    // already been replaced by the time it is sent.
                    return VCBus.Instance.Send(message);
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
        /// "ALL" is the same broadcast receiver that VCBus uses in the last-will message.
        /// </summary>
        public MethodResult Broadcast(MessageSeverities severity, MessageContentTypes contentType, string content)
        {
            if (_isInitialized)
            {
                try
                {
                    // Sostituisco a tutti i receivers della lista uno solo: ALL, hard-coded voglio rimarcarlo in maniera palese
                    return VCBus.Instance.Send(new List<string>() { "ALL" }, severity, contentType, content);
                }
                catch (Exception e)
                {
                    return new MethodResult((Int32)ErrorCode.EXCEPTION, e.ToString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        public MethodResult GetAllContacts(out IList<IContact> addressList)
        {
            // addressList stays null on every path that does not reach _vcnetwork, including the
            // not-initialized case.
            addressList = null;

            if (_isInitialized)
            {
                try
                {
                    return _vcnetwork.GetAllContacts(out addressList);
                }
                catch (Exception e)
                {
                    return new MethodResult((Int32)ErrorCode.EXCEPTION, e.ToString());
                }
            }
            else
                return new MethodResult((Int32)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        public MethodResult GetContactByAddress(string address, out IContact contact)
        {
            // contact stays null on every path that does not reach _vcnetwork, including the
            // not-initialized case.
            contact = null;

            if (_isInitialized)
            {
                try
                {
                    return _vcnetwork.GetContactByAddress(address, out contact);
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
