using System.Collections.Generic;
using System.IO;
using Mirora.R3D.ViewChannel;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The message window: a button for each message received (named "Message" and its id, labelled
/// with its sender's name and severity) and the message opened, with its sender, severity, text
/// and media (an image shown, an audio clip loaded, the local file of any media).
/// </summary>
public class MessageModalPanel : MonoBehaviour
{
    public GameObject modalPanelObject;
    public Button messageButtonTemplate;
    public GameObject messageObject;
    public Text senderText;
    public Text severityText;
    public Text contentText;
    public Text mediaText;
    public RawImage mediaImage;
    public AudioSource mediaAudio;
    public Button closeButton;

    // the controller's message list and the lock that guards it
    private List<VCMessageExt> _messages;
    private object _lockObj;

    private static MessageModalPanel _instance;

    public static MessageModalPanel Instance()
    {
        if (!_instance)
        {
            _instance = FindObjectOfType(typeof(MessageModalPanel)) as MessageModalPanel;
            if (!_instance)
                Debug.LogError("There needs to be one active MessageModalPanel script on a GameObject in your scene.");
        }

        return _instance;
    }

    void Start()
    {
        closeButton.onClick.AddListener(() => { modalPanelObject.SetActive(false); });
    }

    /// <summary>
    /// Adds the message's button to the list; pressing it opens the message.
    /// </summary>
    public void CreateNewMessageButton(VCMessageExt msg)
    {
        Button button = Instantiate(messageButtonTemplate);
        button.transform.SetParent(messageButtonTemplate.transform.parent, false);
        button.name = "Message" + msg.Id;
        button.GetComponentInChildren<Text>().text = msg.SenderName + " - " + msg.Severity;
        string id = msg.Id;
        button.onClick.AddListener(() => { OpenMessage(id); });
        button.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows the window over the given list; with an id, opens that message.
    /// </summary>
    public void Show(ref List<VCMessageExt> messages, ref object lockObj, string id = null)
    {
        _messages = messages;
        _lockObj = lockObj;
        modalPanelObject.SetActive(true);
        messageObject.SetActive(false);
        if (id != null)
            OpenMessage(id);
    }

    private void OpenMessage(string id)
    {
        VCMessageExt msg;
        lock (_lockObj)
            msg = _messages.Find(m => m.Id == id);
        if (msg == null)
            return;

        senderText.text = msg.SenderName + " (" + msg.SenderDescription + ")";
        severityText.text = msg.Severity.ToString();
        contentText.text = msg.Content;
        mediaText.text = msg.MediaPath ?? string.Empty;
        mediaText.gameObject.SetActive(msg.MediaPath != null);

        mediaImage.texture = null;
        if (msg.MediaPath != null && msg.ContentType == MessageContentTypes.IMAGE)
        {
            mediaImage.texture = MediaDownloader.Instance().LoadImageFromFile(msg.MediaPath);
            if (mediaImage.texture != null)
                mediaImage.texture.name = Path.GetFileName(msg.MediaPath);
        }
        mediaImage.gameObject.SetActive(mediaImage.texture != null);

        mediaAudio.clip = msg.MediaPath != null && msg.ContentType == MessageContentTypes.AUDIO ? MediaDownloader.Instance().LoadAudioClipFromFile(msg.MediaPath) : null;
        mediaAudio.gameObject.SetActive(mediaAudio.clip != null);

        messageObject.SetActive(true);
    }
}
