/*
 * Runs one level's lifecycle. Awake collects every active MonoBehaviour in the scene plus the
 * MonoBehaviours on manually listed objects, builds a GameTurnManager from the rewindable and
 * enemy ones, and relays its turn changes. Start disables the player and re-enables it only after
 * the opening sequence finishes: cutscenes, then an optional dialog, or, with neither, the camera
 * leaving panorama mode. Session keys per build index record that the cutscene and dialog were
 * seen, so a reload skips them. On completion it merges and saves inventories, raises signals and
 * analytics, and routes the score report's close reason to restart, continue or quit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AudioSystem;
using Firebase.Analytics;
using Firebase.Auth;
using Framework.ZenjectSignals;
using Menus;
using Menus.InGame;
using Menus.MainMenu;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using Stores;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using Zenject;

public class GameManager : MonoBehaviour, IGameManager
{
    public enum Turn
    {
        Enemies,
        Player
    }
    
    #region Fields
    /// <summary>
    /// Used only by the inspector's ShowIf rules to choose which next-level field to show; both are
    /// false while loadCustomLevelOnEnd is off.
    /// </summary>
    private bool willLoadnextLevelByIndex => loadCustomLevelOnEnd && !loadCustomLevelByName;
    private bool willLoadnextLevelByName => loadCustomLevelOnEnd && loadCustomLevelByName;

    [SerializeField] private PlayableDirector[] initialCutscenes;

    [Title("Dialogs")] 
    [SerializeField] private bool m_hasDialogOnStart;

    [ShowIf("m_hasDialogOnStart")] 
    [AssetList] 
    public DialogData dialogData;

    [Title("Load level setup")] 
    [SerializeField] private bool loadCustomLevelOnEnd;
    [ShowIf("loadCustomLevelOnEnd")]
    [SerializeField] private bool loadCustomLevelByName;
    
    [ShowIf("willLoadnextLevelByIndex")]
    [SerializeField] 
    [ValueDropdown("GetStages")] 
    private int nextLevel;

    [ShowIf("willLoadnextLevelByName")]
    [SerializeField] 
    [ValueDropdown("GetStagesByName")]
    private string nextLevelName;

    [SerializeField] private bool askConnectWithFacebook;

    [SerializeField] private UnityEvent InitialCutsceneEndEvent;
    [SerializeField] private UnityEvent InitialCutsceneSkipEvent;

    [Title("Others")]
    [SerializeField] private GameObject[] manualRegistredEnemies = Array.Empty<GameObject>();

    [ShowInInspector]
    private GameTurnManager turnManager;

    private FollowModule followModule;

    // =================
    // VARIÁVEIS ZENJECT
    
    [Inject] private Player player;
    [Inject] private SdkIntegration.Analytics.IAnalytics analytics;
    
    [Inject] private IInventory inventory;
    [Inject] private Inventory permanentInventory;
    [Inject] private StageCompletedSignal stageCompletedSignal;
    [Inject] private TemporaryInventory temporaryInventory;
    [Inject] private DiContainer container;
    
    [Inject] private Services.QuitToMainMenuService quitToMainMenuTracker;
    [Inject] private Services.SceneBuildIndexUtilService sceneBuildIndexUtilService;
    [Inject] private MenuStateChangedSignal menuStateChangedSignal;
    [Inject] private Services.INextLevelService nextLevelService;
    
    // FIM DAS VARIÁVEIS ZENJECT
    // =================    
    
    private string KEY_DIALOG;
    private string KEY_CUTSCENE;
    #endregion

    /// <summary>
    /// Set in Awake, so when several GameManagers exist, the last one to wake wins.
    /// </summary>
    [Obsolete] public static GameManager instance { get; private set; }
    
    public event Action OnStageCompleted;

    public event Action OnInitialCutsceneEnd;
    public event Action<Turn> OnTurnChanged;

    public bool isStageCompleted { get; private set; }

    /// <summary>
    /// True only when the flag is on, data is assigned and the dialog key for this scene has not
    /// yet been set in SessionPlayerPrefs.
    /// </summary>
    bool hasDialog =>
        m_hasDialogOnStart &&
        dialogData != null &&
        !SessionPlayerPrefs.HasKey(KEY_DIALOG);

    bool hasCutscene => 
        initialCutscenes != null && 
        initialCutscenes.Length > 0;

    /// <summary>
    /// Set once the initial cutscene ends, so replaying the same scene jumps straight past it.
    /// </summary>
    bool shouldSkipCutscene => SessionPlayerPrefs.HasKey(KEY_CUTSCENE);

    #region Unity Messages

    void Awake()
    {
        // Keys carry the build index so each scene tracks its own flags, e.g. build index 5 gives
        // "dialog:5" and "cutscene:5".
        KEY_DIALOG = "dialog:" + SceneManager.GetActiveScene().buildIndex;
        KEY_CUTSCENE = "cutscene:" + SceneManager.GetActiveScene().buildIndex;

        instance = this;

        // Distinct drops duplicates when a manually registered object is also found by
        // FindObjectsOfType, so no behaviour is registered twice.
        var mbs = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>()
            .Concat(manualRegistredEnemies.SelectMany(go => go.GetComponents<MonoBehaviour>()))
            .Distinct()
            .ToArray();

        // The same merged list feeds both filters, so one component can be registered both as
        // rewindable and as an enemy.
        turnManager = new GameTurnManager(player, mbs.FilterCast<ITurnRewindable>().ToArray(), mbs.FilterCast<IEnemy>().ToArray());
        container.Inject(turnManager);
        turnManager.OnTurnChanged += turn => OnTurnChanged?.Invoke(turn);
        
        // Stops every director up front; Start then either plays them from the beginning or jumps
        // them to their end.
        initialCutscenes.ForEach(p => p.Stop());
    }

    [Inject] public void Constructor(AudioManager audioSystem)
    {
      audioSystem.Play("level start");
    }
    
    void Start()
    {
       followModule = UnityEngine.Object.FindObjectOfType<CameraController>().GetModule<FollowModule>();
        // Inscreve listeners para processar
        // regras do inicio do jogo + personagem principal
        turnManager.Initialize();
        // Life is decremented at the moment of death, but the menu waits 3.2 seconds, so
        // OnPlayerDeath sees the reduced count, e.g. life 1 becomes 0 and the out-of-lives menu is
        // shown.
        player.OnDieAsObservable()
            .Do(_ => inventory.life--)
            .Delay(TimeSpan.FromSeconds(3.2f))
            .Subscribe(OnPlayerDeath)
            .AddTo(this);
        
        // Records the starting state through the turn manager before any player action is
        // possible.
        SaveTurn();

        // Every branch below is responsible for setting this back to true once its opening
        // sequence completes.
        player.enabled = false;

        // 1º Executa cena
        // 2º Executa Monólogo
        // 3º Libera renderização do personagem
        if (hasCutscene)
        {
            if (!shouldSkipCutscene)
            {
                PlayCutscenes();
            
                // Buffer(2) means a skip needs two click or touch releases; First acts on just
                // that pair, and TakeUntil stops listening once the intro has ended on its own.
                Observable.EveryUpdate()
                    .Where(_ => Input.GetMouseButtonUp(0) || 
                                Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Ended)
                    .Buffer(2)
                    .First()
                    .TakeUntil(OnInitialCutsceneEndAsObservable())
                    .Subscribe(_ => SkipCutscene())
                    .AddTo(this);
            
                // OnInitialCutsceneEndAsObservable completes after one event, so the cutscene key
                // is written once whether the timer ends it or a skip does.
                var introEnd = OnInitialCutsceneEndAsObservable().Do(_ =>
                {
                    SessionPlayerPrefs.SetKey(KEY_CUTSCENE);
                });

                if (hasDialog)
                {
                    // ContinueWith opens the dialog only after the cutscene ends, and the dialog
                    // key is written only once the dialog observable emits.
                    introEnd = introEnd
                        .ContinueWith(_ => DialogMenu.ShowAsObservable(dialogData))
                        .Do(_ => SessionPlayerPrefs.SetKey(KEY_DIALOG));
                }
                
                introEnd.Subscribe(_ => player.enabled = true)
                    .AddTo(this);
            }
            else
            {
                // Cutscene was already seen: jump it to its final frame so its end state still
                // applies, then go straight to the dialog or to the player.
                SkipCutscene();
                if (hasDialog)
                {
                    DialogMenu.ShowAsObservable(dialogData)
                        .Do(_ => SessionPlayerPrefs.SetKey(KEY_DIALOG))
                        .Subscribe(_ => player.enabled = true)
                        .AddTo(this);
                }
                else
                {
                    player.enabled = true;
                }
            }
        }
        else if (hasDialog)
        {
            DialogMenu.ShowAsObservable(dialogData)
                .Do(_ => SessionPlayerPrefs.SetKey(KEY_DIALOG))
                .Subscribe(_ => player.enabled = true)
                .AddTo(this);
        }
        else
        {
            // nao existe nenhum evento que aconteca no inicio da cena
            // que impeça o jogador de realizar ações
            
            // desabilita o jogador apenas até a camera retornar para estado
            // de exploração
            followModule.ObserveEveryValueChanged(module => module.isOnPanoramaMode)
                .First(isOnPanoramaMode => !isOnPanoramaMode)
                .Delay(TimeSpan.FromSeconds(0.15f))
                .Subscribe(_ => player.enabled = true)
                .AddTo(this);
        }
    }
    
    #endregion

    void OnPlayerDeath(Entities.Human.DeathType _)
    {
        // Positive life means the player can retry; zero or below means lives are exhausted.
        if (inventory.life > 0)
        {
            GameoverMenu.Show();
        }
        else
        {
            YourLifeIsOverMenu.Show();
        }
    }
    
    void PlayCutscenes()
    {
        // Uses the longest cutscene so the end timer fires only after all of them finish; Max
        // would throw on an empty array, but this is only reached when hasCutscene is true.
        var duration = initialCutscenes.Max(c => c.playableAsset.duration);
        
       foreach (var initialCutscene in initialCutscenes)
       {
           // Stop before Play restarts each director from its beginning.
           initialCutscene.Stop();
           initialCutscene.Play();
       }
       
       // Timer que finaliza a cena inicial
       Observable.Timer(TimeSpan.FromSeconds(duration))
           .TakeUntil(OnInitialCutsceneEndAsObservable())
           .Subscribe(_ =>
           {
               InitialCutsceneEndEvent.Invoke();
               OnInitialCutsceneEnd?.Invoke();
           })
           .AddTo(this);
    }

    /// <summary>
    /// These members delegate straight to the turn manager built in Awake, so none of them may be
    /// called before Awake has run.
    /// </summary>
    public void UnRegisterEnemy(IEnemy enemy) => turnManager.UnRegisterEnemy(enemy);

    [ButtonGroup]
    [DisableInEditorMode]
    public void SaveTurn() => turnManager.SaveTurn();

    [ButtonGroup]
    [DisableInEditorMode]
    public void UndoLastTurn() => turnManager.UndoLastTurn();

    public bool SkipEnemiesTurn() => turnManager.SkipEnemiesTurn();

    public bool CanSkipTurn() => turnManager.CanSkipTurn();

    public void ContinueToMainMenu()
    {
        // Score data is recorded here, so the Continue branch in StageCompleted does not add it
        // itself.
        permanentInventory.AddScoreData(GetStageScoreData());
        Action onSelectContinue = () =>
        {
            if (loadCustomLevelOnEnd)
            {
                if(loadCustomLevelByName)
                    SceneLoader.LoadScene(nextLevelName);
                else
                 SceneLoader.LoadScene(nextLevel);
            }
            else
            {
                // With no custom target, the next story-mode scene is derived from the current
                // build index.
                var nextScene = nextLevelService.NextScene_HystoryMode(SceneManager.GetActiveScene().buildIndex);
                SceneLoader.LoadScene(nextScene);
            }
        };

        // With no signed-in Firebase user, the connect menu is shown first and loading waits until
        // it emits; the return stops the scene from loading twice.
        if (askConnectWithFacebook && FirebaseAuth.DefaultInstance.CurrentUser == null)
        {
            SimpleMenu<FacebookConnectMenu>
                .ShowAsObservable()
                .Subscribe(_ => onSelectContinue())
                .AddTo(this);
            return;
        }
        
        onSelectContinue();
    }
    
    [Button(ButtonSizes.Small)]
    [EnableIf("hasCutscene")]
    [DisableInEditorMode]
    public void SkipCutscene()
    {
        // Garante que a cena foi ligada
        foreach (var cutscene in initialCutscenes)
        {
            // A director that is not playing is started first, so setting its time to its duration
            // actually takes it to its final frame.
            if (cutscene.state != PlayState.Playing)
                cutscene.Play();
            
            cutscene.time = cutscene.duration;
        }
        // Aguarda os eventos da cena acontecerem antes de finalizar
        Observable.TimerFrame(1)
            .Subscribe(_ =>
            {
                foreach (var cutscene in initialCutscenes)
                    cutscene.enabled = false;
                
                InitialCutsceneSkipEvent.Invoke();
                OnInitialCutsceneEnd?.Invoke();
            });
    }

    /// <summary>
    /// Mata a atual instancia do jogo e mostra a tela de resultado
    /// </summary>
    public void StageCompleted()
    {
        // Set first so every later GetStageScoreData call reports the stage as finished.
        isStageCompleted = true;
        
        // Realiza merge do inventario temporario
        temporaryInventory.Merge(permanentInventory);
        permanentInventory.Save();
        inventory.Save();

        // Garante ultima chamada para acões sem callbacks de unity
        OnStageCompleted?.Invoke();
        stageCompletedSignal.Fire();

        FirebaseAnalytics.LogEvent("gameplay", "stage_completed", sceneBuildIndexUtilService.Evaluate(SceneManager.GetActiveScene().buildIndex).ToString());
        FirebaseAnalytics.LogEvent("end_history");

        // Restart and QuitLevel add score data here; Continue gets it through ContinueToMainMenu;
        // any other reason does nothing.
        StageScoreReportMenuInGame.ShowAsObservable(GetStageScoreData())
            .Subscribe(reason =>
            {
                switch (reason)
                {
                    default: break;
                    
                    case StageScoreReportMenuInGame.CloseReason.Restart:
                        permanentInventory.AddScoreData(GetStageScoreData());
                        Restart();
                        break;
                    
                    case StageScoreReportMenuInGame.CloseReason.Continue:
                        ContinueToMainMenu();
                        break;
                    
                    case StageScoreReportMenuInGame.CloseReason.QuitLevel:
                        permanentInventory.AddScoreData(GetStageScoreData());
                        QuitToMainMenu();
                        break;
                }
            });
    }

    public void Restart()
    {
        int currentIndex = SceneManager.GetActiveScene().buildIndex;
        FirebaseAnalytics.LogEvent("gameplay", "restart_level", sceneBuildIndexUtilService.Evaluate(currentIndex).ToString());
        FirebaseAnalytics.LogEvent("restart_level");
        
        // With no lives left, the store opens instead of the level reloading.
        if (inventory.life <= 0)
        {
            StoreMenu.Show();
        }
        else
        {
            // Time.timeScale is global and survives scene loads, so it is reset before reloading.
            Time.timeScale = 1;
            SceneManager.LoadScene(currentIndex);
        }
    }

    public void QuitToMainMenu()
    {
        quitToMainMenuTracker.Quit(Services.QuitReason.Quit, GameMode.History, SceneManager.GetActiveScene().buildIndex);
        
        Time.timeScale = 1;
        SceneLoader.LoadScene(2);
    }

    public StageScoreData GetStageScoreData()
    {
        // Only active objects at call time are checked, and All on an empty set is true, so a
        // level without enemies counts as all killed.
        var killedAllEnemies =
            FindObjectsOfType<MonoBehaviour>()
                .FilterCast<IEnemy>()
                .All(enemy => enemy.isDead);

        return new StageScoreData
        {
            finished = isStageCompleted,
            levelIndex = SceneManager.GetActiveScene().buildIndex,
            clueFound = temporaryInventory.clueFound,
            killedAllEnemies = killedAllEnemies
        };
    }

    /// <summary>
    /// Each call makes a fresh subscription that takes one event and completes, detaching its
    /// handler from the event.
    /// </summary>
    public IObservable<Unit> OnInitialCutsceneEndAsObservable() =>
        Observable.FromEvent(e => OnInitialCutsceneEnd += e, e => OnInitialCutsceneEnd -= e).Take(1);

    #region ODIN
    static ValueDropdownList<int> GetStages()
    {
        return new ValueDropdownList<int>();
    }

    
    static string[] GetStagesByName()
    {
        return new string[0];
    }
    #endregion
}
