// Stands for UnityEngine.PlayerPrefs. Here: the values live in <persistentDataPath>/PlayerPrefs.json,
// written on every change and read again when the folder changes.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// Values loads the JSON file when first used or after persistentDataPath changes, and gives an
    /// empty dictionary if the file is absent. Set and DeleteKey rewrite the whole file at
    /// loadedFrom, which Values fills in first. Integers read back from JSON arrive as long and
    /// GetInt converts them.
    /// </summary>
    public static class PlayerPrefs
    {
        static string loadedFrom;
        static Dictionary<string, object> values;

        static Dictionary<string, object> Values
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (file != loadedFrom)
                {
                    loadedFrom = file;
                    values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(file)) : null;
                    values = values ?? new Dictionary<string, object>();
                }
                return values;
            }
        }

        /// <summary>Reads the file again on next use (FrameLoop.Reset).</summary>
        internal static void Forget() => loadedFrom = null;

        static void Set(string key, object value)
        {
            Values[key] = value;
            File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            if (Values.Remove(key)) File.WriteAllText(loadedFrom, JsonConvert.SerializeObject(values, Formatting.Indented));
        }

        public static int GetInt(string key, int defaultValue = 0) => Values.TryGetValue(key, out var v) && (v is long || v is int) ? System.Convert.ToInt32(v) : defaultValue;
        public static void SetInt(string key, int value) => Set(key, value);
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static void SetString(string key, string value) => Set(key, value);
    }
}
