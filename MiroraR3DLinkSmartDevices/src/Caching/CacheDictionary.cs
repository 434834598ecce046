using System;
using System.Collections.Generic;

namespace Mirora.R3D.LinkSmartDevices.Caching
{
    /// <summary>
    /// Thread-safe dictionary whose values stay valid for a fixed period after they were added.
    /// Adding a key again overwrites the value and restarts its period.
    /// </summary>
    public class CacheDictionary<T>
    {
        private readonly TimeSpan _validity;
        private readonly Dictionary<string, KeyValuePair<DateTime, T>> _items = new Dictionary<string, KeyValuePair<DateTime, T>>();

        public CacheDictionary(TimeSpan validity)
        {
            _validity = validity;
        }

        public void Add(string key, T value)
        {
            lock (_items)
            {
                _items[key] = new KeyValuePair<DateTime, T>(DateTime.UtcNow + _validity, value);
            }
        }

        /// <summary>
        /// Returns the default of T for a key never added or whose value has expired; an expired
        /// entry is dropped.
        /// </summary>
        public T Get(string key)
        {
            lock (_items)
            {
                KeyValuePair<DateTime, T> item;
                if (_items.TryGetValue(key, out item))
                {
                    if (item.Key > DateTime.UtcNow)
                    {
                        return item.Value;
                    }
                    _items.Remove(key);
                }
                return default(T);
            }
        }
    }
}
