/*
 * Drives the app's remote assistance against a local TLS websocket server playing the supervisor,
 * checking camera streaming, call requests and supervisor messages. Each test builds a Supervisor
 * first, then a LiveApp that logs in as user 7 against it and runs the host's scene on its own
 * thread. The test pushes commands with Supervisor.Send, drives the app with LiveApp.Do and polls
 * rendered screens with LiveApp.Screen. What the device sends back lands in the Supervisor's Texts
 * and Frames queues, which server threads fill while the test thread reads them. Every wait is a
 * poll with a ten-second limit that returns instead of throwing, so the asserts after the waits
 * are what fail.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using BitMiracle.LibJpeg;
using WebSocketSharp;
using WebSocketSharp.Server;
using Xunit;

public class RemoteAssistanceTests
{
    /// <summary>
    /// Command the supervisor sends to ask for the device camera; one test sends it twice to make a
    /// second request.
    /// </summary>
    private const string Start = "{\"cmd\":\"startCameraStreaming\"}";
    /// <summary>
    /// Prefix of Do actions that call a method on the websocketStream object's websocketStream
    /// component; the method name is appended, e.g. Call + "AcceptStream".
    /// </summary>
    private const string Call = "call websocketStream websocketStream.";

    [Fact]
    public void AcceptedStreamSendsCameraJpegsShownAsThumbOrFullScreenUntilTheOperatorStopsIt()
    {
        using (Supervisor supervisor = new Supervisor())
        using (LiveApp app = new LiveApp(supervisor))
        {
            // The request shows a popup, and no frame is sent until the operator accepts it.
            supervisor.Send(Start);
            string screen = app.Screen(s => s.Contains("RemotePopUp/Text \"The supervisor asks to see your camera\""));
            app.Do(Call + "AcceptStream");
            // Until returns after ten seconds even if fewer frames arrived, so the assert on the
            // next line is the check that fails.
            LiveApp.Until(() => supervisor.Frames.Count >= 3);
            Assert.True(supervisor.Frames.Count >= 3, "no frames sent");
            // Waiting for the streaming state on screen makes sure the thumbnail line read next
            // comes from that state.
            screen = app.Screen(s => s.Contains("vuforia=off"));
            Assert.Equal("scale=(1.5, 1.5, 0) raw=Back camera 640x480 playing", LiveApp.Line(screen, "websocketStream/Canvas/Thumb"));
            Assert.DoesNotContain("RemotePopUp", screen);
            Assert.Contains("Console/Line1 \"You started a video stream.\"", screen);
            // Each binary message must be a complete JPEG that LibJpeg decodes to the camera's
            // 640x480.
            foreach (byte[] frame in supervisor.Frames.Take(3))
            {
                JpegImage image = new JpegImage(new MemoryStream(frame));
                Assert.Equal(new[] { 640, 480 }, new[] { image.Width, image.Height });
            }

            // SetImageFullScreen toggles: the first call gives the 2880x2160 view anchored at the
            // centre, and the second restores the 100x100 thumbnail anchored at (0, 1) with scale
            // 1.5.
            app.Do(Call + "SetImageFullScreen");
            // Screen(s => true) takes the next complete screen, whatever it shows.
            Assert.StartsWith("scale=(1, 1, 0) size=(2880, 2160) anchor=(0.5, 0.5)", LiveApp.Line(app.Screen(s => true), "websocketStream/Canvas/Thumb"));
            app.Do(Call + "SetImageFullScreen");
            Assert.StartsWith("scale=(1.5, 1.5, 0) size=(100, 100) anchor=(0, 1)", LiveApp.Line(app.Screen(s => true), "websocketStream/Canvas/Thumb"));

            // StopStream both sends streamStoppedMobile to the supervisor and hides the thumbnail
            // by scaling it to zero.
            app.Do(Call + "StopStream");
            LiveApp.Until(() => supervisor.Texts.Contains("{\"cmd\":\"streamStoppedMobile\"}"));
            screen = app.Screen(s => s.Contains("vuforia=on"));
            Assert.StartsWith("scale=(0, 0, 0)", LiveApp.Line(screen, "websocketStream/Canvas/Thumb"));
            Assert.Contains("Console/Line2 \"You stopped the video stream.\"", screen);
            AssertNoMoreFrames(supervisor);
        }
    }

    [Fact]
    public void SupervisorStopEndsTheStreamAndADeniedRequestSendsNoFrames()
    {
        using (Supervisor supervisor = new Supervisor())
        using (LiveApp app = new LiveApp(supervisor))
        {
            // The stream is accepted and at least one frame is seen, so the supervisor's stop
            // below ends a running stream.
            supervisor.Send(Start);
            app.Screen(s => s.Contains("RemotePopUp"));
            app.Do(Call + "AcceptStream");
            LiveApp.Until(() => supervisor.Frames.Count >= 1);
            supervisor.Send("{\"cmd\":\"stopCameraStreaming\"}");
            string screen = app.Screen(s => s.Contains("\"Video Stream stopped by supervisor request.\""));
            Assert.Contains("vuforia=on", screen);
            Assert.StartsWith("scale=(0, 0, 0)", LiveApp.Line(screen, "websocketStream/Canvas/Thumb"));
            AssertNoMoreFrames(supervisor);

            // Frame count before the second request; after a denial it must not grow.
            int frames = supervisor.Frames.Count;
            supervisor.Send(Start);
            app.Screen(s => s.Contains("RemotePopUp"));
            app.Do(Call + "DenyStream");
            screen = app.Screen(s => s.Contains("\"You refused to start video stream.\""));
            Assert.DoesNotContain("RemotePopUp", screen);
            // A denial sends no reply to wait for, so a fixed half-second gives any stray frame
            // time to arrive.
            Thread.Sleep(500);
            Assert.Equal(frames, supervisor.Frames.Count);
            // ShowMessage brings the stream popup back even after the request was denied.
            app.Do(Call + "ShowMessage");
            Assert.Contains("RemotePopUp/Text", app.Screen(s => s.Contains("RemotePopUp")));
        }
    }

    [Fact]
    public void TalkRequestShowsTheCallPopupExceptWhileACallIsAccepted()
    {
        using (Supervisor supervisor = new Supervisor())
        using (LiveApp app = new LiveApp(supervisor))
        {
            supervisor.Send("{\"cmd\":\"talk\"}");
            Assert.Contains("RemoteCallPopUp/Text \"The supervisor asks to talk\"", app.Screen(s => s.Contains("RemoteCallPopUp")));
            app.Do(Call + "AcceptCall");
            app.Screen(s => !s.Contains("RemoteCallPopUp"));
            // While a call is accepted a new talk request must not reopen the popup; the text sent
            // right after it gives the screen something to wait for, so the popup check runs only
            // once that later message is shown.
            supervisor.Send("{\"cmd\":\"talk\"}");
            supervisor.Send("{\"type\":\"text\",\"content\":\"after\"}");
            Assert.DoesNotContain("RemoteCallPopUp", app.Screen(s => s.Contains("\"Supervisor: after\"")));
            // After DeclineCall the next talk request opens the popup again.
            app.Do(Call + "DeclineCall");
            app.Screen(s => !s.Contains("RemoteCallPopUp"));
            supervisor.Send("{\"cmd\":\"talk\"}");
            Assert.Contains("RemoteCallPopUp", app.Screen(s => s.Contains("RemoteCallPopUp")));
        }
    }

    [Fact]
    public void SupervisorMessagesAppearInTheConsoleWithTheirMediaDownloadedIntoTheDataFolder()
    {
        using (Supervisor supervisor = new Supervisor())
        using (LiveApp app = new LiveApp(supervisor))
        {
            // The sources sit in a media subfolder, so the top-level file search below finds only
            // the copies the app saved.
            string media = Directory.CreateDirectory(Path.Combine(app.Data, "media")).FullName;
            // An 8x6 JPEG, so the console line can be checked for the downloaded image's size.
            File.WriteAllBytes(Path.Combine(media, "photo.jpg"), new UnityEngine.Texture2D(8, 6).EncodeToJPG(50));
            File.WriteAllBytes(Path.Combine(media, "clip.mp4"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(media, "voice.wav"), new byte[] { 4, 5 });
            // Absolute file URIs let the app download straight from disk.
            Func<string, string> url = name => new Uri(Path.Combine(media, name)).AbsoluteUri;
            supervisor.Send("{\"type\":\"text\",\"content\":\"Check the pump\"}");
            supervisor.Send("{\"type\":\"image\",\"content\":\"" + url("photo.jpg") + "\",\"caption\":\"The pump\"}");
            supervisor.Send("{\"type\":\"video\",\"content\":\"" + url("clip.mp4") + "\"}");
            supervisor.Send("{\"type\":\"audio\",\"content\":\"" + url("voice.wav") + "\"}");
            // A URI to a file that was never written, which should produce the failed-download
            // message.
            supervisor.Send("{\"type\":\"image\",\"content\":\"" + url("missing.jpg") + "\"}");

            string screen = app.Screen(s => s.Contains("/Line5 "));
            Assert.Contains("/Line1 \"Supervisor: Check the pump\"", screen);
            // Saved media are named by kind, fourteen digits and the source's extension; the image
            // line carries its caption and the decoded 8x6 size, and the video and audio lines
            // carry their saved file names.
            Assert.Matches("\"Supervisor: The pump\" raw=image[0-9]{14}\\.jpg 8x6", screen);
            Assert.Matches("\"Supervisor: video video[0-9]{14}\\.mp4\"", screen);
            Assert.Matches("\"Supervisor: audio audio[0-9]{14}\\.wav\"", screen);
            Assert.Contains("\"Supervisor: an image could not be downloaded (", screen);
            foreach (string name in new[] { "photo.jpg", "clip.mp4", "voice.wav" })
            {
                // Maps each source file to the kind prefix its saved copy gets.
                string kind = name == "photo.jpg" ? "image" : name == "clip.mp4" ? "video" : "audio";
                // Single fails if the download left no matching file or more than one.
                string saved = Directory.GetFiles(app.Data, kind + "*" + Path.GetExtension(name)).Single();
                Assert.Equal(File.ReadAllBytes(Path.Combine(media, name)), File.ReadAllBytes(saved));
            }
        }
    }

    /// <summary>
    /// After a stop, at most the frame already on its way arrives.
    /// </summary>
    private static void AssertNoMoreFrames(Supervisor supervisor)
    {
        int frames = supervisor.Frames.Count;
        Thread.Sleep(700);
        // A frame already in flight at the stop may still land: with 12 frames counted before the
        // 700 ms wait, 12 or 13 pass and 14 fails.
        Assert.InRange(supervisor.Frames.Count, frames, frames + 1);
    }
}

/// <summary>
/// The supervisor's side: a websocket server over TLS (a certificate made here) on a free port at
/// user 7's path, keeping what the device sends.
/// </summary>
public sealed class Supervisor : IDisposable
{
    /// <summary>
    /// Loopback port found free at construction; the websocket server listens on it and ApiUrl
    /// points to it.
    /// </summary>
    public readonly int Port;
    /// <summary>
    /// Text messages from the device, such as the streamStoppedMobile notice; a concurrent queue
    /// because server threads add while tests read.
    /// </summary>
    public readonly ConcurrentQueue<string> Texts = new ConcurrentQueue<string>();
    /// <summary>
    /// Binary messages, each one a camera frame.
    /// </summary>
    public readonly ConcurrentQueue<byte[]> Frames = new ConcurrentQueue<byte[]>();
    /// <summary>
    /// Number of device connections opened, raised with Interlocked; LiveApp waits for it to become
    /// positive before a test starts.
    /// </summary>
    public int Devices;
    private readonly WebSocketServer server;

    public Supervisor()
    {
        // Binding port 0 lets the system pick a free port, which is read and then released so the
        // websocket server can bind it.
        TcpListener free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Port = ((IPEndPoint)free.LocalEndpoint).Port;
        free.Stop();
        // The true argument turns on TLS, so the certificate below must be set before Start.
        server = new WebSocketServer(IPAddress.Loopback, Port, true);
        using (RSA key = RSA.Create(2048))
        {
            CertificateRequest request = new CertificateRequest("CN=127.0.0.1", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            server.SslConfiguration.ServerCertificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
        }
        // None leaves the choice of TLS version to the operating system's defaults.
        server.SslConfiguration.EnabledSslProtocols = SslProtocols.None;
        // Each connection at user 7's path gets a Device handler tied to this Supervisor; the app
        // connects here because LiveApp logs in as user 7.
        server.AddWebSocketService<Device>("/liferaysocket/satisfactory-portlet/ar/7", () => new Device { Supervisor = this });
        server.Start();
    }

    /// <summary>
    /// Set as the app's apiURL by LiveApp, with the same host and port as the websocket server.
    /// </summary>
    public string ApiUrl { get { return "https://127.0.0.1:" + Port + "/api"; } }

    public void Send(string command)
    {
        // Broadcast sends the command to every open session, here the device connections at user
        // 7's path.
        server.WebSocketServices.Broadcast(command);
    }

    public void Dispose()
    {
        server.Stop();
    }

    /// <summary>
    /// Handler created by the factory in the constructor for each connection; it counts the opening
    /// and files each message.
    /// </summary>
    private sealed class Device : WebSocketBehavior
    {
        public Supervisor Supervisor;

        protected override void OnOpen()
        {
            Interlocked.Increment(ref Supervisor.Devices);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            // Text frames carry JSON notices and binary frames carry camera JPEGs.
            if (e.IsText)
            {
                Supervisor.Texts.Enqueue(e.Data);
            }
            else
            {
                Supervisor.Frames.Enqueue(e.RawData);
            }
        }
    }
}

/// <summary>
/// The host's scene in real time on its own thread, taking the test's actions as they come; the
/// first constructor starts remote assistance for user 7 on the supervisor (its URL set as the
/// host's settings set it).
/// </summary>
public sealed class LiveApp : IDisposable
{
    /// <summary>
    /// A fresh temporary folder for each instance, set as persistentDataPath and deleted on
    /// Dispose.
    /// </summary>
    public readonly string Data = Directory.CreateTempSubdirectory("app-tests").FullName;
    /// <summary>
    /// Actions queued by Do, taken one at a time by the host thread through Feed.
    /// </summary>
    private readonly BlockingCollection<string> lines = new BlockingCollection<string>();
    /// <summary>
    /// All host output builds up here, and Screens splits it into screens.
    /// </summary>
    private readonly StringWriter text = new StringWriter();
    /// <summary>
    /// Synchronized wrapper over text, because the host thread writes while the test thread reads.
    /// </summary>
    private readonly TextWriter output;
    private readonly Thread thread;

    /// <summary>
    /// Logs in as user 7 and points apiURL at the supervisor before the scene starts running.
    /// </summary>
    public LiveApp(Supervisor supervisor) : this((host, data) =>
    {
        host.Apply("zController CoreController.LoginInfo = {\"UserData\": {\"UserGameId\": \"7\"}}");
        host.Apply("zController CoreController.apiURL = " + supervisor.ApiUrl);
    })
    {
        // Activating websocketStream makes the app connect, and the wait after it lasts until the
        // supervisor has counted the connection.
        Do("call websocketStream GameObject.SetActive true");
        Until(() => supervisor.Devices > 0);
        Thread.Sleep(200);
    }

    /// <summary>
    /// The scene with the host's scene and settings files and then the setup (given the host and
    /// the data folder) applied.
    /// </summary>
    public LiveApp(Action<Host, string> setup)
    {
        output = TextWriter.Synchronized(text);
        Host host = new Host(output, AppContext.BaseDirectory, true);
        // Applied in order: scene file, settings file, data path, then the test's own setup.
        host.Read(Path.Combine(AppContext.BaseDirectory, "scene.txt"));
        host.Read(Path.Combine(AppContext.BaseDirectory, "settings.txt"));
        host.Apply("Application.persistentDataPath = " + Data);
        setup(host, Data);
        // The host runs on its own thread and reads its actions from Feed, so the test thread
        // stays free to queue actions and read output.
        thread = new Thread(() => host.Run(new Feed(lines)));
        thread.Start();
    }

    public void Do(params string[] actions)
    {
        // Actions are only queued and Do returns at once; the host carries them out later, which
        // is why tests poll with Screen or Until.
        Array.ForEach(actions, lines.Add);
    }

    /// <summary>
    /// Shows screens until the condition holds on the last one (10 s at most) and gives that one.
    /// </summary>
    public string Screen(Func<string, bool> until)
    {
        string screen = null;
        // screen starts null, so at least one screen is always taken; the loop then repeats every
        // 50 ms until the condition holds or ten seconds pass, and it returns the last screen
        // either way.
        for (DateTime end = DateTime.Now.AddSeconds(10); screen == null || (!until(screen) && DateTime.Now < end); Thread.Sleep(50))
        {
            // Counting screens first lets the wait below recognise the screen this request
            // produces.
            int shown = Screens().Length;
            Do("screen");
            // A screen is complete once it contains a line starting with ---, so a screen still
            // being written is never returned.
            Until(() => Screens().Length > shown && Screens().Last().Contains("\n---"));
            screen = Screens().Last();
        }
        return screen;
    }

    /// <summary>
    /// What the screen shows for the object at path (its line without the path), or null.
    /// </summary>
    public static string Line(string screen, string path)
    {
        // Adding the screen header in front lets AppRun.Shown, which reads whole outputs, read a
        // single screen.
        return AppRun.Shown("--- screen" + screen, path);
    }

    public static void Until(Func<bool> condition)
    {
        // Polls every 20 ms for up to ten seconds and returns silently on timeout.
        for (DateTime end = DateTime.Now.AddSeconds(10); !condition() && DateTime.Now < end;)
        {
            Thread.Sleep(20);
        }
    }

    private string[] Screens()
    {
        lock (output)
        {
            // Reparses the whole output on every call, so the last element is always the newest
            // screen.
            return AppRun.Screens(text.ToString());
        }
    }

    public void Dispose()
    {
        // quit ends the host's run, the join is limited to ten seconds, and the folder is deleted
        // only after the join.
        lines.Add("quit");
        thread.Join(10000);
        Directory.Delete(Data, true);
    }

    /// <summary>
    /// Input for Host.Run: each ReadLine blocks until Do queues the next action and then returns
    /// it.
    /// </summary>
    private sealed class Feed : TextReader
    {
        private readonly BlockingCollection<string> lines;

        public Feed(BlockingCollection<string> lines)
        {
            this.lines = lines;
        }

        public override string ReadLine()
        {
            return lines.Take();
        }
    }
}
