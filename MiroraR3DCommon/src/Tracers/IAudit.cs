namespace Mirora.R3D.Common.Tracers
{
    /// <summary>
    /// Public interface for the Audit. The Audit can be used through this interface
    /// </summary>
    public interface IAudit : ITracerHandler
    {
        /// <summary>
        /// The returned eventId identifies the event in StopEvent and TraceEventInfo.
        /// allowChildEvents controls whether nested entries are permitted.
        /// </summary>
        MethodResult StartEvent(string name, bool allowChildEvents, out string eventId);
        MethodResult StopEvent(string eventId);
        MethodResult TraceEventInfo(string parentEventId, string name, string message);
        MethodResult TraceInfo(string name, string message);
        /// <summary>
        /// Returns the accumulated audit as an XML string.
        /// </summary>
        MethodResult GetAuditXml(out string auditXml);
    }
}
