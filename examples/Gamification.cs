/*
 * Drives the gamification client from the command line. It initializes with an API base URL, then
 * notifies one action by titles or by ids, or reads a user's score, and prints the outcome.
 */
using System;
using Mirora.R3D.Common;
using Mirora.R3D.GamificationManager;

namespace Mirora.R3D.Examples
{
    public static partial class Program
    {
        /// <summary>
        /// gamification &lt;apiBaseUrl&gt; notify &lt;user&gt; &lt;gameTitle&gt; &lt;actionTitle&gt;,
        /// ... notifybyid &lt;user&gt; &lt;gameId&gt; &lt;actionId&gt; or ... score &lt;user&gt; &lt;gameId&gt;:
        /// notifies one user action or reads the user's score in a game, and prints the result.
        /// </summary>
        private static int Gamification(string[] args)
        {
            string command = args.Length > 2 ? args[2] : "";
            // score needs arguments up to index 4 (user and game id), and the notify forms up to
            // index 5, so "gamification url score bob 7" has exactly the five it needs.
            int needed = command == "score" ? 5 : 6;
            if ((command != "notify" && command != "notifybyid" && command != "score") || args.Length < needed)
            {
                Console.Error.WriteLine("usage: gamification <apiBaseUrl> notify <user> <gameTitle> <actionTitle>");
                Console.Error.WriteLine("       gamification <apiBaseUrl> notifybyid <user> <gameId> <actionId>");
                Console.Error.WriteLine("       gamification <apiBaseUrl> score <user> <gameId>");
                return 2;
            }

            var client = new GamificationClient();
            Check(client.Init(args[1]));
            MethodResult result;
            // Only the score branch prints this, and there the out argument of GetUserScore always
            // overwrites the -1.
            int score = -1;
            if (command == "notify")
                result = client.NotifyUserAction(args[3], args[4], args[5]);
            else if (command == "notifybyid")
                result = client.NotifyUserActionById(args[3], int.Parse(args[4]), int.Parse(args[5]));
            else
                result = client.GetUserScore(args[3], args[4], out score);
            Check(result);
            Console.WriteLine(command == "score" ? "score: " + score : "notified: " + result.ReturnMessage);
            return 0;
        }
    }
}
