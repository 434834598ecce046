/*
 * Dispatches on the first argument to one example subcommand and returns its exit code. Each
 * subcommand gets the whole array, with its own name still at index 0.
 */
using System;

namespace Mirora.R3D.Examples
{
    /// <summary>
    /// One short subcommand per library: dotnet run --project examples -- &lt;command&gt; ...
    /// </summary>
    public static partial class Program
    {
        public static int Main(string[] args)
        {
            // With no arguments, the empty string falls to default, which prints usage and exits
            // with 2, the same code the subcommands use for bad usage.
            switch (args.Length > 0 ? args[0] : "")
            {
                case "trace": return Trace(args);
                case "procedure": return Procedure(args);
                case "repository": return Repository(args);
                case "gamification": return Gamification(args);
                case "devices": return Devices(args);
                case "gesture": return Gesture(args);
                case "viewchannel": return ViewChannel(args);
                default:
                    Console.Error.WriteLine("usage: examples <trace|procedure|repository|gamification|devices|gesture|viewchannel> ...");
                    return 2;
            }
        }
    }
}
