// Stands in for UniRx's main-thread scheduler: a System.Reactive IScheduler driven by the Unity
// stand-in's frame loop, on its one thread. Its clock is Unity's scaled time: each frame adds that
// frame's Time.deltaTime. Once a frame, on FrameLoop.Updating (after Update and the coroutines), it
// runs the frame actions (EveryUpdate, ObserveEveryValueChanged, the *Frame operators), then every
// timed action that is due, earliest first; so Timer(1s) subscribed in frame N fires in frame N + 30
// at timeScale 1. FrameLoop.Resetting drops all pending work and restarts the clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Concurrency;
using UnityEngine;

namespace UniRx
{
    internal sealed class FrameScheduler : IScheduler
    {
        internal static readonly FrameScheduler Instance = new FrameScheduler();
        static readonly DateTimeOffset Start = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);

        readonly List<Work> timed = new List<Work>();
        readonly List<Work> everyFrame = new List<Work>();
        double clock;
        int frame;

        FrameScheduler()
        {
            FrameLoop.Updating += Tick;
            FrameLoop.Resetting += () =>
            {
                timed.Clear();
                everyFrame.Clear();
                clock = 0;
                frame = 0;
            };
        }

        /// <summary>Seconds of scaled time, up to the current frame.</summary>
        double Clock
        {
            get
            {
                if (frame != Time.frameCount)
                {
                    frame = Time.frameCount;
                    clock += Time.deltaTime;
                }
                return clock;
            }
        }

        public DateTimeOffset Now => Start + TimeSpan.FromSeconds(Clock);

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action) =>
            Schedule(state, TimeSpan.Zero, action);

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action) =>
            Schedule(state, dueTime - Now, action);

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            var work = new Work(timed, () => action(this, state)) { Due = Clock + Math.Max(0, dueTime.TotalSeconds) };
            timed.Add(work);
            return work;
        }

        /// <summary>Calls the action once a frame, from the next FrameLoop.Updating on, until disposed.</summary>
        internal IDisposable EveryFrame(Action action)
        {
            var work = new Work(everyFrame, () => { action(); return null; });
            everyFrame.Add(work);
            return work;
        }

        /// <summary>Calls the action once, on FrameLoop.Updating of the frame <paramref name="frames"/> after this one.</summary>
        internal IDisposable AfterFrames(int frames, Action action)
        {
            int target = Time.frameCount + frames;
            IDisposable work = null;
            work = EveryFrame(() =>
            {
                if (Time.frameCount < target) return;
                work.Dispose();
                action();
            });
            return work;
        }

        void Tick()
        {
            foreach (var work in everyFrame.ToArray())
            {
                if (!work.Disposed) work.Run();
            }
            for (var work = NextDue(); work != null; work = NextDue())
            {
                timed.Remove(work);
                work.Run();
            }
        }

        Work NextDue()
        {
            double now = Clock;
            return timed.Where(w => w.Due <= now).OrderBy(w => w.Due).FirstOrDefault();
        }

        sealed class Work : IDisposable
        {
            readonly List<Work> list;
            readonly Func<IDisposable> run;
            IDisposable result;
            public double Due;
            public bool Disposed;

            public Work(List<Work> list, Func<IDisposable> run)
            {
                this.list = list;
                this.run = run;
            }

            /// <summary>An exception is logged and the frame goes on, as Unity does.</summary>
            public void Run()
            {
                try { result = run(); }
                catch (Exception e) { Debug.LogException(e); }
            }

            public void Dispose()
            {
                Disposed = true;
                list.Remove(this);
                result?.Dispose();
            }
        }
    }
}
