namespace Mirora.R3D.TraceManagement
{
    using System.Collections.Generic;
    using Mirora.R3D.Common.Tracers;

    /// <summary>
    /// Dictionary whose Sync methods share one lock; the inherited members take no lock, so shared
    /// access should go through the Sync methods only.
    /// </summary>
    public class CustomTracersDictionary : Dictionary<string, ITracerHandler>
    {
        private object _lockObj = new object();

        public void SyncAdd(string key, ITracerHandler value)
        {
            lock (_lockObj)
            {
                // Add throws on a duplicate or null key; the exception leaves the lock and reaches
                // the caller.
                this.Add(key, value);
            }
        }

        /// <summary>
        /// Returns null for an unknown key instead of throwing.
        /// </summary>
        public ITracerHandler SyncGet(string key)
        {
            lock (_lockObj)
            {
                ITracerHandler result = null;
                this.TryGetValue(key, out result);
                return result;
            }
        }

        public bool SyncDelete(string key)
        {
            lock (_lockObj)
            {
                return this.Remove(key);
            }
        }

        /// <summary>
        /// A copy of the values, so it can be walked while other threads add or delete.
        /// </summary>
        public List<ITracerHandler> SyncValues()
        {
            lock (_lockObj)
            {
                return new List<ITracerHandler>(this.Values);
            }
        }

        public void SyncClear()
        {
            lock (_lockObj)
            {
                this.Clear();
            }
        }
    }
}
