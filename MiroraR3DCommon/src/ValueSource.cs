namespace Mirora.R3D.Common
{
    /// <summary>
    /// GetValue returns only a success flag, so a value it finds can reach the caller only through
    /// the settable members of the argument.
    /// </summary>
    public abstract class ValueSourceProvider
    {
        /// <summary>
        /// Gets the value given the value source.
        /// </summary>
        /// <returns>The value source.</returns>
        /// <param name="valueSource">Value source.</param>
        public abstract bool GetValue(ValueSource valueSource);
    }

    /// <summary>
    /// A plain holder with no validation. Type, Value and ID can be set independently of each
    /// other.
    /// </summary>
    public class ValueSource
    {
        /// <summary>
        /// The type of value's source
        /// </summary>
        public ValuesSourceType Type
        {
            get;
            set;
        }

        /// <summary>
        /// Value of the source
        /// </summary>
        public string Value
        {
            get;
            set;
        }

        /// <summary>
        /// ID of the source (used if the type is not ManualValue)
        /// </summary>
        public string ID
        {
            get;
            set;
        }
    }
}
