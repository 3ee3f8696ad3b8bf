// Stands for Unity's player loop, Time and the coroutine types. Here: FrameLoop.RunFrame() runs one
// frame of simulated time (FrameLoop.Step seconds, unscaled) and calls the messages that the components
// define (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy...), found by reflection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class FrameLoop
    {
        /// <summary>The simulated, unscaled frame time.</summary>
        public const float Step = 1f / 30f;

        /// <summary>Raised each frame after Update and the coroutines (UniRx and DOTween pump here).</summary>
        public static event Action Updating;
        /// <summary>Raised each frame after LateUpdate.</summary>
        public static event Action LateUpdating;
        /// <summary>Raised by <see cref="Pause"/>.</summary>
        public static event Action<bool> ApplicationPausing;
        /// <summary>Raised by <see cref="Reset"/> so the other stand-ins clear their static state.</summary>
        public static event Action Resetting;

        /// <summary>The frame body runs inside it: ContinueWith and await go back to the loop, a frame later.</summary>
        public static readonly TaskScheduler Scheduler = new LoopScheduler();
        static readonly ConcurrentQueue<Action> queued = new ConcurrentQueue<Action>();
        static Thread loopThread;

        /// <summary>Queues an action for the next frame.</summary>
        public static void Post(Action action) => queued.Enqueue(action);

        public static void RunFrames(int n)
        {
            for (int i = 0; i < n; i++) RunFrame();
        }

        /// <summary>Runs frames until <paramref name="seconds"/> of unscaled simulated time have passed.</summary>
        public static void Run(float seconds) => RunFrames((int)Math.Ceiling(seconds / Step - 0.001f));

        public static void RunFrame()
        {
            loopThread = Thread.CurrentThread;
            var frame = new Task(Body);
            frame.RunSynchronously(Scheduler);
            // An exception thrown outside a message, such as from an Updating handler or a queued
            // action, ends the frame partway and is thrown again from RunFrame with its original
            // stack, whereas Unity's player loop logs such an error and carries on.
            if (frame.IsFaulted) ExceptionDispatchInfo.Capture(frame.Exception.InnerException).Throw();
        }

        static void Body()
        {
            // Counted before anything runs, so an action posted during this frame, including an
            // await continuation, waits for the next frame.
            int tasks = queued.Count;
            Time.unscaledDeltaTime = Step;
            Time.deltaTime = Step * Time.timeScale;
            Time.unscaledTime += Step;
            Time.time += Time.deltaTime;
            Time.frameCount++;
            Input.NextFrame();
            SceneManager.NextFrame();
            Lifecycle.RunStarts();
            foreach (var b in Lifecycle.behaviours.ToArray())
                if (b.started && b.onEnableCalled && !b.destroyed) Lifecycle.Send(b, "Update");
            Lifecycle.RunRoutines();
            Updating?.Invoke();
            foreach (var b in Lifecycle.behaviours.ToArray())
                if (b.started && b.onEnableCalled && !b.destroyed) Lifecycle.Send(b, "LateUpdate");
            LateUpdating?.Invoke();
            Physics.Contacts();
            for (int i = 0; i < tasks && queued.TryDequeue(out var action); i++) action();
            Lifecycle.RunDestroys();
        }

        /// <summary>Sends OnApplicationPause(paused) to every awake behaviour and raises ApplicationPausing.</summary>
        public static void Pause(bool paused)
        {
            foreach (var b in Lifecycle.behaviours.ToArray())
                if (b.awoken && !b.destroyed) Lifecycle.TrySend(b, "OnApplicationPause", paused);
            ApplicationPausing?.Invoke(paused);
        }

        /// <summary>Destroys every object and clears time, input, scenes, assets, pending work and the pause listeners.</summary>
        public static void Reset()
        {
            foreach (var go in Lifecycle.live.ToArray())
                if (go.transform.parent == null) Lifecycle.DestroyNow(go);
            Lifecycle.live.Clear();
            Lifecycle.behaviours.Clear();
            Lifecycle.routines.Clear();
            Lifecycle.invokes.Clear();
            Lifecycle.pendingDestroy.Clear();
            while (queued.TryDequeue(out _)) { }
            Time.time = Time.deltaTime = Time.unscaledTime = Time.unscaledDeltaTime = 0;
            Time.timeScale = 1;
            Time.frameCount = 0;
            Time.levelLoadTime = 0;
            Input.Clear();
            Physics.Clear();
            SceneManager.Clear();
            Resources.cache.Clear();
            PlayerPrefs.Forget();
            ApplicationPausing = null;
            Resetting?.Invoke();
        }

        sealed class LoopScheduler : TaskScheduler
        {
            protected override void QueueTask(Task task) => queued.Enqueue(() => TryExecuteTask(task));
            protected override bool TryExecuteTaskInline(Task task, bool wasQueued) =>
                Thread.CurrentThread == loopThread && TryExecuteTask(task);
            protected override IEnumerable<Task> GetScheduledTasks() => Enumerable.Empty<Task>();
        }
    }

    public static class Time
    {
        internal static float levelLoadTime;
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1;
        public static int frameCount { get; internal set; }
        public static float timeSinceLevelLoad => time - levelLoadTime;
    }

    public class YieldInstruction
    {
        /// <summary>Called when a coroutine yields this; gives the "keep waiting" test checked each frame.</summary>
        internal virtual Func<bool> Begin() => null;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        readonly float seconds;
        public WaitForSeconds(float seconds) => this.seconds = seconds;

        internal override Func<bool> Begin()
        {
            float end = Time.time + seconds;
            return () => Time.time < end - 0.0001f;
        }
    }

    /// <summary>Enumerated by the coroutine runner, one MoveNext a frame, until keepWaiting turns false.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        readonly int startFrame = Time.frameCount;
        Func<bool> waiting;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal bool Owned(MonoBehaviour b) => owner == b || ReferenceEquals(owner, b);
        internal override Func<bool> Begin() => () => !done;
        internal void Stop() => done = true;

        internal void Resume()
        {
            if (done || startFrame == Time.frameCount || (waiting != null && waiting())) return;
            waiting = null;
            Step();
        }

        internal void Step()
        {
            while (!done)
            {
                var top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e)
                {
                    done = true;
                    Debug.LogException(e);
                    return;
                }
                if (done) return;
                if (!moved)
                {
                    stack.Pop();
                    done = stack.Count == 0;
                    continue;
                }
                if (top.Current is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }
                waiting = (top.Current as YieldInstruction)?.Begin();
                return;
            }
        }
    }

    /// <summary>The registry of live objects and the messages sent to them.</summary>
    internal static class Lifecycle
    {
        internal static readonly List<GameObject> live = new List<GameObject>();
        internal static readonly List<Behaviour> behaviours = new List<Behaviour>();
        internal static readonly List<Coroutine> routines = new List<Coroutine>();
        internal static readonly List<(MonoBehaviour owner, string method, float at)> invokes = new List<(MonoBehaviour, string, float)>();
        internal static readonly List<(Object obj, float at)> pendingDestroy = new List<(Object, float)>();
        /// <summary>Above zero while a scene is being built: new objects wait to awake.</summary>
        internal static int holding;
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

        static MethodInfo Find(Type type, string name, bool withArg)
        {
            if (methods.TryGetValue((type, name, withArg), out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(x => x.Name == name && x.GetParameters().Length <= (withArg ? 1 : 0))
                    .OrderByDescending(x => x.GetParameters().Length).FirstOrDefault();
            return methods[(type, name, withArg)] = m;
        }

        /// <summary>Calls the message if the object's type defines it; an exception is logged, as Unity does.</summary>
        internal static object Send(Object target, string name) => Call(target, Find(target.GetType(), name, false), null);

        internal static bool TrySend(Object target, string name, object arg)
        {
            var m = Find(target.GetType(), name, true);
            Call(target, m, arg);
            return m != null;
        }

        static object Call(Object target, MethodInfo m, object arg)
        {
            if (m == null) return null;
            try { return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg }); }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        /// <summary>Awakes and enables the behaviours of an active object and its active children.</summary>
        internal static void Wake(GameObject go)
        {
            // A kept object (the project context's, made while a scene is built) wakes at once, as in Unity.
            if (holding > 0 && !go.transform.root.gameObject.dontDestroy || go.IsAsset) return;
            foreach (var c in go.components.ToArray())
            {
                if (!(c is Behaviour b) || b.destroyed || !go.activeInHierarchy) continue;
                if (!b.awoken)
                {
                    SerializedFields.Fill(b);
                    b.awoken = true;
                    Send(b, "Awake");
                }
                if (b.enabledField && !b.onEnableCalled && !b.destroyed && go.activeInHierarchy) Enable(b);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeInHierarchy) Wake(child.gameObject);
        }

        /// <summary>Awakes every object that waited while a scene was built.</summary>
        internal static void WakeAll()
        {
            for (int i = 0; i < live.Count; i++)
                if (!live[i].destroyed && live[i].activeInHierarchy) Wake(live[i]);
        }

        internal static void Enable(Behaviour b)
        {
            b.onEnableCalled = true;
            Send(b, "OnEnable");
        }

        internal static void Disable(Behaviour b)
        {
            if (!b.onEnableCalled) return;
            b.onEnableCalled = false;
            Send(b, "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool active)
        {
            if (active)
            {
                Wake(go);
                return;
            }
            foreach (var c in go.components.ToArray())
                if (c is Behaviour b)
                {
                    Disable(b);
                    if (b is MonoBehaviour mb) StopRoutines(mb);
                }
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.activeSelf) ActiveChanged(child.gameObject, false);
        }

        internal static void StopRoutines(MonoBehaviour b)
        {
            foreach (var c in routines) if (c.Owned(b)) c.Stop();
        }

        internal static void RunStarts()
        {
            for (bool again = true; again;)
            {
                again = false;
                foreach (var b in behaviours.ToArray())
                {
                    if (b.started || !b.onEnableCalled || b.destroyed) continue;
                    b.started = again = true;
                    if (Send(b, "Start") is IEnumerator routine && b is MonoBehaviour mb) mb.StartCoroutine(routine);
                }
            }
        }

        internal static void RunRoutines()
        {
            foreach (var c in routines.ToArray()) c.Resume();
            routines.RemoveAll(c => c.done);
            foreach (var i in invokes.ToArray())
                if (Time.time >= i.at - 0.0001f)
                {
                    invokes.Remove(i);
                    if (i.owner) Send(i.owner, i.method);
                }
        }

        internal static void RunDestroys()
        {
            foreach (var d in pendingDestroy.ToArray())
                if (Time.time >= d.at - 0.0001f)
                {
                    pendingDestroy.Remove(d);
                    DestroyNow(d.obj);
                }
            behaviours.RemoveAll(b => b.destroyed);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj == null) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) ActiveChanged(go, false);
                foreach (var child in go.transform.children.ToArray()) DestroyNow(child.gameObject);
                foreach (var c in go.components.ToArray()) DestroyComponent(c);
                go.transform.parentField?.children.Remove(go.transform);
                live.Remove(go);
            }
            else if (obj is Component c)
            {
                // Destroying a Transform on its own silently does nothing here, whereas Unity
                // refuses with a logged error.
                if (c is Transform) return;
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            obj.destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c is Behaviour b)
            {
                Disable(b);
                if (b is MonoBehaviour mb) StopRoutines(mb);
                if (b.awoken) Send(b, "OnDestroy");
            }
            c.destroyed = true;
        }
    }
}
