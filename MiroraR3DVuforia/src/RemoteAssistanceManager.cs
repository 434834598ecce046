using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// The remote-assistance console beside websocketStream: the operator's and the supervisor's
/// messages in order, one line each under the console, with the media the supervisor sends
/// downloaded into persistentDataPath; and the stream's icon.
/// </summary>
public class RemoteAssistanceManager : MonoBehaviour
{
    /// <summary>
    /// Where the console's lines go, oldest first.
    /// </summary>
    public Transform console;

    /// <summary>
    /// The little rect of the camera stream; scale 0 hides it, as websocketStream does.
    /// </summary>
    public RectTransform streamIcon;

    private int m_Lines;

    /// <summary>
    /// A line of the operator's side: who or what, then the text ("You " + "started a video stream.").
    /// </summary>
    public void AddConsoleMessage(string sender, string message)
    {
        AddLine(sender + message);
    }

    public void AddConsoleSupervisorMessage(string message)
    {
        AddLine("Supervisor: " + message);
    }

    public void HideStreamIcon()
    {
        streamIcon.localScale = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Downloads the image into persistentDataPath as name (with the URL's extension) and shows it
    /// in the console with its caption.
    /// </summary>
    public void DownloadImage(string url, string name, string caption)
    {
        StartCoroutine(Download(url, name, "an image", (path, data) =>
        {
            Texture2D texture = new Texture2D(2, 2);
            texture.LoadImage(data);
            texture.name = Path.GetFileName(path);
            GameObject line = AddLine("Supervisor: " + (string.IsNullOrEmpty(caption) ? Path.GetFileName(path) : caption));
            line.AddComponent<RawImage>().texture = texture;
        }));
    }

    public void DownloadVideo(string url, string name)
    {
        StartCoroutine(Download(url, name, "a video", (path, data) => AddLine("Supervisor: video " + Path.GetFileName(path))));
    }

    public void DownloadAudio(string url, string name)
    {
        StartCoroutine(Download(url, name, "an audio message", (path, data) => AddLine("Supervisor: audio " + Path.GetFileName(path))));
    }

    /// <summary>
    /// Tells the supervisor over the remote-assistance socket, while it is open, that the operator
    /// stopped the stream.
    /// </summary>
    public void MethodSendStreamStoppedMobile()
    {
        WebSocketSharp.WebSocket ws = GetComponent<websocketStream>().ws;
        if (ws.ReadyState == WebSocketSharp.WebSocketState.Open)
        {
            ws.Send("{\"cmd\":\"streamStoppedMobile\"}");
        }
    }

    private IEnumerator Download(string url, string name, string what, Action<string, byte[]> show)
    {
        UnityWebRequest www = UnityWebRequest.Get(url);
        www.certificateHandler = new myCertificateHandler();
        yield return www.SendWebRequest();
        if (!string.IsNullOrEmpty(www.error))
        {
            AddLine("Supervisor: " + what + " could not be downloaded (" + www.error + ")");
            yield break;
        }
        string path = Path.Combine(Application.persistentDataPath, name + Path.GetExtension(new Uri(url).AbsolutePath));
        byte[] data = www.downloadHandler.data;
        File.WriteAllBytes(path, data);
        show(path, data);
    }

    private GameObject AddLine(string text)
    {
        GameObject line = new GameObject("Line" + (++m_Lines));
        line.transform.SetParent(console, false);
        line.AddComponent<Text>().text = text;
        return line;
    }
}
