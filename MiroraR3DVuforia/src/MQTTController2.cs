/*
 * Reads broker and topic settings from Config/Configuration.xml under persistentDataPath, opens a
 * TLS MQTT connection and routes incoming messages to the QR scanner, the core controller and a
 * device-value readout. Start loads the settings, connects and subscribes to the QR code and
 * remote control topics. GetResourceDetails later asks the devices connector over HTTP for a
 * resource's publish topic and subscribes to that as well. Messages on the first two topics carry
 * a tablet id prefix and are accepted only for this tablet. Device values are handed to the main
 * thread and checked each frame in Update against the core controller's current condition, and
 * once it holds the precondition canvas gives way to the navigation canvas.
 */
using UnityEngine.UI;

using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using System.Net.Security;

using System.Xml;
using System.Xml.Serialization;

using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using UnityEngine.Networking;
using Newtonsoft.Json;
using System.Text;

public class MQTTController2 : MonoBehaviour
{
    /// <summary>
    /// Null until Connect runs. Start and GetResourceDetails subscribe on it and PublishAction
    /// sends on it, so Connect must run before either of those.
    /// </summary>
    MqttClient client;
    /// <summary>
    /// Passed to client.Connect together with password, and Start connects only when both are
    /// non-null.
    /// </summary>
    public string userName = "test";
    public string password = "test";
    /// <summary>
    /// A copy taken once in Start, so later changes to the core controller's tabletId are not seen
    /// here. The handler compares it with the id prefix of QR and remote control messages.
    /// </summary>
    public string tabletId;
    public CoreController coreControllerScript;

    public bool autoTest;
    public QRScannerControl qRScannerControl;
    public Text deviceValueText;
    public Text deviceText;
    public Text conditionDescription;

    public GameObject preconditionCanvas;
    public GameObject navigationCanvas;

    private List<string> eventMessages = new List<string>();

    public string brokerHostname;
    public int brokerPort;
    /// <summary>
    /// Holds the latest status: the connect attempt, a connection error, or the raw text of the
    /// last received message.
    /// </summary>
    public string message;
    /// <summary>
    /// Its bytes serve both as the client certificate sent to the broker and as the CA certificate
    /// that MyRemoteCertificateValidationCallback compares server chains against.
    /// </summary>
    public TextAsset certificate;

    /// <summary>
    /// These are static, so every MQTTController2 shares them. When the configuration has no
    /// ActionTopic, the previous value is kept. DeviceResourceTopic is set only by
    /// GetResourceDetails.
    /// </summary>
    public static string QRCodeTopic;
    public static string DeviceResourceTopic;
    public static string ActionTopic;
    public static string remoteControlTopic;
    public bool remoteControlReceived;
    /// <summary>
    /// Set to true only when the configuration names an ActionTopic, and never reset to false here.
    /// </summary>
    public bool actionTopicExists;

    public string devicesConnectorAddress;

    /// <summary>
    /// Set on the main thread through the dispatcher. It is cleared by GetResourceDetails before
    /// each request and by Update once the condition holds.
    /// </summary>
    public bool deviceValueReceived;
    public float deviceValue;
    public Text messageText;

    /// <summary>
    /// Static because the validation callback is static. Connect sets it before building the
    /// client, so it is in place when the TLS handshake calls the callback.
    /// </summary>
    private static X509Certificate2 trustedCaCertificate;

