using System;
using System.Threading;

namespace Mirora.R3D.LinkSmartDevices.Polling
{
    internal class PollingManager : IPollingManager, IDisposable
    {
        private readonly IPoller _poller;
        private readonly ManualResetEvent _shutdownEvent = new ManualResetEvent(false);
        private readonly object _syncObj = new object();

        private bool _isPollingActivated;

        public PollingManager(IPoller poller)
        {
            _poller = poller;
        }

        public void Start()
        {
            lock (_syncObj)
            {
                if (!_isPollingActivated)
                {
                    var t = new Thread(InternalPolling);
                    t.Start();
                    // Setting the flag under the lock means concurrent Start calls create only one
                    // polling thread.
                    _isPollingActivated = true;
                }
            }
        }

        public void Stop()
        {
            lock (_syncObj)
            {
                if (_isPollingActivated)
                {
                    // Stop returns without waiting for the thread to exit.
                    _shutdownEvent.Set();
                    _isPollingActivated = false;
                }
            }
        }

        private void InternalPolling()
        {
            // WaitOne returns true once Stop sets the event, which ends the loop; otherwise it
            // times out after Interval and a reading is taken, so the first reading comes one
            // interval after Start.
            while (!_shutdownEvent.WaitOne(_poller.Interval, true))
            {
                var data = _poller.GetResult();
                // Observers run on the polling thread.
                NotifyObservers(data);
            }
        }

        private event Action<object> PollingObservers;

        private void NotifyObservers(object data)
        {
            if (PollingObservers != null)
            {
                PollingObservers(data);
            }
        }

        public void SubscribeForPollingUpdates(Action<object> observer)
        {
            PollingObservers += observer;
        }

        public void UnsubscribeFromPollingUpdates(Action<object> observer)
        {
            PollingObservers -= observer;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                PollingObservers = null;
            }
        }
    }
}
