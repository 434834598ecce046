namespace Mirora.R3D.Common
{
    /// <summary>
    /// Represents a condition operator
    /// </summary>
    public class Operator
    {
        /// <summary>
        /// The symbol of the operator
        /// </summary>
        private string symbol;
        /// <summary>
        /// Free text, not checked against any list. Condition.TryParse fills it from the middle
        /// token, so it must hold no spaces.
        /// </summary>
        public string Symbol
        {
            get
            {
                return symbol;
            }
            set
            {
                if (symbol != value)
                {
                    symbol = value;
                }
            }
        }

        public override string ToString()
        {
            return Symbol;
        }
    }
}
