using System;
using UniRx;
using UnityEngine;

namespace Project.HardcoreMode
{
    /// <summary>
    /// The hardcore countdown: once begun, the time left runs down from initialTime with the game
    /// clock, and may go below zero; it ticks every frame while running.
    /// </summary>
    public class StopWatch : IDisposable
    {
        private readonly Subject<TimeSpan> tick = new Subject<TimeSpan>();
        private IDisposable ticking;
        private float elapsedSeconds;

        public TimeSpan initialTime { get; set; }

        public TimeSpan time => initialTime - TimeSpan.FromSeconds(elapsedSeconds);

        public IObservable<TimeSpan> OnTickAsObservable => tick;

        public void Begin()
        {
            elapsedSeconds = 0f;
            Continue();
        }

        public void Stop()
        {
            ticking?.Dispose();
            ticking = null;
        }

        /// <summary>
        /// Runs on from where it stopped.
        /// </summary>
        public void Continue()
        {
            Stop();
            ticking = Observable.EveryUpdate().Subscribe(_ =>
            {
                elapsedSeconds += Time.deltaTime;
                tick.OnNext(time);
            });
        }

        public void Dispose() => Stop();
    }
}