    void Start()
    {
        tabletId = coreControllerScript.tabletId;

        string persistentFolder = Path.Combine(Application.persistentDataPath, "Config");
        string settingsFilePath = Path.Combine(persistentFolder, "Configuration.xml");
        // readMQTTSettings opens the file with FileMode.Open, so a missing Configuration.xml
        // throws here and the rest of Start does not run.
        Configuration configuration = readMQTTSettings(settingsFilePath);

        brokerHostname = configuration.settings.MqttServerAddress;
        devicesConnectorAddress = configuration.settings.DevicesConnectorAddress;

        //set action topic only if exists
        if (!String.IsNullOrEmpty(configuration.settings.ActionTopic))
        {
            ActionTopic = configuration.settings.ActionTopic;
            actionTopicExists = true;
        }
        // If the port text is missing or not a number, TryParse leaves brokerPort at 0. For
        // example, "8883" gives 8883, but an empty value gives 0.
        Int32.TryParse(configuration.settings.MqttServerPort, out brokerPort);
        QRCodeTopic = configuration.settings.QRCodeTopic;
        remoteControlTopic = configuration.settings.RemoteControlTopic;

        // A missing MqttServerAddress element leaves brokerHostname null, which skips connecting,
        // so no topic is subscribed.
        if (brokerHostname != null && userName != null && password != null)
        {
            Debug.Log("connecting to " + brokerHostname + ":" + brokerPort);

            // Connect catches its own connection errors, so Start carries on to the handler and
            // the subscriptions afterward.
            Connect();

            //start listening for messages
            client.MqttMsgPublishReceived += client_MqttMsgPublishReceived;

            // Each Subscribe call below passes a single topic, so this array holds one QoS entry
            // to pair with it.
            byte[] qosLevels = new byte[] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE };

            client.Subscribe(new string[] { QRCodeTopic}, qosLevels);
            client.Subscribe(new string[] { remoteControlTopic}, qosLevels);

        }

    }

    private void Connect()
    {

        Debug.Log("about to connect on '" + brokerHostname + "'");
        message = "about to connect on '" + brokerHostname + "'";
        // The same certificate bytes are read twice. One object is the client certificate given to
        // the broker, and the other is kept for the validation callback.
        X509Certificate my_cert = new X509Certificate(certificate.bytes);

        trustedCaCertificate = new X509Certificate2(certificate.bytes);
        Debug.Log("Using the certificate '" + my_cert + "'");
        // Runs in secure mode with TLS 1.2. The callback passed here decides during the handshake
        // whether the broker's certificate is accepted.
        client = new MqttClient(brokerHostname, brokerPort, true, my_cert, null, MqttSslProtocols.TLSv1_2, MyRemoteCertificateValidationCallback);

        // A fresh GUID on every call gives each connection its own client id, including a
        // reconnect from GetResourceDetails.
        string clientId = Guid.NewGuid().ToString();
        Debug.Log("About to connect using '" + userName + "'");
        try
        {
            client.Connect(clientId, userName, password);

            
        }
        catch (Exception e)
        {
            Debug.LogError("Connection error: " + e);
            message = "Connection error: " + e;
        }
    }
    /// <summary>
    /// Accepts the broker's certificate when the platform reported no errors. Otherwise it accepts
    /// only a lone chain error, with no other flag set, and only when the chain rebuilt with the
    /// configured CA ends at that CA. For example, a server certificate issued by the configured CA
    /// yields a root whose thumbprint equals trustedCaCertificate's, so it passes. A name mismatch
    /// combined with a chain error is refused at the second check.
    /// </summary>
    public static bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        if (sslPolicyErrors == SslPolicyErrors.None)
            return true;
        if (trustedCaCertificate == null || certificate == null || sslPolicyErrors != SslPolicyErrors.RemoteCertificateChainErrors)
            return false;

        // accept a chain that ends in the configured CA certificate
        X509Chain caChain = new X509Chain();
        // Revocation is skipped and an unknown root is allowed because the configured CA need not
        // be in the system store. The thumbprint comparison below is what ties the root to it.
        caChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        caChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
        caChain.ChainPolicy.ExtraStore.Add(trustedCaCertificate);
        if (!caChain.Build(new X509Certificate2(certificate)))
            return false;
        // The last element of a built chain is its root.
        X509ChainElement root = caChain.ChainElements[caChain.ChainElements.Count - 1];
        return root.Certificate.Thumbprint == trustedCaCertificate.Thumbprint;
    }

    /// <summary>
    /// Raised by the M2Mqtt client on its own thread rather than Unity's main thread, which is why
    /// device values go through UnityMainThreadDispatcher. The payload is decoded as UTF-8, kept in
    /// message, and then sorted by topic.
    /// </summary>
    void client_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
    {
        // handle message received
        string msg = Encoding.UTF8.GetString(e.Message);
        Debug.Log("Received message from " + e.Topic + " : " + msg);
        message = msg;

        //we split the string because the device sends tabletID and the actual TOF instead of just the value
        if (message.Contains("_"))
        {
            //get the tablet id first
            int index = message.IndexOf("_");
            // Splits at the first underscore only, so "T7_ABC_1" gives id "T7" and value "ABC_1".
            // A QR or remote control message with no underscore is ignored.
            string id = message.Substring(0, index);

            Debug.Log(id);
            //get the tof value
            string tofValue = message.Substring(index + 1);

            // Both branches below require the id to equal tabletId exactly, so messages for other
            // tablets on the same topic are dropped.
            Debug.Log(tofValue);

            //compare id with tabletId for cloud testing
            if (e.Topic == QRCodeTopic && tabletId == id)
            {
                //this sets the qr code variable on qrscannercontrol
                qRScannerControl.qrCode = tofValue;

                qRScannerControl.QRCodeFound = true;
            }

            if (e.Topic == remoteControlTopic && tabletId == id)
            {
                Debug.Log("remote command received");
                // The command text goes to the core controller together with a found flag, the
                // same way QR codes go to the scanner.
                coreControllerScript.remoteCommand = tofValue;
                coreControllerScript.remoteCommandFound = true;
            }
        }

        // Device values arrive as a bare number, for example "21.5". If parsing fails, deviceValue
        // becomes 0, but the value is still flagged as received. Both are set on the main thread,
        // where Update reads them.
        if (e.Topic == DeviceResourceTopic)
        {
            float value;
            float.TryParse(msg, out value);
            // The lambda captures this call's local value, so each parsed number reaches the main
            // thread as it was parsed.
            UnityMainThreadDispatcher.Instance().Enqueue(() => { deviceValue = value; deviceValueReceived = true; });

        }

      
    }

    /// <summary>
    /// Only logs, and changes no state.
    /// </summary>
    public void ShowMessage()
    {
        Debug.Log("show nfc");

    }


    public void SetConditionDescription(string condition)
    {
        // Prefixes the caller's condition text for the condition label.
        conditionDescription.text = "Checking Condition: " + condition;
    }
    public void SubToDeviceTopic(string deviceName)
    {
        Debug.Log("try sub");

        // The request runs as a coroutine, so this returns before the topic is known. deviceName
        // becomes the last segment of the request URL.
        StartCoroutine(GetResourceDetails(deviceName));
    }
    /// <summary>
    /// Fetches devicesConnectorAddress/resources/&lt;name&gt; and subscribes to the pub_topic of
    /// the first protocol whose methods list contains "PUB". For example, with protocols
    /// [{methods:["GET"]}, {methods:["PUB"], endpoint:{pub_topic:"dev/temp"}}], it logs "error" for
    /// the first, subscribes to "dev/temp" for the second and stops. If the request fails, nothing
    /// after the reset below happens, and any earlier DeviceResourceTopic stays in place.
    /// </summary>
    public IEnumerator GetResourceDetails(string resourceName)
    {
        // Clears any waiting value and the readout first, so Update does not check a value
        // received before this request.
        deviceValueReceived = false;
        deviceValueText.text = string.Empty;

        Debug.Log(devicesConnectorAddress + "/resources/" + resourceName);
        using UnityWebRequest www = UnityWebRequest.Get(devicesConnectorAddress + "/resources/" + resourceName);
        www.certificateHandler = new myCertificateHandler();
        yield return www.SendWebRequest();

        // Unity fills error only on failure, so an empty error means the body holds the resource
        // JSON.
        if (string.IsNullOrEmpty(www.error))
        {
            Debug.Log("success");
            Debug.Log(www.downloadHandler.text);

            // The JSON fields device, id, name and protocols map onto ResourceDetails by property
            // name.
            ResourceDetails resourceDetails = JsonConvert.DeserializeObject<ResourceDetails>(www.downloadHandler.text);

            Debug.Log(resourceDetails.id);
            for (int i = 0; i < resourceDetails.protocols.Count; i++)
            {
                if (resourceDetails.protocols[i].methods.Contains("PUB"))
                {

                    DeviceResourceTopic = resourceDetails.protocols[i].endpoint.pub_topic;
                    Debug.Log(DeviceResourceTopic);
                    Debug.Log("connecting to " + brokerHostname + ":" + brokerPort);

                    // The connected client of Start takes the device topic too; a new one replaces it
                    // only when it is not connected.
                    if (client == null || !client.IsConnected)
                    {
                        // The handler is attached only to a newly built client, because attaching
                        // it again to the existing one would run it twice per message.
                        Connect();

                        //start listening for messages
                        client.MqttMsgPublishReceived += client_MqttMsgPublishReceived;
                    }

                    byte[] qosLevels = new byte[] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE };

                    // Earlier device topics stay subscribed, but the handler compares against the
                    // current DeviceResourceTopic, so their messages are ignored.
                    client.Subscribe(new string[] { DeviceResourceTopic }, qosLevels);

                    Debug.Log("Current " + resourceDetails.name + ":");
                    deviceText.text = "Current " + resourceDetails.name + ":";
                    break;
                }
                else
                {


                    Debug.Log("error");
                }

            }



        }
    }
    private void Publish(string topic, string msg)
    {
        // Sends at QoS 0 without the retain flag. client must not be null, so Connect has to have
        // run.
        client.Publish(topic, Encoding.UTF8.GetBytes(msg), MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, false);
    }

    /// <summary>
    /// Publishes to the static ActionTopic at QoS 2. When the configuration had no ActionTopic,
    /// actionTopicExists is false and ActionTopic may still be null, so callers can check that flag
    /// first.
    /// </summary>
    public void PublishAction(string msg)
    {
        Debug.Log(ActionTopic);
        Debug.Log(msg);
        client.Publish(ActionTopic, Encoding.UTF8.GetBytes(msg), MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE, false);
    }
    void Update()
    {
        if (deviceValueReceived)
        {
            deviceValueText.text = deviceValue.ToString();
            // The value is checked every frame until the condition holds: operator 0 means at
            // least, 1 means below and 2 means equal. For example, with operator 0 and a condition
            // of 20, a value of 21.5 passes, while 19 keeps the precondition canvas up and the
            // readout refreshing. Equality is an exact float comparison, and any other operator
            // never passes.
            if (coreControllerScript.conditionOperator == 0 && deviceValue >= coreControllerScript.currentConditionToCheck || //equal or greater than
                coreControllerScript.conditionOperator == 1 && deviceValue < coreControllerScript.currentConditionToCheck ||  //smaller than
                coreControllerScript.conditionOperator == 2 && deviceValue == +coreControllerScript.currentConditionToCheck) //equals to
            {
                preconditionCanvas.SetActive(false);
                navigationCanvas.SetActive(true);
                deviceValueText.text = string.Empty;
                // Clearing the flag stops further checks until the next device value arrives.
                deviceValueReceived = false;
            }
        }

    }


    /// <summary>
    /// Maps the root element Configuration, and its MQTTSettings child fills settings.
    /// </summary>
    [XmlRoot(ElementName = "Configuration")]
    public class Configuration
    {
        [XmlElement("MQTTSettings")]
        public GamificationSettings settings;
    }
    //GENERIC CLASSES TO ACCOMODATE ANY SERVICE

    #region Settings.xml deserialization

    [Serializable]
    public class GamificationSettings
    {
        /// <summary>
        /// Each property reads the element of the same name. MqttServerPort is kept as text and
        /// parsed in Start.
        /// </summary>
        [XmlElement(ElementName = "MqttServerAddress")]
        public string MqttServerAddress { get; set; }

        [XmlElement(ElementName = "MqttServerPort")]
        public string MqttServerPort { get; set; }

        [XmlElement(ElementName = "DevicesConnectorAddress")]
        public string DevicesConnectorAddress { get; set; }

        [XmlElement(ElementName = "NFCTopic")]
        public string NFCTopic { get; set; }

        [XmlElement(ElementName = "QRCodeTopic")]
        public string QRCodeTopic { get; set; }

        [XmlElement(ElementName = "ActionTopic")]
        public string ActionTopic { get; set; }

        [XmlElement(ElementName = "RemoteControlTopic")]
        public string RemoteControlTopic { get; set; }

    }

    /// <summary>
    /// Deserialized with JsonConvert in GetResourceDetails, where name labels the readout and
    /// protocols supplies the topic.
    /// </summary>
    [Serializable]
    public class ResourceDetails
    {
        public string device { get; set; }
        public string id { get; set; }
        public string name { get; set; }
        public List<Protocol> protocols { get; set; }
    }

    [Serializable]
    public class Endpoint
    {
        public string pub_topic { get; set; }
        public string url { get; set; }
    }

    [Serializable]
    public class Protocol
    {
        /// <summary>
        /// methods is searched for the exact string "PUB", and that protocol's endpoint.pub_topic
        /// becomes DeviceResourceTopic.
        /// </summary>
        public Endpoint endpoint { get; set; }
        public List<string> methods { get; set; }

    }
    #endregion

    /// <summary>
    /// Deserializes the whole file in one call, and the using block closes the stream once the
    /// object is built. It throws if the file is missing, because FileMode.Open does not create
    /// one.
    /// </summary>
    public static Configuration readMQTTSettings(string xmlPath)
    {
        XmlSerializer ser = new XmlSerializer(typeof(Configuration));

        using (var stream = new FileStream(xmlPath, FileMode.Open))
        {
            return ser.Deserialize(stream) as Configuration;
        }
    }

}
