/*
 * Runs the main menu screen. When dependencies are injected, it scans chapters and stages in order
 * for the first stage not yet completed. It shows that chapter and level with the chapter
 * thumbnail, and keeps the numbers so the label can be rebuilt when the language changes. On Start
 * it sets up push messaging and links two signals, so that hardcore mode fades a blood overlay and
 * StagesMenu can switch hardcore off. It opens itself, then reopens the stages menu or shows a
 * premium banner depending on the last quit. It then binds buttons to other menus, polls the
 * what's-new badge and records analytics user properties. Subscriptions end with the object
 * through AddTo. The reward event is removed in OnDestroy, and the language handler is attached
 * only while enabled.
 */
using System;
using System.Linq;
using System.Text;
using ApplicationSetup.Stages;
using AudioSystem;
using UniRx;
using UniRx.Triggers;
using DG.Tweening;
using Facebook.Unity;
using Firebase.Analytics;
using Firebase.Messaging;
using Renbevan.LocalizationTool;
using SdkIntegration.Store;
using Menus.MainMenu;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Zenject;
using Menus;

public class MainMenu : Menu<MainMenu>
{
    [Title("Navigation")]
    [SerializeField] private Button storyModeButton;
    [SerializeField] private Button openAccountButton;
    public NavigationButtonList navigationButtons;

    [Title("Actions")]
    [SerializeField] private Button openDailyRewardButton;
    [SerializeField] private Button openStoreButton;
    [SerializeField] private Button openLifeProductionButton;

    [Title("Whats New")]
    [SerializeField] private Button whatsNewButton;
    [SerializeField] private Image notificationCountImage;
    [SerializeField] private TextMeshProUGUI notificationCountText;

    [Title("Coming Soon")]
    [SerializeField] private Button creationModeButton;
    [SerializeField] private CanvasGroup creationModeSomingSoonImageCanvasGroup;

    [Title("NavBar Actions")]
    [SerializeField] private Button facebookLoginButton;
    [SerializeField] private Button settingsButton;

    [Title("Audios")]
    [SerializeField] private AudioGroup rewardNotAvailableSound;

    [Title("Localization")]
    [SerializeField] private LocalizedString chaptString;
    [SerializeField] private LocalizedString levelString;

    [Space]
    [SerializeField] private ParticleSystem coinParticleSystem;

    [SerializeField] private GameObject bloodCanvasGameObject;

    public TextMeshProUGUI currentStageText;
    [SerializeField] private Image currentStageImage;
    public CurrentMenu currentMenu;
    public static CurrentMenu initialMenu;

    [Inject] private LifeProductionManager lifeProductionManager;
    [Inject] private Services.LifeProductionService lifeProductionService;
    [Inject] private Services.DailyRewardService dailyRewardService;
    [Inject] private AllStages allStages;
    [Inject] private Inventory inventory;

    [Inject] private HardcoreModeChangedSignal hardcoreModeChanged;
    [Inject] private MenuStateChangedSignal menuStateChanged;

    [Inject] private SdkIntegration.Analytics.IAnalytics analytics;

    [Inject] private Services.QuitToMainMenuService quitToMainMenuService;
    [Inject] private Services.SceneBuildIndexUtilService sceneBuildIndexUtilService;

    private TutorialMainMenu tutorialMainMenu;
    /// <summary>
    /// One-based stage and chapter numbers from Constructor, reused by OnCurrentLanguageChange to
    /// rebuild the label.
    /// </summary>
    private int currentStage;
    private int currentChapter;

    /// <summary>
    /// Zenject injects fields before calling injected methods, so inventory is already set for the
    /// IsCompleted checks. For example, if every stage of chapter index 0 is done and stage index 2
    /// of chapter index 1 is not, the label reads chapter 2 / level 3 and the fields hold 2 and 3.
    /// </summary>
    [Inject]
    public void Constructor(AllStages allStages)
    {
        for (var i = 0; i < allStages.chapters.Length; i++)
        {
            for (var j = 0; j < allStages.chapters[i].stages.Length; j++)
            {
                // Completed stages are skipped; the first incomplete one ends the search through
                // the return below.
                if (allStages.chapters[i].stages[j].IsCompleted(inventory)) continue;
                currentStage = j + 1;
                currentChapter = i + 1;
                currentStageText.text =
                    $"{chaptString} {i + 1} / {levelString} {j + 1}";
                currentStageImage.sprite = allStages.chapters[i].thumbnailImage;
                return;
            }
        }

        // Reached only when every stage is completed; the label then shows the last chapter with a
        // fixed level 8, stored too for the language-change handler.
        var chapter = allStages.chapters.Last();
        currentStage = 8;
        currentChapter = chapter.index + 1;
        currentStageText.text =
            $"{chaptString} {chapter.index + 1} / {levelString} 8";
        currentStageImage.sprite = chapter.thumbnailImage;
    }

