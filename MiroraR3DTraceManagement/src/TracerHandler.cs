/*
 * Base for Logger and Auditer. It owns one XmlTracer: Initialize creates it from the "name"
 * setting, and Dispose and Flush forward to it. Dispose closes the session but keeps the object,
 * so a later Initialize returns PLUGIN_ALREADY_INITIALIZED and a handler cannot be reopened.
 */
namespace Mirora.R3D.TraceManagement
{
    using System.Collections.Generic;
    using Mirora.R3D.Common;
    using Mirora.R3D.Common.Tracers;

    public class TracerHandler : ITracerHandler
    {
        protected XmlTracer _tracer = null;
        public MethodResult Initialize(Dictionary<string, string> configParameters)
        {
            if (_tracer == null)
            {
                string name;

                if (configParameters.TryGetValue("name", out name))
                {
                    // _tracer is set before CreateSession runs. If the session fails, for example
                    // on a name that is not a valid XML element name, later Initialize calls
                    // return PLUGIN_ALREADY_INITIALIZED and other calls get SESSION_CLOSED.
                    _tracer = new XmlTracer();
                    return _tracer.CreateSession(name);
                }
                else
                    return new MethodResult((int)ErrorCode.INVALID_PARAMETER, "Name parameter not found");

            }
            return new MethodResult((int)ErrorCode.PLUGIN_ALREADY_INITIALIZED, ErrorCode.PLUGIN_ALREADY_INITIALIZED.ToDescriptionString());
        }

        /// <summary>
        /// After this the tracer object remains; calls through it return SESSION_CLOSED.
        /// </summary>
        public MethodResult Dispose()
        {
            if (_tracer != null)
            {
                return _tracer.CloseSession();
            }

            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        public MethodResult Flush(string path)
        {
            if (_tracer != null)
            {
                // path is a directory: the file written there is the session name plus ".xml",
                // with the internal attributes stripped.
                return _tracer.Save(path);
            }
            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }
    }
}
