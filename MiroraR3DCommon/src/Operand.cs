/*
 * Describes one side of a condition: where its value comes from (manual, setting, data provider or
 * unknown), together with its key, value and description. ToFunction encodes an operand as a
 * prefixed token (M_, S_, D_, U_) and TryParse decodes it. The Key setter splits the key on "|",
 * so a data-provider key can carry a forced value after the bar. ToString renders the operand for
 * display, and FormatValue builds the prefixed form of a bare value.
 */
namespace Mirora.R3D.Common
{
    /// <summary>
    /// Represents an operand
    /// </summary>
    public class Operand
    {
        /// <summary>
        /// Splitted key
        /// </summary>
        private string[] splittedKey;
        private string key;

        /// <summary>
        /// Primary key of the operand
        /// </summary>
        public string Key
        {
            get
            {
                return key;
            }
            set
            {
                if (key != value)
                {
                    key = value;
                    // The split is cached here so ClearKey and IsForcedValue don't re-split; for
                    // example "Pump1|M_12" becomes ["Pump1", "M_12"].
                    splittedKey = key.Split(new string[] { "|" }, System.StringSplitOptions.None);
                }
            }
        }

        public string ClearKey
        {
            get
            {
                // Reads the cached split, so Key must have been set first; returns the part before
                // any bar.
                return splittedKey[0];
            }
        }

        public bool IsForcedValue
        {
            get
            {
                // Only exactly one bar counts as forced; a key with no bar, or a key never set,
                // gives false.
                return splittedKey?.Length == 2;
            }
        }

        public ValuesSourceType ForcedValueType
        {
            get
            {
                // For "Pump1|M_12" the second part starts with M_ and gives Manual, and S_ gives
                // Setting; anything else, or a part count other than two, gives Unknown.
                var keyParts = key.Split(new string[] { "|" }, System.StringSplitOptions.None);

                if (keyParts.Length != 2)
                {
                    return ValuesSourceType.Unknown;
                }

                if (keyParts[1].StartsWith("M_"))
                {
                    return ValuesSourceType.Manual;
                }
                else if (keyParts[1].StartsWith("S_"))
                {
                    return ValuesSourceType.Setting;
                }
                return ValuesSourceType.Unknown;
            }
        }

        public string ForcedValue
        {
            get
            {
                if (IsForcedValue)
                {
                    if (splittedKey.Length == 2)
                    {
                        // Drops the two-character source prefix, so "Pump1|M_12" yields "12".
                        return splittedKey[1].Substring(2);
                    }
                    else
                    {
                        return Value.Substring(2);
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// Value of the operand
        /// </summary>
        private string value;
        public string Value
        {
            get
            {
                return value;
            }
            set
            {
                if (this.value != value)
                {
                    this.value = value;
                }
            }
        }

        /// <summary>
        /// Operand description
        /// </summary>
        private string description;
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                if (description != value)
                {
                    description = value;
                }
            }
        }

        /// <summary>
        /// Type of expression value
        /// </summary>
        public ValuesSourceType Type { get; set; }

        public override string ToString()
        {
            string expression = "";
            // Unknown shows only the description and manual only the value, while setting and data
            // provider show the description followed by the value in parentheses.
            switch (Type)
            {
                case ValuesSourceType.Unknown:
                    expression = Description;
                    break;
                case ValuesSourceType.Manual:
                    expression = Value;
                    break;
                case ValuesSourceType.Setting:
                    expression = string.Format("{0} ({1})", Description, Value);
                    break;
                case ValuesSourceType.DataProvider:

                    if (!IsForcedValue)
                    {
                        // A data-provider operand with no value yet shows "?" in its place, e.g.
                        // "Level (?)".
                        expression = string.Format("{0} ({1})", Description, (string.IsNullOrEmpty(Value) ? "?" : Value));
                    }
                    else
                    {
                        expression = string.Format("{0} ({1})", Description, ForcedValue);
                    }
                    break;
            }

            return expression;
        }

        /// <summary>
        /// Converts the operand to a function string
        /// </summary>
        public string ToFunction()
        {
            string expression = "";
            switch (Type)
            {
                case ValuesSourceType.Unknown:
                    // Spaces become underscores so the token survives the single-space split in
                    // Condition.TryParse; TryParse here turns them back into spaces.
                    string descriptionWithUnderscore = Description.Replace(" ", "_");
                    expression = string.Format("U_{0}", descriptionWithUnderscore);
                    break;
                case ValuesSourceType.Manual:
                    expression = string.Format("M_{0}", Value);
                    break;
                case ValuesSourceType.Setting:
                    expression = string.Format("S_{0}", Key);
                    break;
                case ValuesSourceType.DataProvider:

                    if (string.IsNullOrEmpty(Value))
                    {
                        // With a value the output is "D_Key|Value", which TryParse reads back as
                        // the key "Key|Value", so the value returns as the key's forced value
                        // rather than as Value.
                        expression = string.Format("D_{0}", Key);
                    }
                    else
                    {
                        expression = string.Format("D_{0}|{1}", Key, Value);
                    }

                    break;
            }
            return expression;
        }

        public static bool TryParse(string stringToEvaluate, out Operand operand)
        {
            bool toReturn = true;

            operand = new Operand();

            if (stringToEvaluate.StartsWith("M_"))
            {
                operand.Type = ValuesSourceType.Manual;
                // Manual operands keep the text after M_ as their value, whereas setting and
                // data-provider operands keep it as their key.
                operand.Value = stringToEvaluate.Substring(2);
            }
            else if (stringToEvaluate.StartsWith("S_"))
            {
                operand.Type = ValuesSourceType.Setting;
                operand.Key = stringToEvaluate.Substring(2);
            }
            else if (stringToEvaluate.StartsWith("D_"))
            {
                operand.Type = ValuesSourceType.DataProvider;
                operand.Key = stringToEvaluate.Substring(2);
            }
            else if (stringToEvaluate.StartsWith("U_"))
            {
                operand.Type = ValuesSourceType.Unknown;
                operand.Description = stringToEvaluate.Substring(2).Replace("_", " ");
            }

            // Always true here: a string with none of the four prefixes yields an operand with
            // default fields rather than a failure.
            return toReturn;
        }

        public static string FormatValue(ValuesSourceType valuesSourceType, string value)
        {
            string expression = "";

            switch (valuesSourceType)
            {
                case ValuesSourceType.Manual:
                    expression = string.Format("M_{0}", value);
                    break;
                case ValuesSourceType.Setting:
                    expression = string.Format("S_{0}", value);
                    break;
                case ValuesSourceType.Unknown:
                    // Unknown and data-provider types produce an empty string.
                    break;
                case ValuesSourceType.DataProvider:
                    break;
            }

            return expression;
        }
    }
}
