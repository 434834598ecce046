/*
 * Runs the app against a real MQTT broker while a plain client acts as the workstation P1. The
 * client announces P1, waits until the app's tablet announces itself ONLINE, and only then
 * publishes view-channel messages addressed to the tablet, while the app works through a scripted
 * list of actions. Run returns the app's captured output. Buttons and AppRun.Shown then read
 * message-list buttons, lamp images and message details off the dumps that each "screen" action
 * adds. The tests cover how severity drives the lamp and which message opens, media fetched over
 * FTP into a cache, a failed download, and notifications raised inside the app.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mirora.R3D.Protocols.Mqtt;
using Mirora.R3D.ViewChannel;
using Xunit;

/// <summary>
/// View-channel messages to the tablet, with media from the FTP server: needs mosquitto
/// (127.0.0.1:1883) and pyftpdlib serving stubs/ftp/media (127.0.0.1:2121), as test.sh starts
/// them. Each test's channel has topics of its own; the other station is a plain MQTT client.
/// </summary>
public class ViewChannelTests
{
    /// <summary>
    /// Prefix of the message panel's widgets in the screen dumps; Buttons and the detail assertions
    /// append List/, Message/ or Close to it.
    /// </summary>
    private const string Panel = "MessageCanvas/Panel/";
    /// <summary>
    /// The notification lamp; in these tests its image reads Warning for information plus warning,
    /// Error once a critical message is present, and Off after the list is opened.
    /// </summary>
    private const string Lamp = "NotificationCanvas/NotificationButton";

    /// <summary>
    /// Runs the app on the view channel of its own config file, with station P1 ("Workstation")
    /// sending the messages (severity, content type, content) once the tablet is online.
    /// </summary>
    private static string Run(AppRun app, (MessageSeverities, MessageContentTypes, string)[] messages, params string[] actions)
    {
        // A fresh GUID root keeps each run's topics apart from other runs; the tablet address is
        // TAB plus the root's last six hex digits, so a root ending in 3fa9c2 gives TAB3fa9c2.
        string root = "tests/app/" + Guid.NewGuid().ToString("N"), tablet = "TAB" + root.Substring(root.Length - 6);
        // Creates the Config folder under the app's data folder if needed and overwrites the
        // config, so a second Run in the same app switches to new topics and a new address.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(app.Data, "Config")).FullName, "ViewChannel.xml"),
            "<ViewChannel><ClientName>Tablet</ClientName><ClientDescription>the tablet</ClientDescription><ClientAddress>" + tablet
            + "</ClientAddress><MqttServerAddress>127.0.0.1</MqttServerAddress><MqttServerPort>1883</MqttServerPort><WaitThreadEndToMs>2000</WaitThreadEndToMs><MessageTopic>"
            + root + "/msg</MessageTopic><AnnouncementTopic>" + root + "/ann</AnnouncementTopic></ViewChannel>");
        // The peer connects and subscribes before the app starts, so it is already listening when
        // the tablet announces itself.
        MqttClientWrapper peer = new MqttClientWrapper();
        ManualResetEventSlim online = new ManualResetEventSlim();
        peer.MessagePublished += (s, e) =>
        {
            // The match includes the surrounding quotes, so only an ONLINE payload with exactly
            // this name, description and address from the config releases the sender.
            if (e.Message.Contains("\"ONLINE;Tablet;the tablet;" + tablet + "\""))
                online.Set();
        };
        Assert.True(peer.Connect("127.0.0.1", 1883));
        Assert.True(peer.Subscribe(root + "/ann"));
        // Wraps content as a message from P1 to one recipient; the announcement and every later
        // message use this same serialized form.
        Func<string, MessageSeverities, MessageContentTypes, string, string> wire = (to, severity, type, content) =>
            new VCMessage("P1", new List<string> { to }, severity, type, content).ToString();
        // Announces P1 to ALL as Workstation with description "a station"; the sender labels
        // asserted later, such as "Workstation (a station)", come from this text.
        Assert.True(peer.Publish(root + "/ann", wire("ALL", MessageSeverities.ANNOUNCEMENT, MessageContentTypes.ANNOUNCEMENT, "ONLINE;Workstation;a station;P1"), true));
        // Sends only once the tablet is online, so no message is published before the app is
        // listening; if that takes over 10 s nothing is sent and the online assertion below fails.
        Task send = Task.Run(() =>
        {
            if (online.Wait(TimeSpan.FromSeconds(10)))
                foreach ((MessageSeverities severity, MessageContentTypes type, string content) in messages)
                    peer.Publish(root + "/msg", wire(tablet, severity, type, content));
        });
        app.Realtime = true;
        // The app runs on a worker task so that a hang fails after 60 s instead of blocking the
        // whole test run.
        Task<string> run = Task.Run(() => app.Start(actions));
        Assert.True(run.Wait(TimeSpan.FromSeconds(60)), "the app hangs");
        string output = run.Result;
        // The sender has either finished or given up by now; waiting for it keeps it from
        // publishing after the peer disconnects.
        send.Wait();
        // Publishes an empty payload on the announcement topic with the same flag as P1's
        // announcement before disconnecting.
        peer.Publish(root + "/ann", string.Empty, true);
        peer.Disconnect();
        // Checked only after cleanup, so a tablet that never announces still leaves the peer
        // disconnected.
        Assert.True(online.IsSet, "the tablet never came online");
        return output;
    }

    /// <summary>
    /// The message buttons a screen shows, by their texts.
    /// </summary>
    private static string[] Buttons(string output, int screen = -1)
    {
        // Screens splits the output into one dump per "screen" action; a negative index counts
        // from the end, so -1 is the last dump and 1 the second.
        string[] screens = AppRun.Screens(output);
        // Keeps lines for List/Message0, Message1 and so on and takes the text from the first
        // quote, trimming quotes and a trailing carriage return; sorting makes the result
        // independent of list order.
        return screens[screen < 0 ? screens.Length + screen : screen].Split('\n').Where(l => l.StartsWith(Panel + "List/Message", StringComparison.Ordinal))
            .Select(l => l.Substring(l.IndexOf('"')).Trim('"', '\r')).OrderBy(t => t).ToArray();
    }

    /// <summary>
    /// Two runs in one app: with information and warning only, the panel stays hidden and only the
    /// lamp lights; the lamp opens the list and resets, and Close hides the panel. In the second
    /// run a critical message opens on its own.
    /// </summary>
    [Fact]
    public void MessagesFromAStationAreListedWithTheSenderLightTheLampAndACriticalOneOpensAtOnce()
    {
        using (AppRun app = new AppRun())
        {
            string output = Run(app, new[]
            {
                (MessageSeverities.INFORMATION, MessageContentTypes.TEXT, "Check the pump"),
                (MessageSeverities.WARNING, MessageContentTypes.TEXT, "Low oil"),
            }, "wait 2", "screen", "click " + Lamp, "screen", "click " + Panel + "Close", "screen");
            Assert.Null(AppRun.Shown(output, "MessageCanvas/Panel", 0));
            Assert.Equal("(button) image=Warning", AppRun.Shown(output, Lamp, 0));
            // Screen 1, after the lamp click, shows both messages labelled by sender and severity,
            // the lamp Off, and no message opened yet.
            Assert.Equal(new[] { "Workstation - INFORMATION", "Workstation - WARNING" }, Buttons(output, 1));
            Assert.Equal("(button) image=Off", AppRun.Shown(output, Lamp, 1));
            Assert.Null(AppRun.Shown(output, Panel + "Message", 1));
            Assert.Null(AppRun.Shown(output, "MessageCanvas/Panel", 2));

            // Same app and data folder, but Run writes a new config, so this run uses fresh topics
            // and a new tablet address.
            output = Run(app, new[]
            {
                (MessageSeverities.INFORMATION, MessageContentTypes.TEXT, "Check the pump"),
                (MessageSeverities.CRITICAL, MessageContentTypes.TEXT, "Stop the engine"),
                (MessageSeverities.WARNING, MessageContentTypes.TEXT, "Low oil"),
            }, "wait 2", "screen");
            // Exactly three buttons, so the first run's two messages are not carried into this
            // list.
            Assert.Equal(new[] { "Workstation - CRITICAL", "Workstation - INFORMATION", "Workstation - WARNING" }, Buttons(output));
            Assert.Equal("(button) image=Error", AppRun.Shown(output, Lamp));
            // With no click in this run, the message pane already shows the critical message, with
            // the sender's name and description from P1's announcement.
            Assert.Equal("\"Workstation (a station)\"", AppRun.Shown(output, Panel + "Message/Sender"));
            Assert.Equal("\"CRITICAL\"", AppRun.Shown(output, Panel + "Message/Severity"));
            Assert.Equal("\"Stop the engine\"", AppRun.Shown(output, Panel + "Message/Content"));
        }
    }

    /// <summary>
    /// The two image messages name the same file with and without a leading slash; the cache ends
    /// with one copy of each file and the log with two successful downloads, so the second image
    /// reuses the cached file. ShowVCMessageWindow opens the list directly and each message is then
    /// clicked in turn.
    /// </summary>
    [Fact]
    public void MediaIsDownloadedIntoTheCacheOnceAndShownWithItsMessage()
    {
        using (AppRun app = new AppRun())
        {
            string output = Run(app, new[]
            {
                (MessageSeverities.INFORMATION, MessageContentTypes.IMAGE, "/images/valve.png"),
                (MessageSeverities.INFORMATION, MessageContentTypes.IMAGE, "images/valve.png"),
                (MessageSeverities.INFORMATION, MessageContentTypes.AUDIO, "/audio/alarm.wav"),
            }, "wait 3", "call VCController VCController.ShowVCMessageWindow", "click " + Panel + "List/Message0", "screen",
                "click " + Panel + "List/Message1", "screen", "click " + Panel + "List/Message2", "screen");
            string cache = Path.Combine(app.Data, "MediaCache");
            Assert.Equal(new[] { "alarm.wav", "valve.png" }, Directory.GetFiles(cache).Select(Path.GetFileName).OrderBy(f => f));
            Assert.Equal(2, File.ReadAllLines(Path.Combine(app.Data, "VT_Log.txt")).Count(l => l.Contains("MediaDownloader DownloadFile OK")));
            // The messages' order among equal severities is the channel's, so the screens are compared as a set.
            string[] shown = Enumerable.Range(0, 3).Select(i => AppRun.Shown(output, Panel + "Message/Image", i) + AppRun.Shown(output, Panel + "Message/Audio", i)
                + " " + AppRun.Shown(output, Panel + "Message/Media", i)).OrderBy(s => s).ToArray();
            // Both image messages render the same cached file at 64x48, which is why valve appears
            // twice in the expected set; the audio entry is labelled without its extension.
            string valve = "raw=valve.png 64x48 \"" + Path.Combine(cache, "valve.png") + "\"";
            Assert.Equal(new[] { "audio=alarm \"" + Path.Combine(cache, "alarm.wav") + "\"", valve, valve }, shown);
        }
    }

    /// <summary>
    /// A video that is missing on the FTP server drops its whole message, while the text message
    /// sent after it is still listed.
    /// </summary>
    [Fact]
    public void AMissingFileLeavesNothingInTheCacheAndNoMessage()
    {
        using (AppRun app = new AppRun())
        {
            string output = Run(app, new[]
            {
                (MessageSeverities.WARNING, MessageContentTypes.VIDEO, "/video/missing.mp4"),
                (MessageSeverities.INFORMATION, MessageContentTypes.TEXT, "after"),
            }, "wait 2", "call VCController VCController.ShowVCMessageWindow", "screen");
            Assert.Equal(new[] { "Workstation - INFORMATION" }, Buttons(output));
            // MediaCache must exist even with nothing cached, since Directory.GetFiles throws on a
            // missing folder.
            Assert.Empty(Directory.GetFiles(Path.Combine(app.Data, "MediaCache")));
            // The failed download is logged with its remote path, followed by the error after the
            // colon.
            Assert.Contains(File.ReadAllLines(Path.Combine(app.Data, "VT_Log.txt")), l => l.Contains("FtpClient Download /video/missing.mp4: "));
        }
    }

    /// <summary>
    /// Notifications raised inside the app need no broker: internal ones are listed under SYSTEM
    /// and gamification ones under GAMIFICATION, each with the severity passed in. The critical one
    /// is open on screen 0, and clicking Message0 then shows the internal one.
    /// </summary>
    [Fact]
    public void InternalAndGamificationNotificationsComeFromTheirSystemContacts()
    {
        using (AppRun app = new AppRun())
        {
            // Start is called directly rather than through Run, so no view-channel config is
            // written and no station takes part.
            string output = app.Start("call VCController VCController.ShowInternalNotification \"Procedure saved\" INFORMATION",
                "call VCController VCController.ShowGamificationNotification \"10 points\" CRITICAL", "screen",
                "click " + Panel + "List/Message0", "screen");
            Assert.Equal(new[] { "GAMIFICATION - CRITICAL", "SYSTEM - INFORMATION" }, Buttons(output, 0));
            Assert.Equal("\"10 points\"", AppRun.Shown(output, Panel + "Message/Content", 0));
            // Internal notifications show SYSTEM as the sender, with SYSTEM MESSAGE in the
            // description's place.
            Assert.Equal("\"SYSTEM (SYSTEM MESSAGE)\"", AppRun.Shown(output, Panel + "Message/Sender"));
            Assert.Equal("\"Procedure saved\"", AppRun.Shown(output, Panel + "Message/Content"));
        }
    }
}
