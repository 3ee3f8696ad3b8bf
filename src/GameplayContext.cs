/*
 * Gameplay scene installer binding these as singletons: the UI, game manager, menus, camera
 * controller and player found in the scene, plus the main camera and two inventories. It also
 * declares the movement, turn, death and end-trigger signals.
 */
using System;
using UnityEngine;
using Zenject;

[CreateAssetMenu(menuName = "Installers/InGameInstaller")]
public class GameplayContext : ScriptableObjectInstaller<GameplayContext> {
    public override void InstallBindings() {
        Container.Bind<InGameUI>()
            .FromComponentInHierarchy()
            .AsSingle();
        
        // The key button object is taken from the resolved InGameUI on first use, so it relies on
        // the InGameUI binding above.
        Container.Bind<GameObject>()
                 .WithId("ui.keyButton")
                 .FromMethod(context => Container.Resolve<InGameUI>().keyImage.gameObject)
                 .AsSingle("ui.keyButton");

        Container.Bind<IGameManager>()
            .To<GameManager>()
            .FromComponentInHierarchy()
            .AsSingle();

        Container.Bind<MenuManager>()
            .FromComponentInHierarchy()
            .AsSingle();

        Container.Bind<CameraController>()
                 .FromComponentInHierarchy()
                 .AsSingle();

        Container.Bind<Camera>()
                 .FromMethod(_ => Camera.main)
                 .AsSingle();

        Container.Bind<Player>()
                 .FromComponentInHierarchy()
                 .AsSingle();

        // One GameplayInventory instance serves both IInventory and IDisposable.
        Container.Bind(typeof(IInventory), typeof(IDisposable))
                 .To<GameplayInventory>()
                 .AsSingle();

        Container.Bind<TemporaryInventory>()
                 .AsSingle();
        
        Container.DeclareSignal<EntityMoveSignal>();
        Container.DeclareSignal<TurnChangedSignal>();
        Container.DeclareSignal<PlayerDieSignal>();
        Container.DeclareSignal<PlayerEndTurnSignal>();
        Container.DeclareSignal<PlayerStopsAtEndTriggerSignal>();
    }
}
