/*
 * Destroys a GameObject with deferred Destroy in play mode and with DestroyImmediate otherwise,
 * since Unity does not allow Destroy in edit mode.
 */
using System;
using UnityEngine;
using UnityEngine.Assertions;

namespace Extensions
{
    public static class GameObjectExtensions
    {
        public static void Destroy(this GameObject go)
        {
            if (Application.isPlaying)
                UnityEngine.Object.Destroy(go);
            else
                UnityEngine.Object.DestroyImmediate(go);
        }
    }
}
