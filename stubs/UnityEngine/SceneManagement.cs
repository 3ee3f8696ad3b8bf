// Stands for UnityEngine.SceneManagement. Here: the scenes are known by build index and name from
// Resources/ScenesFromBuildSettings.json ("cachedScenesNames"); a load happens on a later frame: the old
// scene's root objects go (DontDestroyOnLoad ones stay), the host's `builder` makes the new scene's
// objects, `sceneBuilt` runs (Zenject's scene context), then the objects awake and sceneLoaded is raised.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        internal Scene(int buildIndex, string name, int handle)
        {
            this.buildIndex = buildIndex;
            this.name = name;
            this.handle = handle;
        }

        public int buildIndex { get; }
        public string name { get; }
        public int handle { get; }
    }

    public static class SceneManager
    {
        /// <summary>Stand-in only, set by the host: builds the objects of a scene that is being loaded.</summary>
        public static Action<Scene> builder;
        /// <summary>Stand-in only: raised after the builder, before the new objects awake.</summary>
        public static event Action<Scene> sceneBuilt;
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        static Scene active = new Scene(-1, "", 0);
        static int handles;
        static (int index, AsyncOperation op) pending = (-1, null);

        public static Scene GetActiveScene() => active;

        static string[] Names()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", "ScenesFromBuildSettings.json");
            var names = File.Exists(file) ? JObject.Parse(File.ReadAllText(file))["cachedScenesNames"]?.ToObject<string[]>() : null;
            return (names ?? new string[0]).Select(n => Path.GetFileName(n).EndsWith(".unity") ? Path.GetFileNameWithoutExtension(n) : Path.GetFileName(n)).ToArray();
        }

        /// <summary>The load happens at the start of the next frame.</summary>
        public static void LoadScene(int sceneBuildIndex) => Ready(LoadSceneAsync(sceneBuildIndex));
        public static void LoadScene(string sceneName) => Ready(LoadSceneAsync(sceneName));

        static void Ready(AsyncOperation op)
        {
            if (op != null) op.progress = 0.9f;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            int index = Array.IndexOf(Names(), sceneName);
            if (index >= 0) return LoadSceneAsync(index);
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings");
            return null;
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            if (sceneBuildIndex < 0 || sceneBuildIndex >= Names().Length)
            {
                Debug.LogError("Cannot load scene: Invalid scene build index " + sceneBuildIndex);
                return null;
            }
            pending = (sceneBuildIndex, new AsyncOperation());
            return pending.op;
        }

        /// <summary>Called at the start of each frame: advances or completes a pending load.</summary>
        internal static void NextFrame()
        {
            var (index, op) = pending;
            if (op == null) return;
            if (op.progress < 0.9f || !op.allowSceneActivation)
            {
                op.progress = 0.9f;
                return;
            }
            pending = (-1, null);
            foreach (var go in Lifecycle.live.ToArray())
                if (!go.destroyed && go.transform.parent == null && !go.dontDestroy && !go.isPrefabAsset) Lifecycle.DestroyNow(go);
            active = new Scene(index, Names()[index], ++handles);
            Time.levelLoadTime = Time.time;
            Lifecycle.holding++;
            try
            {
                builder?.Invoke(active);
                foreach (var go in Lifecycle.live.ToArray())
                    if (go.scene.handle == active.handle)
                        foreach (var c in go.components.ToArray()) SerializedFields.Fill(c);
                sceneBuilt?.Invoke(active);
            }
            finally
            {
                Lifecycle.holding--;
            }
            Lifecycle.WakeAll();
            op.progress = 1;
            op.isDone = true;
            sceneLoaded?.Invoke(active, LoadSceneMode.Single);
        }

        internal static void Clear()
        {
            active = new Scene(-1, "", 0);
            pending = (-1, null);
        }
    }
}
