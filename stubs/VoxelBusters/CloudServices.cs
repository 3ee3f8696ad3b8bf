// Stands in for VoxelBusters Native Plugins' cloud key-value store: the store is kept in a local JSON file,
// <Application.persistentDataPath>/CloudServices.json, written on every change. Initialise reads it and, in
// the frame's update as a device answers later, raises KeyValueStoreDidInitialiseEvent (a broken file:
// Debug.LogError and success = false, the store starts empty); Synchronise raises
// KeyValueStoreDidSynchroniseEvent; KeyValueStoreDidChangeExternallyEvent is never raised (no other writer
// here). Values keep their JSON kinds: reading a value as another kind throws InvalidCastException. FrameLoop.Resetting drops the instance and the handlers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
    public class CloudServices
    {
        public delegate void InitialiseCompletion(bool success);
        public delegate void SynchroniseCompletion(bool success);
        public delegate void KeyValueStoreChangedExternallyResponse(string[] changedKeys);

        public static event InitialiseCompletion KeyValueStoreDidInitialiseEvent;
        public static event SynchroniseCompletion KeyValueStoreDidSynchroniseEvent;
        public static event KeyValueStoreChangedExternallyResponse KeyValueStoreDidChangeExternallyEvent;

        static CloudServices instance;

        static CloudServices()
        {
            FrameLoop.Resetting += () =>
            {
                if (instance != null)
                    FrameLoop.Updating -= instance.OnFrame;
                instance = null;
                KeyValueStoreDidInitialiseEvent = null;
                KeyValueStoreDidSynchroniseEvent = null;
                KeyValueStoreDidChangeExternallyEvent = null;
            };
        }

        /// <summary>The one store (NPBinding.CloudServices).</summary>
        internal static CloudServices Instance => instance ?? (instance = new CloudServices());

        string path;
        JObject store = new JObject();
        bool initialised, loaded;

        public void Initialise()
        {
            path = Path.Combine(Application.persistentDataPath, "CloudServices.json");
            loaded = Load();
            FrameLoop.Updating -= OnFrame;
            FrameLoop.Updating += OnFrame;
        }

        public bool IsInitialised() => initialised;

        public void Synchronise()
        {
            KeyValueStoreDidSynchroniseEvent?.Invoke(path != null);
        }

        public bool GetBool(string key) => Get<bool>(key);
        public long GetLong(string key) => Convert.ToInt64(Get<object>(key));
        public double GetDouble(string key) => Convert.ToDouble(Get<object>(key));
        public string GetString(string key) => Get<string>(key);
        public IList GetList(string key) => Get<IList>(key);
        public IDictionary GetDictionary(string key) => Get<IDictionary>(key);

        public void SetBool(string key, bool value) => Set(key, value);
        public void SetLong(string key, long value) => Set(key, value);
        public void SetDouble(string key, double value) => Set(key, value);
        public void SetString(string key, string value) => Set(key, value);
        public void SetList(string key, IList value) => Set(key, value);
        public void SetDictionary(string key, IDictionary value) => Set(key, value);

        public void RemoveKey(string key)
        {
            store.Remove(key);
            Save();
        }

        public void RemoveAllKeys()
        {
            store.RemoveAll();
            Save();
        }

        T Get<T>(string key) => store.TryGetValue(key, out var token) ? (T)Plain(token) : default;

        void Set(string key, object value)
        {
            store[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
            Save();
        }

        void Save()
        {
            if (path == null)
                return;
            File.WriteAllText(path, store.ToString(Formatting.None));
        }

        /// <summary>Reads the file into the store (a missing file is an empty store); false when it is broken.</summary>
        bool Load()
        {
            try
            {
                store = File.Exists(path) ? JObject.Parse(File.ReadAllText(path)) : new JObject();
                return true;
            }
            catch (Exception e)
            {
                Debug.LogError("CloudServices: cannot read " + path + ": " + e.Message);
                return false;
            }
        }

        /// <summary>Answers Initialise, once.</summary>
        void OnFrame()
        {
            FrameLoop.Updating -= OnFrame;
            initialised = loaded;
            KeyValueStoreDidInitialiseEvent?.Invoke(loaded);
        }

        /// <summary>A JSON value as the plain object the getters hand out: string, bool, long, double, list, dictionary.</summary>
        static object Plain(JToken token)
        {
            switch (token)
            {
                case JArray array: return array.Select(Plain).ToList();
                case JObject obj: return obj.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
                default: return ((JValue)token).Value;
            }
        }
    }
}
