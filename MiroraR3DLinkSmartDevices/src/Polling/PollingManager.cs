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
        private Thread _pollingThread;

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
                    // A Stop before this Start left the event set.
                    _shutdownEvent.Reset();
                    _pollingThread = new Thread(InternalPolling);
                    _pollingThread.Start();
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
            // interval after Start. A thread a Stop left mid-reading ends once a later Start has
            // replaced it.
            while (!_shutdownEvent.WaitOne(_poller.Interval, true) && _pollingThread == Thread.CurrentThread)
            {
                var data = _poller.GetResult();
                // Observers run on the polling thread.
                NotifyObservers(data);
            }
        }

        private event Action<object> PollingObservers;

        private void NotifyObservers(object data)
        {
            Action<object> observers = PollingObservers;
            if (observers != null)
            {
                observers(data);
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
                Stop();
                // The wait handle is released once the polling thread has ended, unless an
                // observer disposes the manager from that thread.
                if (_pollingThread != Thread.CurrentThread)
                {
                    _pollingThread?.Join();
                    _shutdownEvent.Dispose();
                }
                PollingObservers = null;
            }
        }
    }
}
