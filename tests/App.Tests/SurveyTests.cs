/*
 * Tests of the survey window: a helper writes a three-question survey file and returns the
 * Initialize action that loads it. Each test then clicks the panel's toggles and buttons, checks
 * the screens, and reads the Survey entries the app wrote to Audit.xml. Answer toggles are told
 * apart by suffix: none for Wrench, #2 for Hammer, #3 and #5 for Seals and Paint, and #7 for No.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

/// <summary>
/// The survey window reached as a button or another script would (SurveyWindow.Initialize with
/// the survey's XML, Show), its answers recorded in the main audit, written to Audit.xml at quit.
/// </summary>
public class SurveyTests
{
    private const string P = "SurveyCanvas/Panel/";
    /// <summary>
    /// An unfinished click action: the suffix and closing quote are appended, e.g. A + "#2\""
    /// clicks Hammer.
    /// </summary>
    private const string A = "click \"" + P + "Answers/AnswerToggle(Clone)";

    private static AppRun Survey(out string init)
    {
        AppRun app = new AppRun();
        string file = Path.Combine(app.Data, "survey.xml");
        // Two multiple-choice questions and one multiple-answer question; the answers marked
        // correct make up the audit's correctAnswer, e.g. Seals;Fan.
        File.WriteAllText(file, "<Survey xmlns=\"http://mirora.it/Suvey.xsd\" name=\"Pump check\">"
            + "<Question text=\"Which tool?\" type=\"MultipleChoice\"><Answer text=\"Wrench\" correct=\"true\"/><Answer text=\"Hammer\" correct=\"false\"/></Question>"
            + "<Question text=\"Which parts?\" type=\"MultipleAnswer\"><Answer text=\"Seals\" correct=\"true\"/><Answer text=\"Fan\" correct=\"true\"/><Answer text=\"Paint\" correct=\"false\"/></Question>"
            + "<Question text=\"Engine stopped?\" type=\"MultipleChoice\"><Answer text=\"Yes\" correct=\"true\"/><Answer text=\"No\" correct=\"false\"/></Question>"
            + "</Survey>");
        // The argument after @ names the survey file for Initialize.
        init = "call SurveyCanvas SurveyWindow.Initialize @" + file;
        return app;
    }

    /// <summary>
    /// The entries of the last Survey event of the audit written at quit (inside a session that
    /// an earlier test of this process left open, too).
    /// </summary>
    private static string[] LastSurvey(AppRun app)
    {
        // Takes the last Survey element in the document, so Survey events written earlier into the
        // same file are skipped.
        XElement survey = XDocument.Load(Path.Combine(app.Data, "Audit.xml")).Root.Descendants("Survey").Last();
        // Each child becomes name=value, e.g. question=Which tool?.
        return survey.Elements().Select(e => e.Name + "=" + e.Value).ToArray();
    }

    [Fact]
    public void AnsweredSurveyIsSavedInTheAuditAndClosed()
    {
        string init;
        using (AppRun app = Survey(out init))
        {
            // Q1 gets Hammer then Wrench, Q2 gets Seals and Paint, and Q3 gets No; two Previous
            // clicks go back to Q1, Hammer is picked again, then Next twice and Save. A
            // multiple-choice question keeps only its last pick, so Q1 is saved as Hammer.
            string output = app.Start(init, "call SurveyCanvas SurveyWindow.Show", "screen", A + "#2\"", A + "\"",
                "click " + P + "NextButton", A + "#3\"", A + "#5\"", "click " + P + "NextButton", A + "#7\"", "screen",
                "click " + P + "PreviousButton", "click " + P + "PreviousButton", "screen", A + "#2\"", "click " + P + "NextButton",
                "click " + P + "NextButton", "click " + P + "SaveButton", "screen");
            Assert.Equal("\"Pump check\"", AppRun.Shown(output, P + "SurveyTitle", 0));
            Assert.Equal("\"Which tool?\"", AppRun.Shown(output, P + "QuestionText", 0));
            Assert.Equal("[ ] \"Hammer\"", AppRun.Shown(output, P + "Answers/AnswerToggle(Clone)#2", 0));
            // The first question has no Previous button.
            Assert.Null(AppRun.Shown(output, P + "PreviousButton", 0));
            Assert.Equal("\"Engine stopped?\"", AppRun.Shown(output, P + "QuestionText", 1));
            Assert.Equal("[x] \"No\"", AppRun.Shown(output, P + "Answers/AnswerToggle(Clone)#7", 1));
            Assert.NotNull(AppRun.Shown(output, P + "SaveButton", 1));
            Assert.Null(AppRun.Shown(output, P + "NextButton", 1));
            // Back on the first question the third question's toggles are gone, and Wrench, the
            // pick made before leaving, is still checked.
            Assert.Null(AppRun.Shown(output, P + "Answers/AnswerToggle(Clone)#7", 2));
            Assert.Equal("[x] \"Wrench\"", AppRun.Shown(output, P + "Answers/AnswerToggle(Clone)", 2));
            Assert.Null(AppRun.Shown(output, "SurveyCanvas/Panel", 3));
            string[] entries = LastSurvey(app);
            Assert.StartsWith("start=", entries[0]);
            // Entry 0 is start, entries 1 to 9 are three triples of question, answer and correct
            // answer, and entry 10 is stop.
            Assert.StartsWith("stop=", entries[10]);
            Assert.Equal(new[]
            {
                "question=Which tool?", "answer=Hammer", "correctAnswer=Wrench",
                "question=Which parts?", "answer=Seals;Paint", "correctAnswer=Seals;Fan",
                "question=Engine stopped?", "answer=No", "correctAnswer=Yes",
            }, entries.Skip(1).Take(9));
        }
    }

    [Fact]
    public void ShownFirstThenCancelledTheSurveyClosesWithItsStartAndStop()
    {
        string init;
        using (AppRun app = Survey(out init))
        {
            // Show comes before Initialize here, and the panel still shows the first question
            // unanswered.
            string output = app.Start("call SurveyCanvas SurveyWindow.Show", init, "screen", "click " + P + "CancelButton", "screen");
            Assert.Equal("[ ] \"Wrench\"", AppRun.Shown(output, P + "Answers/AnswerToggle(Clone)", 0));
            Assert.Null(AppRun.Shown(output, "SurveyCanvas/Panel", 1));
            // A cancelled survey records only start and stop, with no question entries.
            Assert.Equal(new[] { "start", "stop" }, LastSurvey(app).Select(e => e.Split('=')[0]));
        }
    }
}
