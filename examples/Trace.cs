using System;
using System.Collections.Generic;
using Mirora.R3D.Common;
using Mirora.R3D.TraceManagement;

namespace Mirora.R3D.Examples
{
    public static partial class Program
    {
        /// <summary>
        /// trace &lt;folder&gt; &lt;event&gt; &lt;name=message...&gt;: records one audit event with its infos,
        /// flushes the audit to the folder and prints its XML.
        /// </summary>
        private static int Trace(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: trace <folder> <event> <name=message...>");
                return 2;
            }

            StartTracing();
            var manager = TraceManager.Instance;
            string eventId;
            Check(manager.MainAudit.StartEvent(args[2], true, out eventId));
            for (int i = 3; i < args.Length; i++)
            {
                int split = args[i].IndexOf('=');
                Check(split > 0
                    ? manager.MainAudit.TraceEventInfo(eventId, args[i].Substring(0, split), args[i].Substring(split + 1))
                    : manager.MainAudit.TraceEventInfo(eventId, "Info", args[i]));
            }
            Check(manager.MainAudit.StopEvent(eventId));
            Check(manager.MainAudit.Flush(args[1]));
            string xml;
            Check(manager.MainAudit.GetAuditXml(out xml));
            Console.WriteLine(xml);
            return manager.Dispose().IsSuccess ? 0 : 1;
        }

        /// <summary>
        /// Starts the trace manager (main audit "Audit", main log "Errors"), which the libraries
        /// audit through.
        /// </summary>
        private static void StartTracing()
        {
            Check(TraceManager.Instance.Initialize(new Dictionary<string, string> { { "mainAuditName", "Audit" }, { "mainErrorName", "Errors" } }));
        }

        /// <summary>
        /// Prints a failed result and stops the example.
        /// </summary>
        private static void Check(MethodResult result)
        {
            if (!result.IsSuccess)
            {
                Console.Error.WriteLine("{0}: {1}", result.ReturnCode, result.ReturnMessage);
                Environment.Exit(1);
            }
        }
    }
}
