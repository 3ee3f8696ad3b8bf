/*
 * Counts the player's ended turns once Initialize has subscribed to the end-turn signal. Each
 * signal raises count and pushes the new value to listeners, and Dispose ends the subscription.
 */
using System;
using UniRx;
using Zenject;

namespace Project.HardcoreMode
{
    /// <summary>
    /// Counts the turns the player has ended in a hardcore stage.
    /// </summary>
    public class MovementCounter : IInitializable, IDisposable
    {
        [Inject] private PlayerEndTurnSignal playerEndTurnSignal;

        private readonly Subject<int> countChanged = new Subject<int>();
        private IDisposable subscription;

        public int count { get; private set; }

        public IObservable<int> OnCountChangedAsObservable => countChanged;

        public void Initialize()
        {
            // The count goes up before it is pushed, so the first ended turn emits 1.
            subscription = playerEndTurnSignal.AsObservable.Subscribe(_ => countChanged.OnNext(++count));
        }

        public void Dispose()
        {
            subscription?.Dispose();
        }
    }
}
