/*
 * Builds and drives one chapter card of the main menu. The owner calls Constructor with the
 * chapter, the inventory and the last finalized stage. Constructor fills the title, the
 * found/total clue counters, and eight story and eight hardcore stage slots, each instantiated
 * from a prefab and injected through Zenject. Start then wires the buttons and subscribes to the
 * hardcore-mode signal and to clue-notification dismissals, so Constructor must run before Start.
 * Hardcore mode is a static flag shared by every card, and toggling one card fires the signal so
 * the others switch their animator state and knob sprite too. While the card is enabled, language
 * changes re-read the localized title texts.
 */
using ApplicationSetup.Stages;
using AudioSystem;
using HardcoreMode;
using JetBrains.Annotations;
using Menus.MainMenu.Clues;
using Michsky.UI.ModernUIPack;
using Renbevan.LocalizationTool;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Services;
using Sirenix.OdinInspector;
using Stores;
using System;
using System.Linq;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Random = System.Random;

public class ChapterDisplay : MonoBehaviour
{
	[Header("Title")]
	[SerializeField] private TextMeshProUGUI titleText;
	[SerializeField] private TextMeshProUGUI preTitleText;
	
	[Title("HistoryMode")]
    [SerializeField] private Transform stageDisplaysContainer;
    [SerializeField] private StageDisplay stageDisplayPrefab;
    
    [Header("Clues")]
    [SerializeField] private TextMeshProUGUI cluesFoundText;
    [SerializeField] private TextMeshProUGUI totalCluesText;
    
    [Header("Others")]
    [SerializeField] private Button showCluesButton;
    
    [Title("HardcoreMode")]
    [Space]
    [SerializeField] private Button toggleHardcoreModeButton;
    [SerializeField] private Image toggleHardcoreKnobImage;
    [SerializeField] private Sprite hardcoreModeEnabledKnobSprite;
    [SerializeField] private Sprite hardcoreModeDisabledKnobSprite;
    
