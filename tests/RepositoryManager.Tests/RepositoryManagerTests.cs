/*
 * Drives RepositoryManager through IRepositories against a local entity service. The shipped
 * Repositories.xml defines the Event entity, and NoteConfig defines a Note entity. The Note read
 * and delete methods point at a path the service answers with 404, which provokes failures. Each
 * configured method maps an action to a URL template, an HTTP verb and a parameter list that may
 * mark a parameter optional or give it a default. Entities come back as XML strings, which Load
 * parses so that their fields can be read by name. The tests pin the numeric return codes for
 * success, missing names, unknown entities, failed requests and lifecycle errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Repositories;
using Xunit;

namespace Mirora.R3D.RepositoryManager.Tests
{
    /// <summary>
    /// Drives the repository manager against the Cidem stand-in on 127.0.0.1:8082 (started by
    /// test.sh), with the shipped configuration and a small one of its own.
    /// </summary>
    public class RepositoryManagerTests
    {
        /// <summary>
        /// "text" is optional and "kind" defaults to "memo". "{kind}" and "{id}" are filled from
        /// the parameters. Note has no update method, so UpdateEntity gives 501.
        /// </summary>
        private const string NoteConfig = @"<Configuration><IRepositories><baseUrl>http://127.0.0.1:8082</baseUrl>
<entities><entity><name>Note</name><methodList>
  <method><action>create</action><url>/Note</url><verb>POST</verb><paramList>
    <param><name>text</name><isOptional>true</isOptional></param>
    <param><name>kind</name><defaultValue>memo</defaultValue></param></paramList></method>
  <method><action>readList</action><url>/Note?kind={kind}</url><verb>GET</verb>
    <paramList><param><name>kind</name></param></paramList></method>
  <method><action>read</action><url>/Note/missing?id={id}</url><verb>GET</verb>
    <paramList><param><name>id</name></param></paramList></method>
  <method><action>delete</action><url>/Note/missing</url><verb>POST</verb><paramList /></method>
</methodList></entity></entities></IRepositories></Configuration>";

        private static IRepositories Initialized(string config)
        {
            IRepositories manager = new RepositoryManager();
            Assert.Equal(0, manager.Initialize(config).ReturnCode);
            return manager;
        }

        private static IRepositories Events()
        {
            return Initialized(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Repositories.xml")));
        }

        /// <summary>
        /// "a=1&amp;b=2" as a parameter map.
        /// </summary>
        private static Dictionary<string, string> Params(string pairs)
        {
            // Splits each pair at its first '=' only, so values may contain '='. The empty string
            // gives an empty map. For example, "id=0&other=1" gives {id: "0", other: "1"}.
            return pairs.Split('&', StringSplitOptions.RemoveEmptyEntries)
                .Select(p => p.Split('=', 2)).ToDictionary(p => p[0], p => p[1]);
        }

        private static XmlElement Load(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        /// <summary>
        /// Any action not listed, "delete" included, goes to DeleteEntity. Read outputs are
        /// discarded; only the result is returned.
        /// </summary>
        private static MethodResult Run(IRepositories manager, string action, string entity, Dictionary<string, string> parameters)
        {
            string data;
            List<string> list;
            switch (action)
            {
                case "create": return manager.CreateEntity(entity, parameters);
                case "read": return manager.ReadEntity(entity, parameters, out data);
                case "list": return manager.ReadEntities(entity, parameters, out list);
                case "update": return manager.UpdateEntity(entity, parameters);
                default: return manager.DeleteEntity(entity, parameters);
            }
        }

        /// <summary>
        /// Creates an Event whose XML (declared and indented) names the event, and returns the id
        /// the listing shows for it.
        /// </summary>
        private static string CreateEvent(IRepositories manager, string name)
        {
            // The XML is sent with a declaration, newlines and indentation, which later lets the
            // read test check how it is stored.
            string xml = "<?xml version=\"1.0\"?>\n<event name=\"" + name + "\">\n  <info name=\"step\">1</info>\n</event>";
            Assert.Equal(0, manager.CreateEntity("Event", new Dictionary<string, string> { { "XML", xml } }).ReturnCode);

            List<string> events;
            Assert.Equal(0, manager.ReadEntities("Event", Params(""), out events).ReturnCode);
            // Picks the new event out of the full listing by the unique name in its XML. Single
            // fails if the name appears twice.
            return events.Select(Load).Single(e => e["XML"].InnerText.Contains(name))["id"].InnerText;
        }

        [Fact]
        public void CreateEntity_StoresAnEventThatReadEntitiesLists()
        {
            Assert.NotEmpty(CreateEvent(Events(), Guid.NewGuid().ToString()));
        }

        [Fact]
        public void ReadEntity_AnswersTheEventWithItsXmlOnOneLine()
        {
            IRepositories manager = Events();
            string name = Guid.NewGuid().ToString();
            string id = CreateEvent(manager, name);

            string data;
            Assert.Equal(0, manager.ReadEntity("Event", Params("id=" + id), out data).ReturnCode);
            // The stored XML comes back without its declaration and without the whitespace between
            // elements.
            Assert.Equal("<event name=\"" + name + "\"><info name=\"step\">1</info></event>", Load(data)["XML"].InnerText);
        }

        [Fact]
        public void UpdateEntity_ReplacesTheEventXml()
        {
            IRepositories manager = Events();
            string id = CreateEvent(manager, Guid.NewGuid().ToString());

            Assert.Equal(0, manager.UpdateEntity("Event", new Dictionary<string, string> { { "id", id }, { "XML", "<event name=\"updated\"><info>2</info></event>" } }).ReturnCode);
            string data;
            Assert.Equal(0, manager.ReadEntity("Event", Params("id=" + id), out data).ReturnCode);
            Assert.Equal("<event name=\"updated\"><info>2</info></event>", Load(data)["XML"].InnerText);
        }

        [Fact]
        public void DeleteEntity_RemovesTheEvent()
        {
            IRepositories manager = Events();
            string id = CreateEvent(manager, Guid.NewGuid().ToString());

            Assert.Equal(0, manager.DeleteEntity("Event", Params("id=" + id)).ReturnCode);
            string data;
            MethodResult result = manager.ReadEntity("Event", Params("id=" + id), out data);
            // Reading a deleted event gives 500 with "Entities not found", and the data is an
            // empty string rather than null.
            Assert.Equal(500, result.ReturnCode);
            Assert.Equal("Entities not found", result.ReturnMessage);
            Assert.Empty(data);
        }

        [Theory]
        [InlineData("create", "Event", "", 503)]        // POST without its required XML
        [InlineData("read", "Event", "", 501)]          // GET: no method has all its names given
        [InlineData("read", "Event", "id=0&other=1", 500)] // extra names still select; nothing matches
        [InlineData("create", "Procedure", "XML=x", 500)]  // entity not configured
        public void Requests_WithMissingOrUnknownNames_GiveTheirCodes(string action, string entity, string parameters, int code)
        {
            Assert.Equal(code, Run(Events(), action, entity, Params(parameters)).ReturnCode);
        }

        [Theory]
        [InlineData("read", "id=1", 502)]   // a failed read reports the server's answer
        [InlineData("delete", "", 502)]     // so does a failed write
        [InlineData("update", "", 501)]     // no method configured for the action
        public void Requests_ThatFailOrHaveNoMethod_GiveTheirCodes(string action, string parameters, int code)
        {
            MethodResult result = Run(Initialized(NoteConfig), action, "Note", Params(parameters));

            Assert.Equal(code, result.ReturnCode);
            if (code == 502)
            {
                // A 502 message begins with the service's status, here 404.
                Assert.StartsWith("404", result.ReturnMessage);
            }
        }

        [Fact]
        public void Create_FillsDefaultAndOptionalValues_AndReadEscapesQueryValues()
        {
            IRepositories manager = Initialized(NoteConfig);
            // The marker contains a space, '&' and '=', which would split or end the query if put
            // into the URL unescaped. An exact single match therefore shows that the values are
            // escaped.
            string marker = "a b&c=" + Guid.NewGuid();

            // Omitting the optional "text" still creates the note, and it lists with empty text.
            Assert.Equal(0, manager.CreateEntity("Note", new Dictionary<string, string> { { "kind", marker } }).ReturnCode);
            // Omitting "kind" fills in its default "memo", so this note is found under kind=memo.
            Assert.Equal(0, manager.CreateEntity("Note", new Dictionary<string, string> { { "text", marker } }).ReturnCode);

            List<string> notes;
            Assert.Equal(0, manager.ReadEntities("Note", new Dictionary<string, string> { { "kind", marker } }, out notes).ReturnCode);
            Assert.Equal("", Load(Assert.Single(notes))["text"].InnerText);
            Assert.Equal(0, manager.ReadEntities("Note", Params("kind=memo"), out notes).ReturnCode);
            Assert.Single(notes, n => Load(n)["text"].InnerText == marker);
        }

        [Fact]
        public void Requests_NeedASuccessfulInitialize_WhichHappensOnceUntilDispose()
        {
            IRepositories manager = new RepositoryManager();
            string config = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Repositories.xml"));

            // Requests before Initialize give 102, unreadable configuration gives 666, and a
            // second Initialize gives 103. Dispose returns the manager to the uninitialized state,
            // after which requests give 102 again and Initialize succeeds once more.
            Assert.Equal(102, manager.CreateEntity("Event", Params("XML=x")).ReturnCode);
            Assert.Equal(666, manager.Initialize("<Configuration>").ReturnCode);
            Assert.Equal(0, manager.Initialize(config).ReturnCode);
            Assert.Equal(103, manager.Initialize(config).ReturnCode);
            Assert.Equal(0, manager.Dispose().ReturnCode);
            Assert.Equal(102, Run(manager, "list", "Event", Params("")).ReturnCode);
            Assert.Equal(0, manager.Initialize(config).ReturnCode);
        }
    }
}
