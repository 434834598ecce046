/*
 * Connects over a secure websocket to the server host taken from the core controller's API URL,
 * reacts to JSON commands with popups, console messages and media downloads, and streams the
 * device webcam as JPEG frames once the user accepts. The websocket handlers run on a non-main
 * thread, so they reach the UI only through UnityMainThreadDispatcher, but they set
 * readyToSendVideo and stop directly, and the coroutines poll those flags every frame. Start
 * launches initAndWaitForWebCamTexture, which waits for AcceptStream, turns Vuforia off, starts
 * the camera and then starts senderCOR. StopStream and startVuforia stop the camera and turn
 * Vuforia back on.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using WebSocketSharp;
using System.Net;
using System.Linq;
using System.Xml.Serialization;
using System.Collections;
using UnityEngine.Experimental.Rendering;
using System.Net.NetworkInformation;
using System.Timers;
using Vuforia;

/// <summary>
/// JSON message shape read by JsonUtility: cmd carries control commands, type with content carries
/// a chat or media item, and caption goes with images.
/// </summary>
[Serializable]
public class RemoteCommand
{
    public string cmd;
    public string type;
    public string url;
    public string text;
    public string content;
    public string caption;
}


public class websocketStream : MonoBehaviour
{
    public UIController uiScript;
    public RemoteAssistanceManager remoteAssistanceManager;
    /// <summary>
    /// Created in Start and used from the main thread, the send tasks and the close tasks.
    /// </summary>
    internal WebSocketSharp.WebSocket ws;
    public bool fullscreen;
    //WebCamTexture on android phone
    private WebCamTexture webCam;
    //where to show the webcamtexture
    public RawImage myImage;
    //The transform of the little rect where the image is shown
    public RectTransform thumbTransform;
    //Toggles printing to the console log
    public bool enableLog;
    //The bool used to start and end the coroutine sending images
    public bool stop;
    //The texture that is sent on every frame
    private Texture2D currentTexture;
    //wait for end of frame
    private WaitForEndOfFrame endOfFrame = new WaitForEndOfFrame();
    //sync response from socket
    private bool readyToGetFrame = true;
    //trigger streaming from supervisor
    public bool readyToSendVideo;

    /// <summary>
    /// Looked up in Start; its apiURL and loginInfo must be filled before Start runs, or the URL
    /// build below fails.
    /// </summary>
    public CoreController coreController;

    //API URL
    public string apiURL;

    //Settings variables used for login
    public string gamificationConfigPath;
    public string serverURL;
    public string serverIP;
    /// <summary>
    /// Set by AcceptCall and DeclineCall; while true, further "talk" commands show no popup.
    /// </summary>
    public bool callStarted;

    // Start is called before the first frame update
    void Start()
    {
        uiScript = GameObject.Find("zController").GetComponent<UIController>();
        coreController = GameObject.Find("zController").GetComponent<CoreController>();
        Debug.Log(coreController.apiURL);
        apiURL = coreController.apiURL.Substring(8, coreController.apiURL.Length - 8);
        Debug.Log(apiURL);
        apiURL = apiURL.Split('/')[0];
        Debug.Log(apiURL);

        Debug.Log(LocalIPAddress());
        readyToSendVideo = false;
        Debug.Log(coreController.loginInfo.UserData.UserGameId.ToString());
        // The socket path ends with the logged-in user's game id; the scheme is always wss
        // whatever the API URL used.
        ws = new WebSocketSharp.WebSocket("wss://" + apiURL + "/liferaysocket/satisfactory-portlet/ar/" + coreController.loginInfo.UserData.UserGameId.ToString());
        Debug.Log("wss://" + apiURL + "/liferaysocket/satisfactory-portlet/ar/" + coreController.loginInfo.UserData.UserGameId.ToString());
        // websocket-sharp asks for SslProtocols.Default (TLS 1.0), which .NET here refuses; None
        // lets the system choose (TLS 1.2/1.3).
        ws.SslConfiguration.EnabledSslProtocols = System.Security.Authentication.SslProtocols.None;
        // Handlers are attached before Connect so the open event and the first messages are not
        // missed.
        ws.OnOpen += OnOpenHandler;
        ws.OnMessage += OnMessageHandler;
        ws.OnClose += OnCloseHandler;

        // Returns at once. Sending waits on ws.IsAlive in senderCOR instead.
        // (websocket-sharp's Async methods use delegate BeginInvoke, unsupported on .NET: tasks here.)
        System.Threading.Tasks.Task.Run(() => ws.Connect());
        //initialize the webcam and show it on your phone, works with the render on top

        StartCoroutine(initAndWaitForWebCamTexture());

    }

    /// <summary>
    /// Returns the first IPv4 address of this host's DNS entry, or an empty string if it has none;
    /// here it is only logged.
    /// </summary>
    public string LocalIPAddress()
    {
        IPHostEntry host;
        string localIP = string.Empty;
        host = Dns.GetHostEntry(Dns.GetHostName());
        foreach (IPAddress ip in host.AddressList)
        {
            if (ip.AddressFamily == AddressFamily.InterNetwork)
            {
                localIP = ip.ToString();
                break;
            }
        }
        return localIP;
    }

    void OnOpenHandler(System.Object sender, EventArgs e)
    {
        Debug.Log("WebSocket connected!");
        // No wait here: a message that comes while this runs is handed on by BeginInvoke, which
        // throws on .NET and leaves the socket deaf.
    }
    /// <summary>
    /// Runs on the websocket thread for each incoming message. The cmd checks and the type checks
    /// are separate ifs, so one message can trigger both a command and a media action. Every Unity
    /// call is queued on the dispatcher, and the lambdas capture remoteCommand for later use on the
    /// main thread.
    /// </summary>
    void OnMessageHandler(System.Object sender, MessageEventArgs e)
    {
        Debug.Log("WebSocket server said: " + e.Data);


        RemoteCommand remoteCommand = JsonUtility.FromJson<RemoteCommand>(e.Data);

        if (remoteCommand.cmd == "startCameraStreaming")
        {
            Debug.Log("Start Stream");

            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                uiScript.ShowRemotePopUp();
            });
        }

        if (remoteCommand.cmd == "talk")
        {
            Debug.Log("start call");
            // Skips the popup while a call is already accepted.
            if (callStarted == false)
            {
                UnityMainThreadDispatcher.Instance().Enqueue(() =>
                {
                    uiScript.ShowRemoteCallPopUp();
                });
            }
        }

        if (remoteCommand.cmd == "stopCameraStreaming")
        {
            Debug.Log("Stop Stream");


            // stop ends senderCOR's loop; readyToSendVideo false then holds its restarted copy at
            // the top until the next AcceptStream.
            readyToSendVideo = false;
            stop = true;
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                remoteAssistanceManager.AddConsoleMessage("Video Stream ", "stopped by supervisor request.");
                remoteAssistanceManager.HideStreamIcon();
                // Vuforia is restarted only if streaming had turned it off.
                if (Vuforia.VuforiaBehaviour.Instance.enabled == false)
                    startVuforia();
            });




        }


        if (remoteCommand.type == "text")
        {
            Debug.Log("New Text Message");
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                remoteAssistanceManager.AddConsoleSupervisorMessage(remoteCommand.content);
            });
        }

        if (remoteCommand.type == "video")
        {
            Debug.Log("New video Message");
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                // The name suffix is day, month, year, hour, minute and second, so two items of
                // one type in the same second get the same name.
                remoteAssistanceManager.DownloadVideo(remoteCommand.content, "video" + DateTime.Now.ToString("ddMMyyyyHHmmss"));
            });

        }

        if (remoteCommand.type == "image")
        {
            Debug.Log("New image Message");
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                remoteAssistanceManager.DownloadImage(remoteCommand.content, "image" + DateTime.Now.ToString("ddMMyyyyHHmmss"), remoteCommand.caption);
            });

        }

        if (remoteCommand.type == "audio")
        {
            Debug.Log("New Audio Message");
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                remoteAssistanceManager.DownloadAudio(remoteCommand.content, "audio" + DateTime.Now.ToString("ddMMyyyyHHmmss"));
            });

        }

    }
    void OnCloseHandler(System.Object sender, CloseEventArgs e)
    {
        Debug.Log("WebSocket closed with reason: " + e.Reason);

    }


    void OnSendComplete(bool success)
    {
        Debug.Log("Message sent successfully? " + success);
    }

    /// <summary>
    /// Called from the send task after ws.Send returns; success means the socket was still open.
    /// Resetting readyToGetFrame releases senderCOR to capture the next frame.
    /// </summary>
    void OnSendImageComplete(bool success)
    {
        Debug.Log("Image sent successfully? " + success);
        readyToGetFrame = true;

    }

    /// <summary>
    /// Started once from Start and idles each frame until AcceptStream sets readyToSendVideo. It
    /// uses the first listed camera, so a device with none fails at devices[0]. The texture is
    /// sized from the width the camera reports once it exceeds 100, not the 640x480 request, so
    /// SetPixels in senderCOR gets a matching pixel count.
    /// </summary>
    IEnumerator initAndWaitForWebCamTexture()
    {
        while (readyToSendVideo == false)
            yield return null;

        //print the webcam available devices

        Vuforia.VuforiaBehaviour.Instance.enabled = false;
        WebCamDevice[] devices = WebCamTexture.devices;
        for (int i = 0; i < devices.Length; i++)
            print("Webcam available: " + devices[i].name);

        //use the first available webcam
        webCam = new WebCamTexture(devices[0].name, 640, 480);
        //assing the webcam to the image material texture
        myImage.texture = webCam;
        //start playing
        webCam.Play();

        //wait until you have valid dimensions // cycles and frames based
        while (webCam.width < 100)
            yield return null;
        //instantiate a new texture2d
        currentTexture = new Texture2D(webCam.width, webCam.height);

        //start the coroutine
        StartCoroutine(senderCOR());

    }

    /// <summary>
    /// Sends one frame per loop: wait for end of frame, wait for a live socket, copy and encode the
    /// pixels, send, then wait for OnSendImageComplete. Only one frame is in flight at a time.
    /// </summary>
    IEnumerator senderCOR()
    {
        while (readyToSendVideo == false)
            yield return null;





        //The coroutine runs until stopped
        while (stop == false)
        {
            //wait for the frame texture2d to be copied when ready
            yield return endOfFrame;

            //wait until server is ready to receive
            while (!ws.IsAlive)
                yield return null;


            // The camera may have been stopped by startVuforia after an earlier stream; a new
            // stream restarts it and turns Vuforia off again.
            if (webCam.isPlaying == false)
            {
                Vuforia.VuforiaBehaviour.Instance.enabled = false;
                webCam.Play();
            }


            //Copy the image from the webcam pixels
            currentTexture.SetPixels(webCam.GetPixels());

            Debug.Log(currentTexture.width);
            Debug.Log(currentTexture.height);
            //This step is very slow and the images are barely working
            //file size tweaking 
            byte[] jpgBytes = currentTexture.EncodeToJPG(35);


            //wait for sync response from socket
            readyToGetFrame = false;
            // Send is queued to the main thread and then run on a pool task, so a slow ws.Send
            // does not stall frames; each iteration captures its own jpgBytes array.
            UnityMainThreadDispatcher.Instance().Enqueue(() =>
            {
                System.Threading.Tasks.Task.Run(() => { ws.Send(jpgBytes); OnSendImageComplete(ws.ReadyState == WebSocketState.Open); });
                Debug.Log("image sent");
            });




            while (readyToGetFrame == false)
                yield return null;

        }
        // After stop, the coroutine starts a new copy of itself, which waits for readyToSendVideo;
        // after the first stream, one sender therefore stays alive for the object's lifetime.
        StartCoroutine(senderCOR());
    }

    public void AcceptCall()
    {
        uiScript.HideRemoteCallPopUp();
        callStarted = true;
    }

    public void DeclineCall()
    {
        uiScript.HideRemoteCallPopUp();
        callStarted = false;
    }

    /// <summary>
    /// Setting readyToSendVideo releases both waiting coroutines; a 1.5 scale makes the thumbnail
    /// visible.
    /// </summary>
    public void AcceptStream()
    {
        readyToSendVideo = true;
        stop = false;
        uiScript.HideRemotePopUp();
        remoteAssistanceManager.AddConsoleMessage("You ","started a video stream.");
        thumbTransform.localScale = new Vector3(1.5f,1.5f,0);

    }

    public void DenyStream()
    {
        stop = true;
        readyToSendVideo = false;
        remoteAssistanceManager.AddConsoleMessage("You ","refused to start video stream.");
        uiScript.HideRemotePopUp();
    }

    /// <summary>
    /// Unlike DenyStream, it also tells the remote side through the manager and hands the camera
    /// back to Vuforia.
    /// </summary>
    public void StopStream()
    {
        stop = true;
        readyToSendVideo = false;
        remoteAssistanceManager.AddConsoleMessage("You ","stopped the video stream.");
        thumbTransform.localScale = new Vector3(0,0,0);
        remoteAssistanceManager.MethodSendStreamStoppedMobile();
        startVuforia();
    }

    public void ShowMessage()
    {
        uiScript.ShowRemotePopUp();
    }

    void OnApplicationQuit()
    {
        System.Threading.Tasks.Task.Run(() => ws.Close());

    }

    /// <summary>
    /// Close runs on a pool task so it does not block the main thread; Vuforia is enabled again
    /// even if no stream ran.
    /// </summary>
    void OnDisable()
    {
        if (webCam != null)
        {
            webCam.Stop();
        }

        System.Threading.Tasks.Task.Run(() => ws.Close());
        Vuforia.VuforiaBehaviour.Instance.enabled = true;
    }

    /// <summary>
    /// Zero scale hides the thumbnail without deactivating it, so SetImageFullScreen and
    /// AcceptStream can show it again by scale alone.
    /// </summary>
    public void startVuforia()
    {
        if(webCam != null)
        {
            webCam.Stop();
        }
        thumbTransform.localScale = new Vector3(0,0,0);
        Vuforia.VuforiaBehaviour.Instance.enabled = true;
    }


    /// <summary>
    /// Reads a Settings XML file into GamificationSettings; a missing file or bad XML throws, and
    /// the stream is closed by the using block either way.
    /// </summary>
    public static GamificationSettings readGamificationSettings(string xmlPath)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(GamificationSettings));

        GamificationSettings settings;
        using (FileStream settingsFile = new FileStream(xmlPath, FileMode.Open))
        {
            settings = (GamificationSettings)serializer.Deserialize(settingsFile);
        }
        return settings;
    }

    /// <summary>
    /// Each call flips fullscreen: centred 2880x2160 or a 100x100 box anchored top-left at
    /// (270,-75). Scale follows readyToSendVideo, so the image stays hidden in both layouts when no
    /// stream runs.
    /// </summary>
    public void SetImageFullScreen()
    {
        if (fullscreen == false)
        {
            thumbTransform.anchoredPosition = default;
            thumbTransform.anchorMin = new Vector2(.5f, .5f);
            thumbTransform.anchorMax = new Vector2(.5f, .5f);
            thumbTransform.sizeDelta = new Vector2(2880, 2160);
            thumbTransform.localPosition = new Vector3(0, 0, 0);
            if(readyToSendVideo == true)
                thumbTransform.localScale = new Vector3(1, 1, 0);
            else
                thumbTransform.localScale = new Vector3(0, 0, 0);
            fullscreen = true;
        }
        else
        {
            thumbTransform.anchoredPosition = new Vector2(270,-75);
            thumbTransform.anchorMin = new Vector2(0f, 1f);
            thumbTransform.anchorMax = new Vector2(0f, 1f);
            thumbTransform.sizeDelta = new Vector2(100,100);

            if(readyToSendVideo == true)
                thumbTransform.localScale = new Vector3(1.5f,1.5f,0);
            else
                thumbTransform.localScale = new Vector3(0, 0, 0);
            fullscreen = false;
        }
    }
}

/// <summary>
/// Maps a root Settings element with apiBaseUrl and username child elements.
/// </summary>
[XmlRoot(ElementName = "Settings")]
public class GamificationSettings
{
    [XmlElement(ElementName = "apiBaseUrl")]
    public string ApiBaseUrl { get; set; }
    [XmlElement(ElementName = "username")]
    public string username { get; set; }
}
