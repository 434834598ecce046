/*
 * Reads the broker address, port and NFC topic from an XML file, opens a TLS connection to an MQTT
 * broker with a certificate asset, and subscribes to the NFC topic at QoS 2. Each received payload
 * of the form tablet_tag is split at its first underscore. When the tablet part equals tabletId,
 * the tag goes to nfcController through its tagID field and tagFound flag. The static validation
 * callback reads the static caCertificate, so Connect sets that certificate before it builds the
 * client and the handshake runs. The message field holds the latest status text or payload, and
 * ShowMessage forwards it to nfcController.
 */
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.UI;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using System.Xml.Serialization;
using System.Xml;
using System.Net.Security;
using UnityEngine;

public class MQTTController : MonoBehaviour
{
    /// <summary>
    /// Created in Connect; Start subscribes on it and Publish sends through it, so both need
    /// Connect to have run first.
    /// </summary>
    MqttClient client;
    // Username and password, set these in the inspector
    public string userName = "test";
    public string password = "test";
    /// <summary>
    /// Compared by exact, case-sensitive equality with the part of each payload before the first
    /// underscore.
    /// </summary>
    public string tabletId;
    private CoreController coreControllerScript;
    public bool autoTest;//test walkthrough automatically
    public NFCController nfcController;
    public Text deviceValueText;
    public GameObject preconditionCanvas;
    public GameObject navigationCanvas;
    private List<string> eventMessages = new List<string>();
    public string brokerHostname;
    public int brokerPort;
    /// <summary>
    /// Overwritten by connection status, error text and each received payload, so ShowMessage
    /// forwards whichever came last.
    /// </summary>
    public string message;
    public TextAsset certificate;
    public static string nfcTopic;
    public Text messageText;
    MultiDelegate myMultiDelegate;
    /// <summary>
    /// Static so the static certificate callback can compare chain roots against it; it stays null
    /// until Connect runs.
    /// </summary>
    private static X509Certificate2 caCertificate;

    /// <summary>
    /// Maps a Configuration root element whose MQTTSettings child is deserialized into settings.
    /// </summary>
    [XmlRoot(ElementName = "Configuration")]
    public class Configuration
    {
        [XmlElement("MQTTSettings")]
        public GamificationSettings settings;

    }
    /// <summary>
    /// The port is kept as text here and parsed to an int in Start.
    /// </summary>
    [Serializable]
    public class GamificationSettings
    {
        /// <summary>
        /// XmlSerializer needs a public parameterless constructor to create this type.
        /// </summary>
        public GamificationSettings() { }

        [XmlElement(ElementName = "MqttServerAddress")]
        public string MqttServerAddress { get; set; }
        [XmlElement(ElementName = "MqttServerPort")]
        public string MqttServerPort { get; set; }
        [XmlElement(ElementName = "NFCTopic")]
        public string NFCTopic { get; set; }
        [XmlElement(ElementName = "QRCodeTopic")]
        public string QRCodeTopic { get; set; }


    }

