// Stands in for Firebase Remote Config, a server: no network. The values are the key/values of the local
// JSON object file that the environment variable REMOTE_CONFIG_FILE names, e.g.
// {"purchase_multiplier_1000": "2", "daily_reward_settings": {...}}; a value that is not a string is
// served as its JSON text. No variable set: no values. An unreadable or broken file faults the fetch task.
// FetchAsync reads the file, ActivateFetched makes what it read the served values; cleared on FrameLoop.Resetting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Firebase.RemoteConfig
{
    public class ConfigSettings
    {
        public bool IsDeveloperMode { get; set; }
    }

    public struct ConfigValue
    {
        readonly string value;
        internal ConfigValue(string value) { this.value = value; }
        public string StringValue => value ?? "";
    }

    public static class FirebaseRemoteConfig
    {
        static Dictionary<string, string> fetched, active = new Dictionary<string, string>();

        static FirebaseRemoteConfig()
        {
            FrameLoop.Resetting += () => { fetched = null; active = new Dictionary<string, string>(); Settings = null; };
        }

        public static ConfigSettings Settings { get; set; }

        /// <summary>Reads the file now; the cache expiration does not apply to a local file.</summary>
        public static Task FetchAsync(TimeSpan cacheExpiration)
        {
            var path = Environment.GetEnvironmentVariable("REMOTE_CONFIG_FILE");
            var values = new Dictionary<string, string>();
            try
            {
                if (!string.IsNullOrEmpty(path))
                    foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties())
                        values[p.Name] = p.Value.Type == JTokenType.String ? (string)p.Value : p.Value.ToString(Formatting.None);
            }
            catch (Exception e)
            {
                return Task.FromException(e);
            }
            fetched = values;
            return Task.CompletedTask;
        }

        public static bool ActivateFetched()
        {
            if (fetched == null)
                return false;
            active = fetched;
            fetched = null;
            return true;
        }

        public static ConfigValue GetValue(string key) => new ConfigValue(active.TryGetValue(key, out var v) ? v : null);
    }
}
