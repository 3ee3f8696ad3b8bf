/*
 * Tutorial step in which the player must wait for the zombie to face a set direction before
 * killing it. Init rewinds the player's last turn and registers the zombie. After that, a finger
 * hint appears at the end of each zombie turn only when the zombie's yaw is about zero, and it is
 * hidden once the path has two waypoints. The step advances three seconds after the first kill
 * signal.
 */
using System;
using DG.Tweening;
using Entities.Human;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace Tutorial.Modules
{
    public class WaitAndKillTutorial : Tutorial
    {
        [FormerlySerializedAs("killGO")] public GameObject waitAndKillGO;
        public GameObject fingerTutorialGO;

        [Inject] Player player;
        [Inject] PlayerKillsSignal playerKillsSignal;
        public Zombie zombie;

        CompositeDisposable disposables = new CompositeDisposable();

        public override void Init()
        {
            player.UndoLastTurn();

            waitAndKillGO.SetActive(true);

            tutorialGameManager.RegisterZombie(zombie);

            player.OnDieAsObservable().Delay(TimeSpan.FromSeconds(2)).Subscribe(_ =>
            {
                tutorialGameManager.Restart();
            }).AddTo(disposables);

            // Take(1) after Delay lets only the first kill advance the step.
            playerKillsSignal.AsObservable.Delay(TimeSpan.FromSeconds(3)).Take(1).Subscribe(_ =>
            {
                NextTutorial();
            }).AddTo(disposables);

            player.ObserveEveryValueChanged(p => p.waypointList.Count)
                  .Where(count => count >= 2)
                  .Subscribe(_ =>
                  {
                      fingerTutorialGO.SetActive(false);
                  })
                  .AddTo(disposables);

            // Starts hidden; only the zombie's end-of-turn handler turns it on.
            fingerTutorialGO.SetActive(false);

            zombie.OnEndTurn += Zombie_OnEndTurn;
        }

        void Zombie_OnEndTurn()
        {
            // Mathf.Approximately tolerates float error, so a yaw of 0.00001 counts as zero, while
            // a yaw just under 360 does not.
            fingerTutorialGO.SetActive(Mathf.Approximately(zombie.transform.eulerAngles.y, 0));
        }

        public override void Dispose()
        {
            waitAndKillGO.SetActive(false);
            disposables.Dispose();
            // OnEndTurn is a plain event outside the disposable group, so the handler is removed
            // here by hand.
            zombie.OnEndTurn -= Zombie_OnEndTurn;
            tutorialGameManager.UnRegisterEnemy(zombie);
        }
    }
}
