/*
 * Checks a gamification client against a local scoring service over HTTP. It covers notifying
 * actions by game title and by numeric id, reading the score back, and the return code each kind
 * of bad input or bad state produces. A client is configured either through Initialize with an XML
 * settings string or through Init with a bare base URL. Each test that touches the service uses a
 * freshly generated user, so scores left by earlier runs against the same running service cannot
 * leak in.
 */
using System;
using Mirora.R3D.Common;
using Mirora.R3D.GamificationManager;
using Xunit;

namespace Mirora.R3D.GamificationManager.Tests
{
    /// <summary>
    /// Runs against the gamification stand-in (stubs/gamification, started by test.sh) on
    /// 127.0.0.1:8084, which adds 10 points per notified action and knows the game 8 as "training".
    /// </summary>
    public class GamificationClientTests
    {
        private const string ApiBaseUrl = "http://127.0.0.1:8084/api";

        /// <summary>
        /// Gives a user id that no earlier run has used, so the score always starts at 0. Format
        /// "N" gives 32 hex digits with no hyphens.
        /// </summary>
        private static string NewUser()
        {
            return "user-" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// Asserts that the call succeeded, so callers can compare the number alone.
        /// </summary>
        private static int Score(GamificationClient client, string user, string gameId)
        {
            int score;
            MethodResult result = client.GetUserScore(user, gameId, out score);
            Assert.Equal((int)ErrorCode.SUCCESS, result.ReturnCode);
            return score;
        }

        [Fact]
        public void NotificationsByTitleAndByIdRaiseTheScoreReadBack()
        {
            var client = new GamificationClient();
            // Initialize reads the base URL from Configuration/ApiSettings/apiBaseUrl, while the
            // other tests pass the bare URL to Init.
            string xml = "<Configuration><ApiSettings><apiBaseUrl>" + ApiBaseUrl + "</apiBaseUrl></ApiSettings></Configuration>";
            Assert.Equal((int)ErrorCode.SUCCESS, client.Initialize(xml).ReturnCode);
            string user = NewUser();

            // Before any notification, the score for the fresh user reads back as 0.
            Assert.Equal(0, Score(client, user, "8"));
            Assert.Equal((int)ErrorCode.SUCCESS, client.NotifyUserAction(user, "training", "helphimself").ReturnCode);
            // The by-id call names game 8, the same game the title "training" maps to, so both
            // notifications land on the score read for "8": 0 + 10 + 10 = 20.
            Assert.Equal((int)ErrorCode.SUCCESS, client.NotifyUserActionById(user, 8, 3).ReturnCode);

            int score;
            MethodResult result = client.GetUserScore(user, "8", out score);
            Assert.Equal((int)ErrorCode.SUCCESS, result.ReturnCode);
            // On success, ReturnMessage carries the description string of SUCCESS.
            Assert.Equal(ErrorCode.SUCCESS.ToDescriptionString(), result.ReturnMessage);
            Assert.Equal(20, score);
        }

        [Fact]
        public void EmptyUserIdGivesMissingParameter()
        {
            string user = "";
            var client = new GamificationClient();
            client.Init(ApiBaseUrl);
            int score;

            // All three calls reject the empty user id with MISSING_PARAMETER before any request
            // is made.
            Assert.Equal((int)ErrorCode.MISSING_PARAMETER, client.NotifyUserAction(user, "training", "helphimself").ReturnCode);
            Assert.Equal((int)ErrorCode.MISSING_PARAMETER, client.NotifyUserActionById(user, 8, 1).ReturnCode);
            Assert.Equal((int)ErrorCode.MISSING_PARAMETER, client.GetUserScore(user, "8", out score).ReturnCode);
            // GetUserScore sets the out score to -1 when it fails.
            Assert.Equal(-1, score);
        }

        /// <summary>
        /// Tells an empty configuration (INVALID_PARAMETER) apart from XML that cannot be parsed
        /// (CREATE_SETTINGS_ERROR).
        /// </summary>
        [Theory]
        [InlineData("", ErrorCode.INVALID_PARAMETER)]
        [InlineData("<Configuration><ApiSettings>", ErrorCode.CREATE_SETTINGS_ERROR)]
        public void InitializeRejectsEmptyOrUnreadableConfiguration(string xml, ErrorCode expected)
        {
            Assert.Equal((int)expected, new GamificationClient().Initialize(xml).ReturnCode);
        }

        [Fact]
        public void InitRejectsEmptyUrl()
        {
            Assert.Equal((int)ErrorCode.INVALID_PARAMETER, new GamificationClient().Init("").ReturnCode);
        }

        [Fact]
        public void UnreachableServiceGivesWebExceptionAndNoScore()
        {
            var client = new GamificationClient();
            // Nothing listens on port 1, so every request fails at connection time.
            client.Init("http://127.0.0.1:1/api");
            int score;

            Assert.Equal((int)ErrorCode.WEB_EXCEPTION, client.NotifyUserAction(NewUser(), "training", "helphimself").ReturnCode);
            Assert.Equal((int)ErrorCode.WEB_EXCEPTION, client.GetUserScore(NewUser(), "8", out score).ReturnCode);
            Assert.Equal(-1, score);
        }

        [Fact]
        public void CallsBeforeInitializeGiveException()
        {
            var client = new GamificationClient();
            int score;

            // Before any initialization, the two calls answer with different codes, and both codes
            // are pinned here.
            Assert.Equal((int)ErrorCode.EXCEPTION, client.GetUserScore(NewUser(), "8", out score).ReturnCode);
            Assert.Equal((int)ErrorCode.PLUGIN_UNINITIALIZED, client.NotifyUserAction(NewUser(), "training", "helphimself").ReturnCode);
        }
    }
}
