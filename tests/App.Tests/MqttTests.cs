/*
 * Some tests run the app live through LiveApp, wait for a screen that matches a predicate, and
 * publish on the broker's plain port; others run a scripted AppRun and read its output. Messages
 * for this app carry the prefix TAB01_, and messages with another prefix must change nothing. Both
 * controllers are given the CA from Ca before the app starts, so they connect over TLS, while the
 * test's own clients use port 1883 without it.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using uPLibrary.Networking.M2Mqtt;
using uPLibrary.Networking.M2Mqtt.Messages;
using Xunit;

/// <summary>
/// The app over MQTT (its controllers on mosquitto's TLS port, the CA from $MQTT_CERTS as test.sh
/// starts it): badge login, QR codes from the scanner, remote control, device preconditions (the
/// LinkSmart stand-in's "inlet-pressure" resource, topic devices/inlet-pressure) and action
/// publishing. The messages are published on the broker's plain port, as a device would.
/// </summary>
public class MqttTests
{
    private const string Content = "ChooseProcedureCanvas/Carousel/Viewport/Content/Single_Display(Clone)";
    /// <summary>
    /// Falls back to a fixed folder when MQTT_CERTS is unset.
    /// </summary>
    private static readonly string Ca = Path.Combine(Environment.GetEnvironmentVariable("MQTT_CERTS") ?? "/tmp/mirora-mqtt", "ca.crt");

    /// <summary>
    /// The app on its start screen, or with the carousel of a user logged in already.
    /// </summary>
    private static LiveApp App(bool loggedIn)
    {
        // The setup runs before the app starts. The screen wait then blocks until the carousel's
        // last title or the start prompt appears, so each test begins from a ready app.
        LiveApp app = new LiveApp((host, data) =>
        {
            host.Apply("MQTT MQTTController.certificate = " + Ca);
            host.Apply("MQTT MQTTController2.certificate = " + Ca);
            if (loggedIn)
            {
                host.Apply("!StartScreen");
                host.Apply("ChooseProcedureCanvas");
            }
        });
        app.Screen(s => s.Contains(loggedIn ? "/Title \"Pump restart\"" : "StartScreen/Prompt"));
        return app;
    }

    private static MqttClient Client()
    {
        // Plain TCP on 1883 with a random client id, so clients made by different tests do not
        // share an id.
        MqttClient client = new MqttClient("127.0.0.1", 1883, false, null, null, MqttSslProtocols.None, null);
        client.Connect(Guid.NewGuid().ToString(), null, null);
        return client;
    }

    /// <summary>
    /// Publishes each message in turn, a moment apart, so each is handled in its own frame.
    /// </summary>
    private static void Publish(string topic, params string[] messages)
    {
        MqttClient client = Client();
        foreach (string message in messages)
        {
            // Exactly-once delivery and not retained, so only subscribers already connected
            // receive it.
            client.Publish(topic, Encoding.UTF8.GetBytes(message), MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE, false);
            // The pause lets the app take each message in its own frame, since it keeps only one
            // command a frame.
            Thread.Sleep(300);
        }
        client.Disconnect();
    }

    [Fact]
    public void ABadgeForThisTabletLogsItsUserInAndOpensTheCarouselOfItsSessionType()
    {
        using (LiveApp app = App(false))
        {
            // With another tablet's prefix, the whole payload is shown as an unknown card and no
            // login happens.
            Publish("mirora/nfc", "OTHER_04D5E6F7");
            app.Do("call MQTT MQTTController.ShowMessage");
            string screen = app.Screen(s => s.Contains("StartScreen/Tag \"OTHER_04D5E6F7\""));
            Assert.Equal("\"Unknown card OTHER_04D5E6F7\"", LiveApp.Line(screen, "StartScreen/Message"));
            Assert.Null(LiveApp.Line(screen, "ChooseProcedureCanvas"));

            // With this tablet's prefix, the prefix is stripped, so the message names NOT-A-BADGE
            // and the prompt stays.
            Publish("mirora/nfc", "TAB01_NOT-A-BADGE");
            screen = app.Screen(s => s.Contains("\"Unknown card NOT-A-BADGE\""));
            Assert.Equal("\"Scan your Id card to log in...\"", LiveApp.Line(screen, "StartScreen/Prompt"));

            // A known badge logs user 7 in with a Training session, which opens the Training
            // carousel and is written to the log.
            Publish("mirora/nfc", "TAB01_04D5E6F7");
            screen = app.Screen(s => s.Contains("/Title \"Fan training\""));
            Assert.Null(LiveApp.Line(screen, "StartScreen"));
            Assert.Equal("\"Engine training\"", LiveApp.Line(screen, Content + "/Title"));
            Assert.Contains("StartScreenController user 7 logged in (Training)", File.ReadAllText(Path.Combine(app.Data, "VT_Log.txt")));
        }
    }

    /// <summary>
    /// A broker whose certificate does not chain to the configured CA is refused: nothing connects.
    /// </summary>
    [Fact]
    public void ABrokerNotSignedByTheConfiguredCaIsRefused()
    {
        using (AppRun app = new AppRun())
        {
            // A new self-signed CA, valid from a day ago to a day ahead, which did not sign the
            // broker's certificate.
            string other = Path.Combine(app.Data, "other-ca.crt");
            using (RSA key = RSA.Create(2048))
            {
                CertificateRequest request = new CertificateRequest("CN=Other CA", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                request.CertificateExtensions.Add(new X509BasicConstraintsExtension(true, false, 0, true));
                File.WriteAllText(other, request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1)).ExportCertificatePem());
            }
            app.Settings.Add("MQTT MQTTController.certificate = " + other);
            string output = app.Start("call MQTT MQTTController.ShowMessage", "screen");
            Assert.StartsWith("\"Connection error:", AppRun.Shown(output, "StartScreen/Tag"));
        }
    }

    [Fact]
    public void AScannedQRCodeOpensItsProcedureWhichTheRemoteControlMovesThrough()
    {
        using (LiveApp app = App(true))
        {
            app.Do("click ChooseProcedureCanvas/ScanQR");
            app.Screen(s => s.Contains("ScanCanvas"));
            // The OTHER_ code is ignored and the TAB01_ code opens Pump check.
            Publish("mirora/qrcode", "OTHER_SN-FAN-02", "TAB01_SN-PUMP-01");
            string screen = app.Screen(s => s.Contains("ProcedureCanvas/Title"));
            Assert.Equal("\"Pump check\"", LiveApp.Line(screen, "ProcedureCanvas/Title"));

            // The app keeps one remote command a frame, so each command here waits for the last one's effect.
            string remote = "mirora/remotecontrol";
            string log = Path.Combine(app.Data, "VT_Log.txt");
            Publish(remote, "OTHER_Next", "TAB01_Jump");
            // OTHER_Next is published before Jump, so once Jump is logged both have been handled.
            // Progress still at 1/3 then shows that neither moved the step.
            LiveApp.Until(() => File.Exists(log) && File.ReadAllText(log).Contains("remote command not known: Jump"));
            Assert.Equal("\"1/3\"", LiveApp.Line(app.Screen(s => true), "ProcedureCanvas/Progress"));
            Publish(remote, "TAB01_Next");
            Assert.Equal("\"Switch off the pump\"", LiveApp.Line(app.Screen(s => s.Contains("\"Switch off the pump\"")), "ProcedureCanvas/Action"));
            Publish(remote, "TAB01_Pause");
            screen = app.Screen(s => s.Contains("ProcedureCanvas/Paused"));
            Assert.Equal("\"Paused\"", LiveApp.Line(screen, "ProcedureCanvas/Paused"));
            // The Next sent while paused is dropped, so after Resume the step is still 2/3.
            Publish(remote, "TAB01_Next", "TAB01_Resume");
            screen = app.Screen(s => !s.Contains("ProcedureCanvas/Paused"));
            Assert.Null(LiveApp.Line(screen, "ProcedureCanvas/Paused"));
            Assert.Equal("\"2/3\"", LiveApp.Line(screen, "ProcedureCanvas/Progress"));
            Publish(remote, "TAB01_Previous");
            screen = app.Screen(s => s.Contains("ProcedureCanvas/Progress \"1/3\""));
            Assert.Equal("\"1/3\"", LiveApp.Line(screen, "ProcedureCanvas/Progress"));
            Publish(remote, "TAB01_Abort");
            screen = app.Screen(s => !s.Contains("ProcedureCanvas/"));
            Assert.Equal("\"Pump check\"", LiveApp.Line(screen, Content + "/Title"));
        }
    }

    [Fact]
    public void ADevicePreconditionShowsTheDevicesValuesUntilOneMeetsItAndEndsWithTheProcedure()
    {
        using (LiveApp app = App(true))
        {
            // #4 picks a carousel item whose first step is Open the inlet valve, and Next from
            // that step reaches the precondition.
            app.Do("click " + Content + "#4");
            app.Screen(s => s.Contains("\"Open the inlet valve\""));
            app.Do("click ProcedureCanvas/Next");
            string screen = app.Screen(s => s.Contains("\"Current Inlet pressure:\""));
            Assert.Equal("\"Checking Condition: inlet-pressure >= 2.5\"", LiveApp.Line(screen, "PreconditionCanvas/Condition"));
            Assert.Null(LiveApp.Line(screen, "ProcedureCanvas"));

            // 1.8 is below 2.5, so the precondition holds the procedure back, and a Next from
            // another tablet changes nothing either.
            Publish("devices/inlet-pressure", "1.8");
            screen = app.Screen(s => s.Contains("PreconditionCanvas/Value \"1.8\""));
            Assert.Null(LiveApp.Line(screen, "ProcedureCanvas"));
            Publish("mirora/remotecontrol", "OTHER_Next");
            Assert.Equal("\"1.8\"", LiveApp.Line(app.Screen(s => true), "PreconditionCanvas/Value"));
            // 2.5 meets >= 2.5, so the procedure moves on to its next step.
            Publish("devices/inlet-pressure", "2.5");
            screen = app.Screen(s => s.Contains("ProcedureCanvas/Action"));
            Assert.Equal("\"Start the pump\"", LiveApp.Line(screen, "ProcedureCanvas/Action"));
            Assert.Null(LiveApp.Line(screen, "PreconditionCanvas"));

            // Going back and forward shows the precondition again; the remote Abort then closes it
            // together with the procedure.
            app.Do("click ProcedureCanvas/Previous", "click ProcedureCanvas/Next");
            app.Screen(s => s.Contains("\"Current Inlet pressure:\""));
            Publish("mirora/remotecontrol", "TAB01_Abort");
            screen = app.Screen(s => s.Contains("ChooseProcedureCanvas"));
            Assert.Null(LiveApp.Line(screen, "PreconditionCanvas"));
            Assert.Null(LiveApp.Line(screen, "ProcedureCanvas"));
        }
    }

    [Fact]
    public void PublishActionSendsTheMessageOnTheActionTopic()
    {
        // The subscriber connects before the app starts, so it is listening before the app can
        // publish.
        ConcurrentQueue<string> received = new ConcurrentQueue<string>();
        MqttClient subscriber = Client();
        subscriber.MqttMsgPublishReceived += (sender, e) => received.Enqueue(e.Topic + " " + Encoding.UTF8.GetString(e.Message));
        subscriber.Subscribe(new[] { "mirora/action" }, new[] { MqttMsgBase.QOS_LEVEL_EXACTLY_ONCE });
        using (LiveApp app = App(false))
        {
            app.Do("call MQTT MQTTController2.PublishAction \"TAB01 started the pump\"");
            LiveApp.Until(() => received.Count > 0);
        }
        subscriber.Disconnect();
        // Exactly one message, on mirora/action, carrying the text as given.
        Assert.Equal(new[] { "mirora/action TAB01 started the pump" }, received.ToArray());
    }

    /// <summary>
    /// A device value against the shown precondition's operator (0 at least, 1 less than, 2 equal
    /// to) and value: the precondition canvas gives way to the procedure's when met.
    /// </summary>
    [Theory]
    [InlineData(0, "2.5", true)]
    [InlineData(0, "2.4", false)]
    [InlineData(1, "2.4", true)]
    [InlineData(2, "2.5", true)]
    public void ADeviceValueMeetsThePreconditionAsItsOperatorSays(int op, string value, bool met)
    {
        using (AppRun app = new AppRun())
        {
            // Sets the operator, threshold and value fields directly, and sets the received flag
            // last so that all values are in place. For example, operator 1 with 2.4 against 2.5
            // is met, because 2.4 < 2.5.
            string output = app.Start("call PreconditionCanvas GameObject.SetActive true", "call zController CoreController.conditionOperator " + op,
                "call zController CoreController.currentConditionToCheck 2.5", "call MQTT MQTTController2.message " + value,
                "call MQTT MQTTController2.deviceValue " + value, "call MQTT MQTTController2.deviceValueReceived true", "screen");
            Assert.Equal(met, AppRun.Shown(output, "PreconditionCanvas") == null);
            Assert.Equal(met, AppRun.Shown(output, "ProcedureCanvas") != null);
        }
    }
}
