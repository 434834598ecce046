/*
 * Holds a comparison between two operands joined by an operator symbol, plus a flag that marks the
 * comparison as something to wait for. ToFunction and TryParse form a round trip through a
 * space-separated text form. Each operand in that form is written by Operand.ToFunction and read
 * back by Operand.TryParse. ToExpression and ToString give readable forms for display.
 */
namespace Mirora.R3D.Common
{
    /// <summary>
    /// Represents a condition
    /// </summary>
    public class Condition
    {
        /// <summary>
        /// The left operand
        /// </summary>
        private Operand leftOperand;

        /// <summary>
        /// Condition operator
        /// </summary>
        private Operator conditionOperator;

        /// <summary>
        /// The right operand
        /// </summary>
        private Operand rightOperand;

        /// <summary>
        /// When <c>true</c> the condition is waited for
        /// </summary>
        private bool _waitUntil;
        public Operand LeftOperand
        {
            get
            {
                return leftOperand;
            }
            set
            {
                if (leftOperand != value)
                {
                    leftOperand = value;
                }
            }
        }

        public Operator Operator
        {
            get
            {
                return conditionOperator;
            }
            set
            {
                if (conditionOperator != value)
                {
                    conditionOperator = value;
                }
            }
        }

        public Operand RightOperand
        {
            get
            {
                return rightOperand;
            }
            set
            {
                if (rightOperand != value)
                {
                    rightOperand = value;
                }
            }
        }

        public bool WaitUntil
        {
            get
            {
                return _waitUntil;
            }
            set
            {
                _waitUntil = value;
            }
        }

        /// <summary>
        /// Converts the condition to a function string
        /// </summary>
        public string ToFunction()
        {
            // Writes four space-separated tokens; for example a manual 5, operator ">", a setting
            // keyed Temp and a set wait flag give "M_5 > S_Temp W_True", because bool.ToString
            // yields "True".
            return string.Format("{0} {1} {2} W_{3}", LeftOperand.ToFunction(), Operator.Symbol, RightOperand.ToFunction(), WaitUntil.ToString());
        }

        /// <summary>
        /// Converts the condition to a simple expression without sources
        /// </summary>
        public string ToExpression()
        {
            // Uses the operands' raw values with no prefixes, so operands parsed from S_ or D_
            // tokens, which only set the key, show nothing for their value.
            return string.Format("{0} {1} {2}", LeftOperand.Value, Operator.Symbol, RightOperand.Value);
        }

        public override string ToString()
        {
            // Unlike ToFunction and ToExpression, which dereference both operands, this tolerates
            // missing operands by printing placeholder text.
            string expression = WaitUntil ? "Wait until " : "";

            expression += string.Format("{0} {1} {2}",
                                        LeftOperand == null ? "LO_UNKNOWN" : LeftOperand.ToString(),
                                        Operator,
                                        RightOperand == null ? "RO_UNKNOWN" : RightOperand.ToString());

            return expression;
        }

        /// <summary>
        /// Evaluates the string
        /// </summary>
        public static bool TryParse(string stringToEvaluate, out Condition condition)
        {
            bool toReturn = true;

            // A condition is always handed back, even when parsing fails, so callers must check
            // the returned flag before using it.
            condition = new Condition();

            // Splitting on single spaces means each operand must be one space-free token, which is
            // why Operand.ToFunction writes descriptions with underscores; the fourth token, the
            // wait flag, is optional.
            string[] tokens = stringToEvaluate.Split(new string[] { " " }, System.StringSplitOptions.None);

            if (tokens.Length == 3 || tokens.Length == 4)
            {
                // The non-short-circuit &= lets every later part still be parsed and assigned
                // after an earlier failure, while any single failure leaves the result false.
                if (toReturn &= Operand.TryParse(tokens[0], out Operand leftOperand))
                {
                    condition.LeftOperand = leftOperand;
                }

                // The operator symbol is taken as it stands, with no check against a known set.
                condition.Operator = new Operator { Symbol = tokens[1] };

                if (toReturn &= Operand.TryParse(tokens[2], out Operand rightOperand))
                {
                    condition.RightOperand = rightOperand;
                }

                if (tokens.Length == 4)
                {
                    string waitUntilString = tokens[3];
                    bool waitUntilBool = false;

                    // Removes W_ so "W_True" parses as true; any other text makes the whole parse
                    // fail, though the operands already parsed stay assigned.
                    if (toReturn &= bool.TryParse(waitUntilString.Replace("W_", ""), out waitUntilBool))
                    {
                        condition.WaitUntil = waitUntilBool;
                    }
                }
            }
            else
            {
                toReturn = false;
            }

            return toReturn;
        }
    }
}
