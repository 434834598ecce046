/*
 * Extends the shared GlobalInfo data with an action's type, its expected execution time, and the
 * id and title of a selected game action. Serialize adds these four values as attributes on the
 * XML element the base class produces. Deserialize lets the base read its part first, then reads
 * each of the four attributes when it is present.
 */
using System;
using System.Globalization;
using System.Xml.Linq;
using Mirora.R3D.Common;
using Mirora.R3D.Core.PluginUtils;

namespace Mirora.R3D.Core.OperativeProcedure
{
    public class ActionInfo : GlobalInfo
    {
        internal const string ACTION_INFO_TYPE = "type";
        internal const string ACTION_INFO_EXPECTED_EXECUTION_TIME = "expected_execution_time";
        internal const string ACTION_INFO_SELECTEDGAMEACTION_ID = "game_action_id";
        internal const string ACTION_INFO_SELECTEDGAMEACTION_TITLE = "game_action_title";

        public ActionTypes Type { get; set; }
        public double ExpectedExecutionTime { get; set; }
        public long SelectedGameActionId { get; set; }
        public string SelectedGameActionTitle { get; set; }

        public ActionInfo() : base() { }

        public override string ToString()
        {
            return base.ToString();
        }

        public override void Deserialize(XElement element)
        {
            base.Deserialize(element);

            XAttribute attribute = element.Attribute(XName.Get(ACTION_INFO_TYPE));
            if (attribute != null)
            {
                // The type is stored by its enum name. A name the enum does not define makes
                // Enum.Parse throw.
                this.Type = (ActionTypes)Enum.Parse(typeof(ActionTypes), attribute.Value);
            }

            attribute = element.Attribute(XName.Get(ACTION_INFO_EXPECTED_EXECUTION_TIME));

            double expectedExecutionValue;
            // Serialize writes the time in the invariant culture, so it is read back in it too.
            if (attribute != null && double.TryParse(attribute.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out expectedExecutionValue))
                ExpectedExecutionTime = expectedExecutionValue;

            attribute = element.Attribute(XName.Get(ACTION_INFO_SELECTEDGAMEACTION_ID));
            long gameActionIdValue;
            // A missing attribute leaves the id unchanged, while an attribute that is present but
            // not numeric sets it to -1.
            if (attribute != null)
                SelectedGameActionId = long.TryParse(attribute.Value, out gameActionIdValue) ? gameActionIdValue : -1;

            attribute = element.Attribute(XName.Get(ACTION_INFO_SELECTEDGAMEACTION_TITLE));
            // An attribute that is present but empty gives an empty string, not null.
            if (attribute != null)

                SelectedGameActionTitle = attribute.Value;

        }

        public override XElement Serialize()
        {
            XElement element = base.Serialize();

            element.Add(new XAttribute(XName.Get(ACTION_INFO_TYPE), this.Type));
            // XAttribute formats a double in the invariant culture. For example, 2.5 is written as
            // "2.5" whatever the current culture is.
            element.Add(new XAttribute(XName.Get(ACTION_INFO_EXPECTED_EXECUTION_TIME), this.ExpectedExecutionTime));
            element.Add(new XAttribute(XName.Get(ACTION_INFO_SELECTEDGAMEACTION_ID), this.SelectedGameActionId));
                // A null title is written as an empty attribute. The attribute is therefore always
                // present, and it reads back as "".
                element.Add(new XAttribute(XName.Get(ACTION_INFO_SELECTEDGAMEACTION_TITLE), string.IsNullOrEmpty(this.SelectedGameActionTitle)?"": this.SelectedGameActionTitle));
            return element;
        }

    }
}
