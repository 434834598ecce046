using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.IO;
using Mirora.R3D.Common.Repositories.FileSystem;
using Mirora.R3D.Common.Repositories;
using Mirora.R3D.Core.OperativeProcedure;
using Mirora.R3D.Common.Graph;
using Mirora.R3D.Common;

namespace Mirora.R3D.Core.Repositories.FileSystem
{
    using RepositoryManager = Mirora.R3D.Common.Repositories.RepositoryManager;

    // This IFileSerializer will work only on Procedure objects
    public class FileProcedureSerializer : IFileSerializer
    {
        /// <summary>
        /// These names form the on-disk XML layout. Renaming any of them makes files written
        /// earlier unreadable by Deserialize.
        /// </summary>
        private const string ROOT_ELEMENT = "root";

        /// <summary>
        /// The four count attributes are written for information only. Deserialize reads none of
        /// their values and rebuilds the graph from the child elements.
        /// </summary>
        private const string ROOT_INFO_OPERATION_COUNT = "operation_count";
        private const string ROOT_INFO_STEP_COUNT = "step_count";
        private const string ROOT_INFO_ACTION_COUNT = "action_count";
        private const string ROOT_INFO_RELATION_COUNT = "relation_count";

        /// <summary>
        /// Nodes must be serialized and read before relations, because each relation looks up its
        /// source and target by node ID.
        /// </summary>
        private const string RELATION_XML_ELEMENT_COLLECTION = "relations";
        private const string NODE_XML_ELEMENT_COLLECTION = "nodes";

        // Constructor
        // Create a new serializer
        public FileProcedureSerializer() : base()
        { }

        // IFileSerializer
        #region IFileSerializer

        // Serialize the procedure
        // kind of Save method
        public void Serialize(object instance, StreamWriter writer)
        {
            // is it a Procedure?
            var procedure = instance as Procedure;
            // The type is checked on instance, not on the cast result, so a null instance is
            // rejected here too instead of failing later inside SerializeRoot.
            if (instance is Procedure == false)
                throw new FormatException("instance passed as parameter is NOT a Pocedure");

            // get XML representation for the Procedure
            var result = SerializeRoot(procedure);
            
            // save it
            writer.WriteLine(result.ToString());
        }
        
        // Helper for graph serializaiton
        #region Serlialization

        // serialize the root
        // generate grap information for the procedure
        internal static XElement SerializeRoot(Procedure procedure)
        {
            // Layout: a root element holding the counts, with the procedure element as its first
            // child. Deserialize depends on the procedure being the first node.
            XElement root = new XElement(ROOT_ELEMENT);
            // gather the number of operation 
            root.SetAttributeValue(XName.Get(ROOT_INFO_OPERATION_COUNT), procedure.Operations.Count());
            // gather the number of nodes
            root.SetAttributeValue(XName.Get(ROOT_INFO_STEP_COUNT), procedure.Nodes.OfType<Step>().Count());
            // gather the number of nodes (action - no choice)
            root.SetAttributeValue(XName.Get(ROOT_INFO_ACTION_COUNT), procedure.Nodes.OfType<OperativeProcedure.Action>().Count());
            // // gather the number of relations
            root.SetAttributeValue(XName.Get(ROOT_INFO_RELATION_COUNT), procedure.Edges.Count());

            // append the serlialized procedure
            root.Add(SerializeProcedure(procedure));

            // Export rewrites resource paths on this tree, so a new tree is built on each call and
            // nothing is shared with Serialize.
            return root;
        }

        // Serialize the procedure
        private static XElement SerializeProcedure(Procedure procedure)
        {
            // get the procedure information
            var result = procedure.Serialize();
          
            // add all nodes serialization
            result.Add(SerializeNodes(procedure.Nodes));

            // add all the relation serialziation
            result.Add(SerializeRelations(procedure.Edges));

            // done...
            return result;
        }

        // nodes serialize
        private static object SerializeNodes(IEnumerable<GraphVertex> nodes)
        {
            // The nodes are written in enumeration order; Deserialize adds them back to the
            // procedure in the same order.
            XElement result = new XElement(NODE_XML_ELEMENT_COLLECTION);
            foreach (var n in nodes)
            {
                // get the node seralization
                var node = n.Serialize();
                result.Add(node);
            }

            return result;
        }

        // edges serialization
        private static object SerializeRelations(IEnumerable<GraphEdge> edges)
        {
            // Edges are written in enumeration order and each one carries its source and target
            // IDs for rebinding on load.
            XElement result = new XElement(RELATION_XML_ELEMENT_COLLECTION);
            foreach (var e in edges)
            {
                // get the relation seralization
                var relation = e.Serialize();
                result.Add(relation);
            }

