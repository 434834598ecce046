/*
 * Drives the model aligner and the part explorer through scripted AppRun commands, then reads the
 * model's line, the aligner's coordinate fields and the info panel from the captured screens. The
 * aligner is set by mode, transform and axis, and Move then applies the step from the input field,
 * or the seeded step when none is typed. Save writes ModelPlacements.json into the data folder,
 * which the next Start of the same run reads back.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using Xunit;

public class ModelTests
{
    private const string Coords = "FullscreenCanvas/MeshAlignerUI/Coords/";
    private const string Panel = "FullscreenCanvas/MeshSelectorUI/InfoPanel/";

    [Fact]
    public void AlignerMovesTheModelShowsTheValuesAndSavedPlacementIsBackAtTheNextStart()
    {
        using (AppRun app = new AppRun())
        {
            // Two moves of 0.5 along axis 2 take PZ from 0 to 1, and the later transform picks
            // give RZ -90 and SY 0.5. The first ToggleInfoPanel hides the description; the second
            // closes the aligner and shows the description again.
            string output = app.Start("call zController MeshAligner.ToggleInfoPanel", "call zController MeshAligner.SelectModelMode 2",
                "call zController MeshAligner.SelectTM 1", "call zController MeshAligner.SelectAxis 2",
                "input text FullscreenCanvas/MeshAlignerUI/InputField/DeltaValue 0.5", "call zController MeshAligner.Move 1",
                "call zController MeshAligner.Move 1", "call zController MeshAligner.SelectTM 0", "call zController MeshAligner.Move 0",
                "call zController MeshAligner.SelectTM 3", "call zController MeshAligner.Move -1", "screen",
                "call zController MeshAligner.Save", "call zController MeshAligner.ToggleInfoPanel", "screen");
            Assert.Equal("\"1\"", AppRun.Shown(output, Coords + "PZ", 0));
            Assert.Equal("\"-90\"", AppRun.Shown(output, Coords + "RZ", 0));
            Assert.Equal("\"0.5\"", AppRun.Shown(output, Coords + "SY", 0));
            Assert.Null(AppRun.Shown(output, "FullscreenCanvas/Description", 0));
            Assert.Null(AppRun.Shown(output, "FullscreenCanvas/MeshAlignerUI"));
            Assert.NotNull(AppRun.Shown(output, "FullscreenCanvas/Description"));
            Assert.Contains("\"AR_IT/Engine\"", File.ReadAllText(Path.Combine(app.Data, "ModelPlacements.json")));

            // No step is typed here, so the seeded 0.05 moves x from 0 to 0.05, and the saved -90
            // comes back as 270.
            output = app.Start("screen", "call zController MeshAligner.ToggleInfoPanel", "call zController MeshAligner.SelectModelMode 2",
                "call zController MeshAligner.SelectTM 1", "call zController MeshAligner.SelectAxis 0", "call zController MeshAligner.Move 1", "screen");
            Assert.StartsWith("pos=(0, 0, 1) rot=(0, 0, 270) scale=(0.5, 0.5, 0.5)", AppRun.Shown(output, "ImageTarget/Engine", 0));
            Assert.Equal(new[] { 0.05f, 0f, 1f, 0f, 0f, 270f, 0.5f, 0.5f, 0.5f }, AppRun.Vector(AppRun.Shown(output, "ImageTarget/Engine"), "pos")
                .Concat(AppRun.Vector(AppRun.Shown(output, "ImageTarget/Engine"), "rot")).Concat(AppRun.Vector(AppRun.Shown(output, "ImageTarget/Engine"), "scale")));
            Assert.Equal("\"270\"", AppRun.Shown(output, Coords + "RZ"));
        }
    }

    [Theory]
    [InlineData("2", "abc")]
    [InlineData("1", "0.5")]
    public void AStepThatIsNoNumberOrAModeWithoutModelLeavesTheModel(string mode, string step)
    {
        using (AppRun app = new AppRun())
        {
            string output = app.Start("call zController MeshAligner.SelectModelMode " + mode, "call zController MeshAligner.SelectTM 1",
                "call zController MeshAligner.SelectAxis 0", "input text FullscreenCanvas/MeshAlignerUI/InputField/DeltaValue " + step,
                "call zController MeshAligner.Move 1", "screen");
            // The Engine's line begins with animation=, not with the pos= that the moved model
            // shows in the test above.
            Assert.StartsWith("animation=", AppRun.Shown(output, "ImageTarget/Engine"));
            // Only the text step logs a FormatException; mode 1 leaves the model without any
            // error.
            Assert.Equal(step == "abc", output.Contains("error: FormatException"));
        }
    }

    [Fact]
    public void TheSeededStepMovesTheModelByItsValueWhereCommaIsTheDecimalSeparator()
    {
        // Under it-IT the comma is the decimal separator, yet the seeded step must still move x by
        // exactly 0.05.
        using (AppRun app = new AppRun { Culture = new CultureInfo("it-IT") })
        {
            string output = app.Start("call zController MeshAligner.SelectModelMode 2", "call zController MeshAligner.SelectTM 1",
                "call zController MeshAligner.SelectAxis 0", "call zController MeshAligner.Move 1", "screen");
            Assert.Equal(0.05f, AppRun.Vector(AppRun.Shown(output, "ImageTarget/Engine"), "pos")[0]);
        }
    }

    [Fact]
    public void ExplorerWalksThePartsHighlightingOneWithItsNameAndImageAndResetShowsAll()
    {
        using (AppRun app = new AppRun())
        {
            // Screen 0 comes after one SelectDown: Fan is highlighted with the default image and
            // Block is hidden. Screen 1 comes after another: Pump is shown with its own image and
            // Fan is hidden. Screen 2 comes after ResetSelect: the panel text is gone and every
            // part is back in Metal.
            string output = app.Start("call FullscreenCanvas/MeshSelectorUI GameObject.SetActive true",
                "call zController MeshSelector.LoadSelectableMeshes ImageTarget/Engine", "call zController MeshSelector.SelectDown", "screen",
                "call zController MeshSelector.SelectDown", "screen",
                "call zController MeshSelector.ResetSelect", "screen");
            Assert.Equal("\"Fan\"", AppRun.Shown(output, Panel + "SelectedText", 0));
            Assert.Equal("image=DefInfoImage", AppRun.Shown(output, Panel + "SelectedImage", 0));
            Assert.Contains("material=SelMat", AppRun.Shown(output, "ImageTarget/Engine/Fan", 0));
            Assert.Null(AppRun.Shown(output, "ImageTarget/Engine/Block", 0));
            Assert.Equal("\"Pump\"", AppRun.Shown(output, Panel + "SelectedText", 1));
            Assert.Equal("image=Pump", AppRun.Shown(output, Panel + "SelectedImage", 1));
            Assert.Contains("material=SelMat", AppRun.Shown(output, "ImageTarget/Engine/Pump", 1));
            Assert.Null(AppRun.Shown(output, "ImageTarget/Engine/Fan", 1));
            Assert.Null(AppRun.Shown(output, Panel + "SelectedText"));
            foreach (string part in new[] { "Block", "Pump", "Fan" })
            {
                Assert.Contains("material=Metal", AppRun.Shown(output, "ImageTarget/Engine/" + part));
            }
        }
    }
}
