using System;
using System.IO;
using System.Linq;
using Mirora.R3D.Common;
using Mirora.R3D.Common.Repositories;
using Mirora.R3D.Common.Repositories.FileSystem;
using Mirora.R3D.Core.Inventory;
using Mirora.R3D.Core.OperativeProcedure;
using Mirora.R3D.Core.OperativeProcedure.Managers;
using Mirora.R3D.Core.Repositories;

namespace Mirora.R3D.Examples
{
    public static partial class Program
    {
        /// <summary>
        /// procedure &lt;folder&gt; &lt;create|list|show|export&gt; ...: works on the procedures
        /// saved in &lt;folder&gt;/Procedures; export writes &lt;folder&gt;/Bundles/&lt;name&gt;.
        /// </summary>
        private static int Procedure(string[] args)
        {
            if (args.Length < 3 || (args[2] != "list" && args.Length < 4))
            {
                Console.Error.WriteLine("usage: procedure <folder> create <name> [type=T] [op=|step=|action=|text=|image=|tool=<value>...]");
                Console.Error.WriteLine("       procedure <folder> list | show <name|id> | export <name|id>");
                return 2;
            }

            // The file repository keeps procedures under the application base directory, which
            // has no setting of its own; the example's process takes the folder as its base.
            Directory.CreateDirectory(args[1]);
            AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", Path.GetFullPath(args[1]) + Path.DirectorySeparatorChar);

            var manager = OperativeProcedureManager.Instance;
            manager.Initialize();
            switch (args[2])
            {
                case "create": return CreateProcedure(manager, args);
                case "list":
                    foreach (var info in manager.GetSavedProcedures().OfType<FileSystemRepositoryInfo>())
                        Console.WriteLine("{0}  {1}  {2}{3}", info.ID, info.Name, info.FileName, info.FileExtension);
                    return 0;
                case "show": return ShowProcedure(manager, args[3]);
                case "export": return ExportProcedure(manager, args[3]);
                default:
                    Console.Error.WriteLine("unknown procedure command: {0}", args[2]);
                    return 2;
            }
        }

        /// <summary>
        /// Builds the procedure from name=value arguments in order: op= starts an operation, step=
        /// a step in it, action= an action in that step, and text=, image= (a file path) and tool=
        /// go to the last action.
        /// </summary>
        private static int CreateProcedure(OperativeProcedureManager manager, string[] args)
        {
            var editor = manager.Editor;
            var type = args.Skip(4).Where(a => a.StartsWith("type=")).Select(a => a.Substring(5)).FirstOrDefault() ?? "maintenance";
            Handle procedure = manager.NewProcedure(type);
            Handle operation = null, step = null, action = null;
            editor.ProcedureManager.Get<OperativeProcedureInfo>(procedure, "Info").Name = args[3];

            foreach (var arg in args.Skip(4))
            {
                int split = arg.IndexOf('=');
                string key = split > 0 ? arg.Substring(0, split) : arg, value = split > 0 ? arg.Substring(split + 1) : "";
                // Each item goes to the last node of the level above it.
                Handle parent = key == "op" ? procedure : key == "step" ? operation : key == "action" ? step : action;
                if (parent == null && key != "type")
                {
                    Console.Error.WriteLine("{0} has nothing to go to: give op=, step=, action= in order", arg);
                    return 2;
                }
                switch (key)
                {
                    case "type":
                        break;
                    case "op":
                        operation = AddNode(editor.ProcedureManager, parent, GraphElementSpecification.NodeOperation, value);
                        break;
                    case "step":
                        step = AddNode(editor.ProcedureManager, parent, GraphElementSpecification.NodeStep, value);
                        break;
                    case "action":
                        action = AddNode(editor.ProcedureManager, parent, GraphElementSpecification.NodeAction, value);
                        break;
                    case "text":
                        editor.ActionManager.AddDescriptiveLayer(action, DescriptiveLayerType.Textual, ItemReferenceType.Value, value);
                        break;
                    case "image":
                        editor.ActionManager.AddDescriptiveLayer(action, DescriptiveLayerType.Image, ItemReferenceType.Path, Path.GetFullPath(value));
                        break;
                    case "tool":
                        var tool = editor.InventoryManager.AddElement(procedure, ElementType.Tool, null, value, null, null, null, 1);
                        editor.ActionManager.AddElement(action, ActionObjectType.ObjectWith, tool);
                        break;
                    default:
                        Console.Error.WriteLine("unknown item: {0}", arg);
                        return 2;
                }
            }

            Check(manager.Save(procedure));
            Console.WriteLine("saved {0} as {1}", args[3], Path.Combine(FileSystemRepositoryInfo.ProceduresPath,
                string.Format("{0}_$_{1}{2}", procedure, args[3], ProcedureRepositoryManager.FILE_EXTENSION)));
            return 0;
        }