            return result;
        }
        #endregion

        // Deserialize
        // kind of Load method
        public object Deserialize(StreamReader reader)
        {
            // Document
            XElement root = XDocument.Load(XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null })).Root;

            // root attributes
            root.Attribute(XName.Get(ROOT_INFO_OPERATION_COUNT));
            // These calls only look up the count attributes and throw away the result. A missing
            // count attribute does not stop loading.
            root.Attribute(XName.Get(ROOT_INFO_STEP_COUNT));
            root.Attribute(XName.Get(ROOT_INFO_ACTION_COUNT));
            root.Attribute(XName.Get(ROOT_INFO_RELATION_COUNT));


            // Procedure: the first element in the root
            XElement element = root.Elements().FirstOrDefault();
            // Whitespace and comments before it are skipped. The procedure type is chosen from its
            // internal_id.
            Procedure procedure = ProcedureLocator.CreateProcedure(element.Attribute(XName.Get("internal_id")).Value) as Procedure;
            // read the procedure information
            procedure.Deserialize(element);
            
            // Graph vertex
            //  parse each node
            Dictionary<string, GraphVertex> verticesById = new Dictionary<string, GraphVertex>();
            // nodes
            var nodes = element.Element(XName.Get(NODE_XML_ELEMENT_COLLECTION));
            // A procedure without a nodes collection loads with no vertices. Any relations in it
            // will then fail the dictionary lookup.
            if (nodes != null)
            {
                foreach (var n in nodes.Elements())
                {
                    // get the node procedure id
                    var Id = n.Attribute(XName.Get("internal_id")).Value;

                    // get type
                    var type = n.Attribute(XName.Get("node_type"));
                    // A node with no node_type is skipped silently. An edge that points at it will
                    // later throw KeyNotFoundException.
                    if (type != null)
                    {
                        // create a node e
                        GraphElementSpecification specification = (GraphElementSpecification)Enum.Parse(typeof(GraphElementSpecification), type.Value);
                        // Enum.Parse throws on an unknown node_type, and a duplicate internal_id
                        // makes verticesById.Add throw, so one bad node fails the whole load.
                        var node = ProcedureLocator.Create(GraphElementType.Vertex, specification, Id) as GraphVertex;

                        // deseilize content
                        node.Deserialize(n);

                        // index node with its ID
                        verticesById.Add(Id, node);

                        // add node to the procedure
                        procedure.AddVertex(node);
                    }
                }
            }

