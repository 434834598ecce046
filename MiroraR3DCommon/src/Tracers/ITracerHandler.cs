using System.Collections.Generic;

namespace Mirora.R3D.Common.Tracers
{
    /// <summary>
    /// Public interface for the Tracers
    /// The Manager is open to be expanded
    /// Trace behaviour and destination is defiend on an Trace.xml file described further below on this documentation
    /// </summary>
    public interface ITracerHandler
    {
        /// <summary>
        /// The shared lifecycle of audit and log handlers: initialize, flush, dispose.
        /// </summary>
        MethodResult Initialize(Dictionary<string, string> configParameters);
        MethodResult Dispose();
        /// <summary>
        /// Flush writes to the given path on each call.
        /// </summary>
        MethodResult Flush(string path);
    }
}
