using System.Collections.Generic;

namespace Mirora.R3D.Common.Tracers
{
    /// <summary>
    /// Public interface for the Tracers
    /// The Manager is open to be expanded
    /// Trace behaviour and destination is defined on an Trace.xml file described further below on this documentation
    /// </summary>
    public interface ILogManager
    {
        IAudit MainAudit { get; }
        ILog MainLog { get; }
        /// <summary>
        /// The new() constraint lets the manager construct the tracer itself. OpenTracer lacks it
        /// because it returns an existing one.
        /// </summary>
        MethodResult CreateTracer<T>(string name, out T tracer) where T : class, ITracerHandler, new();
        MethodResult OpenTracer<T>(string name, out T tracer) where T : class, ITracerHandler;
        /// <summary>
        /// Tracers are identified by name across create, open and delete.
        /// </summary>
        MethodResult DeleteTracer(string name);

        MethodResult Initialize(Dictionary<string, string> settings);
        MethodResult Dispose();
    }
}