    void Start()
    {
        // Resolves to Config/Configuration.xml under the platform's persistent data folder.
        string configPath = Path.Combine(Application.persistentDataPath, "Config");
        string xmlPath = Path.Combine(configPath, "Configuration.xml");

        // The file is opened with FileMode.Open, so a missing file throws here and nothing after
        // this line runs.
        MQTTController.Configuration configuration = MQTTController.readMQTTSettings(xmlPath);
        brokerHostname = configuration.settings.MqttServerAddress;
        // On a missing or non-numeric value, TryParse leaves brokerPort at 0.
        int.TryParse(configuration.settings.MqttServerPort, out this.brokerPort);
        nfcTopic = configuration.settings.NFCTopic;
        Debug.Log(nfcTopic);

        // The hostname is null when MqttServerAddress is absent from the XML; then no connection
        // or subscription is made.
        if (brokerHostname != null && userName != null && password != null)
        {
            Debug.Log("connecting to " + brokerHostname + ":" + brokerPort);
            Connect();
            // The handler can only be attached here, because client first exists after Connect.
            client.MqttMsgPublishReceived += client_MqttMsgPublishReceived;
            // One QoS byte per topic; the two arrays are matched by position.
            var qosLevels = new byte[1] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE };
            client.Subscribe(new string[] { nfcTopic }, qosLevels);   //QoS 2
        }


    }
    /// <summary>
    /// Connect to the MQTT broker over TLS, trusting only the configured CA certificate
    /// </summary>
    void Connect()
    {
        Debug.Log("about to connect on '" + brokerHostname + "'");
        message = "about to connect on '" + brokerHostname + "'";

        // The same certificate is handed to MqttClient as its CA certificate and kept as
        // caCertificate for the validation callback.
        var myCert = new X509Certificate(certificate.bytes);
        caCertificate = new X509Certificate2(myCert);
        Debug.Log("Using the certificate '" + myCert + "'");
        // true turns on TLS, null sends no client certificate, and the protocol is fixed at TLS
        // 1.2.
        client = new MqttClient(brokerHostname, brokerPort, true, myCert, null, MqttSslProtocols.TLSv1_2, MyRemoteCertificateValidationCallback);

		// A fresh GUID per connection gives each run its own client id.
		var clientId = Guid.NewGuid().ToString();
		Debug.Log ("About to connect using '" + userName + "'");
		try {
			client.Connect (clientId, userName, password);
		} catch (Exception e) {
			Debug.LogError ("Connection error: " + e);
			message = "Connection error: " + e;
		}
    }
    /// <summary>
    /// Accepts the broker certificate if it is trusted by the system or chains up to the configured CA certificate.
    /// </summary>
    /// <returns><c>true</c>, if the remote certificate is trusted, <c>false</c> otherwise.</returns>
    /// <param name="sender">Sender.</param>
    /// <param name="certificate">Certificate.</param>
    /// <param name="chain">Chain.</param>
    /// <param name="sslPolicyErrors">Ssl policy errors.</param>
    public static bool MyRemoteCertificateValidationCallback(System.Object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
    {
        if (sslPolicyErrors == SslPolicyErrors.None)
        {
            return true;
        }
        // Only a lone chain error is handled further; a name mismatch, a missing remote
        // certificate or a chain error combined with any other flag is rejected.
        if (sslPolicyErrors != SslPolicyErrors.RemoteCertificateChainErrors || caCertificate == null || certificate == null)
        {
            return false;
        }
        // Rebuilds the chain with the configured CA in the extra store, no revocation lookup and
        // an unknown root allowed, so the build can end at a CA the system does not know.
        X509Chain caChain = new X509Chain();
        caChain.ChainPolicy.ExtraStore.Add(caCertificate);
        caChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
        caChain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
        if (!caChain.Build(new X509Certificate2(certificate)))
        {
            return false;
        }
        // The last chain element is the root; the broker is accepted only when that root has the
        // configured CA's thumbprint.
        X509ChainElement root = caChain.ChainElements[caChain.ChainElements.Count - 1];
        return root.Certificate.Thumbprint == caCertificate.Thumbprint;
    }

    /// <summary>
    /// Handles a received message.
    /// </summary>
    /// <param name="sender">Sender.</param>
    /// <param name="e">MqttMsgPublishEventArgs eventArgs.
    /// On New NFC MQTT message received, set message against tablet id.
    /// if tablet id matched, then tag ID found, call the NFCController method to process
    /// </param>
    void client_MqttMsgPublishReceived(object sender, MqttMsgPublishEventArgs e)
    {
        String receivedMessage = System.Text.Encoding.UTF8.GetString(e.Message);
        Debug.Log("Received message from " + e.Topic + " : " + receivedMessage);

        message = receivedMessage;

        // For tab7_A1_B2 the tablet part is tab7 and the tag is A1_B2, since only the first
        // underscore splits; a payload without an underscore is only logged and stored.
        if (message.Contains("_"))
        {
            int index = message.IndexOf("_");
            string tabletID = message.Substring(0, index);
            Debug.Log(tabletID);

            string receivedTagID = message.Substring(index + 1);
            Debug.Log(receivedTagID);

            // Payloads addressed to other tablets are ignored.
            if (tabletID == tabletId)
            {
                nfcController.tagID = receivedTagID;
                nfcController.tagFound = true;
            }
        }
    }

    public void ShowMessage()
    {
        Debug.Log("show nfc");
        // Passes the whole stored payload, tablet prefix included, or a status text if no payload
        // has arrived yet.
        nfcController.NFCTagReceived(message);
    }
    /// <summary>
    /// Publish the MQTT Message
    /// </summary>
    /// <param name="topic">topic</param>
    /// <param name="msg">mesage</param>
    private void Publish(string topic, string msg)
    {
        client.Publish(topic, Encoding.UTF8.GetBytes(msg), MqttMsgBase.QOS_LEVEL_AT_MOST_ONCE, false);
    }

    // Update is called once per frame


    void Update()
    {



    }

    public static MQTTController.Configuration readMQTTSettings(string xmlPath)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(MQTTController.Configuration));
        // The using block closes the file stream even when deserialization throws.
        using (FileStream reader = new FileStream(xmlPath, FileMode.Open))
        {
            // as yields null instead of throwing when the result is not a Configuration.
            return serializer.Deserialize(reader) as MQTTController.Configuration;
        }

    }
    private delegate void MultiDelegate();
}
