// Stands for what Unity's serialized scenes and prefabs give a component: its editor-assigned fields
// and its copies. Here: the filler gives each still-empty serialized field a working value (blank child
// objects, blank prefab assets, empty collections) just before Awake; Instantiate copies the serialized
// fields of a hierarchy and points references inside it at the copies.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class SerializedFields
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly stubs = typeof(Object).Assembly;

        internal static bool IsSerialized(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))
            && (f.IsPublic || f.IsDefined(typeof(SerializeField)));

        static IEnumerable<FieldInfo> Declared(Type type, Func<Type, bool> include)
        {
            for (var t = type; t != null && include(t); t = t.BaseType)
                foreach (var f in t.GetFields(Fields)) yield return f;
        }

        /// <summary>Once per object: each still-null serialized field of the game's types gets a value.</summary>
        internal static void Fill(Object target)
        {
            if (target.filled) return;
            target.filled = true;
            FillFields(target, target as Component, 0);
        }

        static void FillFields(object target, Component owner, int depth)
        {
            foreach (var f in Declared(target.GetType(), t => t.Assembly != stubs))
                if (IsSerialized(f) && f.GetValue(target) == null)
                {
                    var value = Make(f.FieldType, f.Name, owner, depth);
                    if (value != null) f.SetValue(target, value);
                }
        }

        /// <summary>
        /// Unity leaves an unassigned reference field null, shown as None. This stub instead gives
        /// a still-null GameObject, component or other Object field a new object: a child of the
        /// owner, or a prefab asset when the name holds "prefab" or "template".
        /// </summary>
        static object Make(Type type, string name, Component owner, int depth)
        {
            if (type == typeof(string)) return "";
            if (type.IsArray) return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsAbstract || type.IsInterface) return null;
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) || typeof(UnityEventBase).IsAssignableFrom(type))
                return Activator.CreateInstance(type);
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                bool prefab = owner == null || type.Assembly != stubs || name.IndexOf("prefab", StringComparison.OrdinalIgnoreCase) >= 0
                    || name.IndexOf("template", StringComparison.OrdinalIgnoreCase) >= 0;
                var go = new GameObject(name) { isPrefabAsset = prefab };
                if (!prefab) go.transform.SetParent(owner.transform, false);
                return type == typeof(GameObject) ? go : type == typeof(Transform) ? go.transform : (object)go.AddComponent(type);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                var art = (Object)Activator.CreateInstance(type, true);
                art.name = name;
                return art;
            }
            if (!type.IsClass || !type.IsDefined(typeof(SerializableAttribute), false) || type.Namespace?.StartsWith("System") == true
                || type.GetConstructor(Fields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) == null || depth > 6) return null;
            var plain = Activator.CreateInstance(type, true);
            FillFields(plain, owner, depth + 1);
            return plain;
        }
    }

    internal static class Cloning
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Assembly stubs = typeof(Object).Assembly;
        static readonly MethodInfo memberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);

        internal static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            if (original is ScriptableObject so)
            {
                var copy = (ScriptableObject)Activator.CreateInstance(so.GetType(), true);
                map[so] = copy;
                CopyFields(so, copy, map);
                copy.name = so.name + "(Clone)";
                Lifecycle.Send(copy, "Awake");
                Lifecycle.Send(copy, "OnEnable");
                return (T)(Object)copy;
            }
            var source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var art = (Object)memberwiseClone.Invoke(original, null);
                art.name = original.name + "(Clone)";
                return (T)art;
            }
            var root = CloneTree(source, map);
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c) CopyFields(c, pair.Value, map);
            root.name = source.name + "(Clone)";
            root.transform.SetParent(parent, worldPositionStays);
            if (parent == null)
            {
                root.transform.localPosition = source.transform.position;
                root.transform.localRotation = source.transform.rotation;
            }
            if (root.activeInHierarchy) Lifecycle.Wake(root);
            return (T)map[original];
        }

        /// <summary>Copies objects and components without waking them; the root is not active while being built.</summary>
        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name) { layer = source.layer, tag = source.tag };
            go.activeField = false;
            map[source] = go;
            foreach (var c in source.components)
            {
                Component copy;
                if (c is Transform)
                    copy = c is RectTransform ? go.AddComponent<RectTransform>() : go.transform;
                else
                {
                    copy = (Component)Activator.CreateInstance(c.GetType(), true);
                    go.Attach(copy);
                    if (copy is Behaviour b)
                    {
                        b.enabledField = ((Behaviour)c).enabledField;
                        Lifecycle.behaviours.Add(b);
                    }
                }
                map[c] = copy;
            }
            foreach (var child in source.transform.children)
                CloneTree(child.gameObject, map).transform.SetParent(go.transform, false);
            go.activeField = source.activeField;
            return go;
        }

        /// <summary>Serialized fields of game types, and all fields of stand-in types below the engine bases.</summary>
        static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
        {
            for (var t = from.GetType(); t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                && t != typeof(Behaviour) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var f in t.GetFields(Fields))
                    if (t.Assembly == stubs ? !f.IsDefined(typeof(NonSerializedAttribute)) && !f.IsInitOnly : SerializedFields.IsSerialized(f))
                        f.SetValue(to, Copy(f.GetValue(from), map, depth));
        }

        static object Copy(object value, Dictionary<Object, Object> map, int depth)
        {
            switch (value)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out var mapped) ? mapped : o;
                case string _: return value;
                case Delegate _: return null;
                // A UnityEvent is copied here as a new, empty event. Unity's Instantiate carries
                // over the listeners assigned in the editor.
                case UnityEventBase e: return Activator.CreateInstance(e.GetType());
                case Array a:
                    var array = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) array.SetValue(Copy(a.GetValue(i), map, depth), i);
                    return array;
                case IList list when value.GetType().IsGenericType:
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (var item in list) copy.Add(Copy(item, map, depth));
                    return copy;
                // Dictionaries are copied entry by entry here. Unity does not serialize Dictionary
                // fields, so its clones don't carry their contents.
                case IDictionary dict:
                    var d = (IDictionary)Activator.CreateInstance(value.GetType());
                    foreach (DictionaryEntry entry in dict) d[entry.Key] = Copy(entry.Value, map, depth);
                    return d;
            }
            var type = value.GetType();
            if (type.IsValueType || !type.IsDefined(typeof(SerializableAttribute), false) || depth > 6) return value;
            var clone = memberwiseClone.Invoke(value, null);
            CopyFields(value, clone, map, depth + 1);
            return clone;
        }
    }
}
