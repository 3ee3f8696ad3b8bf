/*
 * Tutorial step in which the player must kill every zombie of a group on the same turn. Init
 * activates the group, registers its zombies with the tutorial game manager and subscribes to
 * player events. At each end of turn, if all the zombies are dead the step advances; if some but
 * not all are dead, the stage is rewound and the hint shown again. All subscriptions go into one
 * CompositeDisposable, which Dispose clears.
 */
using System;
using System.Linq;
using Entities.Human;
using Interactables;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tutorial.Modules
{
    public class DoubleKillTutorial : Tutorial
    {
        public GameObject doubleKillGO;
        public GameObject doubleKillTutorialGO;

        [Inject] Player player;

        CompositeDisposable disposables = new CompositeDisposable();
        Zombie[] zombies;

        public override void Init()
        {
            // Uses Where rather than First, so the hint is hidden again on every change while the
            // path has three or more waypoints.
            player.ObserveEveryValueChanged(p => p.waypointList.Count).Where(pathCount => pathCount >= 3).Subscribe(_ =>
            {
                doubleKillTutorialGO.SetActive(false);
            }).AddTo(disposables);
            // Activated before the lookup below, because GetComponentsInChildren without
            // includeInactive skips zombies under an inactive object.
            doubleKillGO.SetActive(true);
            player.UndoLastTurn();

            zombies = doubleKillGO.GetComponentsInChildren<Zombie>();
            tutorialGameManager.RegisterZombie(zombies);

            player.OnDieAsObservable().Delay(TimeSpan.FromSeconds(5)).Subscribe(_ =>
            {
                tutorialGameManager.Restart();
            }).AddTo(disposables);

            player.OnEndTurnAsObservable().Subscribe(_ =>
            {
                // If no zombies were found, All returns true and the step succeeds on the first
                // end of turn; if none are dead, nothing happens.
                if (zombies.All(z => z.isDead))
                {
                    Sucess();
                }
                else if (zombies.Any(z => z.isDead))
                {
                    // Killing only part of the group counts as a failed attempt.
                    Restart();
                }
            }).AddTo(disposables);
        }

        void Sucess()
        {
            Observable.Timer(TimeSpan.FromSeconds(2))
                      .Subscribe(_ =>
                      {
                          NextTutorial();
                      })
                      .AddTo(disposables);
        }

        void Restart()
        {
            // Rewinds one second after the failed turn, then shows the hint again one second after
            // that.
            Observable.Timer(TimeSpan.FromSeconds(1))
                      .Do(_ =>
                      {
                          tutorialGameManager.Restart();
                      })
                      .Delay(TimeSpan.FromSeconds(1))
                      .Subscribe(_ =>
                      {
                          doubleKillTutorialGO.SetActive(true);
                      })
                      .AddTo(disposables);
        }

        public override void Dispose()
        {
            doubleKillGO.SetActive(false);

            tutorialGameManager.UnRegisterZombie(zombies);

            // Disposing also cancels any timers still pending from Sucess or Restart.
            disposables.Dispose();
        }
    }
}