    [Header("Sounds")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private Audio hardcoreModeOnClip;
    [SerializeField] private Audio hardcoreModeOffClip;
    
    [Header("Stage Display")]
    [SerializeField] private Transform hardcoreStageDisplayContainer;
    [SerializeField] private HardcoreStageDisplay hardcoreStageDisplayPrefab;
    
    [Inject] private HardcoreModeChangedSignal hardcoreModeChanged;
    [Inject] private ClueNotification clueNotification;
    [Inject] private DiContainer container;
    public StageDisplay[] stageDisplays { get; private set; }
    public HardcoreStageDisplay[] hardcoreStageDisplays { get; private set; }
    public Chapter chapter { get; private set; }
    private Animator anim;
    private Inventory inventory;
    private int chapterIndex;
    private Stage lastFinalizedStage;
    /// <summary>
    /// Static, so the mode is the same for every card and survives rebuilding them; only
    /// _SetGameMode writes it.
    /// </summary>
    private static bool m_isHardcoreModeEnabled;

    public static bool isHardcoreModeEnabled
    {
	    get { return m_isHardcoreModeEnabled; }
	    private set { m_isHardcoreModeEnabled = value; }
    }

    private void Awake()
    {
	    // The Animator drives the hasClue and isOnHardcoreMode bools and the onEnter/onExit
	    // triggers, so it must sit on the same GameObject as this component.
	    anim = GetComponent<Animator>();
    }

    public void Constructor(Chapter chapter,  Inventory inventory, int chapterIndex, Stage lastFinalizedStage)
    {
	    
		this.chapter = chapter;
		name = chapter.name;
		this.inventory = inventory;
		this.chapterIndex = chapterIndex;
		this.lastFinalizedStage = lastFinalizedStage;
		
		// Displays are rebuilt before the counters are set; a second call clears the old slots
		// first.
		CreateDisplays();
		// Counters use two-digit padding: 3 clues found in an 8-stage chapter reads as 03 and /08.
		totalCluesText.text = "/" + chapter.stages.Length.ToString("00");
		cluesFoundText.text = chapter.stages.Count(stage => stage.GetScoreData(inventory).clueFound).ToString("00");
    }

    private void Start()
    {
	    showCluesButton.onClick.AddListener(ShowClues);
	    toggleHardcoreModeButton.onClick.AddListener(ToggleHardcoreModePressed);
	    // Reads chapter, so it relies on Constructor having run after instantiation and before the
	    // first frame's Start.
	    anim.SetBool("hasClue", clueNotification.HasNotificationFor(chapter.index));
	    // AddTo(this) ends both subscriptions when this card's GameObject is destroyed.
	    hardcoreModeChanged.AsObservable.Subscribe(_SetGameMode).AddTo(this);
	    clueNotification.OnNotificationDismissObservable
		    .Subscribe(ClueNotification_OnNotificationDismiss)
		    .AddTo(this);
    }
    
    private void CreateDisplays()
    {
	    ClearChilds();
        
	    titleText.text = chapter.title;
	    preTitleText.text = chapter.indexName;
	    
	    // A chapter counts as complete for hardcore only when every story stage has its clue found.
	    bool allCluesFound = chapter.stages.All(stage => stage.GetScoreData(inventory).clueFound);
	    // The last hardcore stage, in array order, that the inventory marks completed; null when
	    // none is.
	    HardcoreStage lastHardcoreStageCompleted = chapter.hardcoreStages.LastOrDefault(stage => stage.IsCompleted(inventory));
	    
	    // The layout has exactly eight slots per mode, so chapter.stages must hold at least eight
	    // entries or the indexer throws. Hardcore stages may be fewer, and the extra slots get
	    // null.
	    stageDisplays = new StageDisplay[8];
	    hardcoreStageDisplays = new HardcoreStageDisplay[8];

	    for (int i = 0; i < 8; i++)
	    {
		    var stageDisplayInstance = stageDisplays[i] = Instantiate(stageDisplayPrefab, stageDisplaysContainer, false);
		    var hardcoreStageDisplayInstance = hardcoreStageDisplays[i] = Instantiate(hardcoreStageDisplayPrefab, hardcoreStageDisplayContainer, false);

		    container.Inject(stageDisplayInstance);
		    container.Inject(hardcoreStageDisplayInstance);
		    
		    var stage = chapter.stages[i];
			var hardcoreStage = (i < chapter.hardcoreStages.Length) ? chapter.hardcoreStages[i] : null;

			// A story slot opens when no stage is finalized yet, or when its build index does not
			// pass the last finalized one. With the last finalized at 12, stage 12 opens and 13
			// stays locked.
			bool isStageAvailable = (stage != null) && (lastFinalizedStage == null || stage.buildIndex <= lastFinalizedStage.buildIndex);
			// Hardcore slots need every clue found. Then the first slot is always open, and each
			// later slot opens only up to one build index past the last completed: a last
			// completed of 40 opens 41 but not 42.
			bool isHardcoreStageAvailable = allCluesFound && (i == 0 || (lastHardcoreStageCompleted != null && hardcoreStage != null && hardcoreStage.buildIndex <= (lastHardcoreStageCompleted.buildIndex + 1)));

			// A missing saved score shows 0 moves and the full time limit. A slot with no hardcore
			// stage gets a placeholder of build index -1, 99 moves and 23:59:59.
			HardcoreScoreData hardcoreScore = hardcoreStage != null ? (hardcoreStage.GetScoreData(inventory) ?? new HardcoreScoreData(hardcoreStage.buildIndex, 0, TimeSpan.FromSeconds(hardcoreStage.challengeData.maxTimeInSeconds))) : new HardcoreScoreData(-1, 99, new TimeSpan(hours: 23, minutes: 59, seconds: 59));
			stageDisplayInstance.Constructor(stage, chapter, lastFinalizedStage, chapterIndex, i, isStageAvailable);
			// Hardcore level numbers passed to the slot are 1-based.
			hardcoreStageDisplayInstance.Constructor(hardcoreStage, hardcoreScore, i + 1, chapter.thumbnailImage, isHardcoreStageAvailable);
	    }
    }

    private void ClueNotification_OnNotificationDismiss(int chapterIndex)
    {
	    // The dismissed chapter index is ignored and the flag is recomputed for this card's own
	    // chapter, so any dismissal refreshes every card.
	    anim.SetBool("hasClue", clueNotification.HasNotificationFor(chapter.index));
    }
    
    private void ClearChilds()
    {
	    // Children are removed from the end. In edit mode DestroyImmediate detaches each child at
	    // once, and walking backward keeps the remaining indices valid. In play mode Destroy is
	    // deferred to the end of the frame.
	    for (int i = stageDisplaysContainer.childCount - 1; i >= 0; i--)
	    {
		    if (Application.isPlaying)
		    {
			    Destroy(stageDisplaysContainer.GetChild(i).gameObject);
		    }
		    else
		    {
			    DestroyImmediate(stageDisplaysContainer.GetChild(i).gameObject);
		    }
		}
	    for (int i = hardcoreStageDisplayContainer.childCount - 1; i >= 0; i--)
	    {
		    if (Application.isPlaying)
		    {
			    Destroy(hardcoreStageDisplayContainer.GetChild(i).gameObject);
		    }
		    else
		    {
			    DestroyImmediate(hardcoreStageDisplayContainer.GetChild(i).gameObject);
		    }
	    }
    }

    private void ToggleHardcoreModePressed()
    {
	    // The branch reads the shared flag before it is flipped, so the clip that plays matches
	    // the new mode.
	    if (isHardcoreModeEnabled)
	    {
		    SetHistoryMode();
		    hardcoreModeOffClip.Play(audioSource);
	    }
	    else
	    {
		    SetHardcoreMode();
		    hardcoreModeOnClip.Play(audioSource);
	    }
    }

    public void SetHistoryMode()
    {
	    // Firing the signal lets every subscribed card follow. This card then applies the same
	    // state directly, and applying it twice leaves it unchanged.
	    hardcoreModeChanged.Fire(false);
	    _SetGameMode(false);
    }
    public void SetHardcoreMode()
    {
	    hardcoreModeChanged.Fire(true);
	    _SetGameMode(true);
    }

    private void _SetGameMode(bool isHardcore)
    {
	    anim.SetBool("isOnHardcoreMode", isHardcore);
	    isHardcoreModeEnabled = isHardcore;
	    toggleHardcoreKnobImage.sprite = isHardcore ? hardcoreModeEnabledKnobSprite : hardcoreModeDisabledKnobSprite;
    }

    public void ShowClues()
    {
	    // The clues menu opens only if at least one story stage has its clue found, and the
	    // chapter's notification is dismissed only in that case.
	    if (chapter.stages.Any(stage => stage.GetScoreData(inventory).clueFound))
	    {
		    ChapterCluesFoundMenu.Show(chapter, inventory);
		    clueNotification.DismissNotificationFor(chapter.index);
	    }
    }

    public void RunEnterAnimation()
    {
	    // Clearing both triggers first stops a pending opposite trigger from firing after this
	    // one.
	    ResetAnimTriggers();
	    anim.SetTrigger("onEnter");
    }
    public void RunExitAnimation()
    {
		ResetAnimTriggers();
	    anim.SetTrigger("onExit");
    }

    private void ResetAnimTriggers()
    {
	    anim.ResetTrigger("onEnter");
	    anim.ResetTrigger("onExit");
    }

    private void OnGameLanguageChange(Language language)
    {
	    // Refreshes the localized texts set in CreateDisplays; the stage slots update their own
	    // level labels.
	    preTitleText.text = chapter.indexName;
	    titleText.text = chapter.title;
    }

    private void OnEnable()
    {
	    // Subscribed only while enabled, so a disabled card receives no language events.
	    LocalizationService.instance.OnCurrentLanguageChange += OnGameLanguageChange;
    }

    private void OnDisable()
    {
	    LocalizationService.instance.OnCurrentLanguageChange -= OnGameLanguageChange;
    }
}
