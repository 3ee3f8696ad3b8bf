// Stands in for UniRx's Observable: the factories and operators the game calls, handed on to
// System.Reactive and typed with System.IObservable<T>. The time operators (Timer, Interval, Delay,
// Throttle) run on FrameScheduler, the Unity stand-in's frame loop and scaled clock; the frame
// operators are in Observable.Frames.cs. Subscribe(onNext) rethrows errors, as UniRx does.
using System;
using System.Collections.Generic;
using System.Linq;
using Rx = System.Reactive.Linq.Observable;

namespace UniRx
{
    public static partial class Observable
    {
        public static IObservable<T> Create<T>(Func<IObserver<T>, IDisposable> subscribe) => Rx.Create(subscribe);

        public static IObservable<T> Return<T>(T value) => Rx.Return(value);

        public static IObservable<Unit> ReturnUnit() => Rx.Return(Unit.Default);

        public static IObservable<T> Empty<T>() => Rx.Empty<T>();

        /// <summary>Calls the factory anew for each subscription.</summary>
        public static IObservable<T> Defer<T>(Func<IObservable<T>> observableFactory) => Rx.Defer(observableFactory);

        /// <summary>Subscribes to each source after the previous one completes.</summary>
        public static IObservable<T> Concat<T>(this IEnumerable<IObservable<T>> sources) => Rx.Concat(sources);

        public static IObservable<long> Timer(TimeSpan dueTime) => Rx.Timer(dueTime, FrameScheduler.Instance);

        /// <summary>First value after one period.</summary>
        public static IObservable<long> Interval(TimeSpan period) => Rx.Interval(period, FrameScheduler.Instance);

        /// <summary>Adds the handler on subscribe and removes it on dispose.</summary>
        public static IObservable<Unit> FromEvent(Action<Action> addHandler, Action<Action> removeHandler) =>
            Rx.Create<Unit>(observer =>
            {
                Action handler = () => observer.OnNext(Unit.Default);
                addHandler(handler);
                return Disposable.Create(() => removeHandler(handler));
            });

        public static IObservable<T> FromEvent<T>(Action<Action<T>> addHandler, Action<Action<T>> removeHandler) =>
            Rx.Create<T>(observer =>
            {
                Action<T> handler = observer.OnNext;
                addHandler(handler);
                return Disposable.Create(() => removeHandler(handler));
            });

        /// <summary>With no sources it completes without a value.</summary>
        public static IObservable<T> Merge<T>(this IEnumerable<IObservable<T>> sources) => Rx.Merge(sources);

        public static IObservable<T> Merge<T>(this IObservable<T> first, params IObservable<T>[] others) =>
            Rx.Merge(others.Prepend(first));

        /// <summary>One Unit once every source has completed; at once with no sources.</summary>
        public static IObservable<Unit> WhenAll(params IObservable<Unit>[] sources) => sources.AsEnumerable().WhenAll();

        public static IObservable<Unit> WhenAll(this IEnumerable<IObservable<Unit>> sources) =>
            Rx.LastOrDefaultAsync(Rx.Merge(sources)).AsUnitObservable();

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);

        public static IObservable<TResult> Select<T, TResult>(this IObservable<T> source, Func<T, TResult> selector) =>
            Rx.Select(source, selector);

        public static IObservable<T> First<T>(this IObservable<T> source) => Rx.FirstAsync(source);

        public static IObservable<T> First<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.FirstAsync(source, predicate);

        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);

        public static IObservable<T> Skip<T>(this IObservable<T> source, int count) => Rx.Skip(source, count);

        public static IObservable<T> TakeUntil<T, TOther>(this IObservable<T> source, IObservable<TOther> other) => Rx.TakeUntil(source, other);

        public static IObservable<T> Do<T>(this IObservable<T> source, Action<T> onNext) => Rx.Do(source, onNext);

        public static IObservable<T> Do<T>(this IObservable<T> source, IObserver<T> observer) => Rx.Do(source, observer);

        public static IObservable<T> DoOnCompleted<T>(this IObservable<T> source, Action onCompleted) => Rx.Do(source, _ => { }, onCompleted);

        /// <summary>Runs on OnCompleted or OnError, before passing it on.</summary>
        public static IObservable<T> DoOnTerminate<T>(this IObservable<T> source, Action onTerminate) =>
            Rx.Do(source, _ => { }, _ => onTerminate(), onTerminate);

        /// <summary>Runs once the source ends or the subscription is disposed.</summary>
        public static IObservable<T> Finally<T>(this IObservable<T> source, Action finallyAction) => Rx.Finally(source, finallyAction);

        /// <summary>Runs when the subscription is disposed before the source ended.</summary>
        public static IObservable<T> DoOnCancel<T>(this IObservable<T> source, Action onCancel) =>
            Rx.Create<T>(observer =>
            {
                bool ended = false;
                var subscription = ObservableExtensions.Subscribe(
                    source,
                    observer.OnNext,
                    error => { ended = true; observer.OnError(error); },
                    () => { ended = true; observer.OnCompleted(); });
                return Disposable.Create(() =>
                {
                    if (!ended)
                    {
                        onCancel();
                    }
                    subscription.Dispose();
                });
            });

        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Delay(source, dueTime, FrameScheduler.Instance);

        public static IObservable<T> Throttle<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Throttle(source, dueTime, FrameScheduler.Instance);

        public static IObservable<IList<T>> Buffer<T>(this IObservable<T> source, int count) => Rx.Buffer(source, count);

        public static IObservable<IList<T>> Buffer<T, TBoundary>(this IObservable<T> source, IObservable<TBoundary> boundaries) =>
            Rx.Buffer(source, boundaries);

        /// <summary>Once the source completes, goes on with the stream made from its last value (none if it was empty).</summary>
        public static IObservable<TResult> ContinueWith<T, TResult>(this IObservable<T> source, Func<T, IObservable<TResult>> selector) =>
            Rx.SelectMany(Rx.TakeLast(source, 1), selector);

        public static IObservable<Unit> AsUnitObservable<T>(this IObservable<T> source) => Rx.Select(source, _ => Unit.Default);

        /// <summary>One Unit when the source completes.</summary>
        public static IObservable<Unit> AsSingleUnitObservable<T>(this IObservable<T> source) =>
            Rx.LastOrDefaultAsync(source).AsUnitObservable();

        public static IObservable<T> DistinctUntilChanged<T>(this IObservable<T> source) => Rx.DistinctUntilChanged(source);

        public static IDisposable Subscribe<T>(this IObservable<T> source) => ObservableExtensions.Subscribe(source);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => ObservableExtensions.Subscribe(source, onNext);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
            ObservableExtensions.Subscribe(source, onNext, onError);
    }
}
