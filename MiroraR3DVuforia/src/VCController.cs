/*
 * Bridges a ViewChannel client to the app's message UI: it configures the client from parameters
 * or an XML string, receives messages, and turns each into a numbered VCMessageExt kept in a
 * shared list. Bus messages are moved to the main thread, where HandleNewMessage reads the shared
 * _newMessage field. Text is listed at once, while media starts a download plus a coroutine that
 * waits for the matching completion in _downloads. Each stored message then gets a button in the
 * message panel and a notification by severity, and critical ones also open the panel. Local code
 * can inject system or gamification text through the same path.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Collections;
using UnityEngine;
using Mirora.R3D.Common;
using Mirora.R3D.ViewChannel;
using System.Xml;

public class VCController : MonoBehaviour
{
    // event threads sync
    object _listLockObj = new object();

    // vc client instance
    private VCClient _vcClient;

    // notification button istance
    private NotificationButton _notificationButton;

    // message notification window instance
    private MessageModalPanel _vcMessageWindow;

    // message list
    private List<VCMessageExt> _messageList;

    // system internal contact
    private VCContact _internalContact = new VCContact("SYSTEM", "SYSTEM MESSAGE", "{C1BAE361-A026-4ECB-B4BE-6F070A0046EE}");
    // gamification contact
    private VCContact _gmContact = new VCContact("GAMIFICATION", "GAMIFICATION MESSAGE", "{12345}");

    // initialization state
    private bool _isInitialized;

    // messages
    private int _messageCnt;
    /// <summary>
    /// Set by AddMessageToListSync; CreateNewMessageButton reads it, so a button always refers to
    /// the message added just before it.
    /// </summary>
    private VCMessageExt _lastReceivedMsg;

    // vc new message
    private IMessage _newMessage;

    // media download utility for rich media messages
    private MediaDownloader _downloader;
    // finished downloads, each until the message that asked for it takes it
    private List<DownloadEventArgs> _downloads;

    // singleton class
    private static VCController _instance;

    // class singleton instance method
    public static VCController Instance()
    {
        // Unity's overloaded bool test on Object is false for null and for destroyed objects, so a
        // destroyed instance triggers a new scene search.
        if (!_instance)
        {
            _instance = FindObjectOfType(typeof(VCController)) as VCController;
            if (!_instance)
                Debug.LogError("There needs to be one active VCController script on a GameObject in your scene.");
        }

        return _instance;
    }

    void Awake()
    {
        _vcClient = VCClient.Instance;
        _notificationButton = NotificationButton.Instance();
        _vcMessageWindow = MessageModalPanel.Instance();
        _messageList = new List<VCMessageExt>();

        _isInitialized = false;

        // Ids are made with ++_messageCnt, so starting at -1 gives the first message id "0", the
        // second "1", and so on.
        _messageCnt = -1;

        _downloader = MediaDownloader.Instance();
        _downloads = new List<DownloadEventArgs>();
        // Subscribed here, before any message arrives, so completions are collected even if they
        // finish before their waiting coroutine starts polling.
        _downloader.DownloadComplete += _downloader_DownloadComplete;
    }

    // vc client new message event handler
    void _vcClient_MessageReceived(object sender, VCReceivedMessageEventArgs e)
    {
        Debug.Log("new message");
        IMessage message = e.Message;    // raised on the bus thread
        // Unity objects and coroutines may only be touched on the main thread, so the actual
        // handling is queued there, each message with its own.
        UnityMainThreadDispatcher.Instance().Enqueue(() => { _newMessage = message; HandleNewMessage(); });
    }

    // download completed asinc event handler    
    private void _downloader_DownloadComplete(object sender, DownloadEventArgs e)
    {
        // Completions stay in this list until WaitForMediaDownload finds one by RemotePath and
        // removes it; completions nobody asks for remain.
        _downloads.Add(e);
        Debug.Log(DateTime.Now.ToString("HH:mm:ss.fff") + " - _downloader_DownloadComplete MUTEX_SET");
    }

    // init method private wrapper
    private bool CreateSettingsDictionary(string name,
                                    string description,
                                    string address,
                                    string mqttServerAddress,
                                    string mqttServerPort,
                                    string waitThreadEndToMs,
                                    string messageTopic,
                                    string announcementTopic,
                                    out Dictionary<string, string> settingsDictionary)
    {
        // Created before the checks so the out parameter is always assigned; on failure it keeps
        // the keys added before the first empty value, e.g. an empty port leaves Name,
        // Description, Address and MqttServerAddress.
        settingsDictionary = new Dictionary<string, string>();

        if (string.IsNullOrEmpty(name))
            return false;
        settingsDictionary.Add("Name", name);

        if (string.IsNullOrEmpty(description))
            return false;
        settingsDictionary.Add("Description", description);

        if (string.IsNullOrEmpty(address))
            return false;
        settingsDictionary.Add("Address", address);

        if (string.IsNullOrEmpty(mqttServerAddress))
            return false;
        settingsDictionary.Add("MqttServerAddress", mqttServerAddress);

        if (string.IsNullOrEmpty(mqttServerPort))
            return false;
        settingsDictionary.Add("MqttServerPort", mqttServerPort);

        if (string.IsNullOrEmpty(waitThreadEndToMs))
            return false;
        settingsDictionary.Add("WaitThreadEndToMs", waitThreadEndToMs);

        if (string.IsNullOrEmpty(messageTopic))
            return false;
        settingsDictionary.Add("MessageTopic", messageTopic);

        if (string.IsNullOrEmpty(announcementTopic))
            return false;
        settingsDictionary.Add("AnnouncementTopic", announcementTopic);

        return true;
    }

    // return the contact info if it is in the address book
    private IContact GetMessageContactInfo(string address)
    {
        IContact contact;

        // The system and gamification contacts are matched locally without asking the client;
        // unknown addresses get a placeholder contact that keeps the address.
        if (address == _internalContact.Address)
            contact = _internalContact;
        else if (address == _gmContact.Address)
            contact = _gmContact;
        else
        {
            if (!_vcClient.GetContactByAddress(address, out contact).IsSuccess)
                contact = new VCContact("UNKNOW", "UNKNOW", address);
        }

        return contact;
    }

    private void HandleNewMessage()
    {
        VCMessageExt newMsg = null;

        // Reads _newMessage, so every caller sets that field immediately before calling.
        CoreController.R3DMsgHandler("VCController-HandleNewMessage Message Received: " + _newMessage.Content);

        IContact sender = GetMessageContactInfo(_newMessage.Sender);
        CoreController.R3DMsgHandler("VCController-HandleNewMessage Sender: " + sender.Name + " ; " + sender.Description);

        if ((int)_newMessage.ContentType > 1)
            CoreController.R3DMsgHandler("VCController-HandleNewMessage Begin download media");

        // Content types above 1 are treated as media, and Content then holds the remote path used
        // both for the download and for matching its completion.
        if ((int)_newMessage.ContentType > 1)
        {
            CoreController.R3DMsgHandler("VCController-HandleNewMessage Media Path: " + _newMessage.Content);

            _downloader.DownloadAsync(_newMessage.Content, ParseContentType(_newMessage.ContentType).Value);

            CoreController.R3DMsgHandler("VCController-HandleNewMessage StartCoroutine(WaitForMediaDownload)");

            Debug.Log(DateTime.Now.ToString("HH:mm:ss.fff") + " - HandleNewMessage StartCoroutine");
            // Returning here leaves listing to the coroutine, and no id is taken yet, so media
            // messages get their ids in completion order, after any text that arrived meanwhile.
            StartCoroutine(WaitForMediaDownload(sender));
            return;
        }
        else //raw text
            newMsg = new VCMessageExt((VCMessage)_newMessage, (++_messageCnt).ToString(), sender.Name, sender.Description);

        //ADD NEW MSG
        AddMessageToListSync(newMsg);

        //create the corresponding message button
        CreateNewMessageButton();

        //set the notification lamp
        AddMessageNotification(newMsg);
    }

    /// <summary>
    /// Only the three media kinds map to a FileType; every other type yields null.
    /// </summary>
    private FileType? ParseContentType(MessageContentTypes type) => type switch
    {
        MessageContentTypes.IMAGE => FileType.IMAGE,
        MessageContentTypes.AUDIO => FileType.AUDIO,
        MessageContentTypes.VIDEO => FileType.VIDEO,
        _ => null,
    };   

    // set the notification lamp
    private void AddMessageNotification(VCMessageExt msg)
    {
        // Only CRITICAL also opens the panel; the other known severities just change the lamp, and
        // any other value does nothing.
        switch (msg.Severity)
        {
            case MessageSeverities.CRITICAL:
                _notificationButton.NewErrorMessage();
                ShowCriticalMessage();
                break;
            case MessageSeverities.INFORMATION:
                _notificationButton.NewInfoMessage();
                break;
            case MessageSeverities.WARNING:
                _notificationButton.NewWarningMessage();
                break;
            default:
                break;
        }
    }

    //sync accesses
    private void AddMessageToListSync(VCMessageExt msg)
    {
        // Only the list add is locked, because the list is the state shared with the panel.
        lock (_listLockObj)
            _messageList.Add(msg);

        _lastReceivedMsg = msg;
    }

    /// <summary>
    /// Builds and publishes a media message once its own download finishes, or a text error
    /// message after a 60 second timeout; the frames go on meanwhile.
    /// </summary>
    private IEnumerator WaitForMediaDownload(IContact sender)
    {
        VCMessageExt newMsg = null;
        // Copied at start because later messages overwrite _newMessage while this coroutine waits.
        IMessage message = _newMessage;
        DownloadEventArgs download = null;
        // Time.time is scaled game time, so the 60 second deadline stretches if timeScale is
        // lowered and stalls at zero.
        float timeout = Time.time + 60f;

        yield return new WaitForSeconds(0.5f);//for graphics to "catch" up...

        if ((int)message.ContentType > 1)
            CoreController.R3DMsgHandler("VCController Before WaitOne");

        //TIMEOUT IS MANDATORY!!
        while ((download = _downloads.Find(d => d.RemotePath == message.Content)) == null && Time.time < timeout)
            yield return null;
        // Messages handled meanwhile have set _newMessage; this coroutine goes on with its own.
        _newMessage = message;
        // A completion for this message's path arrived before the deadline.
        if (download != null)
        {
            // Removed so a later message with the same remote path waits for its own completion
            // instead of taking this one.
            _downloads.Remove(download);
            if ((int)_newMessage.ContentType > 1)
                CoreController.R3DMsgHandler("VCController WaitForMediaDownload WAIT TRUE");

            // A failed download produces no message, but the counter is not advanced either.
            if (download.MediaPath != null)
            {
                newMsg = new VCMessageExt((VCMessage)_newMessage, (++_messageCnt).ToString(), sender.Name, sender.Description, download.MediaPath);
            } 
            else
                CoreController.R3DMsgHandler("VCController WaitForMediaDownload download failed");
        }
        else
        {
            if ((int)_newMessage.ContentType > 1)
                CoreController.R3DMsgHandler("VCController WaitForMediaDownload WAIT FALSE");

            // On timeout the message object itself is turned into text, e.g. content "media/a.png"
            // becomes "Error downloading media content: media/a.png" and gets the next id.
            string oldContent = _newMessage.Content;
            
            _newMessage.ContentType = MessageContentTypes.TEXT;
            _newMessage.Content = "Error downloading media content: " + oldContent;
            newMsg = new VCMessageExt((VCMessage)_newMessage, (++_messageCnt).ToString(), sender.Name, sender.Description);
        }

        if (newMsg != null)
        {
            //ADD NEW MSG
            AddMessageToListSync(newMsg);

            //create the corresponding message button
            CreateNewMessageButton();

            //set the notification lamp
            AddMessageNotification(newMsg);
        }

        yield return null;
    }

    private void CreateNewMessageButton()
    {
        // Relies on AddMessageToListSync having set _lastReceivedMsg just before.
        _vcMessageWindow.CreateNewMessageButton(_lastReceivedMsg);
    }

    // show the critical message window
    private void ShowCriticalMessage()
    {
        // The counter is passed as a string; right after a new message it equals that message's
        // id.
        _vcMessageWindow.Show(ref _messageList, ref _listLockObj, _messageCnt.ToString());
    }

    // initialize the vc client with simple parameters
    public bool Initialize(string name,
                           string description,
                           string address,
                           string mqttServerAddress,
                           string mqttServerPort,
                           string waitThreadEndToMs,
                           string messageTopic,
                           string announcementTopic)
    {
        Dictionary<string, string> settingsDictionary;

        // Works only when a client exists and not yet initialized; a second call returns false and
        // changes nothing.
        if (_vcClient != null && !_isInitialized)
            if (CreateSettingsDictionary(name, description, address, mqttServerAddress, mqttServerPort, waitThreadEndToMs, messageTopic, announcementTopic, out settingsDictionary))
            {
                Debug.Log(name + description + address + mqttServerAddress + mqttServerPort);
                MethodResult initResult = null;
                if ((initResult = _vcClient.Initialize(settingsDictionary)).IsSuccess)
                {
                    // Subscribed only after a successful init; Dispose removes the handler, so an
                    // init/dispose cycle never leaves a double subscription.
                    _vcClient.MessageReceived += _vcClient_MessageReceived;
                    _isInitialized = true;
                    CoreController.R3DMsgHandler("VCController Initialize OK");
                    return true;
                }
                else
                    CoreController.R3DMsgHandler("VCController Initialize: " + initResult.ReturnMessage);
            }

        return false;
    }

    // initialize the vs client from config string
    public bool Initialize(string xmlConfig)
    {
        XmlDocument xmlParser = new XmlDocument();
        // A null resolver stops the parser from fetching external DTDs or entities.
        xmlParser.XmlResolver = null;

        try
        {
            xmlParser.LoadXml(xmlConfig);

            // Each "//" query takes the first matching element at any depth; a missing element
            // gives null, whose InnerText throws and ends in the catch, returning false like
            // malformed XML.
            return Initialize(xmlParser.SelectSingleNode("//ClientName").InnerText,
                              xmlParser.SelectSingleNode("//ClientDescription").InnerText,
                              xmlParser.SelectSingleNode("//ClientAddress").InnerText,
                              xmlParser.SelectSingleNode("//MqttServerAddress").InnerText,
                              xmlParser.SelectSingleNode("//MqttServerPort").InnerText,
                              xmlParser.SelectSingleNode("//WaitThreadEndToMs").InnerText,
                              xmlParser.SelectSingleNode("//MessageTopic").InnerText,
                              xmlParser.SelectSingleNode("//AnnouncementTopic").InnerText);
        }
        catch (Exception ex)
        {
            CoreController.R3DMsgHandler("Setting Initialize Exception: " + ex.ToString());
            return false;
        }
    }

    // de-initialize the vs client
    public bool Dispose()
    {
        // Only an initialized client is disposed; if its Dispose fails, the controller stays
        // initialized and keeps receiving.
        if (_vcClient != null && _isInitialized)
            if (_vcClient.Dispose().IsSuccess)
            {
                _vcClient.MessageReceived -= _vcClient_MessageReceived;
                _isInitialized = false;

                return true;
            }

        return false;
    }

    // open the vc message window panel
    public void ShowVCMessageWindow()
    {
        // Nothing opens before Initialize has succeeded.
        if (_vcClient != null && _isInitialized)
            _vcMessageWindow.Show(ref _messageList, ref _listLockObj);
    }

    // show a internal message
    public void ShowInternalNotification(string message, MessageSeverities severity)
    {
        // The sender is the system contact, so the message is shown under it.
        _newMessage = new VCMessage();
        _newMessage.Sender = _internalContact.Address;
        _newMessage.Severity = severity;
        _newMessage.ContentType = MessageContentTypes.TEXT;
        _newMessage.Content = message;

        HandleNewMessage();
    }

    // show a  gamification message
    public void ShowGamificationNotification(string message, MessageSeverities severity)
    {
        // Handled synchronously on the caller's thread, unlike bus messages, which go through the
        // dispatcher.
        _newMessage = new VCMessage();
        _newMessage.Severity = severity;
        _newMessage.ContentType = MessageContentTypes.TEXT;
        _newMessage.Content = message;
        // This literal equals _gmContact's address, so GetMessageContactInfo resolves the
        // gamification contact.
        _newMessage.Sender = "{12345}";

        HandleNewMessage();
    }
}
