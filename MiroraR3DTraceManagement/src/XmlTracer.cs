/*
 * Keeps an in-memory XML document per session, with a root element named after the session, and
 * grows it into a tree of trace elements. Each element carries three bookkeeping attributes: a
 * generated id, open and allowChilds. BeginTrace and Trace append at the deepest open element that
 * allows children, found by FindLastNestedOpenNode; TraceIn and EndTrace look an element up by id.
 * Save and GetTraceXml output a copy with all attributes stripped. Each public method runs under
 * one lock and returns SESSION_CLOSED unless CreateSession has succeeded and CloseSession has not
 * run since.
 */
namespace Mirora.R3D.TraceManagement
{
    using System;
    using System.Xml;
    using Mirora.R3D.Common;
    using Mirora.R3D.Common.Tracers;

    public class XmlTracer : ITrace
    {
        /// <summary>
        /// Used by Persist to build the file name; emptied when the session closes.
        /// </summary>
        private string _sessionName;
        /// <summary>
        /// Null means the session is closed; IsSessionOpen tests only this field.
        /// </summary>
        private XmlDocument _xmlDoc;
        /// <summary>
        /// Every public method takes this lock, and the private helpers run only inside those
        /// calls.
        /// </summary>
        private object _lockObj = new object();

        private bool IsSessionOpen()
        {
            return _xmlDoc != null;
        }

        /// <summary>
        /// Walks down the single open, child-allowing element at each level. With none, the current
        /// node is the insertion point; with more than one, null, which callers report as
        /// XMLDOC_MALFORMED.
        /// </summary>
        private XmlNode FindLastNestedOpenNode(XmlNode root)
        {
            // The "./" path matches only direct children of root. Closed events and entries, which
            // are written with open="false" and allowChilds="false", never match.
            var nodes = root.SelectNodes(@"./*[@open='true' and @allowChilds='true']");

            if (nodes.Count == 0)
                return root;

            if (nodes.Count > 1)
                return null;

            // Example: root holds event A, and A holds event B, both open and allowing children.
            // Root matches only A; A has children, so the search recurses into A, matches only B,
            // and B has no children, so B is returned. If B held only closed entries, the
            // recursion would find no match and return B too.
            return (nodes[0].HasChildNodes) ? FindLastNestedOpenNode(nodes[0]) : nodes[0];
        }

        private XmlNode CreateNode(string name, string id, bool open, bool allowChilds, string value = "")
        {
            XmlNode node = null;

            // name becomes the element name, so a trace name that is not a valid XML name throws
            // here; the public callers catch it as EXCEPTION.
            node = _xmlDoc.CreateElement(name);

            XmlAttribute attrId = _xmlDoc.CreateAttribute("id");
            attrId.Value = id;
            node.Attributes.Append(attrId);

            XmlAttribute attrOpen = _xmlDoc.CreateAttribute("open");
            // bool.ToString gives "True" or "False". It is lowered to match the 'true' literal in
            // the XPath and the "true" test in TraceIn.
            attrOpen.Value = open.ToString().ToLower();
            node.Attributes.Append(attrOpen);

            XmlAttribute attrAllow = _xmlDoc.CreateAttribute("allowChilds");
            attrAllow.Value = allowChilds.ToString().ToLower();
            node.Attributes.Append(attrAllow);

            // An empty value leaves the element without text, which is how BeginTrace creates
            // events.
            if (value != string.Empty)
                node.InnerText = value;

            return node;
        }

        private XmlNode FindNodeById(string id)
        {
            // Linear scan in document order over every element that has an id; the first match
            // wins. The root has no id, so it is never found, and a null id matches nothing.
            foreach (XmlNode node in _xmlDoc.SelectNodes(".//*[@id]"))
            {
                if (node.Attributes["id"].Value == id)
                    return node;
            }
            return null;
        }

