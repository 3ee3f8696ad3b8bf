/*
 * Tutorial step in which the player kills a single zombie. Init shows the stage and hides the hint
 * once the path reaches three waypoints. It also rewinds the stage two seconds after the player
 * dies, advances three and a half seconds after the zombie dies, and registers the zombie with the
 * tutorial game manager. Dispose undoes the visibility, subscriptions and registration.
 */
using System;
using DG.Tweening;
using Entities.Human;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tutorial.Modules
{
    public class KillTutorial : Tutorial
    {
        public GameObject killTutorialGO;
        public GameObject killGO;
        public Zombie zombie;

        [Inject] Player player;

        CompositeDisposable disposable = new CompositeDisposable();

        public override void Init()
        {
            killGO.SetActive(true);

            // First completes the stream after one emission, so the hint is hidden only once.
            player.ObserveEveryValueChanged(_ => player.waypointList.Count)
                  .First(count => count >= 3)
                  .Subscribe(_ =>
                  {
                      killTutorialGO.SetActive(false);
                  })
                  .AddTo(disposable);

            player.OnDieAsObservable().Delay(TimeSpan.FromSeconds(2)).Subscribe(_ =>
            {
                tutorialGameManager.Restart();
            }).AddTo(disposable);

            zombie.OnDieAsObservable().Delay(TimeSpan.FromSeconds(3.5f)).Subscribe(_ =>
            {
                NextTutorial();
            }).AddTo(disposable);

            tutorialGameManager.RegisterZombie(zombie);
        }

        public override void Dispose()
        {
            killGO.SetActive(false);
            disposable.Dispose();
            // The zombie is passed as an IEnemy and removed from the manager's enemy list.
            tutorialGameManager.UnRegisterEnemy(zombie);
        }
    }
}
