/*
 * Tutorial step that completes once the player holds the panorama toggle button for at least one
 * second and then releases it or presses it again. Player input stays disabled throughout. A
 * per-frame stream times how long the button is held, and the pointer events both update the held
 * flag and check for success.
 */
using System;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;

namespace Tutorial.Modules
{
    public class GlassTutorial : Tutorial
    {
        [FormerlySerializedAs("glassGO")] public GameObject glassTutorialGO;

        [Inject] InGameUI ui;

        [Inject] Player player;

        CompositeDisposable disposable = new CompositeDisposable();

        bool isDown;
        float downTime;

        bool success;

        public override void Init()
        {
            glassTutorialGO.SetActive(true);
            player.enabled = false;

            Observable.EveryUpdate().Select(_ =>
                          {
                              // Adds each frame's time while the button is held and resets to zero
                              // on release, so only one unbroken hold counts; at 60 fps about 60
                              // frames reach 1.
                              return downTime = isDown ? downTime + Time.deltaTime : 0;
                          })
                      .First(_ => downTime >= 1)
                      .Subscribe(_ => { success = true; })
                      .AddTo(disposable);


            var pointerDown = ui.togglePanoramaModeButton.OnPointerDownAsObservable().Select(_ => true);
            var pointerUp = ui.togglePanoramaModeButton.OnPointerUpAsObservable().Select(_ => false);
            
            // One frame after each release, the player is disabled again.
            pointerUp.DelayFrame(1).Subscribe(_ =>
            {
                player.enabled = false;
            }).AddTo(disposable);

            // Do updates isDown before First checks success, so a success set during a hold is
            // acted on at the next pointer event, usually the release.
            Observable.Merge(pointerDown, pointerUp)
                      .Do(pointerIsDown => { isDown = pointerIsDown; })
                      .First(_ => success)
                      .Subscribe(_ =>
                      {
                          NextTutorial();
                      })
                      .AddTo(disposable);
        }

        public override void Dispose()
        {
            disposable.Dispose();
            // Restores the player input that Init turned off.
            player.enabled = true;
            glassTutorialGO.SetActive(false);
        }
    }
}
