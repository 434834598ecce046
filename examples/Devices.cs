/*
 * Runs one device-manager round trip from the command line. It initializes from a configuration
 * file, adds one data provider, shows its status, gets, sets or subscribes to its value, and
 * disposes the manager at the end.
 */
using System;
using System.IO;
using System.Threading;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Devices;
using Mirora.R3D.LinkSmartDevices;

namespace Mirora.R3D.Examples
{
    public static partial class Program
    {
        /// <summary>
        /// devices &lt;config.xml&gt; &lt;providerKey&gt; &lt;provider.xml&gt; &lt;get|set|subscribe&gt; [value]:
        /// registers the data provider, prints its status, then reads its value, sets it to value,
        /// or prints the messages it publishes for value seconds (30 by default) and its last value.
        /// </summary>
        private static int Devices(string[] args)
        {
            // args[0] is the subcommand name, so five arguments are the minimum, and only set
            // needs the sixth, the value to write.
            if (args.Length < 5 || (args[4] == "set" && args.Length < 6))
            {
                Console.Error.WriteLine("usage: devices <config.xml> <providerKey> <provider.xml> <get|set|subscribe> [value]");
                return 2;
            }

            string key = args[2];
            StartTracing();
            var manager = new DeviceManager();
            Check(manager.Initialize(File.ReadAllText(args[1])));
            // Print only reports the result, so a provider that could not be added still goes on
            // to the status call.
            Print("add", manager.AddDataProvider(key, File.ReadAllText(args[3])));
            DeviceStatus status;
            Check(manager.GetStatus(key, out status));
            Console.WriteLine("status: {0}", status);

            string value;
            MethodResult result;
            switch (args[4])
            {
                case "get":
                    result = manager.GetData(key, out value);
                    Print("get", result, value);
                    break;
                case "set":
                    result = manager.SetData(key, args[5]);
                    Print("set", result);
                    break;
                case "subscribe":
                    // The handler is attached before Subscribe so that messages published right
                    // after subscribing are printed too.
                    manager.MessagePublishedReceived += (sender, e) => Console.WriteLine("message {0}: {1}", e.DeviceId, e.Message);
                    result = manager.Subscribe(key);
                    Print("subscribe", result);
                    if (result.IsSuccess)
                    {
                        // An optional sixth argument gives the wait in seconds, parsed with the
                        // current culture. For example, "2.5" waits two and a half seconds, and
                        // text that is not a number throws.
                        Thread.Sleep(TimeSpan.FromSeconds(args.Length > 5 ? double.Parse(args[5]) : 30));
                        Print("unsubscribe", manager.Unsubscribe(key));
                        Print("last value", manager.GetData(key, out value), value);
                    }
                    break;
                default:
                    Console.Error.WriteLine("unknown action {0}", args[4]);
                    // An unknown action returns here, before the manager is disposed.
                    return 2;
            }
            Print("dispose", manager.Dispose());
            return result.IsSuccess ? 0 : 1;
        }

        /// <summary>
        /// Prints a result, with the value read when it succeeded.
        /// </summary>
        private static void Print(string what, MethodResult result, string value = null)
        {
            // On success with a value, the format prints only the value, as "get: 21". Otherwise
            // it prints the code and message and leaves the value out.
            Console.WriteLine(result.IsSuccess && value != null ? "{0}: {3}" : "{0}: {1} {2}", what, result.ReturnCode, result.ReturnMessage, value);
        }
    }
}
