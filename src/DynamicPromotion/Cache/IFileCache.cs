using System;
using UnityEngine;
using UniRx;

namespace DynamicPromotion.Cache
{
    public interface IFileCache
    {
        /// <summary>
        /// Fetches a image data using the given URL. If there is any cached data, it will retrieve the cached data,
        /// however if there isn't any cache, it will load it using the URL location.
        /// </summary>
        IObservable<Sprite> Fetch(string url, bool keepInMemory = false);
        /// <summary>
        /// Check this before calling FetchFromMemory, which only reads the in-memory cache.
        /// </summary>
        bool HasCacheOnMemory(string url);
        Sprite FetchFromMemory(string url);
    }
}