        private bool Persist(string path, bool clearAttributes)
        {
            XmlDocument persistDoc = null;

            // Example: path "logs" and session "Main" give the file Main.xml inside logs.
            string fileName = System.IO.Path.Combine(path, _sessionName + ".xml");

            if (clearAttributes)
            {
                // A clone, so that stripping attributes leaves the live document's open and
                // allowChilds flags intact, since those drive where entries are inserted.
                persistDoc = (XmlDocument)_xmlDoc.Clone();

                var nodeListBody = persistDoc.SelectNodes(@".//*");
                foreach (XmlElement item in nodeListBody)
                    item.Attributes.RemoveAll();
            }

            try
            {
                if (clearAttributes)
                    //Persisto senza attributi iterni
                    persistDoc.Save(fileName);
                else
                    //Persisto con attributi interni
                    _xmlDoc.Save(fileName);

            }
            catch (XmlException)
            {
                return false;
            }

            return true;
        }

        public MethodResult CreateSession(string sessionName)
        {
            lock (_lockObj)
            {
                // An open session must be closed before it can be created again.
                if (IsSessionOpen())
                    return new MethodResult((int)ErrorCode.SESSION_OPEN, ErrorCode.SESSION_OPEN.ToDescriptionString());

                try
                {
                    // The session name becomes the root element name; an invalid XML name makes
                    // CreateElement throw, and the session is left closed.
                    _xmlDoc = new XmlDocument();

                    _sessionName = sessionName;

                    XmlDeclaration xmldecl;
                    xmldecl = _xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);

                    XmlElement root = _xmlDoc.CreateElement(_sessionName);
                    _xmlDoc.AppendChild(root);

                    // The declaration is inserted before the root so it is the first node of the
                    // saved file. GetTraceXml returns only the root element's markup, so the
                    // declaration is not in its output.
                    _xmlDoc.InsertBefore(xmldecl, root);
                }
                catch (Exception ex)
                {
                    _xmlDoc = null;
                    return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
                }

                return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
            }
        }

        public MethodResult CloseSession()
        {
            lock (_lockObj)
            {
                if (IsSessionOpen())
                {
                    // Dropping the document discards every entry, so Save must run first to keep
                    // them.
                    _xmlDoc = null;
                    _sessionName = string.Empty;

                    return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                }

                return new MethodResult((int)ErrorCode.SESSION_CLOSED, ErrorCode.SESSION_CLOSED.ToDescriptionString());
            }
        }

        public MethodResult BeginTrace(string name, bool allowChilds, out string id)
        {

            id = string.Empty;

            lock (_lockObj)
            {
                if (IsSessionOpen())
                {
                    try
                    {
                        // "N" format: 32 hex digits with no hyphens.
                        id = Guid.NewGuid().ToString("N");
                        var startNode = CreateNode(name, id, true, allowChilds);

                        var root = FindLastNestedOpenNode(_xmlDoc.DocumentElement);
                        // On this failure the out id already holds the new id, even though no
                        // element was added.
                        if (root == null)
                            return new MethodResult((int)ErrorCode.XMLDOC_MALFORMED, ErrorCode.XMLDOC_MALFORMED.ToDescriptionString());

                        root.AppendChild(startNode);

                        return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                    }
                    catch (Exception ex)
                    {
                        return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
                    }
                }

                return new MethodResult((int)ErrorCode.SESSION_CLOSED, ErrorCode.SESSION_CLOSED.ToDescriptionString());
            }

        }

        public MethodResult EndTrace(string id)
        {
            lock (_lockObj)
            {
                if (IsSessionOpen())
                {
                    try
                    {
                        var trace = FindNodeById(id);
                        if (trace != null)
                        {
                            XmlAttribute atOpen = null;
                            // Only this element's flag changes. Open events inside it keep their
                            // flags, but the search no longer passes through this element.
                            // Example: with root, then A, then B all open, EndTrace(A) makes the
                            // next Trace land directly under root. Ending an already closed event
                            // returns SUCCESS again.
                            if ((atOpen = trace.Attributes["open"]) != null) atOpen.Value = "false";
                            return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                        }
                        return new MethodResult((int)ErrorCode.NODE_NOT_FOUND, ErrorCode.NODE_NOT_FOUND.ToDescriptionString());
                    }
                    catch (Exception ex)
                    {
                        return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
                    }
                }

                return new MethodResult((int)ErrorCode.SESSION_CLOSED, ErrorCode.SESSION_CLOSED.ToDescriptionString());
            }

        }

