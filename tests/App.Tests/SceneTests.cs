/*
 * Scene tests that run the app through AppRun with a list of actions and read the output it
 * returns: AppRun.Shown picks an object's line from the screen at the given index, or from the
 * last screen when no index is given. They cover the orbit camera, the fan and panel order,
 * image-target visibility, the live camera plane and the web pages. Near compares floats within
 * 0.01, so rotations that pick up rounding errors still match.
 */
using System;
using Xunit;

public class SceneTests
{
    [Fact]
    public void OrbitCameraFollowsDragAndZoomWithinItsLimitsAndResetReturnsToTheStart()
    {
        using (AppRun app = new AppRun())
        {
            // Three screens in order: after a mouse drag, after a scroll zoom and after a touch
            // drag; then Reset and a 2.1 s wait come before the last screen.
            string output = app.Start("input mouse 0 down", "input axis \"Mouse X\" 1", "input axis \"Mouse Y\" -50", "input clear", "screen",
                "input axis \"Mouse ScrollWheel\" 10", "input clear", "screen", "input touch Moved 0 0 -5 0", "input clear", "screen",
                "call Camera MouseOrbitImproved.Reset", "wait 2.1", "screen");
            // Near compares each element within 0.01.
            Assert.Equal(new[] { 80f, 4.8f, 0f }, AppRun.Vector(AppRun.Shown(output, "Camera", 0), "rot"), new Near());
            float[] pos = AppRun.Vector(AppRun.Shown(output, "Camera", 1), "pos");
            // After the scroll the camera sits 0.5 from the origin, compared to two decimal
            // places.
            Assert.Equal(0.5, Math.Sqrt(pos[0] * pos[0] + pos[1] * pos[1] + pos[2] * pos[2]), 2);
            // 352.8 is -7.2 wrapped into 0 to 360: the touch turned yaw 12 degrees back from 4.8.
            Assert.Equal(new[] { 80f, 352.8f, 0f }, AppRun.Vector(AppRun.Shown(output, "Camera", 2), "rot"), new Near());
            // After Reset and the wait the camera is back at its starting position, 5 back on z.
            Assert.Equal("pos=(0, 0, -5) camera=on", AppRun.Shown(output, "Camera"));
        }
    }

    [Fact]
    public void FanTurnsEachFrameAPanelComesToFrontAndATouchPlaysTheAnimationsUntilReenabled()
    {
        using (AppRun app = new AppRun())
        {
            // Screen 0 comes before the one-second wait and screen 1 after it; the touch starts
            // the animations, and disabling then enabling Engine leaves them stopped on the last
            // screen.
            string output = app.Start("screen", "wait 1", "input touch Began 10 10", "call FullscreenCanvas/MeshSelectorUI GameObject.SetActive true",
                "call zController MeshAligner.ToggleInfoPanel", "screen", "input clear", "call ImageTarget/Engine GameObject.SetActive false",
                "call ImageTarget/Engine GameObject.SetActive true", "screen");
            // Gain in z rotation over the one-second wait.
            float turned = AppRun.Vector(AppRun.Shown(output, "ImageTarget/Engine/Fan", 1), "rot")[2] - AppRun.Vector(AppRun.Shown(output, "ImageTarget/Engine/Fan", 0), "rot")[2];
            // 90 degrees for the second plus up to four steps of 90/30 = 3 degrees, so 90 to 102.
            Assert.InRange(turned, 90f, 90f + 4 * 90f / 30f);
            string screen = AppRun.Screens(output)[1];
            // MeshAlignerUI listed after MeshSelectorUI in screen 1 means the info panel came in
            // front of the selector.
            Assert.True(screen.IndexOf("MeshAlignerUI\n", StringComparison.Ordinal) > screen.IndexOf("MeshSelectorUI\n", StringComparison.Ordinal));
            Assert.Equal("animation=stopped", AppRun.Shown(output, "ImageTarget/Engine", 0));
            Assert.Equal("animation=playing", AppRun.Shown(output, "ImageTarget/Engine", 1));
            Assert.Equal("animation=stopped", AppRun.Shown(output, "ImageTarget/Engine"));
        }
    }

