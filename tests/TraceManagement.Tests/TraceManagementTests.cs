/*
 * These tests drive the process-wide TraceManager through its whole lifecycle: they initialize it
 * with settings that name the main audit and the main error log, trace through those tracers or
 * custom ones, flush them as XML files into fresh folders, and dispose it. Because the instance is
 * shared, each test must dispose what it initialized, or the next Initialize is refused with
 * PLUGIN_ALREADY_INITIALIZED. The last test checks the return codes given before Initialize, after
 * a failed Initialize and after Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mirora.R3D.Common;
using Mirora.R3D.TraceManagement;
using Xunit;

namespace Mirora.R3D.TraceManagement.Tests
{
    /// <summary>
    /// TraceManager is a process-wide singleton: every test starts it and disposes it.
    /// </summary>
    public class TraceManagerTests
    {
        /// <summary>
        /// The two values become the root names of the flushed files, so the audit is written to
        /// Audit.xml and the error log to Errors.xml.
        /// </summary>
        private static readonly Dictionary<string, string> Settings = new Dictionary<string, string> { { "mainAuditName", "Audit" }, { "mainErrorName", "Errors" } };

        /// <summary>
        /// Each flush gets its own folder under the system temp path, named with a GUID, so files
        /// left by earlier runs or other tests are never read back; the folder is not removed
        /// afterwards.
        /// </summary>
        private static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "trace-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void AuditEventIsRecordedAndFlushed()
        {
            var manager = TraceManager.Instance;
            Assert.True(manager.Initialize(Settings).IsSuccess);
            try
            {
                Assert.True(manager.MainAudit.StartEvent("Repair", true, out string eventId).IsSuccess);
                Assert.True(manager.MainAudit.TraceEventInfo(eventId, "Part", "valve").IsSuccess);
                Assert.True(manager.MainAudit.StopEvent(eventId).IsSuccess);
                Assert.True(manager.MainAudit.GetAuditXml(out string xml).IsSuccess);
                // The audit root is named after mainAuditName, each event becomes an element named
                // after it, and each info becomes a child element holding its value.
                Assert.Equal("<Audit><Repair><Part>valve</Part></Repair></Audit>", xml);

                string folder = NewFolder();
                Assert.True(manager.MainAudit.Flush(folder).IsSuccess);
                Assert.Contains("<Part>valve</Part>", File.ReadAllText(Path.Combine(folder, "Audit.xml")));

                // A stopped event takes no more infos, and a stop of an unknown id is refused.
                Assert.True(manager.MainAudit.StopEvent(eventId).IsSuccess);
                Assert.Equal((int)ErrorCode.NODE_CLOSED, manager.MainAudit.TraceEventInfo(eventId, "Late", "x").ReturnCode);
                Assert.Equal((int)ErrorCode.NODE_NOT_FOUND, manager.MainAudit.StopEvent("unknown").ReturnCode);
            }
            finally
            {
                // This is the only test that asserts Dispose in its finally block, so a failing
                // Dispose fails the test only when the body passed.
                Assert.True(manager.Dispose().IsSuccess);
            }
        }

        [Fact]
        public void MainLogWritesEachLevel()
        {
            var manager = TraceManager.Instance;
            Assert.True(manager.Initialize(Settings).IsSuccess);
            try
            {
                Assert.True(manager.MainLog.LogError("e").IsSuccess);
                Assert.True(manager.MainLog.LogWarning("w").IsSuccess);
                Assert.True(manager.MainLog.LogInformation("i").IsSuccess);
                string folder = NewFolder();
                Assert.True(manager.MainLog.Flush(folder).IsSuccess);
                // All three levels go into one file named after mainErrorName, each entry as an
                // element named after its level.
                string xml = File.ReadAllText(Path.Combine(folder, "Errors.xml"));
                Assert.Contains("<error>e</error>", xml);
                Assert.Contains("<warning>w</warning>", xml);
                Assert.Contains("<information>i</information>", xml);
            }
            finally
            {
                manager.Dispose();
            }
        }

        [Fact]
        public void CustomTracersAreCreatedOpenedAndDeleted()
        {
            var manager = TraceManager.Instance;
            // A GUID suffix keeps this tracer name from colliding with names registered by other
            // tests on the shared singleton.
            string name = "custom" + Guid.NewGuid().ToString("N");
            Assert.True(manager.Initialize(Settings).IsSuccess);
            try
            {
                Assert.True(manager.CreateTracer(name, out Auditer created).IsSuccess);
                // A created tracer still needs its own Initialize with a name setting before it
                // can be used.
                Assert.True(created.Initialize(new Dictionary<string, string> { { "name", "Custom" } }).IsSuccess);
                Assert.True(manager.OpenTracer(name, out Auditer opened).IsSuccess);
                Assert.Same(created, opened);
                // Creating a second tracer under a registered name is refused with EXCEPTION, not
                // with a dedicated code.
                Assert.Equal((int)ErrorCode.EXCEPTION, manager.CreateTracer(name, out Auditer _).ReturnCode);
                Assert.True(manager.DeleteTracer(name).IsSuccess);
                // The return code of this OpenTracer is not checked; the test relies only on the
                // out value being null once the name is deleted.
                manager.OpenTracer(name, out opened);
                Assert.Null(opened);
            }
            finally
            {
                manager.Dispose();
            }
        }

        [Fact]
        public void CustomTracerNameIsFreeAgainAfterARestart()
        {
            var manager = TraceManager.Instance;
            string name = "custom" + Guid.NewGuid().ToString("N");
            var tracerSettings = new Dictionary<string, string> { { "name", "Custom" } };
            Assert.True(manager.Initialize(Settings).IsSuccess);
            Assert.True(manager.CreateTracer(name, out Logger first).IsSuccess);
            Assert.True(first.Initialize(tracerSettings).IsSuccess);
            // This Dispose never deletes the custom tracer, yet the second CreateTracer under the
            // same name must succeed, so Dispose has to release custom tracer names.
            Assert.True(manager.Dispose().IsSuccess);

            Assert.True(manager.Initialize(Settings).IsSuccess);
            Assert.True(manager.CreateTracer(name, out Logger second).IsSuccess);
            Assert.True(second.Initialize(tracerSettings).IsSuccess);
            Assert.True(manager.Dispose().IsSuccess);
        }

        [Fact]
        public void NothingIsTracedOutsideAStartedManager()
        {
            var manager = TraceManager.Instance;
            // Before any Initialize, both Dispose and CreateTracer report PLUGIN_UNINITIALIZED.
            Assert.Equal((int)ErrorCode.PLUGIN_UNINITIALIZED, manager.Dispose().ReturnCode);
            Assert.Equal((int)ErrorCode.PLUGIN_UNINITIALIZED, manager.CreateTracer("x", out Logger _).ReturnCode);
            // Settings that lack mainErrorName return code 100, and the manager stays
            // uninitialized, because the later Initialize with full settings still succeeds.
            Assert.Equal(100, manager.Initialize(new Dictionary<string, string> { { "mainAuditName", "A" } }).ReturnCode);
            // An Auditer built directly, without Initialize, refuses StartEvent on its own.
            Assert.Equal((int)ErrorCode.PLUGIN_UNINITIALIZED, new Auditer().StartEvent("E", true, out _).ReturnCode);

            Assert.True(manager.Initialize(Settings).IsSuccess);
            Assert.Equal((int)ErrorCode.PLUGIN_ALREADY_INITIALIZED, manager.Initialize(Settings).ReturnCode);
            Assert.True(manager.Dispose().IsSuccess);
            // After Dispose, the MainAudit reference is still reachable, but it answers
            // SESSION_CLOSED, a code distinct from the uninitialized one.
            Assert.Equal((int)ErrorCode.SESSION_CLOSED, manager.MainAudit.StartEvent("E", true, out _).ReturnCode);
        }
    }
}
