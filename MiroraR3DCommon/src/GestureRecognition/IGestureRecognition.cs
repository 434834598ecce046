/*
 * Describes a gesture detector that is set up from a string dictionary, switched on and off with
 * StartDetect and StopDetect, and raises GestureDetected. A separate read-only shape exposes a
 * detected gesture's ids and its timestamp as a string.
 */
namespace Mirora.R3D.Common.GestureRecognition
{
    public interface IGestureRecognition
    {
        event System.EventHandler GestureDetected;
        MethodResult Initialize(System.Collections.Generic.Dictionary<string, string> configurationParameters);
        MethodResult Dispose();
        MethodResult StartDetect();
        MethodResult StopDetect();
    }

    public interface IGestureDetectedEvent
    {
        string EventId { get; }
        string GestureId { get; }
        string SourceId { get; }
        string Timestamp { get; }
    }
}
