/*
 * Sets up tracing with audit and error names, initializes the repository plug-in from the sample
 * Repositories.xml next to the test binaries, creates an Event entity and reads every event back
 * to find it. The GUID in the event name keeps events left by earlier runs from passing the check.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Mirora.R3D.Core.Plugin;
using Mirora.R3D.TraceManagement;
using Xunit;

namespace Mirora.R3D.Core.Tests
{
    /// <summary>
    /// The repository manager the plug-in loader hands out works against the Cidem stand-in,
    /// started by test.sh, with the sample configuration.
    /// </summary>
    public class PluginLoaderTests
    {
        [Fact]
        public void RepositoriesAreInitializedWithTheirConfiguration()
        {
            TraceManager.Instance.Initialize(new Dictionary<string, string> { { "mainAuditName", "Audit" }, { "mainErrorName", "Errors" } });
            PluginLoader.Initialize("IRepositories", File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Repositories.xml")));
            string name = "plugin-" + Guid.NewGuid().ToString("N");
            string xml = "<Audit><Event name=\"" + name + "\"/></Audit>";

            // The entity's content goes under the XML key of the parameter dictionary; reading
            // with an empty dictionary returns every Event.
            Assert.True(PluginLoader.Repositories.CreateEntity("Event", new Dictionary<string, string> { { "XML", xml } }).IsSuccess);
            Assert.True(PluginLoader.Repositories.ReadEntities("Event", new Dictionary<string, string>(), out List<string> events).IsSuccess);
            Assert.Contains(events, e => e.Contains(name));
        }
    }
}
