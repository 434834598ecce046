using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Mirora.R3D.Common
{
    /// <summary>
    /// Represents an dynamic object for tag functions, process variables, conditions and results of these two classes
    /// </summary>
    public abstract class DynamicObject
    {
        /// <summary>
        /// The collection of dynamic properties as a dictionary of <see cref="string"/> and <see cref="object"/>
        /// </summary>
        private readonly Dictionary<string, object> properties;

        public IEnumerable<KeyValuePair<string, object>> Properties
        {
            get
            {
                return properties;
            }
        }

        public IEnumerable<string> PropertyKeys
        {
            get
            {
                return properties.Keys;
            }
        }

        public IEnumerable<object> PropertyValues
        {
            get
            {
                return properties.Values;
            }
        }

        public int PropertiesCount
        {
            get
            {
                return properties.Count;
            }
        }
        /// <summary>
        /// Gets or sets a named value.
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public object this[string name]
        {
            get
            {
                // A missing name gives null instead of throwing, the same as a stored null.
                if (!PropertyKeys.Contains(name))
                {
                    return null;
                }

                return properties[name];
            }
            set
            {
                // Adds the name if it is absent, otherwise overwrites it.
                properties[name] = value;
            }
        }

        public DynamicObject()
        {
            properties = new Dictionary<string, object>();
        }

        /// <summary>
        /// Clear all dynamic properties
        /// </summary>
        public virtual void ClearAllProperties()
        {
            try
            {
                // The key snapshot lets values be replaced inside the loop. Writing through the
                // dictionary while enumerating its live keys throws on this framework.
                foreach (string key in PropertyKeys.ToList())
                {
                    // A null value has no type and stays null.
                    var valueType = properties[key]?.GetType();

                    // Value types reset to their default, e.g. 0 or false, so typed reads keep
                    // working. Everything else becomes null.
                    if (valueType != null && IsValueType(valueType))
                    {
                        properties[key] = Activator.CreateInstance(valueType);
                    }
                    else
                    {
                        properties[key] = null;
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
        }

        public void ClearProperty(string propertyName)
        {
            if (PropertyKeys.Contains(propertyName))
            {
                // Sets null even for value-typed entries, unlike ClearAllProperties. An unknown
                // name is ignored.
                this[propertyName] = null;
            }
        }

        public T GetValue<T>([CallerMemberName] string propertyName = null)
        {
            properties.TryGetValue(propertyName, out object value);

            if (value != null)
            {
                // Missing or null entries give default(T). A stored value of another type throws
                // InvalidCastException, e.g. a boxed int 5 read as long.
                return (T)value;
            }

            return default(T);
        }

        public bool SetValue<T>(string propertyName, T value)
        {
            if (PropertyKeys.Contains(propertyName))
            {
                properties[propertyName] = value;
            }
            else
            {
                properties.Add(propertyName, value);
            }

            // Always true, since adding and overwriting both succeed.
            return true;
        }

        /// <summary>
        /// Sets the value of the calling property.
        /// </summary>
        public bool SetValue(object value, [CallerMemberName] string propertyName = null)
        {
            return SetValue<object>(propertyName, value);
        }

        /// <summary>
        /// Gets if an object is a value type, such as a numerical or boolean value
        /// </summary>
        private bool IsValueType(Type objectType)
        {
            return objectType.IsValueType;
        }
    }
}
