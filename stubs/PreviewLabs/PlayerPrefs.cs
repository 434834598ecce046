// Replacement for the PreviewLabs PlayerPrefs add-on the scripts call (HasKey, GetString,
// SetString, Flush): string values by key, kept in PlayerPrefs.json under
// Application.persistentDataPath, read on first use and written by Flush.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace PreviewLabs
{
    public static class PlayerPrefs
    {
        private static Dictionary<string, string> values;
        private static string loadedFrom;

        /// <summary>
        /// The values of the file in the current persistentDataPath; a new data folder reads its
        /// own file.
        /// </summary>
        private static Dictionary<string, string> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (values == null || loadedFrom != file)
                {
                    values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : null;
                    values = values ?? new Dictionary<string, string>();
                    loadedFrom = file;
                }
                return values;
            }
        }

        public static bool HasKey(string key)
        {
            return Values.ContainsKey(key);
        }

        /// <summary>
        /// The value of the key, or an empty string when it has none.
        /// </summary>
        public static string GetString(string key)
        {
            string value;
            return Values.TryGetValue(key, out value) ? value : string.Empty;
        }

        public static void SetString(string key, string value)
        {
            Values[key] = value;
        }

        /// <summary>
        /// Writes the values to the file, so the next start reads them.
        /// </summary>
        public static void Flush()
        {
            string json = JsonConvert.SerializeObject(Values, Formatting.Indented);
            File.WriteAllText(loadedFrom, json);
        }
    }
}
