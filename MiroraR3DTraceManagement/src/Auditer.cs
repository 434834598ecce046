/*
 * Records nested audit events in the XmlTracer held by the base TracerHandler. StartEvent appends
 * an event element at the deepest open event that allows children and returns its generated id.
 * TraceEventInfo adds an entry under the event with that id, and TraceInfo adds one at the current
 * insertion point. StopEvent closes an event. GetAuditXml returns the tree with its bookkeeping
 * attributes removed.
 */
namespace Mirora.R3D.TraceManagement
{
    using Mirora.R3D.Common;
    using Mirora.R3D.Common.Tracers;

    /// <summary>
    /// Facade over one XmlTracer session for nested audit events; every call returns
    /// PLUGIN_UNINITIALIZED until Initialize has created the tracer.
    /// </summary>
    public class Auditer : TracerHandler, IAudit
    {
        public MethodResult StartEvent(string name, bool allowChildEvents, out string eventId)
        {
            eventId = string.Empty;
            if (_tracer != null)
            {
                // With allowChildEvents false, this event never becomes the insertion point, so
                // later TraceInfo entries land beside it; TraceEventInfo can still add into it
                // while it is open.
                return _tracer.BeginTrace(name, allowChildEvents, out eventId);
            }
            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        public MethodResult StopEvent(string eventId)
        {
            if (_tracer != null)
            {
                // Only this event is marked closed. Open events nested inside it can then no
                // longer be reached by TraceInfo, which starts its search from the root. An
                // unknown id gives NODE_NOT_FOUND.
                return _tracer.EndTrace(eventId);
            }
            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        public MethodResult TraceEventInfo(string parentEventId, string name, string message)
        {
            if (_tracer != null)
            {
                // Fails with NODE_CLOSED once StopEvent has run for parentEventId.
                return _tracer.TraceIn(parentEventId, name, message);
            }
            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        public MethodResult TraceInfo(string name, string message)
        {
            if (_tracer != null)
            {
                return _tracer.Trace(name, message);
            }
            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        public MethodResult GetAuditXml(out string auditXml)
        {
            auditXml = null;
            if (_tracer != null)
            {
                return _tracer.GetTraceXml(out auditXml);
            }
            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }
    }
}
