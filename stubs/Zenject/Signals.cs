// Stands in for Zenject 5's legacy signals. A signal is a plain class declared in a container (one instance per
// declaring container, see DiContainer.DeclareSignal). Fire hands the value synchronously to the subscribers of
// AsObservable at that moment (a System.Reactive Subject); nothing is replayed to later subscribers.
using System;
using System.Reactive.Subjects;

namespace Zenject
{
    /// <summary>Parameterless signal: subscribers get UniRx's Unit.</summary>
    public abstract class Signal<TDerived> where TDerived : Signal<TDerived>
    {
        readonly Subject<UniRx.Unit> subject = new Subject<UniRx.Unit>();

        public IObservable<UniRx.Unit> AsObservable => subject;

        public void Fire() => subject.OnNext(UniRx.Unit.Default);
    }

    public abstract class Signal<TDerived, TParam1> where TDerived : Signal<TDerived, TParam1>
    {
        readonly Subject<TParam1> subject = new Subject<TParam1>();

        public IObservable<TParam1> AsObservable => subject;

        public void Fire(TParam1 param1) => subject.OnNext(param1);
    }

    /// <summary>Two-parameter signal: subscribers get a tuple (Item1, Item2).</summary>
    public abstract class Signal<TDerived, TParam1, TParam2> where TDerived : Signal<TDerived, TParam1, TParam2>
    {
        readonly Subject<(TParam1, TParam2)> subject = new Subject<(TParam1, TParam2)>();

        public IObservable<(TParam1, TParam2)> AsObservable => subject;

        public void Fire(TParam1 param1, TParam2 param2) => subject.OnNext((param1, param2));
    }
}
