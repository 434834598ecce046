/*
 * Settings tests: changes made in the settings canvas are written to ARTool_Settings.cfg in the
 * data folder and read back on the next Start of the same AppRun. A shorter file written before
 * launch is also read, with the lighting toggle left on.
 */
using System.IO;
using Xunit;

public class SettingsTests
{
    private const string Bg = "SettingsCanvas/Background/";

    [Fact]
    public void ChangedSettingsAreSavedWithTheRestartMessageForTwoSecondsAndShownAtTheNextStart()
    {
        using (AppRun app = new AppRun())
        {
            // Toggles Videos and Lighting, picks dropdown entry 2, then closes the settings, which
            // saves them and shows the restart message.
            string output = app.Start("call zController Settings.EnableSettings", "click " + Bg + "ToggleVideos",
                "click " + Bg + "ToggleLighting", "click " + Bg + "ddDefault 2", "call zController Settings.DisableSettings",
                "screen", "wait 1.8", "screen", "wait 0.3", "screen");
            // Screen 0, right after closing, shows the message; at 1.8 s it is still there, and by
            // 2.1 s the whole SettingsCanvas is gone.
            Assert.Equal("\"Restart the app to apply the new settings\"", AppRun.Shown(output, "SettingsCanvas/MsgRiavvio", 0));
            Assert.NotNull(AppRun.Shown(output, "SettingsCanvas/MsgRiavvio", 1));
            Assert.Null(AppRun.Shown(output, "SettingsCanvas", 2));
            // Compared byte for byte with the saved file.
            byte[] expected = { 2, 0, 0, 0, 1, 1, 1, 0, 1, 1, 1, 1, 2, 0, 0, 0, 0 };
            Assert.Equal(expected, File.ReadAllBytes(Path.Combine(app.Data, "ARTool_Settings.cfg")));

            // A second Start on the same AppRun keeps the data folder, so this run loads the file
            // just saved.
            output = app.Start("call zController Settings.EnableSettings", "screen");
            Assert.Equal("[ ]", AppRun.Shown(output, Bg + "ToggleVideos"));
            Assert.Equal("[x]", AppRun.Shown(output, Bg + "ToggleAudios"));
            Assert.Equal("[ ]", AppRun.Shown(output, Bg + "ToggleLighting"));
            Assert.Equal("dropdown=2", AppRun.Shown(output, Bg + "ddDefault"));
            Assert.Null(AppRun.Shown(output, "SettingsCanvas/MsgRiavvio"));
        }
    }

    [Fact]
    public void AFirstVersionFileHasNoLightingValueSoLightingStaysOn()
    {
        using (AppRun app = new AppRun())
        {
            // Written before Start, so the app loads it at launch.
            File.WriteAllBytes(Path.Combine(app.Data, "ARTool_Settings.cfg"), new byte[] { 1, 0, 0, 0, 0, 1, 1, 1, 1, 1, 1, 1, 3, 0, 0, 0 });
            string output = app.Start("click " + Bg + "ToggleLighting", "call zController Settings.EnableSettings", "screen");
            Assert.Equal("[ ]", AppRun.Shown(output, Bg + "ToggleObjects"));
            Assert.Equal("dropdown=3", AppRun.Shown(output, Bg + "ddDefault"));
            // Lighting stays checked even after the ToggleLighting click made before the settings
            // were enabled.
            Assert.Equal("[x]", AppRun.Shown(output, Bg + "ToggleLighting"));
        }
    }
}
