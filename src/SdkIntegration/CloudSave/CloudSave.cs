/*
 * Implements ICloudSave on top of the VoxelBusters native plugin's cloud key-value store. The
 * constructor takes the shared CloudServices object from NPBinding and starts its initialisation,
 * and every getter, setter and control method forwards to it unchanged. The three events attach
 * and detach handlers on the plugin's static events rather than on this object. A handler added
 * through any instance therefore joins the same list as one added directly on CloudServices, and
 * it stays attached until it is removed, even after this wrapper is discarded.
 */
using System.Collections;
using UnityEngine;

namespace SdkIntegration.CloudSave
{
    public class CloudSave : ICloudSave
    {
        /// <summary>
        /// Shared plugin object read from NPBinding once in the constructor; all native methods go
        /// through it.
        /// </summary>
        private readonly VoxelBusters.NativePlugins.CloudServices cloudService;

        public CloudSave()
        {
            cloudService = NPBinding.CloudServices;
            // Initialisation starts as soon as the object is built; the public Initialise method
            // calls the same plugin method again.
            cloudService.Initialise();
        }

        #region Listeners

        public event VoxelBusters.NativePlugins.CloudServices.InitialiseCompletion KeyValueStoreDidInitialiseEvent
        {
            // Keeps no subscriber list of its own; add and remove go straight to the static event,
            // so removing a handler works only with the same delegate that was added.
            add => VoxelBusters.NativePlugins.CloudServices.KeyValueStoreDidInitialiseEvent += value;
            remove => VoxelBusters.NativePlugins.CloudServices.KeyValueStoreDidInitialiseEvent -= value;
        }

        public event VoxelBusters.NativePlugins.CloudServices.SynchroniseCompletion KeyValueStoreDidSynchroniseEvent
        {
            add => VoxelBusters.NativePlugins.CloudServices.KeyValueStoreDidSynchroniseEvent += value;
            remove => VoxelBusters.NativePlugins.CloudServices.KeyValueStoreDidSynchroniseEvent -= value;
        }

        public event VoxelBusters.NativePlugins.CloudServices.KeyValueStoreChangedExternallyResponse
            KeyValueStoreDidChangeExternallyEvent
        {
            add => VoxelBusters.NativePlugins.CloudServices.KeyValueStoreDidChangeExternallyEvent += value;
            remove => VoxelBusters.NativePlugins.CloudServices.KeyValueStoreDidChangeExternallyEvent -= value;
        }

        #endregion

        #region Native Methods

        public void Initialise()
        {
            cloudService.Initialise();
        }

        public bool IsInitialised()
        {
            return cloudService.IsInitialised();
        }

        public bool GetBool(string _key)
        {
            return cloudService.GetBool(_key);
        }

        /// <summary>
        /// Returns the plugin's non-generic collection as is, so callers must cast its entries
        /// themselves.
        /// </summary>
        public IDictionary GetDictionary(string _key)
        {
            return cloudService.GetDictionary(_key);
        }

        public double GetDouble(string _key)
        {
            return cloudService.GetDouble(_key);
        }

        /// <summary>
        /// Like GetDictionary, this returns an untyped IList, and element types are whatever the
        /// plugin stored.
        /// </summary>
        public IList GetList(string _key)
        {
            return cloudService.GetList(_key);
        }

        public long GetLong(string _key)
        {
            return cloudService.GetLong(_key);
        }

        public string GetString(string _key)
        {
            return cloudService.GetString(_key);
        }

        public void RemoveAllKeys()
        {
            cloudService.RemoveAllKeys();
        }

        public void RemoveKey(string _key)
        {
            cloudService.RemoveKey(_key);
        }

        public void SetBool(string _key, bool _value)
        {
            cloudService.SetBool(_key, _value);
        }

        public void SetDictionary(string _key, IDictionary _value)
        {
            cloudService.SetDictionary(_key, _value);
        }

        public void SetDouble(string _key, double _value)
        {
            cloudService.SetDouble(_key, _value);
        }

        public void SetList(string _key, IList _value)
        {
            cloudService.SetList(_key, _value);
        }

        public void SetLong(string _key, long _value)
        {
            cloudService.SetLong(_key, _value);
        }

        public void SetString(string _key, string _value)
        {
            // Writes go straight to the plugin with no local cache, so a later Get reads the
            // plugin's current value.
            cloudService.SetString(_key, _value);
        }

        public void Synchronise()
        {
            cloudService.Synchronise();
        }

        #endregion // Native Methods
    }
}
