/*
 * Exercises the operative-procedure editor through the process-wide OperativeProcedureManager:
 * helpers create nodes and relations through its ProcedureManager, BuildPumpService assembles a
 * two-operation sample, and the tests save, list, load, export, delete and edit it. The manager is
 * a singleton and the repository folders are shared, so parallel test runs are disabled and the
 * constructor wipes the procedure, package and media folders and reinitializes the manager before
 * each test. Node, Relation and the editor calls name no procedure of their own, so each test
 * first calls NewProcedure or Load.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Graph;
using Mirora.R3D.Common.Repositories;
using Mirora.R3D.Common.Repositories.FileSystem;
using Mirora.R3D.Core.Inventory;
using Mirora.R3D.Core.OperativeProcedure;
using Mirora.R3D.Core.OperativeProcedure.Managers;
using Xunit;
using Action = Mirora.R3D.Core.OperativeProcedure.Action;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Mirora.R3D.Core.Tests
{
    /// <summary>
    /// Operative procedures built, saved, loaded, walked and exported through the process-wide
    /// OperativeProcedureManager, as the program does; the file repository lives under the test's
    /// base directory, emptied before each test.
    /// </summary>
    public class ProcedureTests
    {
        /// <summary>
        /// xUnit builds a new class instance per test, but this manager is the same object each
        /// time, so only the constructor's reset separates one test from the next.
        /// </summary>
        private readonly OperativeProcedureManager manager = OperativeProcedureManager.Instance;
        /// <summary>
        /// Layer and target files are written here so that export has real files to copy.
        /// </summary>
        private readonly string media = Path.Combine(AppContext.BaseDirectory, "Media");

        public ProcedureTests()
        {
            // Recursive deletion drops files saved by earlier tests, which GetSavedProcedures
            // would otherwise still list.
            foreach (var folder in new[] { FileSystemRepositoryInfo.ProceduresPath, FileSystemRepositoryInfo.PackagedProceduresPath, media })
            {
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
            // Only media is recreated here, since Media writes straight into it.
            Directory.CreateDirectory(media);
            // Initialize runs after the wipe, so the manager starts against empty folders.
            manager.Initialize();
        }

        /// <summary>
        /// Shorthand for the editor's procedure manager, which the helpers and tests go through.
        /// </summary>
        private ProcedureManager Procedures => manager.Editor.ProcedureManager;

        /// <summary>
        /// Creates a node of the given kind, names it through its Info structure and attaches it
        /// under parent; with relation left null, Add picks the link itself, and those links load
        /// back as consecutive relations.
        /// </summary>
        private Handle Node(Handle parent, GraphElementSpecification specification, string name, Handle relation = null)
        {
            var node = Procedures.Create(GraphElementType.Node, specification);
            Procedures.Get<GlobalInfo>(node, "Info").Name = name;
            Procedures.Add(parent, node, relation);
            return node;
        }

        /// <summary>
        /// Relations are created unattached and then passed to Node; a property such as Count or
        /// Condition is set before the relation links anything.
        /// </summary>
        private Handle Relation(GraphElementSpecification specification, string property = null, object value = null)
        {
            var relation = Procedures.Create(GraphElementType.Relation, specification);
            if (property != null)
                Procedures.Update(relation, property, value);
            return relation;
        }

        private Handle NewAction(Handle procedure)
        {
            // Builds procedure, Op, Step and Act and returns the action, the shortest chain down
            // to an action that layers and objects can attach to.
            var step = Node(Node(procedure, GraphElementSpecification.NodeOperation, "Op"), GraphElementSpecification.NodeStep, "Step");
            return Node(step, GraphElementSpecification.NodeAction, "Act");
        }

        private string Media(string name)
        {
            var path = Path.Combine(media, name);
            // The three bytes are arbitrary content; the tests only check that files exist and
            // where they are copied.
            File.WriteAllBytes(path, new byte[] { 1, 2, 3 });
            return path;
        }

        /// <summary>
        /// Two operations; the first has two steps (the second repeated twice) with a contemporary
        /// and a conditional action, text and image layers and a tool; the second is indistinct.
        /// </summary>
        private Handle BuildPumpService(string name)
        {
            // NewProcedure makes the new procedure current, and the editor calls that follow act
            // on it.
            var procedure = manager.NewProcedure("maintenance");
            Procedures.Get<OperativeProcedureInfo>(procedure, "Info").Name = name;
            var inventory = manager.Editor.InventoryManager;
            var actions = manager.Editor.ActionManager;

            var shutDown = Node(procedure, GraphElementSpecification.NodeOperation, "Shut down");
            var close = Node(shutDown, GraphElementSpecification.NodeStep, "Close valve");
            var turn = Node(close, GraphElementSpecification.NodeAction, "Turn valve");
            actions.AddDescriptiveLayer(turn, DescriptiveLayerType.Textual, ItemReferenceType.Value, "Turn the valve clockwise");
            actions.AddDescriptiveLayer(turn, DescriptiveLayerType.Image, ItemReferenceType.Path, Media("valve.png"));
            // Tool T1 with amount 2, which the walk test reads back through GetAvailableAmount
            // after the reload.
            var key = inventory.AddElement(procedure, ElementType.Tool, "T1", "Valve key", null, null, null, 2);
            Assert.True(actions.AddElement(turn, ActionObjectType.ObjectWith, key));
            // Watch gauge is attached under Close valve with a contemporary relation instead of
            // the default link.
            var gauge = Node(close, GraphElementSpecification.NodeAction, "Watch gauge", Relation(GraphElementSpecification.RelationContemporary));
            actions.AddDescriptiveLayer(gauge, DescriptiveLayerType.Textual, ItemReferenceType.Value, "Gauge falls to 0 bar");

            // Bleed follows Close valve through a repeated relation with Count 2; its single
            // action is attached through a conditional relation on "pressure > 0".
            var bleed = Node(shutDown, GraphElementSpecification.NodeStep, "Bleed", Relation(GraphElementSpecification.RelationRepeated, "Count", 2));
            Node(bleed, GraphElementSpecification.NodeAction, "Open bleed screw", Relation(GraphElementSpecification.RelationConditional, "Condition", "pressure > 0"));

            // The second operation is attached with an indistinct relation.
            var filter = Node(procedure, GraphElementSpecification.NodeOperation, "Replace filter", Relation(GraphElementSpecification.RelationIndistinct));
            var swap = Node(filter, GraphElementSpecification.NodeStep, "Swap filter");
            Node(swap, GraphElementSpecification.NodeAction, "Insert filter");
            return procedure;
        }

        private RepositoryInfo Saved(string name)
        {
            // Single throws when no entry or several entries carry the name, so each test saves a
            // given name at most once.
            return manager.GetSavedProcedures().Single(i => i.Name == name);
        }

        [Fact]
        public void SavedProcedureLoadsAndWalksInOrderWithLayersObjectsAndRelations()
        {
            var id = BuildPumpService("Pump service");
            Assert.True(manager.Save(id).IsSuccess);

            var info = Saved("Pump service");
            Assert.Equal(id.ID, info.ID);
            // Making another procedure current first shows that Load switches back and returns the
            // saved procedure's own handle.
            manager.NewProcedure("other");
            Assert.Equal(id, manager.Load(info));

            var procedure = Procedures.CurrentProcedure;
            Assert.Equal("maintenance", procedure.Info.Type);
            // LastUpdate is set by the time the procedure is reloaded.
            Assert.NotEqual(default(DateTimeOffset), procedure.Info.LastUpdate);
            // Operations, steps and actions come back in the order they were created.
            Assert.Equal(new[] { "Shut down", "Replace filter" }, procedure.Operations.Select(o => o.Info.Name));
            var shutDown = procedure.Operations.First();
            Assert.Equal(new[] { "Close valve", "Bleed" }, shutDown.Steps.Select(s => s.Info.Name));
            Assert.Equal(new[] { "Turn valve", "Watch gauge" }, shutDown.Steps.First().Actions.Select(a => a.Info.Name));

            var turn = shutDown.Steps.First().Actions.First();
            var layers = manager.Editor.ActionManager.GetDescriptiveLayersByTypes(turn.ID, DescriptiveLayerType.All).ToList();
            // Layers come back in the order they were added, and the image path is kept exactly as
            // given.
            Assert.Equal(new[] { DescriptiveLayerType.Textual, DescriptiveLayerType.Image }, layers.Select(l => l.Type));
            Assert.Equal("Turn the valve clockwise", layers[0].Value);
            Assert.Equal(Path.Combine(media, "valve.png"), layers[1].Value);
            var tool = manager.Editor.ActionManager.GetObjects(turn.ID, ActionObjectType.All).Single();
            Assert.Equal("Valve key", manager.Editor.InventoryManager.GetElement(procedure.ID, tool.WarehouseElementId).Name);
            Assert.Equal(2, manager.Editor.InventoryManager.GetAvailableAmount(procedure.ID, tool.WarehouseElementId));

            // Only the contemporary relation points into Watch gauge; the repeated and conditional
            // relations keep Count and Condition, and the default links load as consecutive.
            Assert.IsType<ContemporaryRelation>(procedure.Nodes.OfType<Action>().Single(a => a.Info.Name == "Watch gauge").IncomingEdges.Single());
            Assert.Equal(2, procedure.Edges.OfType<RepeatedRelation>().Single().Count);
            Assert.Equal("pressure > 0", procedure.Edges.OfType<ConditionalRelation>().Single().Condition);
            Assert.Single(procedure.Edges.OfType<IndistinctRelation>());
            Assert.Equal(GraphElementSpecification.RelationConsecutive, procedure.Edges.OfType<ConsecutiveRelation>().First().Type);
        }

        [Fact]
        public void ExportCopiesMediaNextToTheProcedureAndTheCopyLoadsFromThePackage()
        {
            var id = BuildPumpService("Pump service");
            // A cover image, a video layer and an AR target add three more files for the export to
            // package.
            Procedures.Get<OperativeProcedureInfo>(id, "Info").DefaultImage = Media("cover.png");
            var turn = Procedures.GetNodes(GraphElementSpecification.NodeAction).First();
            var actions = manager.Editor.ActionManager;
            var layer = actions.AddDescriptiveLayer(turn, DescriptiveLayerType.Video, ItemReferenceType.Path, Media("turn.mp4"));
            // FrameMarker is passed with inference on; the .jpg extension makes the target an
            // image target, as the reloaded package shows below.
            Assert.True(actions.Update(turn, layer, "ARTarget", ARTarget.Create(ItemReferenceType.Path, Media("valve.jpg"), ARTargetTypes.FrameMarker, true)));

            Assert.True(manager.Export(id).IsSuccess);

            // The package folder is named after the procedure; media is copied into
            // resources_byPath by kind, and the .d3r file refers to each copy by its relative
            // path.
            var folder = Path.Combine(FileSystemRepositoryInfo.PackagedProceduresPath, "Pump service");
            var resources = Path.Combine(folder, "resources_byPath");
            foreach (var copy in new[] { "Image/cover.png", "Image/valve.png", "Video/turn.mp4", "ARTarget/ImageTarget/valve.jpg" })
                Assert.True(File.Exists(Path.Combine(resources, copy)), copy);
            var xml = XDocument.Load(Directory.GetFiles(folder, "*.d3r").Single());
            Assert.Equal("Image/cover.png", xml.Descendants("procedure").Single().Attribute("default_image").Value);
            var video = xml.Descendants("descriptive_layer").Single(l => l.Attribute("type").Value == "Video");
            Assert.Equal("Video/turn.mp4", video.Attribute("value").Value);
            Assert.Equal("ARTarget/ImageTarget/valve.jpg", video.Attribute("artarget_value").Value);

            IFileSerializer serializer;
            Assert.True(FileSerializer.Get<Procedure>(out serializer));
            // The package is listed through the procedure file serializer with package-location
            // repository info, and the single entry found there is loaded.
            var package = serializer.GetElements(() => new FileSystemRepositoryInfo(FileSystemRepositoryInfo.ApplicationData.Package)
                { Path = "Pump service", FileExtension = ".d3r" }).Single();
            Assert.Equal(id, manager.Load(package));
            // The video layer loaded from the package carries an AR target inferred from the
            // copied .jpg.
            var loaded = Procedures.CurrentProcedure.Nodes.OfType<Action>().SelectMany(a => a.DescriptiveLayers[DescriptiveLayerType.Video]).Single();
            Assert.Equal(ARTargetTypes.ImageTarget, loaded.ARTarget.Type);
        }

        [Fact]
        public void DeletedProcedureIsNoLongerListed()
        {
            // Delete takes the listing entry rather than the handle.
            manager.Save(BuildPumpService("Pump service"));
            Assert.True(manager.Delete(Saved("Pump service")).IsSuccess);
            Assert.Empty(manager.GetSavedProcedures());
        }

        [Fact]
        public void FileWithABrokenRelationDoesNotLoadAndKeepsTheCurrentProcedure()
        {
            var id = BuildPumpService("Pump service");
            manager.Save(id);
            // The single saved file is copied with its first relation aimed at an unknown GUID,
            // under the same id with the name broken; the listing takes the name from after the
            // _$_ separator.
            var file = Directory.GetFiles(FileSystemRepositoryInfo.ProceduresPath).Single();
            var xml = XDocument.Load(file);
            xml.Descendants("relation").First().SetAttributeValue("target_id", Guid.NewGuid().ToString());
            xml.Save(Path.Combine(FileSystemRepositoryInfo.ProceduresPath, id.ID + "_$_broken.d3r"));

            // Load returns null and the procedure that was current stays current.
            Assert.Null(manager.Load(Saved("broken")));
            Assert.Equal(id, Procedures.CurrentProcedure.ID);
        }

        [Fact]
        public void NameWithAPathSeparatorIsRefused()
        {
            // A slash in the name makes Save return INVALID_FILE_PATH, and no file is listed
            // afterwards.
            var id = BuildPumpService("pumps/service");
            Assert.Equal(ReturnCode.INVALID_FILE_PATH, manager.Save(id).ReturnCode);
            Assert.Empty(manager.GetSavedProcedures());
        }

        [Fact]
        public void ManagerIsReadyAndSavesOnlyTheProcedureItsHandleNames()
        {
            // The constructor's Initialize leaves the manager in the Ok state.
            Assert.Equal(ManagerState.Ok, manager.Status);
            var first = BuildPumpService("First");
            var second = manager.NewProcedure("maintenance");
            Procedures.Get<OperativeProcedureInfo>(second, "Info").Name = "Second";

            // With second created after first, neither SaveAll nor Save(first), which returns -1,
            // writes any file; Save(second) then succeeds.
            manager.SaveAll();
            Assert.Equal(-1, manager.Save(first).ReturnCode);
            Assert.Empty(manager.GetSavedProcedures());
            Assert.True(manager.Save(second).IsSuccess);
            Assert.Equal(second.ID, Saved("Second").ID);
        }

        [Fact]
        public void FileWithoutTheIdSeparatorIsLeftOutOfTheListing()
        {
            manager.Save(BuildPumpService("Pump service"));
            // A .d3r file without the _$_ separator is skipped, and the real entry is still
            // listed.
            File.WriteAllText(Path.Combine(FileSystemRepositoryInfo.ProceduresPath, "notes.d3r"), "");
            Assert.Equal("Pump service", manager.GetSavedProcedures().Single().Name);
        }

        [Fact]
        public void DestroyedNodeLeavesTheProcedureAndTheHandleTable()
        {
            var operation = Node(manager.NewProcedure("maintenance"), GraphElementSpecification.NodeOperation, "Op");
            // Destroy removes the node from the procedure and from the handle lookup, and a second
            // Destroy of the same handle returns false.
            Assert.True(Procedures.Destroy(operation));
            Assert.Null(Procedures.GetObjectByHandle(operation));
            Assert.DoesNotContain(Procedures.CurrentProcedure.Nodes, n => n.ID == operation);
            Assert.False(Procedures.Destroy(operation));
        }

        [Fact]
        public void ElementWithAnUnreadableIdGetsANewIdAndKeepsItsResources()
        {
            // Both constructors are given ids that are not valid ids; Deserialize takes the
            // serialized id, so the copy ends up with the first element's id and its attached
            // resource.
            var element = new Element("not-an-id");
            Assert.True(element.AddAttachedResource(new Resource.ResourceReference { ID = "img-1" }));
            var copy = new Element("no-id-either");
            copy.Deserialize(element.Serialize());
            Assert.Equal(element.Id, copy.Id);
            Assert.Equal("img-1", copy.AttachedResources.Single().Resource);
        }

        [Fact]
        public void ExpectedTimeReadsBackUnderACommaDecimalCulture()
        {
            var xml = new ActionInfo { ExpectedExecutionTime = 1.5 }.Serialize();
            // A cloned invariant culture with a comma for decimals and a dot for grouping; the
            // saved text is "1.5", so reading back 1.5 shows the value is parsed independently of
            // the current culture.
            var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ",";
            culture.NumberFormat.NumberGroupSeparator = ".";
            var saved = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = culture;
            try
            {
                var info = new ActionInfo();
                info.Deserialize(xml);
                Assert.Equal(1.5, info.ExpectedExecutionTime);
            }
            finally { CultureInfo.CurrentCulture = saved; }
        }

        [Theory]
        [InlineData("valve.bmp")]
        [InlineData("valve.JPG")]
        public void InferenceWithoutAKnownExtensionKeepsTheGivenTargetType(string value)
        {
            // Inference keeps the passed type for .bmp and for the upper-case .JPG, although .jpg
            // is inferred as an image target in the export test.
            Assert.Equal(ARTargetTypes.ObjectTarget, ARTarget.Create(ItemReferenceType.Path, value, ARTargetTypes.ObjectTarget, true).Type);
        }

        [Fact]
        public void SwapWeightExchangesSiblingOrderAndRemovingANodeRenumbersTheRest()
        {
            var procedure = manager.NewProcedure("maintenance");
            var operation = Node(procedure, GraphElementSpecification.NodeOperation, "Op");
            // Sibling steps get incoming edges weighted 1, 2 and 3 in creation order.
            var steps = new[] { "A", "B", "C" }.Select(n => Node(operation, GraphElementSpecification.NodeStep, n)).ToList();
            var edges = steps.Select(s => Procedures.GetObjectByHandle(s) as GraphVertex).Select(v => v.IncomingEdges.Single()).ToList();
            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, edges.Select(e => e.Weight));

            // Swapping A and C exchanges their weights; the result reports A's edge going from 1
            // to 3.
            var swapped = Procedures.SwapWeight(edges[0].ID, edges[2].ID);
            Assert.Equal(new[] { 3.0, 2.0, 1.0 }, edges.Select(e => e.Weight));
            Assert.Equal(1.0, swapped.OldValue);
            Assert.Equal(3.0, swapped.NewValue);
            // Swapping by value finds the sibling that holds 3.0, A's edge, and trades with it: B
            // goes to 3 and A to 2.
            swapped = Procedures.SwapWeight(edges[1].ID, 3.0);
            Assert.Equal(edges[0].ID, swapped.Target);
            Assert.Equal(new[] { 2.0, 3.0, 1.0 }, edges.Select(e => e.Weight));

            // Removing C returns its incoming edge's id, drops that edge from the handle table and
            // closes the gap: A goes from 2 to 1 and B from 3 to 2.
            var removed = Procedures.Remove(steps[2]);
            Assert.Equal(new[] { edges[2].ID }, removed);
            Assert.Null(Procedures.GetObjectByHandle(edges[2].ID));
            Assert.Equal(new[] { 1.0, 2.0 }, edges.Take(2).Select(e => e.Weight));
        }

        [Fact]
        public void InventoryElementsAreAddedUpdatedAndRemovedAndOnlyTheseReachActions()
        {
            var procedure = manager.NewProcedure("maintenance");
            var action = NewAction(procedure);
            var inventory = manager.Editor.InventoryManager;
            // Bolt B8 starts with amount 4; the update sets Amount to 3 by passing a property name
            // and value pair.
            var bolt = inventory.AddElement(procedure, ElementType.Component, "B8", "Bolt", null, null, null, 4);

            Assert.True(inventory.Update(procedure, bolt, new[] { new KeyValuePair<string, object>("Amount", 3) }));
            Assert.Equal(3, inventory.GetAvailableAmount(procedure, bolt));
            // Linking the bolt to an action succeeds while it is in stock; after RemoveElement a
            // new link is refused, yet the earlier link stays on the action.
            Assert.True(manager.Editor.ActionManager.AddElement(action, ActionObjectType.Object, bolt));
            Assert.True(inventory.RemoveElement(procedure, bolt));
            Assert.Empty(inventory.GetElements(procedure));
            Assert.False(manager.Editor.ActionManager.AddElement(action, ActionObjectType.ObjectTo, bolt));
            Assert.Single(manager.Editor.ActionManager.GetObjects(action, ActionObjectType.Object | ActionObjectType.ObjectTo));
        }

        [Fact]
        public void DescriptiveLayersRefuseIdValuesAndAreUpdatedAndRemovedByType()
        {
            var action = NewAction(manager.NewProcedure("maintenance"));
            var actions = manager.Editor.ActionManager;

            // An image layer given by Id is refused with -1, while
            // AddDescriptiveLayerResourceBased accepts the same id as a resource reference.
            Assert.Equal(-1, actions.AddDescriptiveLayer(action, DescriptiveLayerType.Image, ItemReferenceType.Id, "img-1"));
            actions.AddDescriptiveLayer(action, DescriptiveLayerType.Audio, ItemReferenceType.Path, "/media/a.mp3");
            var text = actions.AddDescriptiveLayer(action, DescriptiveLayerType.Textual, ItemReferenceType.Value, "old");
            Assert.NotEqual(-1, actions.AddDescriptiveLayerResourceBased(action, DescriptiveLayerType.Image, new Resource.ResourceReference { ID = "img-1" }));

            Assert.True(actions.Update(action, text, "Value", "new"));
            // The text layer comes back before the audio layer, although the audio layer was added
            // first.
            Assert.Equal(new[] { "new", "/media/a.mp3" },
                actions.GetDescriptiveLayersByTypes(action, DescriptiveLayerType.Audio | DescriptiveLayerType.Textual).Select(l => l.Value));
            // Removal goes by type; removing a type with no layer left returns false.
            Assert.True(actions.RemoveDescriptiveLayer(action, DescriptiveLayerType.Audio));
            Assert.False(actions.RemoveDescriptiveLayer(action, DescriptiveLayerType.Audio));
            // The resource-based image is now the last layer and keeps the Id reference type.
            Assert.Equal(ItemReferenceType.Id, actions.GetDescriptiveLayersByTypes(action, DescriptiveLayerType.All).Last().ReferenceType);
        }
    }
}