    private void Start()
    {
        // Token registration on init is switched on only if it is currently off.
        if (!FirebaseMessaging.TokenRegistrationOnInitEnabled)
        {
            FirebaseMessaging.TokenRegistrationOnInitEnabled = true;
        }

        // Permission is requested only on iPhone and only when notifications are not disabled in
        // the player settings.
        if (!GamePlayerSettings.disableNotification.Value)
        {
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                FirebaseMessaging.RequestPermissionAsync();
            }
        }

        var bloodCanvas = bloodCanvasGameObject.GetComponent<CanvasGroup>();
        // The overlay starts hidden; only the hardcore signal below brings it back.
        bloodCanvas.alpha = 0;

        // When the menu-state signal reports a StagesMenu paired with false, hardcore mode is
        // fired off, which in turn fades the overlay out.
        menuStateChanged.AsObservable
            .Where(tuple => tuple.Item2 == false && tuple.Item1 is StagesMenu)
            .Subscribe(_ => hardcoreModeChanged.Fire(false))
            .AddTo(this);

        hardcoreModeChanged.AsObservable
            .Subscribe(isHardcoreMode =>
            {
                // Fades over 3 seconds to fully visible when hardcore is on, or to transparent
                // when it is off.
                bloodCanvas.DOFade(isHardcoreMode ? 1f : 0f, 3f);
            })
            .AddTo(this);

        NPBinding.Utility.RateMyApp.AskForReview();
        
        Open(false);

        // Looked up before the story mode listener is bound below, because OpenStoryMode reads
        // skipMenuTutorial from it.
        tutorialMainMenu = (TutorialMainMenu) FindObjectOfType(typeof(TutorialMainMenu));

        if (quitToMainMenuService.lastQuitReason == Services.QuitReason.Continue)
        {
            // The chapter comes from the build index after the last one played. For example,
            // lastBuildIndex 5 asks GetChapterIndex for 6, and the stages menu opens there with
            // the last game mode.
            var chapterIndex = sceneBuildIndexUtilService.GetChapterIndex(quitToMainMenuService.lastBuildIndex + 1);
            StagesMenu.Show(chapterIndex, quitToMainMenuService.lastGameMode);
        }
        else if (
            quitToMainMenuService.lastQuitReason == Services.QuitReason.Quit &&
            !inventory.hasInfiniteLives &&
            inventory.life <= 2
        )
        {
            // Only after a Quit, for players without infinite lives and with 2 lives or fewer;
            // with 3 lives nothing extra is shown.
            PremiumPackBannerMenu.Show();
        }

        // The coming-soon image stays transparent until OpenCreationMode fades it in.
        creationModeSomingSoonImageCanvasGroup.alpha = 0f;
        CheckDailyRewardChestAnimation();
        // The chest animation is set now and refreshed after every reward the service gives.
        dailyRewardService.OnGiveReward += CheckDailyRewardChestAnimation;
        openStoreButton.onClick.AddListener(StoreMenu.Show);
        storyModeButton.onClick.AddListener(OpenStoryMode);
        facebookLoginButton.onClick.AddListener(FacebookConnectMenu.Show);
        settingsButton.onClick.AddListener(SettingsMenu.Show);
        whatsNewButton.onClick.AddListener(WhatIsNewMenu.Show);
        creationModeButton.onClick.AddListener(OpenCreationMode);
        openLifeProductionButton.onClick.AddListener(lifeProductionManager.LifeProductionButtonInteracted);

        // The reward menu opens only when a reward is available; otherwise only the not-available
        // sound plays.
        openDailyRewardButton.onClick.AddListener(() =>
        {
            if (dailyRewardService.HaveReward())
            {
                DailyRewardMenu.Show();
            }
            else
            {
                rewardNotAvailableSound.Play();
            }
        });

        WhatsIsNewCounterUpdate();
        
