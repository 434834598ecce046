/*
 * Gives the JSON shape of a get-user-score reply: RootObject carries id, type and an attributes
 * object whose score GamificationClient reads.
 */
using Newtonsoft.Json;

namespace Mirora.R3D.GamificationManager.Entities
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PlayerScore
    {
        public class Attributes
        {
            public int score { get; set; }
        }

        public class RootObject
        {
            public int id { get; set; }
            public Attributes attributes { get; set; }
            public string type { get; set; }
        }
    }
}
