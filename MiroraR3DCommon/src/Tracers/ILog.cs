namespace Mirora.R3D.Common.Tracers
{
    /// <summary>
    /// Public interface for the Loh3D. Log can be used through this interface
    /// </summary>
    public interface ILog : ITracerHandler
    {
        /// <summary>
        /// Each severity has its own method instead of a level parameter.
        /// </summary>
        MethodResult LogInformation(string message);
        MethodResult LogWarning(string message);
        MethodResult LogError(string message);
    }
}
