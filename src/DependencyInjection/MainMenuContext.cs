/*
 * Main menu bindings: IInventory resolves to the existing Inventory binding, Tenjin integration is
 * created eagerly, life production is found in the scene, and a hardcore mode signal is declared.
 */
using SdkIntegration;
using Zenject;

namespace DependencyInjection {
    public class MainMenuContext : MonoInstaller<MainMenuContext> {
        public override void InstallBindings() {
            Container.Bind<IInventory>()
                     .To<Inventory>()
                     .FromResolve()
                     .AsSingle();

            Container.Bind<TenjinIntegration>()
                     .FromNew()
                     .AsSingle()
                     .NonLazy();

            Container.Bind<LifeProductionManager>()
                     .FromComponentInHierarchy()
                     .AsSingle();

            Container.DeclareSignal<HardcoreModeChangedSignal>();
        }
    }
}