        // The badge is updated once straight away, then every half second, until the interval is
        // disposed with this object.
        Observable
            .Interval(TimeSpan.FromSeconds(0.5f))
            .Subscribe(_ => WhatsIsNewCounterUpdate())
            .AddTo(this);

        // Properties are sent as strings: volume is 0 when audio is disabled and 1 otherwise, and
        // lives read infinite instead of a count when lives are unlimited.
        analytics.SetUserProperty("preferences_game_volume", GamePlayerSettings.disableAudio.Value ? "0" : "1");
        analytics.SetUserProperty("inventory_coins", inventory.money.ToString());
        analytics.SetUserProperty("inventory_lifes", inventory.hasInfiniteLives ? "infinite" : inventory.life.ToString());
        analytics.SetUserProperty("inventory_bullets", inventory.bullets.ToString());
    }

    private void WhatsIsNewCounterUpdate()
    {
        var count = WhatIsNewMenu.NotificationCounter();
        // A count of zero or below hides the badge image and clears its text.
        notificationCountImage.enabled = count > 0;
        notificationCountText.text = count <= 0 ? string.Empty : count.ToString();
    }

    private void OnEnable()
    {
        LocalizationService.instance.OnCurrentLanguageChange += OnCurrentLanguageChange;
    }

    private void OnDisable()
    {
        LocalizationService.instance.OnCurrentLanguageChange -= OnCurrentLanguageChange;
    }

    /// <summary>
    /// Rebuilds the label from the stored numbers so the localized words are formatted again in the
    /// new language.
    /// </summary>
    private void OnCurrentLanguageChange(Language language)
    {
        currentStageText.text =
            $"{chaptString} {currentChapter} / {levelString} {currentStage}";
    }

    private void LoadTutorialScene()
    {
        SceneLoader.LoadScene("Tutorial");
    }

    [Button(ButtonSizes.Small)]
    private void OpenCreationMode()
    {
        // Fades in over 0.3 s, holds for 1 s and fades out over 0.9 s, 2.2 s in all.
        DOTween.Sequence()
            .Append(creationModeSomingSoonImageCanvasGroup.DOFade(1f, 0.3f))
            .AppendInterval(1f)
            .Append(creationModeSomingSoonImageCanvasGroup.DOFade(0f, 0.9f));
    }

    private void OpenStoryMode()
    {
        // The tutorial scene loads only when the mechanics tutorial is not done and the menu
        // tutorial is not skipped; in any other case the stages menu opens at chapter 0 in History
        // mode.
        if (!inventory.tutorialGameMechanics &&
            !tutorialMainMenu.skipMenuTutorial
        )
        {
            LoadTutorialScene();
        }
        else
        {
            StagesMenu.Show(0, GameMode.History);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Without this, the service would keep calling back into a destroyed menu after the next
        // reward.
        dailyRewardService.OnGiveReward -= CheckDailyRewardChestAnimation;
    }

    public void CheckDailyRewardChestAnimation()
    {
        // Normal when a reward is available and Disabled otherwise, so the chest looks active only
        // when it can be opened.
        openDailyRewardButton.animator.SetTrigger(
            dailyRewardService.HaveReward()
                ? "Normal"
                : "Disabled");
    }

    public void PlayCoinsParticles()
    {
        coinParticleSystem.Play();
    }

    public override void OnBackPressed()
    {
        var exitQuestionMessage = LocalizationService.GetString("YesNo Dialog/exit level");
        YesNoDialogMenu.Show(exitQuestionMessage, (b) =>
        {
            // The application quits only when the dialog is answered yes.
            if (b)
            {
                Application.Quit();
            }
        });
    }

    [Serializable]
    public class NavigationButtonList : NavigationButtonList<MainMenu>
    {
        public NavigationButtonEntry storyMode;
        public NavigationButtonEntry creationMode;
        public NavigationButtonEntry openStore;
        public NavigationButtonEntry lifeProduction;
        public NavigationButtonEntry dailyReward;
        public NavigationButtonEntry settings;
        public NavigationButtonEntry profile;

        /// <summary>
        /// A new array is built on every access, in this fixed order.
        /// </summary>
        public override NavigationButtonEntry[] entries =>
            new[] { storyMode, creationMode, openStore, lifeProduction, dailyReward, settings, profile };
    }

    public enum CurrentMenu
    {
        NewsAndGameModes,
        StageList
    }
}
