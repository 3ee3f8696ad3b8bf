/*
 * Binds the tutorial scene's services. The scene's components are found in the hierarchy as single
 * instances, and TutorialGameManager serves as IGameManager. The main camera, a GameplayInventory
 * and a fresh TemporaryInventory are bound too. The movement, turn, death, end-turn and
 * end-trigger signals are declared for injection.
 */
using System;
using UnityEngine;
using Zenject;

namespace Tutorial
{
    /// <summary>
    /// Bindings of the tutorial scene: like a story stage, but the tutorial's own manager runs the
    /// turns and its controller and exit are reachable by the steps.
    /// </summary>
    [CreateAssetMenu(fileName = "TutorialContext", menuName = "Installers/TutorialContext")]
    public class TutorialContext : ScriptableObjectInstaller<TutorialContext>
    {
        public override void InstallBindings()
        {
            Container.Bind<TutorialController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<IGameManager>().To<TutorialGameManager>().FromComponentInHierarchy().AsSingle();
            Container.Bind<EndStageTrigger>().FromComponentInHierarchy().AsSingle();
            Container.Bind<InGameUI>().FromComponentInHierarchy().AsSingle();
            // The key button is looked up through InGameUI's keyImage only when first resolved,
            // and is injected by the id ui.keyButton.
            Container.Bind<GameObject>().WithId("ui.keyButton").FromMethod(context => Container.Resolve<InGameUI>().keyImage.gameObject).AsSingle("ui.keyButton");
            Container.Bind<MenuManager>().FromComponentInHierarchy().AsSingle();
            Container.Bind<CameraController>().FromComponentInHierarchy().AsSingle();
            Container.Bind<Camera>().FromMethod(_ => Camera.main).AsSingle();
            Container.Bind<Player>().FromComponentInHierarchy().AsSingle();
            // One GameplayInventory serves both interfaces, so the container's disposal of
            // IDisposable bindings reaches the same object the game uses as IInventory.
            Container.Bind(typeof(IInventory), typeof(IDisposable)).To<GameplayInventory>().AsSingle();
            Container.Bind<TemporaryInventory>().AsSingle();

            Container.DeclareSignal<EntityMoveSignal>();
            Container.DeclareSignal<TurnChangedSignal>();
            Container.DeclareSignal<PlayerDieSignal>();
            Container.DeclareSignal<PlayerEndTurnSignal>();
            Container.DeclareSignal<PlayerStopsAtEndTriggerSignal>();
        }
    }
}