            // get relations
            var edges = element.Element(XName.Get(RELATION_XML_ELEMENT_COLLECTION));
            // A missing relations collection loads the graph with nodes only.
            if (edges != null)
            {
                foreach (var e in edges.Elements())
                {
                    // internal id
                    var Id = e.Attribute(XName.Get("internal_id")).Value;

                    // source
                    var source = e.Attribute(XName.Get("source_id")).Value;

                    // target
                    var target = e.Attribute(XName.Get("target_id")).Value;

                    // get type
                    var type = e.Attribute(XName.Get("type"));
                    // An edge with no type is skipped. The lookups of its internal_id, source_id
                    // and target_id above have already run, so a missing attribute throws even
                    // then.
                    if (type != null)
                    {
                        // create a node e
                        GraphElementSpecification specification = (GraphElementSpecification)Enum.Parse(typeof(GraphElementSpecification), type.Value);
                        var edge = ProcedureLocator.Create(GraphElementType.Edge, specification, Id) as GraphEdge;

                        // deseilize content
                        edge.Deserialize(e);

                        // set vertex relation
                        edge.Source = verticesById[source];
                        // Source and target must name nodes already read above; an unknown ID
                        // throws KeyNotFoundException.
                        edge.Target = verticesById[target];

                        // ad edge to the procedure
                        procedure.AddEdge(edge);
                    }
                }
            }
            // done....
            return procedure;
        }

        // Export
        public FileSystemRepositoryResult Export(object instance, RepositoryInfo info, string destinationFolder = "")
        {
            // A new result keeps its default return code when no exception is caught.
            FileSystemRepositoryResult result = new FileSystemRepositoryResult();
            if (instance is Procedure)
            {
                // Any failure in copying or saving is turned into CANNOT_DO_OPERATION carrying the
                // exception message. Files already copied stay in place.
                try
                {
                    // extract current repository info
                    var fileSystemInfo = info as FileSystemRepositoryInfo;

                    // serialize in XML our objecz
                    var root = SerializeRoot(instance as Procedure);

                    // indetify / make destination folder
                    var rootDirectory = FileSystemRepositoryManager.CreateDirectoryIfNotExist(fileSystemInfo.ComposePath(), true);
                    // All copied resources go under resources_byPath. Links are rewritten relative
                    // to this folder, not to the exported XML file.
                    var resourcesDirectory = rootDirectory.CreateSubdirectory("resources_byPath");

                    // update default reference from absolute path to relative path
                    var baseUri = new Uri(resourcesDirectory.FullName + Path.DirectorySeparatorChar, UriKind.Absolute);

                    // procedure bytype ExportByPath
                    var procedureElement = root.Descendants("procedure").FirstOrDefault();
                    // This throws if there is no procedure element. The catch below reports it as
                    // CANNOT_DO_OPERATION.
                    var defaultImage = procedureElement.Attribute("default_image");
                    // The default image is copied into Image under the file name alone,
                    // overwriting any file of that name. Two images with the same name from
                    // different folders overwrite each other.
                    if (defaultImage != null && !string.IsNullOrEmpty(defaultImage.Value))
                    {
                        // The default image goes into resources_byPath/Image; its new link is
                        // relative to resources_byPath, so it reads "Image/name".
                        var preview = Path.Combine(resourcesDirectory.CreateSubdirectory("Image").FullName, Path.GetFileName(defaultImage.Value));

                        // copy the default image
                        File.Copy(defaultImage.Value, preview, true);

                        // set new reference and append to the procedure element
                        procedureElement.SetAttributeValue("default_image", Uri.UnescapeDataString(baseUri.MakeRelativeUri(new Uri(preview, UriKind.Absolute)).ToString()));
                    }

                    // descriptive layers ExportByPath
                    foreach (var descriptive in root.Descendants("descriptive_layer"))
                    {
                        var resourceType = descriptive.Attribute("resource_reference_type");
                        // Only layers that refer to their resource by path are copied; layers that
                        // refer by ID are left as they are.
                        if (resourceType != null && resourceType.Value == ItemReferenceType.Path.ToString())
                        {
                            var type = descriptive.Attribute("type");
                            if (type != null)
                            {
                                // A Path layer that has a type but no value attribute throws here
                                // and aborts the export.
                                var resourcePath = descriptive.Attribute("value").Value;
                                Uri resourceUri = new Uri(resourcePath, Path.IsPathRooted(resourcePath) ? UriKind.Absolute : UriKind.RelativeOrAbsolute);
                                // Relative values are treated as already exported and are left
                                // unchanged, so an export can run again on its own output. A
                                // rooted path is asked for as absolute, since RelativeOrAbsolute
                                // reads "/dir/file" as relative on Unix.
                                if (resourceUri.IsAbsoluteUri)
                                {
                                    // identify filename and extension
                                    var resourceFilename = Path.GetFileNameWithoutExtension(resourcePath);
                                    var resourceExtension = Path.GetExtension(resourcePath);

                                    // make folder
                                    var destinationPath = FileSystemRepositoryInfo.ComposeDestinationPath(resourcesDirectory.FullName, type.Value);
                                    // Unlike the default image, an existing destination file is
                                    // kept. The first file written for a given type, name and
                                    // extension wins, and later ones with the same name link to
                                    // it.
                                    var destinationFile = FileSystemRepositoryInfo.ComposeDestinationFile(resourcesDirectory.FullName, type.Value, resourceFilename, resourceExtension);

                                    FileSystemRepositoryManager.CreateDirectoryIfNotExist(destinationPath, false);

                                    if (!File.Exists(destinationFile))
                                    {
                                        File.Copy(resourceUri.LocalPath, destinationFile, true);
                                    }


                                    // update resource value
                                    var valueReference = Uri.UnescapeDataString(baseUri.MakeRelativeUri(new Uri(destinationFile, UriKind.Absolute)).ToString());
                                    // The escaping that MakeRelativeUri adds is undone, so a name
                                    // with spaces is stored with spaces, not as %20.
                                    descriptive.SetAttributeValue("value", valueReference);
                                }
                            }
                        }

                        var arTarget = descriptive.Attribute("artarget_value");
                        // The AR target is handled apart from the layer value and goes under
                        // resources_byPath/ARTarget/<artarget_type>.
                        if (arTarget != null)
                        {
                            var arTargetResourceType = descriptive.Attribute("artarget_reference_type");
                            if (arTargetResourceType != null && arTargetResourceType.Value == ItemReferenceType.Path.ToString())
                            {
                                var type = descriptive.Attribute("artarget_type");
                                if (type != null)
                                {
                                    var arTargetUri = new Uri(arTarget.Value, Path.IsPathRooted(arTarget.Value) ? UriKind.Absolute : UriKind.RelativeOrAbsolute);
                                    if (arTargetUri.IsAbsoluteUri)
                                    {
                                        var resourceFilename = Path.GetFileNameWithoutExtension(arTarget.Value);
                                        var resourceExtension = Path.GetExtension(arTarget.Value);

                                        // make folder
                                        var destinationPath = FileSystemRepositoryInfo.ComposeDestinationPath(resourcesDirectory.FullName, Path.Combine("ARTarget", type.Value));
                                        var destinationFile = FileSystemRepositoryInfo.ComposeDestinationFile(resourcesDirectory.FullName, Path.Combine("ARTarget", type.Value), resourceFilename, resourceExtension);

                                        FileSystemRepositoryManager.CreateDirectoryIfNotExist(destinationPath, false);

                                        if (!File.Exists(destinationFile))
                                        {
                                            File.Copy(arTargetUri.LocalPath, destinationFile, true);
                                        }

                                        // update resource value
                                        var valueReference = Uri.UnescapeDataString(baseUri.MakeRelativeUri(new Uri(destinationFile, UriKind.Absolute)).ToString());
                                        // Only the attribute on the copy of the tree is changed.
                                        // The Procedure object keeps its absolute paths.
                                        arTarget.Value = valueReference;
                                    }
                                }
                            }
                        }
                    }


                    // save it
                    XDocument doc = new XDocument();
                    doc.Add(root);
                    // The XML is written only after every resource has been copied. A failed copy
                    // leaves no XML file.
                    doc.Save(fileSystemInfo.ComposeFile());
                }
                catch (Exception ex)
                {
                    result.ReturnCode = ReturnCode.CANNOT_DO_OPERATION;
                    result.ReturnMessage = ex.Message;
                }
            }
            else
            {
                // A null instance reaches this branch and throws NullReferenceException at
                // GetType.
                result.ReturnCode = ReturnCode.INVALID_FORMAT;
                result.ReturnMessage = string.Format("Not enable to export type: {0}", instance.GetType().FullName);
                return result;
            }
            return result;
        }

        // Get all elements
        public IEnumerable<RepositoryInfo> GetElements()
        {
            return GetElements(() =>
            {
                RepositoryInfo registered;
                return RepositoryManager.TryGetRepositoryInfo<Procedure>(out registered) ? registered : null;
            });
        }

        /// <summary>
        /// Lists the procedure files in the folder of the repository info the function gives, for
        /// example a FileSystemRepositoryInfo of a package folder; GetElements() gives the one
        /// registered for Procedure. The infos returned carry the same data area and path.
        /// </summary>
        public IEnumerable<RepositoryInfo> GetElements(Func<RepositoryInfo> filterFunction)
        {
            // create a collector
            List<RepositoryInfo> repos = new List<RepositoryInfo>();
            
            // get repository info for Procedure
            RepositoryInfo repo = filterFunction();
            // When the function gives no repository info (none is registered for Procedure), or it
            // is not file-system based, the result is an empty list, not an error.
            if (repo != null)
            {
                // get file system information for the Procedure
                var fileSystemRepo = repo as FileSystemRepositoryInfo;
                if (fileSystemRepo != null)
                {
                    // look for all file with specified extension on the path provided
                    var path = fileSystemRepo.ComposePath();

                    // if path does not exists fo something wrong
                    if (Directory.Exists(path))
                    {

                        // The pattern is "*" followed by FileExtension, for example "*.xml".
                        // Directory.GetFiles also matches longer extensions that begin with the
                        // same three letters.
                        var files = Directory.GetFiles(path, string.Format("*{0}", fileSystemRepo.FileExtension));

                        // convert founded procedures on file into our repository informaton
                        foreach (var f in files)
                        {
                            // The name is expected in the form "<ID>_$_<name>" as written by Save.
                            // A file without the separator is not a saved procedure and is skipped.
                            var parts = Path.GetFileNameWithoutExtension(f).Split(new string[] { "_$_" }, StringSplitOptions.None);
                            if (parts.Length < 2)
                                continue;
                            var fileName = Path.GetFileNameWithoutExtension(f);

                            // FileName keeps the whole stem so the file can be found again; Name
                            // keeps only the second part.
                            repos.Add(new FileSystemRepositoryInfo(fileSystemRepo.Data)
                            {
                                // same folder
                                Path = fileSystemRepo.Path,
                                // id
                                ID = parts[0],
                                // file name
                                FileName = fileName,
                                // name
                                Name = parts[1],
                                // creation date
                                CreationDate = File.GetCreationTime(f),
                                // file extesion
                                FileExtension = fileSystemRepo.FileExtension
                            });
                        }
                    }
                }
            }

            // done...
            return repos;
        }
        #endregion
    }
}
