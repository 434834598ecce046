/*
 * Feeds gesture detection from one device data provider. The plug-in loader's middleware gets the
 * provider, and a detector listener is tied to it by key. Detection runs until standard input
 * ends, then the detector and the middleware are disposed in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mirora.R3D.Core.Plugin;
using Mirora.R3D.GestureRecognitionPlugin;

namespace Mirora.R3D.Examples
{
    public static partial class Program
    {
        /// <summary>
        /// gesture &lt;devices-config.xml&gt; &lt;providerKey&gt; &lt;provider.xml&gt;: registers the data
        /// provider with the plug-in loader's device manager and prints each gesture detected on
        /// it until the input ends.
        /// </summary>
        private static int Gesture(string[] args)
        {
            if (args.Length < 4)
            {
                Console.Error.WriteLine("usage: gesture <devices-config.xml> <providerKey> <provider.xml>");
                return 2;
            }

            StartTracing();
            PluginLoader.Initialize("IDevices", File.ReadAllText(args[1]));
            Check(PluginLoader.MiddlewareIntegration.AddDataProvider(args[2], File.ReadAllText(args[3])));

            var detector = new DetectorListener();
            detector.GestureDetected += (sender, e) =>
            {
                // Anything that is not a GestureDetectedEvent is reported as unreadable instead of
                // throwing.
                var gesture = e as GestureDetectedEvent;
                Console.WriteLine(gesture == null ? "unreadable gesture message" : string.Format("gesture {0}: id {1}, source {2}, at {3}", gesture.GestureId, gesture.EventId, gesture.SourceId, gesture.Timestamp));
            };
            // The provider key from args[2] links the detector to the provider registered above.
            Check(detector.Initialize(new Dictionary<string, string> { { "GestureRecognitionId", args[2] } }));
            Check(detector.StartDetect());
            Console.WriteLine("detecting gestures; end the input to stop");
            // Typed lines are read and dropped, and only the end of input ends the loop.
            while (Console.ReadLine() != null)
            {
            }
            Print("stop", detector.StopDetect());
            Print("dispose", detector.Dispose());
            // The exit code depends only on disposing the middleware.
            return PluginLoader.MiddlewareIntegration.Dispose().IsSuccess ? 0 : 1;
        }
    }
}
