using System;
using ApplicationSetup;
using ApplicationSetup.Stages;
using AudioSystem;
using DynamicPromotion.Cache;
using DynamicPromotion.Service.Implementation;
using Entities.Human;
using Facebook.Unity;
using Renbevan.LocalizationTool;
using NotificationManager;
using NotificationService;
using SdkIntegration;
using SdkIntegration.Ads;
using SdkIntegration.Analytics;
using SdkIntegration.CloudSave;
using SdkIntegration.Store;
using Services;
using Services.NextSceneService;
using Services.SyncServices;
using UnityEngine;
using Zenject;
using Object = System.Object;

[CreateAssetMenu(fileName = "GlobalContext", menuName = "Installers/GlobalContext")]
public class GlobalContext : ScriptableObjectInstaller<GlobalContext> {
    [SerializeField] private AudioManager audioSystem;
    [SerializeField] private AllStages allStages;

    [Header("Prefabs")]
    [SerializeField] private GameIcons iconsPrefab;

    [SerializeField] private GameObject keyPrefab;
    [SerializeField] private SceneSequenceData sequenceData;

    public override void InstallBindings() {
        Container.Bind<AllStages>()
                 .FromInstance(allStages)
                 .AsSingle();

        Container.BindInterfacesAndSelfTo<BackgroundMusicSystem>()
                 .AsSingle()
                 .NonLazy();
        Container.BindInterfacesAndSelfTo<RateMyFuckingAppMessageFixer>()
                 .AsSingle()
                 .NonLazy();

        Container.BindInterfacesAndSelfTo<NotificationManager.NotificationManager>()
                 .AsSingle()
                 .NonLazy();

        Container.BindInterfacesAndSelfTo<CollectableProgress>()
                 .AsSingle()
                 .NonLazy();

        Container.Bind<DailyRewardService>()
                 .FromNew()
                 .AsSingle();

        Container.Bind<Inventory>()
                 .AsSingle();

        Container.Bind<AudioManager>()
            .FromComponentInNewPrefab(audioSystem)
            .AsSingle();

        Container.Bind<ClueNotification>()
                 .AsSingle();

        Container.Bind<IAnalytics>()
                 .To<FirebaseAnalyticsFacade>()
                 .AsSingle();

        Container.Bind<IDateTime>()
                 .To<DateTimeFacade>()
                 .AsSingle();

        Container.Bind<BuildInfo>()
            .FromResource("BuildInfo")
            .AsSingle();

        Container.Bind<GameObject>()
            .WithId("keyPrefab")
            .FromInstance(keyPrefab)
            .AsSingle("keyPrefab");

        Container.BindInterfacesAndSelfTo<GameIcons>()
                 .FromMethod<GameIcons>(CreateNewIcon)
                 .AsTransient();

        Container.Bind<SceneBuildIndexUtilService>()
                 .AsSingle();

        Container.Bind<QuitToMainMenuService>()
                 .AsSingle();

        Container.Bind<LocalizationService>()
                 .FromInstance(LocalizationService.instance)
                 .AsCached();

        Container.Bind<INotificationService>()
                 .To<NotificationService.NotificationService>()
                 .AsSingle()
            ;

        Container.Bind<IFileCache>()
                 .To<FileCache>()
                 .AsSingle();

        Container.Bind<INextLevelService>()
                 .To<NextLevelService>()
                 .AsSingle()
                 .WithArguments(sequenceData);

        Container.Bind<FacebookLogin>()
                 .AsSingle()
                 .NonLazy();

        Container.BindInterfacesAndSelfTo<LifeProductionService>()
                 .AsSingle();

        Container.BindInterfacesAndSelfTo<InputService>()
                 .AsSingle()
                 .NonLazy();

        Container.BindInterfacesAndSelfTo<PromotionService>()
                 .AsSingle();

        Container.BindInterfacesAndSelfTo<InventorySyncService>()
                 .AsSingle()
                 .NonLazy();
        Container.BindInterfacesAndSelfTo<CollectableProgressSyncService>()
                 .AsSingle()
                 .NonLazy();

        Container.Bind<GameMoneyStore>()
                 .AsSingle();

        Container.DeclareSignal<DoubleKillSignal>();
        Container.DeclareSignal<PlayerKillsSignal>();
        Container.DeclareSignal<StageCompletedSignal>();
        Container.DeclareSignal<RewardCollectedSignal>();
        Container.DeclareSignal<MenuStateChangedSignal>();
        Container.DeclareSignal<FacebookLoginChangedSignal>();

        Container.Bind<IStore>()
#if UNITY_EDITOR && BYPASS_IAP || DEVELOPMENT_BUILD || ALL_OBJECT_UNLOCKED
                 .To<TestStore>()
#else
                 .To<RealStore>()
#endif
                 .AsSingle();

        Container.Bind<IAdsManager>()
#if UNITY_EDITOR && BYPASS_ADS
                 .To<AdsManager_NoAds>()
#else
                 .To<AdsManager_Appodeal>()
#endif
                 .AsSingle()
                 .NonLazy();

        Container.Bind<ICloudSave>()
                 .To<CloudSave>()
                 .AsSingle();

        Container.BindInterfacesAndSelfTo<RemoteSettings>()
                 .AsSingle()
                 .NonLazy();
    }

    private GameIcons CreateNewIcon(InjectContext context) {
        var mono = context.ObjectInstance as MonoBehaviour;
        Vector3 position = Vector3.zero;
        if (mono != null)
            position = mono.transform.position;

        var createdIcon = Container.InstantiatePrefab(iconsPrefab, position, Quaternion.identity, null);
        return createdIcon.GetComponent<GameIcons>();
    }
}
