namespace Mirora.R3D.Common.Tracers
{
    /// <summary>
    /// Public interface for the Traces. Traces can be used through this interface
    /// </summary>
    public interface ITrace
    {
        /// <summary>
        /// A session must exist before traces are begun. The SESSION_* and NODE_* error codes cover
        /// misuse.
        /// </summary>
        MethodResult CreateSession(string sessionName);
        MethodResult CloseSession();
        /// <summary>
        /// EndTrace closes by name, not by the returned id.
        /// </summary>
        MethodResult BeginTrace(string name, bool allowChilds, out string id);
        MethodResult EndTrace(string name);
        MethodResult Trace(string traceName, string message);
        /// <summary>
        /// Nests a trace under an existing parent, found by name.
        /// </summary>
        MethodResult TraceIn(string parentTraceName, string traceName, string message);
        MethodResult Save(string path);
        MethodResult GetTraceXml(out string auditXml);
    }
}
