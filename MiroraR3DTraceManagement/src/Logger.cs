/*
 * Writes one-line log entries into the base tracer's XML session, with the level as the element
 * name ("error", "information" or "warning"). Each entry is a closed leaf appended at the current
 * insertion point, so it nests inside any open trace that allows children.
 */
namespace Mirora.R3D.TraceManagement
{
    using Mirora.R3D.Common;
    using Mirora.R3D.Common.Tracers;

    public class Logger : TracerHandler, ILog
    {
        public MethodResult LogError(string message)
        {
            if (_tracer != null)
            {
                return _tracer.Trace("error", message);
            }
            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        public MethodResult LogInformation(string message)
        {
            if (_tracer != null)
            {
                return _tracer.Trace("information", message);
            }
            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }

        public MethodResult LogWarning(string message)
        {
            if (_tracer != null)
            {
                return _tracer.Trace("warning", message);
            }
            return new MethodResult((int)ErrorCode.PLUGIN_UNINITIALIZED, ErrorCode.PLUGIN_UNINITIALIZED.ToDescriptionString());
        }
    }
}