        public MethodResult Trace(string traceName, string message)
        {

            lock (_lockObj)
            {
                if (IsSessionOpen())
                {
                    try
                    {

                        var root = FindLastNestedOpenNode(_xmlDoc.DocumentElement);
                        if (root == null)
                            return new MethodResult((int)ErrorCode.XMLDOC_MALFORMED, ErrorCode.XMLDOC_MALFORMED.ToDescriptionString());

                        var id = Guid.NewGuid().ToString("N");
                        // The entry is closed and disallows children, so it never becomes an
                        // insertion point. message becomes its text content.
                        var entryNode = CreateNode(traceName, id, false, false, message);

                        root.AppendChild(entryNode);

                        return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                    }
                    catch (Exception ex)
                    {
                        return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
                    }
                }
                return new MethodResult((int)ErrorCode.SESSION_CLOSED, ErrorCode.SESSION_CLOSED.ToDescriptionString());
            }

        }

        public MethodResult TraceIn(string parentTraceId, string traceName, string message)
        {

            lock (_lockObj)
            {

                if (IsSessionOpen())
                {
                    try
                    {
                        var trace = FindNodeById(parentTraceId);
                        if (trace != null)
                        {

                            XmlAttribute atOpen = null;
                            if ((atOpen = trace.Attributes["open"]) != null)
                            {
                                // The parent's open flag must be exactly "true". Its allowChilds
                                // flag is not checked, so an event begun with allowChilds false
                                // still accepts entries here.
                                if (atOpen.Value != "true")
                                    return new MethodResult((int)ErrorCode.NODE_CLOSED, ErrorCode.NODE_CLOSED.ToDescriptionString());
                            }
                            else
                                return new MethodResult((int)ErrorCode.OPEN_ATTRIBUTE_NOT_FOUND, ErrorCode.OPEN_ATTRIBUTE_NOT_FOUND.ToDescriptionString());

                            var id = Guid.NewGuid().ToString("N");
                            var entryNode = CreateNode(traceName, id, false, false, message);
                            trace.AppendChild(entryNode);

                            return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                        }
                        return new MethodResult((int)ErrorCode.PARENT_NODE_NOT_FOUND, ErrorCode.PARENT_NODE_NOT_FOUND.ToDescriptionString());
                    }
                    catch (Exception ex)
                    {
                        return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
                    }
                }

                return new MethodResult((int)ErrorCode.SESSION_CLOSED, ErrorCode.SESSION_CLOSED.ToDescriptionString());
            }
        }

        public MethodResult Save(string path)
        {
            lock (_lockObj)
            {
                if (IsSessionOpen())
                {
                    try
                    {
                        // The attributes are stripped before writing, and a false result from
                        // Persist becomes INVALID_PATH.
                        return (Persist(path, true) ? new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString()) : new MethodResult((int)ErrorCode.INVALID_PATH, ErrorCode.INVALID_PATH.ToDescriptionString()));
                    }
                    catch (Exception ex)
                    {
                        return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
                    }
                }

                return new MethodResult((int)ErrorCode.SESSION_CLOSED, ErrorCode.SESSION_CLOSED.ToDescriptionString());
            }
        }

        public MethodResult GetTraceXml(out string auditXml)
        {

            auditXml = null;

            lock (_lockObj)
            {
                if (IsSessionOpen())
                {
                    try
                    {
                        XmlDocument cloneDoc = null;

                        // The clone keeps the live attributes intact while the copy is stripped.
                        cloneDoc = (XmlDocument)_xmlDoc.Clone();
                        var nodeListBody = cloneDoc.SelectNodes(@".//*");
                        foreach (XmlElement item in nodeListBody)
                            item.Attributes.RemoveAll();

                        // For a session with no entries, the result is just the empty root
                        // element, such as "<Main />".
                        if (string.IsNullOrEmpty(auditXml = cloneDoc.DocumentElement.OuterXml))
                            return new MethodResult((int)ErrorCode.TRACE_NODE_EMPTY, ErrorCode.TRACE_NODE_EMPTY.ToDescriptionString());

                        return new MethodResult((int)ErrorCode.SUCCESS, ErrorCode.SUCCESS.ToDescriptionString());
                    }
                    catch (Exception ex)
                    {
                        return new MethodResult((int)ErrorCode.EXCEPTION, ex.ToString());
                    }
                }

                return new MethodResult((int)ErrorCode.SESSION_CLOSED, ErrorCode.SESSION_CLOSED.ToDescriptionString());
            }
        }

    }
}
