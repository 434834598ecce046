namespace Mirora.R3D.LinkSmartDevices.Polling
{
    /// <summary>
    /// A source a polling manager reads every Interval milliseconds.
    /// </summary>
    public interface IPoller
    {
        int Interval { get; }

        object GetResult();
    }
}