        /// <summary>
        /// Creates a node with its name and joins it to its parent by a consecutive relation.
        /// </summary>
        private static Handle AddNode(ProcedureManager procedures, Handle parent, GraphElementSpecification specification, string name)
        {
            Handle node = procedures.Create(GraphElementType.Node, specification);
            procedures.Get<GlobalInfo>(node, "Info").Name = name;
            procedures.Add(parent, node);
            return node;
        }

        /// <summary>
        /// Loads the saved procedure with that name or ID (the first one listed) and makes it the
        /// current one; a file that does not load is reported.
        /// </summary>
        private static Procedure LoadProcedure(OperativeProcedureManager manager, string key)
        {
            var info = manager.GetSavedProcedures().FirstOrDefault(i => i.Name == key || i.ID == key);
            if (info == null)
            {
                Console.Error.WriteLine("no saved procedure named {0}", key);
                return null;
            }
            if (manager.Load(info) == null)
            {
                Console.Error.WriteLine("cannot load {0}{1}: not a readable procedure", (info as FileSystemRepositoryInfo).FileName, (info as FileSystemRepositoryInfo).FileExtension);
                return null;
            }
            return manager.Editor.ProcedureManager.CurrentProcedure;
        }

        /// <summary>
        /// Walks the loaded procedure: operations, their steps and the steps' actions, each action
        /// with its descriptive layers and the elements it uses.
        /// </summary>
        private static int ShowProcedure(OperativeProcedureManager manager, string key)
        {
            var procedure = LoadProcedure(manager, key);
            if (procedure == null)
                return 1;

            var editor = manager.Editor;
            Console.WriteLine("Procedure {0} ({1}), id {2}, saved {3:u}", procedure.Info.Name, procedure.Info.Type, procedure.ID, procedure.Info.LastUpdate);
            int o = 0;
            foreach (var operation in procedure.Operations)
            {
                Console.WriteLine("Operation {0}: {1}", ++o, operation.Info.Name);
                int s = 0;
                foreach (var step in operation.Steps)
                {
                    Console.WriteLine("  Step {0}.{1}: {2}", o, ++s, step.Info.Name);
                    int a = 0;
                    foreach (var action in step.Actions)
                    {
                        Console.WriteLine("    Action {0}.{1}.{2}: {3}", o, s, ++a, action.Info.Name);
                        foreach (var layer in editor.ActionManager.GetDescriptiveLayersByTypes(action.ID, DescriptiveLayerType.All))
                            Console.WriteLine("      {0}: {1}", layer.Type, layer.Value);
                        foreach (var used in editor.ActionManager.GetObjects(action.ID, ActionObjectType.All))
                            Console.WriteLine("      {0}: {1} (in stock: {2})", used.ObjectType, editor.InventoryManager.GetElement(procedure.ID, used.WarehouseElementId).Name,
                                editor.InventoryManager.GetAvailableAmount(procedure.ID, used.WarehouseElementId));
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Exports the loaded procedure with its media and lists the files written.
        /// </summary>
        private static int ExportProcedure(OperativeProcedureManager manager, string key)
        {
            var procedure = LoadProcedure(manager, key);
            if (procedure == null)
                return 1;

            Check(manager.Export(procedure.ID));
            string folder = Path.Combine(FileSystemRepositoryInfo.PackagedProceduresPath, procedure.Info.Name);
            Console.WriteLine("exported {0} to {1}", procedure.Info.Name, folder);
            foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f))
                Console.WriteLine("  {0}", Path.GetRelativePath(folder, file));
            return 0;
        }
    }
}
