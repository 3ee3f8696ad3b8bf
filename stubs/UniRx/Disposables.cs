// Stands in for UniRx's Unit, Disposable, CompositeDisposable and CancellationToken. The disposables
// hand their work on to System.Reactive's; Unit is UniRx's own empty value; the token is the one that
// Observable.FromCoroutine gives the routine, cancelled when the subscription is disposed.
using System;
using System.Collections;
using System.Collections.Generic;
using RxDisposables = System.Reactive.Disposables;

namespace UniRx
{
    public struct Unit
    {
        public static Unit Default => default;
    }

    public static class Disposable
    {
        public static IDisposable Empty => RxDisposables.Disposable.Empty;

        public static IDisposable Create(Action dispose) => RxDisposables.Disposable.Create(dispose);
    }

    /// <summary>Disposes all it holds on Dispose; what is added after that is disposed at once.</summary>
    public sealed class CompositeDisposable : ICollection<IDisposable>, IDisposable
    {
        readonly RxDisposables.CompositeDisposable inner = new RxDisposables.CompositeDisposable();

        public int Count => inner.Count;
        public bool IsReadOnly => false;
        public void Add(IDisposable item) => inner.Add(item);
        public bool Remove(IDisposable item) => inner.Remove(item);
        public void Clear() => inner.Clear();
        public bool Contains(IDisposable item) => inner.Contains(item);
        public void CopyTo(IDisposable[] array, int index) => inner.CopyTo(array, index);
        public IEnumerator<IDisposable> GetEnumerator() => inner.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public void Dispose() => inner.Dispose();
    }

    public struct CancellationToken
    {
        readonly RxDisposables.BooleanDisposable source;

        internal CancellationToken(RxDisposables.BooleanDisposable source)
        {
            this.source = source;
        }

        public bool IsCancellationRequested => source != null && source.IsDisposed;
    }

    public static class DisposableExtensions
    {
        public static T AddTo<T>(this T disposable, ICollection<IDisposable> container) where T : IDisposable
        {
            container.Add(disposable);
            return disposable;
        }
    }
}
