// Replacement for the SimpleJSON members the scripts call (JSON.Parse, JSONNode indexers, Count,
// AsInt, conversion to string), handed on to Newtonsoft.Json. JSONBinaryTag stays in MiroraR3DVuforia.
using Newtonsoft.Json.Linq;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return new JSONNode(JToken.Parse(aJSON));
        }
    }

    /// <summary>
    /// A value of the parsed tree; a missing key or index gives a node that holds nothing (Count
    /// 0, AsInt 0, string null).
    /// </summary>
    public class JSONNode
    {
        private readonly JToken token;

        internal JSONNode(JToken token)
        {
            this.token = token;
        }

        public JSONNode this[string aKey]
        {
            get { return new JSONNode(token is JObject o ? o[aKey] : null); }
        }

        public JSONNode this[int aIndex]
        {
            get { return new JSONNode(token is JArray a && aIndex >= 0 && aIndex < a.Count ? a[aIndex] : null); }
        }

        public int Count
        {
            get { return token is JContainer c ? c.Count : 0; }
        }

        public int AsInt
        {
            get { return int.TryParse((string)this, out int value) ? value : 0; }
        }

        public static implicit operator string(JSONNode d)
        {
            return d == null || d.token == null || d.token.Type == JTokenType.Null ? null : d.token is JValue v ? v.ToString(System.Globalization.CultureInfo.InvariantCulture) : d.token.ToString(Newtonsoft.Json.Formatting.None);
        }

        public override string ToString()
        {
            return this;
        }
    }
}
