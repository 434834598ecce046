using System;

namespace Mirora.R3D.LinkSmartDevices.Polling
{
    /// <summary>
    /// Polls one source on its own thread and hands every reading to the observers.
    /// </summary>
    public interface IPollingManager
    {
        void Start();

        void Stop();

        void SubscribeForPollingUpdates(Action<object> observer);

        void UnsubscribeFromPollingUpdates(Action<object> observer);
    }
}
