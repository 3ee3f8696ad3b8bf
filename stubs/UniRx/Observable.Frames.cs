// Stands in for UniRx's frame operators, the coroutine bridge and EveryApplicationPause. They run on
// the Unity stand-in's frame loop through FrameScheduler: a frame operator counts frames by
// Time.frameCount and acts on FrameLoop.Updating; FromCoroutine runs the routine on a hidden
// DontDestroyOnLoad object; EveryApplicationPause listens to FrameLoop.ApplicationPausing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reactive.Disposables;
using UnityEngine;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        static CoroutineRunner runner;

        /// <summary>A counter, once a frame from the next FrameLoop.Updating on.</summary>
        public static IObservable<long> EveryUpdate() =>
            Rx.Create<long>(observer =>
            {
                long count = 0;
                return FrameScheduler.Instance.EveryFrame(() => observer.OnNext(count++));
            });

        /// <summary>0 then completion, <paramref name="frames"/> frames after subscription.</summary>
        public static IObservable<long> TimerFrame(int frames) =>
            Rx.Create<long>(observer => FrameScheduler.Instance.AfterFrames(frames, () =>
            {
                observer.OnNext(0);
                observer.OnCompleted();
            }));

        /// <summary>Passes each value and the completion on <paramref name="frames"/> frames later.</summary>
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frames) =>
            Rx.Create<T>(observer =>
            {
                var all = new System.Reactive.Disposables.CompositeDisposable();
                all.Add(ObservableExtensions.Subscribe(
                    source,
                    value => all.Add(FrameScheduler.Instance.AfterFrames(frames, () => observer.OnNext(value))),
                    observer.OnError,
                    () => all.Add(FrameScheduler.Instance.AfterFrames(frames, observer.OnCompleted))));
                return all;
            });

        /// <summary>Subscribes to the source <paramref name="frames"/> frames later.</summary>
        public static IObservable<T> DelayFrameSubscription<T>(this IObservable<T> source, int frames) =>
            Rx.Create<T>(observer =>
            {
                var subscription = new SerialDisposable();
                subscription.Disposable = FrameScheduler.Instance.AfterFrames(frames, () => subscription.Disposable = source.Subscribe(observer));
                return subscription;
            });

        /// <summary>
        /// The current value on subscribe, then each change, polled once a frame; completes when the
        /// source is a Unity object that has been destroyed.
        /// </summary>
        public static IObservable<TProperty> ObserveEveryValueChanged<TSource, TProperty>(this TSource source, Func<TSource, TProperty> property)
            where TSource : class =>
            Rx.Create<TProperty>(observer =>
            {
                var last = property(source);
                observer.OnNext(last);
                return FrameScheduler.Instance.EveryFrame(() =>
                {
                    if (source is UnityEngine.Object unityObject && unityObject == null)
                    {
                        observer.OnCompleted();
                        return;
                    }
                    var value = property(source);
                    if (EqualityComparer<TProperty>.Default.Equals(value, last)) return;
                    last = value;
                    observer.OnNext(value);
                });
            });

        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, IEnumerator> coroutine) =>
            FromCoroutine<T>((observer, _) => coroutine(observer));

        /// <summary>
        /// Starts the routine on subscribe. Disposing cancels the token; the routine goes on until it
        /// sees that or ends, and what it sends after that is dropped.
        /// </summary>
        public static IObservable<T> FromCoroutine<T>(Func<IObserver<T>, CancellationToken, IEnumerator> coroutine) =>
            Rx.Create<T>(observer =>
            {
                var cancel = new BooleanDisposable();
                if (runner == null)
                {
                    runner = new GameObject("UniRx coroutines").AddComponent<CoroutineRunner>();
                    UnityEngine.Object.DontDestroyOnLoad(runner.gameObject);
                }
                runner.StartCoroutine(coroutine(observer, new CancellationToken(cancel)));
                return cancel;
            });

        public static IObservable<bool> EveryApplicationPause() =>
            FromEvent<bool>(handler => FrameLoop.ApplicationPausing += handler, handler => FrameLoop.ApplicationPausing -= handler);

        sealed class CoroutineRunner : MonoBehaviour
        {
        }
    }
}
