/*
 * Records a list of unique key strings and raises OnProgressReported once per key, the first time
 * StoreKey records it.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CollectableProgress : ICollectableProgress
{
    public event Action<string> OnProgressReported;

    public const string SAVE_KEY = "collectableProgress";
    /// <summary>
    /// Public, so code that adds directly, as the migration does, skips both the duplicate check
    /// and the event.
    /// </summary>
    public List<string> keyList = new List<string>();

    public void StoreKey(string key)
    {
        if (HasKey(key))
            return;

        keyList.Add(key);
        OnProgressReported?.Invoke(key);
    }

    public bool HasKey(string key)
    {
        return keyList.Contains(key);
    }
}
