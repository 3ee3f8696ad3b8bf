/*
 * Tutorial step that teaches walking: a hint stays visible until the player's path reaches three
 * waypoints, and leaving through the end-stage trigger advances to the next step.
 */
using System;
using DG.Tweening;
using Entities.Human;
using Interactables;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;

    namespace Tutorial.Modules
{
    public class WalkTutorial : Tutorial
    {
        [FormerlySerializedAs("walkAnimationGO")] public GameObject walkTutorialGO;

        [Inject] EndStageTrigger endStageTrigger;

        [Inject] Player player;

        IDisposable walkDisposable;

        public override void Init()
        {
            // Kept in a field so Dispose can end it even if the path never reaches three
            // waypoints.
            walkDisposable = player.ObserveEveryValueChanged(p => p.waypointList.Count)
                                              .First(pathCount => pathCount >= 3)
                                              .Subscribe(_ =>
                                              {
                                                  walkTutorialGO.SetActive(false);
                                              });
            walkTutorialGO.SetActive(true);

           // Take(1) ends this subscription after the first exit, so the step advances only once.
           endStageTrigger.OnPlayerExitAsObservable().Take(1).Subscribe(_ =>
            {
                NextTutorial();
            });
        }

        public override void Dispose()
        {
            walkTutorialGO.SetActive(false);
            walkDisposable.Dispose();
        }
    }
}
