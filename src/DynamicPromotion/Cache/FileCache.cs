/*
 * Loads images by URL as sprites through three tiers: a static in-memory dictionary, a folder
 * under the persistent data path, and a download. Fetch takes a file name from the last segment of
 * the URL and checks memory first, then disk, then the network. The disk and network paths run as
 * coroutines wrapped in observables that emit one sprite and complete, or raise an error. A
 * downloaded image is written under that file name, so later fetches of the same name read from
 * disk. Sprites go into memory only when a fetch asks for it, and every instance shares the same
 * dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using UniRx;
using UnityEngine;

namespace DynamicPromotion.Cache
{
    public class FileCache : IFileCache
    {
        /// <summary>
        /// Folder that holds every downloaded image; both the disk lookup and the write after a
        /// download combine it with the file name.
        /// </summary>
        public static readonly string SAVE_PATH = Path.Combine(Application.persistentDataPath, "cachero");

        /// <summary>
        /// Static, so sprites kept by one instance are seen by all; this class only adds or
        /// replaces entries and never removes them.
        /// </summary>
        private static readonly Dictionary<string, Sprite> memoryCachedSprites = new Dictionary<string, Sprite>();

        public IObservable<Sprite> Fetch(string url, bool keepInMemory = false)
        {
            var fileName = GetFileNameFromUrl(url);

            // A memory hit emits at once on subscription and never touches disk or network.
            if (HasCacheOnMemory(fileName))
            {
                return Observable.Return(FetchFromMemory(fileName));
            }

            // The disk check runs now, when Fetch is called, not later when the result is
            // subscribed.
            var resultObservable = HasCacheOnDisk(fileName)
                ? FetchFromDisk(fileName)
                : FetchFromInternet(url);

            // Do runs before the caller's subscriber sees the sprite, so the entry is already in
            // memory when that subscriber runs; the disk and network observables are cold, so
            // nothing is stored until someone subscribes.
            if (keepInMemory)
            {
                resultObservable = resultObservable
                    .Do(sprite => { KeepInMemory(fileName, sprite); });
            }

            return resultObservable;
        }

        /// <summary>
        /// The interface versions take a URL and reduce it to the file name, while the static
        /// versions expect the name already.
        /// </summary>
        bool IFileCache.HasCacheOnMemory(string url)
        {
            return HasCacheOnMemory(GetFileNameFromUrl(url));
        }

        Sprite IFileCache.FetchFromMemory(string url)
        {
            return FetchFromMemory(GetFileNameFromUrl(url));
        }

        public static Sprite ConvertToSprite(Texture2D texture)
        {
            // The rect covers the whole texture and the pivot (0.5, 0.5) centres it; a 256x128
            // texture gives a 256x128 rect.
            return Sprite.Create(texture, new Rect(Vector2.zero, new Vector2(texture.width, texture.height)),
                Vector2.one / 2f);
        }

        public static IObservable<Sprite> FetchFromInternet(string url)
        {
            // FromCoroutine starts the routine on each subscription, so subscribing twice
            // downloads twice.
            return Observable.FromCoroutine<Sprite>((observer) => FetchFromInternetRoutine(url, observer));
        }

        public static IEnumerator FetchFromInternetRoutine(string url, IObserver<Sprite> fetchObserver)
        {
            var fileName = GetFileNameFromUrl(url);
            var savePath = Path.Combine(SAVE_PATH, fileName);

            Debug.LogFormat("Download do arquivo \"{0}\" iniciado, será salvo em \"{1}\"", fileName, savePath);
            var www = new WWW(url);

            // Polls once per frame until the request finishes.
            while (!www.isDone)
                yield return null;

            if (!string.IsNullOrEmpty(www.error))
            {
                var exception = new Exception(www.error);
                Debug.LogException(exception);
                fetchObserver.OnError(exception);
                www.Dispose();
                yield break;
            }

            // Failures after the download, such as a write error, are reported through OnError
            // even though the sprite was already built.
            try
            {
                CheckIfFolderExist();

                var texture = www.texture;
                var sprite = ConvertToSprite(texture);
                Debug.LogFormat("Download do arquivo \"{0}\" finalizado, salvando em \"{1}\"", fileName, savePath);
                // The bytes are re-encoded as PNG whatever the source format, but the file keeps
                // the name from the URL, so photo.jpg holds PNG data.
                File.WriteAllBytes(savePath, texture.EncodeToPNG());

                fetchObserver.OnNext(sprite);
                fetchObserver.OnCompleted();
            }
            catch (Exception exception)
            {
                Debug.LogException(exception);
                fetchObserver.OnError(exception);
            }

            www.Dispose();
        }

        public static IObservable<Sprite> FetchFromDisk(string fileName)
        {
            return Observable.FromCoroutine<Sprite>((observer) => FetchFromDiskRoutine(fileName, observer));
        }

        public static IEnumerator FetchFromDiskRoutine(string fileName, IObserver<Sprite> loadObserver)
        {
            var path = Path.Combine(SAVE_PATH, fileName);

            Debug.LogFormat("Carregando arquivo \"{0}\" do disco, caminho: \"{1}\"", fileName, path);

            // Checked again here because FetchFromDisk can be called directly, without the check
            // in Fetch.
            if (!File.Exists(path))
            {
                var exception =
                    new FileNotFoundException(
                        $"Não existe arquivo com o nome \"{fileName}\" na pasta de cache");
                Debug.LogException(exception);
                loadObserver.OnError(exception);
                yield break;
            }

            // The local file is loaded with WWW through a file URL; the prefix has three slashes
            // on macOS and iPhone players and two elsewhere.
            var prefix = Application.platform == RuntimePlatform.OSXPlayer ||
                         Application.platform == RuntimePlatform.IPhonePlayer
                ? "file:///"
                : "file://";
            var www = new WWW(prefix + path);

            while (!www.isDone)
                yield return null;

            if (!string.IsNullOrEmpty(www.error))
            {
                var exception = new Exception(www.error);
                Debug.LogException(exception);
                loadObserver.OnError(exception);
                www.Dispose();
                yield break;
            }

            var texture = www.texture;
            www.Dispose();
            var sprite = ConvertToSprite(texture);

            loadObserver.OnNext(sprite);
            loadObserver.OnCompleted();
        }

        private static void KeepInMemory(string name, Sprite sprite)
        {
            // Keyed by the file name itself; a second fetch of the same name replaces the entry.
            memoryCachedSprites[name] = sprite;
        }

        private static Sprite FetchFromMemory(string fileName)
        {
            if (memoryCachedSprites.TryGetValue(fileName, out var value))
            {
                Debug.LogFormat("Arquivo \"{0}\" carregado a partir da Memoria RAM", fileName);
                return value;
            }

            Debug.LogFormat("Falha ao buscar arquivo inexistente \"{0}\" no cache de Memoria RAM", fileName);
            return null;
        }

        public static bool HasCacheOnMemory(string fileName)
        {
            return memoryCachedSprites.ContainsKey(fileName);
        }

        public static bool HasCacheOnDisk(string fileName)
        {
            var path = Path.Combine(SAVE_PATH, fileName);
            return File.Exists(path);
        }

        public static string GetFileNameFromUrl(string url)
        {
            var match = Regex.Match(url, "[^\\/]+$");
            return match.Groups[0].Value;
        }

        /// <summary>
        /// Errors are only logged here; if the folder could not be made, the WriteAllBytes that
        /// follows throws and the caller's catch reports it.
        /// </summary>
        private static void CheckIfFolderExist()
        {
            try
            {
                if (!Directory.Exists(SAVE_PATH))
                {
                    Directory.CreateDirectory(SAVE_PATH);
                }
            }
            catch (Exception exception)
            {
                Debug.LogError(exception);
            }
        }
    }
}
