/*
 * Each test starts the app through AppRun with scripted commands and then reads what the app
 * showed from the captured screens. Titles and AppRun.Shown pick out carousel titles and single
 * element lines, and Audit fetches what the repository server on 8082 recorded. Tests that need
 * the content server gone call Stopped before Start. Tests that check audits or share cached data
 * use a new GUID user name, so events from earlier runs do not match. An index argument counts the
 * screen commands in order, and Titles reads the last screen when it is given none.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>
/// The procedure catalogue, playing a procedure, training sessions and the QR pick, against the
/// content server (stubs/content, 127.0.0.1:8081) and the repository stand-in (8082) that test.sh
/// starts.
/// </summary>
public class CatalogueTests
{
    /// <summary>
    /// Path prefix of every carousel item; Titles relies on each item's Title line beginning with
    /// it.
    /// </summary>
    private const string Content = "ChooseProcedureCanvas/Carousel/Viewport/Content/";
    /// <summary>
    /// The first carousel item, named as Unity names an instantiated clone of the display template.
    /// </summary>
    private const string First = Content + "Single_Display(Clone)";
    /// <summary>
    /// Opens the scan screen; QR then supplies what the scanner found.
    /// </summary>
    private const string Scan = "click ChooseProcedureCanvas/ScanQR";

    /// <summary>
    /// Builds a run already logged in as user with the given session type. Callers pass plain words
    /// or hex GUIDs, since the JSON is built by concatenation without escaping.
    /// </summary>
    private static AppRun App(string sessionType, string user)
    {
        AppRun app = new AppRun { Realtime = true };
        app.Settings.Add("zController CoreController.LoginInfo = {\"SessionType\": \"" + sessionType + "\", \"UserData\": {\"UserGameId\": \"" + user + "\"}}");
        // Logged in already: the carousel instead of the badge login's start screen.
        app.Settings.Add("!StartScreen");
        app.Settings.Add("ChooseProcedureCanvas");
        return app;
    }

    /// <summary>
    /// The carousel's titles in order, as a screen shows them.
    /// </summary>
    private static string Titles(string output, int screen = -1)
    {
        // A negative screen counts from the end, so the default -1 picks the last: with 4 screens
        // it reads index 3. From a line ending in /Title "Pump check", the text from the first
        // quote is taken and its quotes trimmed, giving Pump check. A screen with no titles gives
        // an empty string.
        string[] screens = AppRun.Screens(output);
        return string.Join(",", screens[screen < 0 ? screens.Length + screen : screen].Split('\n')
            .Where(l => l.StartsWith(Content, StringComparison.Ordinal) && l.Contains("/Title ")).Select(l => l.Substring(l.IndexOf('"')).Trim('"')));
    }

    /// <summary>
    /// Points the app at a closed port, as if the content server were stopped.
    /// </summary>
    private static void Stopped(AppRun app)
    {
        // CreateDirectory does nothing when the folder exists, so this works on a fresh or a used
        // data folder; the file takes effect on the next Start of this run.
        Directory.CreateDirectory(Path.Combine(app.Data, "Config"));
        File.WriteAllText(Path.Combine(app.Data, "Config", "ARConfig.txt"), "http://127.0.0.1:9/\n");
    }

    private static string[] QR(string serial)
    {
        // Sets the serial first and the found flag second, then waits two seconds for the app to
        // act on the code.
        return new[] { "call QRScanner QRScannerControl.qrCode " + serial, "call QRScanner QRScannerControl.QRCodeFound true", "wait 2" };
    }

    /// <summary>
    /// The session the repository stand-in received for this user, as XML.
    /// </summary>
    private static string Audit(string user)
    {
        // The list is HTML-decoded first, so escaped markup reads as tags. Each chunk after the
        // split is the text following one <Event> tag; the first chunk that names the user is
        // returned, or null when none does.
        using (HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
        {
            string list = WebUtility.HtmlDecode(client.GetStringAsync("http://127.0.0.1:8082/Event").Result);
            return list.Split("<Event>").FirstOrDefault(e => e.Contains("<User>" + user + "</User>"));
        }
    }

    [Fact]
    public void ATappedProcedureIsDownloadedPlayedToItsEndAndLoadedFromTheCacheInTheSavedModeNextTime()
    {
        using (AppRun app = App("Production", "operator"))
        {
            // Screens: 0 is the carousel and 1 the first step. Screen 2 comes after Previous on
            // step 1, which stays there, and two Nexts, giving 3/3. Screen 3 comes after a Next
            // past the last step, which closes the procedure and brings the carousel back.
            string output = app.Start("wait 2", "screen", "click " + First, "wait 2", "screen", "click ProcedureCanvas/Previous",
                "click ProcedureCanvas/Next", "click ProcedureCanvas/Next", "screen", "click ProcedureCanvas/Next", "wait 0.5", "screen");
            Assert.Equal("Pump check,Fan replacement,Fan inspection,Pump restart", Titles(output, 0));
            Assert.Equal("image=64x48", AppRun.Shown(output, First + "/ThumbContainer/Thumb", 0));
            Assert.Equal("\"Close the inlet valve\"", AppRun.Shown(output, "ProcedureCanvas/Action", 1));
            Assert.Equal("\"1/3\"", AppRun.Shown(output, "ProcedureCanvas/Progress", 1));
            Assert.NotNull(AppRun.Shown(output, "ProcedureCanvas/Modes/VR", 1));
            Assert.Equal("\"Check the seal ring for oil or water drops.\"", AppRun.Shown(output, "ProcedureCanvas/Description", 2));
            Assert.Equal("\"3/3\"", AppRun.Shown(output, "ProcedureCanvas/Progress", 2));
            Assert.Null(AppRun.Shown(output, "ProcedureCanvas"));
            Assert.Equal("Pump check,Fan replacement,Fan inspection,Pump restart", Titles(output));
            // The bundle's write time is kept to prove that the second run loads it from the cache
            // instead of downloading it.
            DateTime downloaded = File.GetLastWriteTimeUtc(Path.Combine(app.Data, "MediaCache", "A_pump"));

            // Sets dropdown option 2 as the default mode. The procedure opened after the wait then
            // shows AR_OT instead of VR.
            output = app.Start("call zController Settings.EnableSettings", "click SettingsCanvas/Background/ddDefault 2",
                "call zController Settings.DisableSettings", "wait 2.5", "click " + First, "wait 1", "screen");
            Assert.Equal(downloaded, File.GetLastWriteTimeUtc(Path.Combine(app.Data, "MediaCache", "A_pump")));
            Assert.Equal("\"Pump check\"", AppRun.Shown(output, "ProcedureCanvas/Title"));
            Assert.NotNull(AppRun.Shown(output, "ProcedureCanvas/Modes/AR_OT"));
            Assert.Null(AppRun.Shown(output, "ProcedureCanvas/Modes/VR"));
        }
    }

    [Fact]
    public void ACachedBundleOlderThanTheServersIsDownloadedAgain()
    {
        using (AppRun app = App("Production", "operator"))
        {
            // Seeds a cache file that is no bundle and a saved catalogue naming A_pump at version
            // 0. The saved catalogue is a JSON string inside PlayerPrefs.json, hence the double
            // escaping.
            Directory.CreateDirectory(Path.Combine(app.Data, "MediaCache"));
            File.WriteAllText(Path.Combine(app.Data, "MediaCache", "A_pump"), "not a bundle");
            File.WriteAllText(Path.Combine(app.Data, "PlayerPrefs.json"), "{\"localProcedures\": \"{\\\"procedures\\\": [{\\\"name\\\": \\\"Pump check\\\", "
                + "\\\"assetName\\\": \\\"A_pump\\\", \\\"version\\\": \\\"0\\\", \\\"thumb\\\": \\\"pump.png\\\", \\\"targetPlatform\\\": \\\"Android\\\", \\\"serial\\\": \\\"SN-PUMP-01\\\"}]}\"}");
            string output = app.Start("wait 2", "click " + First, "wait 2", "screen");
            // The file being replaced and the saved version becoming 1 show that the server's
            // newer bundle was fetched.
            Assert.NotEqual("not a bundle", File.ReadAllText(Path.Combine(app.Data, "MediaCache", "A_pump")));
            Assert.Equal("\"Close the inlet valve\"", AppRun.Shown(output, "ProcedureCanvas/Action"));
            Assert.Contains("\\\"version\\\":\\\"1\\\"", File.ReadAllText(Path.Combine(app.Data, "PlayerPrefs.json")));
        }
    }

    [Fact]
    public void WithTheServerStoppedTheCachedCatalogueIsShownAndReconnectBringsBackTheServersOne()
    {
        using (AppRun app = App("Production", "operator"))
        {
            // This first run caches only Pump check, as it is the only procedure opened.
            app.Start("wait 2", "click " + First, "wait 2");
            Stopped(app);
            // Screens: 0 is the offline carousel and 1 the popup after the Offline button. Screen
            // 2 comes after a Reconnect that still fails. Screen 3 comes after pointing the bundle
            // controller back at the content server and reconnecting.
            string output = app.Start("wait 2", "screen", "click ChooseProcedureCanvas/NoInternetButton", "screen",
                "click ChooseProcedureCanvas/NoInternetPopup/Reconnect", "wait 2", "screen", "click ChooseProcedureCanvas/NoInternetButton",
                "call zController AssetBundleController.serverURL http://127.0.0.1:8081/", "click ChooseProcedureCanvas/NoInternetPopup/Reconnect", "wait 2", "screen");
            Assert.Equal("Pump check", Titles(output, 0));
            Assert.Equal("Pump check", Titles(output, 2));
            Assert.Equal("(button) \"Offline\"", AppRun.Shown(output, "ChooseProcedureCanvas/NoInternetButton", 0));
            Assert.Equal("(button) \"Reconnect\"", AppRun.Shown(output, "ChooseProcedureCanvas/NoInternetPopup/Reconnect", 1));
            Assert.Equal("Pump check,Fan replacement,Fan inspection,Pump restart", Titles(output));
            Assert.Null(AppRun.Shown(output, "ChooseProcedureCanvas/NoInternetPopup"));
            Assert.Null(AppRun.Shown(output, "ChooseProcedureCanvas/NoInternetButton"));
        }
    }

    [Fact]
    public void WithTheServerStoppedATelepresenceUserSeesTheCachedProceduresOpenToTelepresence()
    {
        using (AppRun app = App("Production", "operator"))
        {
            // Settings[0] is the login line that App added; replacing its first brace puts
            // IsTelravelSupport into the outer login object.
            app.Settings[0] = app.Settings[0].Replace("{", "{\"IsTelravelSupport\": true, ");
            app.Start("wait 2", "click " + First, "wait 2");
            Stopped(app);
            Assert.Equal("Pump check", Titles(app.Start("wait 2", "screen")));
        }
    }

    [Fact]
    public void WithTheServerStoppedASessionPlaysAProcedureThatOnlyTheCacheHolds()
    {
        // The same new user in both runs, so the second run works on the data the first left for
        // it.
        string user = "trainee-" + Guid.NewGuid().ToString("N");
        using (AppRun cached = App("Training", user))
        using (AppRun app = App("Training", user))
        {
            cached.Start("wait 2", "click " + First, "wait 2");
            // Copies the whole data folder, including cache and saved preferences, keeping
            // relative paths so the second run finds each file where the first left it.
            foreach (string file in Directory.GetFiles(cached.Data, "*", SearchOption.AllDirectories))
            {
                string copy = Path.Combine(app.Data, Path.GetRelativePath(cached.Data, file));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy, true);
            }
            // The server's catalogue no longer lists the session's first procedure.
            string prefs = Path.Combine(app.Data, "PlayerPrefs.json");
            JObject values = JObject.Parse(File.ReadAllText(prefs));
            // The stored catalogue is itself a JSON string, so it is assigned as text rather than
            // as a JObject.
            values["procedures"] = "{\"procedures\": [{\"name\": \"Fan replacement\", \"assetName\": \"A_fan\", \"version\": 1}]}";
            File.WriteAllText(prefs, values.ToString());
            Stopped(app);
            string output = app.Start("wait 2", "click " + First, "wait 2", "screen");
            Assert.Equal("\"Pump check\"", AppRun.Shown(output, "ProcedureCanvas/Title"));
        }
    }

    [Fact]
    public void WithoutServerOrCacheTheNoInternetPopupIsShown()
    {
        using (AppRun app = App("Production", "operator"))
        {
            // A fresh data folder holds no cache, so with the server unreachable there is nothing
            // to list.
            Stopped(app);
            string output = app.Start("wait 1", "screen");
            Assert.Equal("\"No internet connection\"", AppRun.Shown(output, "ChooseProcedureCanvas/NoInternetPopup/Message"));
            Assert.Null(AppRun.Shown(output, "ChooseProcedureCanvas/Carousel"));
        }
    }

    [Fact]
    public void ATrainingSessionPlaysItsProceduresInOrderAndItsAuditReachesTheRepository()
    {
        string user = "trainee-" + Guid.NewGuid().ToString("N");
        using (AppRun app = App("Training", user))
        {
            // Three Nexts finish Pump check's three steps, and the wait lets the session open its
            // next procedure, Fan replacement at 1/4. Four more Nexts end that one and return to
            // the carousel.
            string output = app.Start("wait 2", "screen", "click " + First, "wait 2", "click ProcedureCanvas/Next", "click ProcedureCanvas/Next",
                "click ProcedureCanvas/Next", "wait 2", "screen", "click ProcedureCanvas/Next", "click ProcedureCanvas/Next", "click ProcedureCanvas/Next",
                "click ProcedureCanvas/Next", "wait 0.5", "screen");
            Assert.Equal("Engine training,Fan training", Titles(output, 0));
            Assert.Equal("image=32x32", AppRun.Shown(output, First + "/ThumbContainer/Thumb", 0));
            Assert.Equal("\"Fan replacement\"", AppRun.Shown(output, "ProcedureCanvas/Title", 1));
            Assert.Equal("\"1/4\"", AppRun.Shown(output, "ProcedureCanvas/Progress", 1));
            Assert.Equal("Engine training,Fan training", Titles(output));
            // The Completed entries must appear in play order, followed by a Stop after the last.
            string audit = Audit(user);
            Assert.Contains("<SessionType>Training</SessionType><Name>Engine training</Name>", audit);
            Assert.True(audit.IndexOf("<Completed>Pump check</Completed>") < audit.IndexOf("<Completed>Fan replacement</Completed>"));
            Assert.Contains("</Completed><Stop>", audit);
        }
    }

    [Fact]
    public void AQRSerialOpensItsProcedureFiltersTheCarouselWhenSharedAndChangesNothingWhenUnknown()
    {
        string user = "operator-" + Guid.NewGuid().ToString("N");
        using (AppRun app = App("Production", user))
        {
            // Screen 0 comes after scanning SN-PUMP-01, and screen 1 after Pause and a Next, which
            // leaves step 1/3 while paused. Screen 2 is the same serial after exiting, opened
            // without the carousel. Screen 3 comes after SN-FAN-02 and shows the carousel with
            // only two procedures. The last comes after an unknown serial and keeps the scan
            // screen.
            string output = app.Start(new[] { "wait 2", "call zController AssetBundleController.Reconnect", "wait 2", Scan }
                .Concat(QR("SN-PUMP-01")).Concat(new[] { "screen", "click ProcedureCanvas/Pause", "click ProcedureCanvas/Next", "screen",
                "click ProcedureCanvas/Resume", "click ProcedureCanvas/Exit", "click ProcedureCanvas/ExitPopup/Yes", "wait 0.5", Scan })
                .Concat(QR("SN-PUMP-01")).Concat(new[] { "screen", "click ProcedureCanvas/Exit", "click ProcedureCanvas/ExitPopup/Yes", "wait 0.5", Scan })
                .Concat(QR("SN-FAN-02")).Concat(new[] { "screen", Scan }).Concat(QR("SN-NOT-KNOWN")).Concat(new[] { "screen" }).ToArray());
            Assert.Equal("\"Pump check\"", AppRun.Shown(output, "ProcedureCanvas/Title", 0));
            Assert.Equal("\"1/3\"", AppRun.Shown(output, "ProcedureCanvas/Progress", 1));
            Assert.Equal("\"Paused\"", AppRun.Shown(output, "ProcedureCanvas/Paused", 1));
            Assert.Equal("\"Pump check\"", AppRun.Shown(output, "ProcedureCanvas/Title", 2));
            Assert.Null(AppRun.Shown(output, "ChooseProcedureCanvas", 2));
            Assert.Equal("Fan replacement,Fan inspection", Titles(output, 3));
            Assert.Equal("\"Scan the QR code\"", AppRun.Shown(output, "ScanCanvas/Message"));
            Assert.Null(AppRun.Shown(output, "ProcedureCanvas"));
            // Pause, Resume and the exit confirmed with Yes are audited in that order, as Pause,
            // Resume and Aborted.
            Assert.Contains("<Pause>Pump check</Pause><Resume>Pump check</Resume><Aborted>Pump check</Aborted>", Audit(user));
        }
    }
}