    [Fact]
    public void TargetShowsItsPartsWhileFoundAndHidesThemWhenLost()
    {
        string found = "TRACKED", lost = "NOT_FOUND";
        using (AppRun app = new AppRun())
        {
            // Found then lost before the first screen, so that screen shows the lost state; found
            // again before the second.
            string output = app.Start("call ImageTarget TrackableBehaviour.SetStatus " + found, "call ImageTarget TrackableBehaviour.SetStatus " + lost,
                "screen", "call ImageTarget TrackableBehaviour.SetStatus " + found, "screen");
            Assert.Equal("renderer=off material=Metal collider=off wireframe=off", AppRun.Shown(output, "ImageTarget/Engine/Pump", 0));
            Assert.Equal("renderer=on material=Metal collider=on wireframe=on", AppRun.Shown(output, "ImageTarget/Engine/Pump", 1));
        }
    }

    [Theory]
    [InlineData("LandscapeLeft", "false", "rot=(0, 0, 180) scale=(1.78, -1, 1)")]
    [InlineData("Portrait", "true", "rot=(0, 0, 90) scale=(1, 1.78, 1)")]
    public void LiveCameraShowsTheDeviceFramesOnItsPlaneAndPausesAndResumes(string orientation, string front, string plane)
    {
        using (AppRun app = new AppRun())
        {
            // Settings lines take effect in the run started below, placing the orientation and the
            // one camera before the scene begins.
            app.Settings.Add("Screen.orientation = " + orientation);
            app.Settings.Add("WebCamTexture.devices = [{\"name\": \"Cam\", \"isFrontFacing\": " + front + "}]");
            // The first PlayResumeVideo pauses the playing feed and the second resumes it.
            string output = app.Start("wait 0.1", "screen", "call LiveCamera/Feed CameraLive.PlayResumeVideo", "screen", "call LiveCamera/Feed CameraLive.PlayResumeVideo", "screen");
            // 1.78 is the feed's 640/360 aspect ratio applied to the plane.
            Assert.Equal(plane + " renderer=on material=Video texture=Cam 640x360 playing", AppRun.Shown(output, "LiveCamera/Feed", 0));
            Assert.EndsWith("640x360 paused", AppRun.Shown(output, "LiveCamera/Feed", 1));
            Assert.EndsWith("640x360 playing", AppRun.Shown(output, "LiveCamera/Feed"));
            Assert.Equal("camera=on eventMask=0", AppRun.Shown(output, "LiveCamera"));
        }
    }

    [Fact]
    public void WebPagesLoadTheirUrlWhenOpenedHideAndReloadWhenOpenedAgain()
    {
        using (AppRun app = new AppRun())
        {
            string output = app.Start("call DigitalTwin GameObject.SetActive true", "call VideoIntelligence GameObject.SetActive true", "screen",
                "call DigitalTwin DigitalTwinManager.HideWebView", "call VideoIntelligence VideoIntelligenceManager.HideWebView", "screen",
                "call DigitalTwin GameObject.SetActive false", "call DigitalTwin GameObject.SetActive true", "screen");
            string[] screens = AppRun.Screens(output);
            // Both pages open at 1280x720 from the top-left corner.
            string frame = " frame=(x:0, y:0, width:1280, height:720)";
            Assert.Contains("UniWebView web=shown http://127.0.0.1:8081/twin/index.html" + frame, screens[0]);
            Assert.Contains("UniWebView web=shown http://127.0.0.1:8081/video/index.html" + frame, screens[0]);
            Assert.Contains("UniWebView web=hidden http://127.0.0.1:8081/twin/index.html", screens[1]);
            // Re-enabling DigitalTwin shows its page again, while VideoIntelligence, never
            // re-enabled, stays hidden.
            Assert.Contains("UniWebView web=shown http://127.0.0.1:8081/twin/index.html", screens[2]);
            Assert.Contains("UniWebView web=hidden http://127.0.0.1:8081/video/index.html", screens[2]);
            // No line of the whole output may contain the word error.
            Assert.DoesNotContain("error", output);
        }
    }

    /// <summary>
    /// Element comparer for float arrays with a 0.01 tolerance.
    /// </summary>
    private sealed class Near : System.Collections.Generic.IEqualityComparer<float>
    {
        public bool Equals(float a, float b)
        {
            return Math.Abs(a - b) < 0.01f;
        }

        public int GetHashCode(float f)
        {
            // A constant hash keeps values that compare equal within the tolerance in the same
            // bucket, which hashing each float exactly would not.
            return 0;
        }
    }
}
