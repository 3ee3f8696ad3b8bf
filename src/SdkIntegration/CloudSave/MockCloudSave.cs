/*
 * Implements ICloudSave with no storage behind it: every call only writes a line to the Unity
 * console. Getters ignore what was set and return fixed values: true, zero, an empty string, or a
 * new empty collection. IsInitialised always reports true. The event accessors log the add or
 * remove request but keep no handler, so no subscriber is ever called. Code that waits for
 * initialisation or synchronisation callbacks therefore never receives them.
 */
using System.Collections;
using UnityEngine;
using VoxelBusters.NativePlugins;

namespace SdkIntegration.CloudSave
{
    public class MockCloudSave : ICloudSave
    {
        public MockCloudSave()
        {
            // Calls Initialise only to log it; no state exists to set up.
            Initialise();
        }

        #region Listeners

        public event CloudServices.InitialiseCompletion KeyValueStoreDidInitialiseEvent
        {
            // The handler is discarded after logging, so this event never fires.
            add { Log("Event Add: KeyValueStoreDidInitialiseEvent"); }
            remove { Log("Event Remove: KeyValueStoreDidInitialiseEvent"); }
        }

        public event CloudServices.SynchroniseCompletion KeyValueStoreDidSynchroniseEvent
        {
            add { Log("Event Add: KeyValueStoreDidSynchroniseEvent"); }
            remove { Log("Event Remove: KeyValueStoreDidSynchroniseEvent"); }
        }

        public event CloudServices.KeyValueStoreChangedExternallyResponse KeyValueStoreDidChangeExternallyEvent
        {
            add { Log("Event Add: KeyValueStoreDidChangeExternallyEvent"); }
            remove { Log("Event Remove: KeyValueStoreDidChangeExternallyEvent"); }
        }

        #endregion

        #region Native Methods

        public void Initialise()
        {
            Log("Initialise()");
        }

        public bool IsInitialised()
        {
            Log("IsInitialised()");
            // Always true, so callers that check readiness go ahead immediately.
            return true;
        }

        public void RemoveAllKeys()
        {
            Log("RemoveAllKeys()");
        }

        public void RemoveKey(string _key)
        {
            Log("RemoveKey(_key: {0})", _key);
        }

        public void Synchronise()
        {
            Log("Synchronise()");
        }

        public bool GetBool(string _key)
        {
            Log("GetBool(_key: {0})", _key);
            // True for every key, including keys never set, so any boolean flag read through this
            // class appears set.
            return true;
        }

        public IDictionary GetDictionary(string _key)
        {
            Log("GetDictionary(_key: {0})", _key);
            // Returns a new empty Hashtable on each call, so changes a caller makes to it are
            // never kept.
            return new Hashtable();
        }

        public double GetDouble(string _key)
        {
            Log("GetDouble(_key: {0})", _key);
            return 0;
        }

        public IList GetList(string _key)
        {
            Log("GetList(_key: {0})", _key);
            return new ArrayList();
        }

        public long GetLong(string _key)
        {
            Log("GetLong(_key: {0})", _key);
            return 0;
        }

        public string GetString(string _key)
        {
            Log("GetString(_key: {0})", _key);
            // Returns an empty string rather than null for every key.
            return string.Empty;
        }

        public void SetBool(string _key, bool _value)
        {
            Log("SetBool(_key: {0}, value: {1})", _key, _value);
        }

        public void SetLong(string _key, long _value)
        {
            Log("SetLong(_key: {0}, value: {1})", _key, _value);
        }

        public void SetList(string _key, IList _value)
        {
            // The value is printed through its ToString, so collections show their type name
            // rather than their contents.
            Log("SetList(_key: {0}, value: {1})", _key, _value);
        }

        public void SetString(string _key, string _value)
        {
            Log("SetString(_key: {0}, value: {1})", _key, _value);
        }

        public void SetDouble(string _key, double _value)
        {
            Log("SetDouble(_key: {0}, value: {1})", _key, _value);
        }

        public void SetDictionary(string _key, IDictionary _value)
        {
            Log("SetDictionary(_key: {0}, value: {1})", _key, _value);
        }

        #endregion // Native Methods

        /// <summary>
        /// A literal message with no arguments resolves to this overload, so it is printed without
        /// format parsing.
        /// </summary>
        private static void Log(string message)
        {
            Debug.Log("MockCloudService: " + message);
        }

        private static void Log(string format, params object[] args)
        {
            // The prefix is joined before formatting; since it contains no braces, placeholder
            // numbering in format is unchanged.
            Debug.LogFormat("MockCloudService: " + format, args);
        }
    }
}
