// Stands for UnityEngine.Resources, AsyncOperation, ResourceRequest and JsonUtility. Here: the game's
// data lives in <output>/Resources/<path>.json. ScriptableObjects are made from that file (missing file:
// null); components and GameObjects are blank prefab assets (a component's serialized fields from its file,
// if any), art is a blank object named after the path.
// JsonUtility is Newtonsoft.Json limited to Unity's serialized fields; an Object-typed field holds a
// resource path (loaded with the field's type) or, for a ScriptableObject, an inline JSON object.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
        internal override Func<bool> Begin() => () => !isDone;
    }

    public sealed class ResourceRequest : AsyncOperation
    {
        public Object asset { get; internal set; }
    }

    public static class Resources
    {
        internal static readonly Dictionary<string, List<Object>> cache = new Dictionary<string, List<Object>>();

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type type)
        {
            var known = cache.TryGetValue(path, out var list) ? list.Select(o => Match(o, type)).FirstOrDefault(o => o) : null;
            if (known) return known;
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            string json = File.Exists(file) ? File.ReadAllText(file) : null;
            string last = path.Split('/').Last();
            Object asset;
            var script = json == null ? null : (string)JObject.Parse(json)["m_Script"];
            if (typeof(ScriptableObject).IsAssignableFrom(type) || type == typeof(Object) && script != null)
            {
                var soType = script != null || type.IsAbstract ? FindType(script ?? last, type) : type;
                if (json == null || soType == null) return null;
                var so = ScriptableObject.CreateInstance(soType);
                JsonUtility.FromJsonOverwrite(json, so);
                asset = so;
            }
            else if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(last) { isPrefabAsset = true };
                asset = !typeof(Component).IsAssignableFrom(type) ? go : type == typeof(Transform) ? go.transform : go.AddComponent(type);
                if (json != null && asset is Component component) JsonUtility.FromJsonOverwrite(json, component);
            }
            else
            {
                asset = (Object)Activator.CreateInstance(type, true);
            }
            asset.name = last;
            if (list == null) cache[path] = list = new List<Object>();
            list.Add(asset);
            return asset;
        }

        /// <summary>The cached asset as <paramref name="type"/>: itself, or its prefab's GameObject or component.</summary>
        static Object Match(Object asset, Type type)
        {
            var go = asset as GameObject ?? (asset as Component)?.gameObject;
            if (!asset || go == null) return type.IsInstanceOfType(asset) ? asset : null;
            return type == typeof(GameObject) || type == typeof(Object) ? go : typeof(Component).IsAssignableFrom(type) ? go.GetComponent(type) : null;
        }

        /// <summary>The concrete type of that name that derives from <paramref name="baseType"/>.</summary>
        internal static Type FindType(string name, Type baseType) => AppDomain.CurrentDomain.GetAssemblies()
            .SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name && !t.IsAbstract && baseType.IsAssignableFrom(t));

        /// <summary>Loads at once; the request is done on the next frame.</summary>
        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var request = new ResourceRequest { asset = Load(path, type), progress = 1 };
            FrameLoop.Post(() => request.isDone = true);
            return request;
        }

        /// <summary>
        /// Nothing is unloaded here and the operation is done at once; Unity's call unloads assets
        /// that are no longer referenced and finishes over later frames.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { isDone = true, progress = 1 };
    }

    public static class JsonUtility
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            Converters = { new ObjectReferenceConverter() },
        };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) =>
            JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        /// <summary>
        /// Any type is built here, including Object subclasses; Unity's FromJson refuses to create
        /// MonoBehaviour or ScriptableObject instances and throws, so those need FromJsonOverwrite.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
        public static void FromJsonOverwrite(string json, object objectToOverwrite) => JsonConvert.PopulateObject(json, objectToOverwrite, settings);

        /// <summary>Public and [SerializeField] fields only, never properties or [NonSerialized] fields.</summary>
        sealed class FieldResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
            {
                var fields = new List<MemberInfo>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    fields.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(SerializedFields.IsSerialized));
                return fields;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var c = base.CreateObjectContract(objectType);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    c.OnSerializingCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    c.OnDeserializedCallbacks.Add((o, _) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return c;
            }
        }

        /// <summary>An Object field: a resource path, or an inline ScriptableObject; written as its name.</summary>
        sealed class ObjectReferenceConverter : JsonConverter
        {
            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                var token = JToken.Load(reader);
                if (token.Type == JTokenType.String) return Resources.Load((string)token, objectType);
                if (token.Type != JTokenType.Object || !typeof(ScriptableObject).IsAssignableFrom(objectType)) return null;
                var script = (string)token["m_Script"];
                var so = ScriptableObject.CreateInstance(script == null ? objectType : Resources.FindType(script, objectType));
                serializer.Populate(token.CreateReader(), so);
                return so;
            }

            /// <summary>
            /// Unity's JsonUtility writes an Object reference as an instanceID entry, not as the
            /// object's name, so files written here are not read back the same way by Unity.
            /// </summary>
            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer) =>
                writer.WriteValue(value is Object o && o ? o.name : null);
        }
    }
}
