// Stands in for Zenject's ProjectContext and SceneContext. The project context is made on first need
// (ProjectContext.Instance): a DontDestroyOnLoad GameObject whose container installs, once, the
// ScriptableObjectInstallers named in Resources/ProjectContext.json ({"ScriptableObjectInstallers": [...]},
// assets loaded with Resources.Load; no file: none); it is disposed and forgotten on FrameLoop.Resetting.
// A SceneContext runs when the Unity stand-in raises SceneManager.sceneBuilt for its scene, before the scene's
// objects awake: a child container of the project's installs the context's installers (assets first, then
// components), injects every MonoBehaviour of the scene in hierarchy order and creates the NonLazy bindings.
// IInitializable.Initialize runs on sceneLoaded (after Awake/OnEnable, before Start), the project's first, as
// Unity's Start-time kernels do. Destroying a context disposes its container.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenject
{
    public class ProjectContext : MonoBehaviour
    {
        static ProjectContext instance;

        public DiContainer Container { get; private set; }

        public static ProjectContext Instance
        {
            get
            {
                if (instance == null)
                {
                    var gameObject = new GameObject("ProjectContext");
                    DontDestroyOnLoad(gameObject);
                    instance = gameObject.AddComponent<ProjectContext>();
                    instance.Container = new DiContainer { DefaultParent = gameObject.transform };
                    foreach (var installer in Installers())
                        installer.Install(instance.Container);
                    instance.Container.CreateNonLazy();
                }
                return instance;
            }
        }

        static IEnumerable<ScriptableObjectInstaller> Installers()
        {
            var file = Path.Combine(AppContext.BaseDirectory, "Resources", "ProjectContext.json");
            var names = File.Exists(file) ? JObject.Parse(File.ReadAllText(file))["ScriptableObjectInstallers"].ToObject<string[]>() : new string[0];
            return names.Select(name => (ScriptableObjectInstaller)Resources.Load(name, typeof(ScriptableObjectInstaller))).Where(i => i != null);
        }

        /// <summary>Initializes the project container (first call only), if there is one.</summary>
        internal static void InitializeExisting()
        {
            if (instance != null)
                instance.Container.Initialize();
        }

        void OnDestroy() => Container?.Dispose();

#pragma warning disable CA2255 // the stand-in hooks itself into the Unity stand-in when its assembly loads
        [ModuleInitializer]
        internal static void Hook()
        {
            FrameLoop.Resetting += () =>
            {
                instance?.Container?.Dispose();
                instance = null;
                SceneContext.Uninitialized.Clear();
            };
            SceneManager.sceneBuilt += SceneContext.Run;
            SceneManager.sceneLoaded += (scene, mode) =>
            {
                InitializeExisting();
                foreach (var container in SceneContext.Uninitialized.ToList())
                    container.Initialize();
                SceneContext.Uninitialized.Clear();
            };
        }
#pragma warning restore CA2255
    }

    public class SceneContext : MonoBehaviour
    {
        internal static readonly List<DiContainer> Uninitialized = new List<DiContainer>();

        public List<MonoInstaller> Installers = new List<MonoInstaller>();
        public List<ScriptableObjectInstaller> ScriptableObjectInstallers = new List<ScriptableObjectInstaller>();

        public DiContainer Container { get; private set; }

        /// <summary>The root objects of a scene, inactive ones too (in creation order).</summary>
        internal static IEnumerable<GameObject> Roots(Scene scene) =>
            Lifecycle.live.Where(g => !g.destroyed && g.transform.parent == null && g.scene.handle == scene.handle).ToList();

        internal static void Run(Scene scene)
        {
            foreach (var context in Roots(scene).SelectMany(g => g.GetComponentsInChildren<SceneContext>(true)).ToList())
            {
                var parent = ProjectContext.Instance.Container;
                var behaviours = Roots(scene).SelectMany(g => g.GetComponentsInChildren<MonoBehaviour>(true)).ToList();
                context.Container = new DiContainer(parent) { Scene = scene };
                foreach (var installer in context.ScriptableObjectInstallers)
                    installer.Install(context.Container);
                foreach (var installer in context.Installers)
                    installer.Install(context.Container);
                foreach (var behaviour in behaviours)
                    context.Container.Inject(behaviour);
                context.Container.CreateNonLazy();
                Uninitialized.Add(context.Container);
            }
        }

        void OnDestroy() => Container?.Dispose();
    }
}
