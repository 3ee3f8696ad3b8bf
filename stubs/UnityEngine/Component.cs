// Stands for UnityEngine.Component, Behaviour and MonoBehaviour. Here: components live on a GameObject;
// the frame loop (FrameLoop.cs) calls their messages by reflection; coroutines and Invoke run on it.
using System;
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        [NonSerialized] internal GameObject gameObjectField;

        /// <summary>
        /// Still gives the former game object after this component is destroyed, whereas Unity
        /// throws a MissingReferenceException when a destroyed component is used this way.
        /// </summary>
        public GameObject gameObject => gameObjectField;
        public Transform transform => gameObjectField.transform;

        internal override string GetName() => gameObjectField.name;
        internal override void SetName(string value) => gameObjectField.name = value;

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public T[] GetComponents<T>() => gameObject.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [NonSerialized] internal bool enabledField = true, awoken, onEnableCalled, started;

        public bool enabled
        {
            get => enabledField;
            set
            {
                if (enabledField == value) return;
                enabledField = value;
                if (!awoken || destroyed) return;
                if (value && gameObject.activeInHierarchy) Lifecycle.Enable(this);
                else if (!value) Lifecycle.Disable(this);
            }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            var c = new Coroutine(this, routine);
            Lifecycle.routines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine) => routine?.Stop();

        /// <summary>Calls the method of that name after <paramref name="time"/> seconds of scaled time.</summary>
        public void Invoke(string methodName, float time) => Lifecycle.invokes.Add((this, methodName, Time.time + time));
    }
}
