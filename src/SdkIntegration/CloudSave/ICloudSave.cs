using UnityEngine;
using VoxelBusters.NativePlugins;
using System.Collections;
using System.Collections.Generic;

namespace SdkIntegration.CloudSave
{
    /// <summary>
    /// Wraps the Voxel Busters key-value cloud store and forwards its events.
    /// </summary>
    public interface ICloudSave
    {
        event CloudServices.InitialiseCompletion KeyValueStoreDidInitialiseEvent;
        event CloudServices.SynchroniseCompletion KeyValueStoreDidSynchroniseEvent;
        event CloudServices.KeyValueStoreChangedExternallyResponse KeyValueStoreDidChangeExternallyEvent;

        //In this method call you have to configure the keyValueStore settings
        void Initialise();

        //This has to be called after call to configure keyValueStore
        bool IsInitialised();

        //Remove all entries from the keyValueStore
        void RemoveAllKeys();

        //Removes the value present for the key
        void RemoveKey(string _key);

        //It will update the keyValueStore with the recent changes 
        void Synchronise();

        //Some getter methods

        bool GetBool(string _key);
        /// <summary>
        /// Getters return the store's value for each key; check IsInitialised before reading.
        /// </summary>
        long GetLong(string _key);
        IList GetList(string _key);
        string GetString(string _key);
        double GetDouble(string _key);
        IDictionary GetDictionary(string _key);

        //Some setter methods

        void SetBool(string _key, bool _value);
        /// <summary>
        /// Call Synchronise after setting values so the changes reach the cloud store.
        /// </summary>
        void SetLong(string _key, long _value);
        void SetList(string _key, IList _value);
        void SetString(string _key, string _value);
        void SetDouble(string _key, double _value);
        void SetDictionary(string _key, IDictionary _value);
    }
}
