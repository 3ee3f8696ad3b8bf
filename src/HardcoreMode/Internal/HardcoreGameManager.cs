/*
 * Runs a hardcore level. It builds the turn manager from scene objects during injection, shows the
 * move count and the timer, and starts the stopwatch on the player's first move or item use. The
 * level ends by running out of turns, by death or by stage completion. Completion scores the run
 * against the challenge limits, pays each bonus only if the stored record lacks it, saves the
 * score to the inventory and opens the completed menu. It also implements the game-manager calls
 * the menus use for undo, restart and navigation.
 */
using System;
using System.Linq;
using Entities.Human;
using Extensions;
using Interactables;
using Menus.InGame;
using Project.HardcoreMode;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using TMPro;
using UniRx;
using UnityEngine;
using Services;
using Debug = UnityEngine.Debug;
using Renbevan.LocalizationTool;
using SdkIntegration.Analytics;
using UnityEngine.SceneManagement;
using VoxelBusters.NativePlugins;
using Zenject;
using Camera = UnityEngine.Camera;
using Observable = UniRx.Observable;
using Random = UnityEngine.Random;

namespace HardcoreMode.Internal {
    public class HardcoreGameManager : MonoBehaviour, IGameManager {
        [AssetList]
        public HardcoreChallengeData challengeData;
        public event Action OnOutOfMoves;
        public event Action OnStageCompleted;
        [Inject] MovementCounter moveCounter;
        [Inject] StopWatch timer;
        [Inject] Player player;
        [Inject] Inventory inventory;
        [Inject] QuitToMainMenuService quit;
        [Inject(Id = "moveCounterText")] TextMeshProUGUI moveCounterText;
        [Inject(Id = "timerText")] TextMeshProUGUI timerText;
        [Inject] IAnalytics analytics;
        [Inject] INextLevelService nextLevelService;
        GameTurnManager turnManager;
        EndStageTrigger[] endStageTriggers;

        //Localization
        string localizedStringTurns;
        public bool isStageCompleted { get; set; }

        #region Zenject

        /// <summary>
        /// Runs during injection, before Start, scanning the scene's MonoBehaviours for enemies and
        /// rewindables; the turn manager is injected before Initialize so its own dependencies are
        /// ready.
        /// </summary>
        [Inject]
        public void Constructor(DiContainer container) {
            var monoBehaviours = FindObjectsOfType<MonoBehaviour>();
            var enemies = monoBehaviours.FilterCast<IEnemy>().ToArray();
            var rewindables = monoBehaviours.FilterCast<ITurnRewindable>().ToArray();
            
            turnManager = new GameTurnManager(player, rewindables, enemies);
            container.Inject(turnManager);
            turnManager.Initialize();
        }

        #endregion

        void Start() {
            localizedStringTurns = LocalizationService.GetString("Generic/turns");
            endStageTriggers     = FindObjectsOfType<EndStageTrigger>();

            moveCounter.OnCountChangedAsObservable.Subscribe(count =>
                                                             {
                                                                 moveCounterText.text = string.Format("{0}/{1} {2}", count, challengeData.maxTurns, localizedStringTurns);
                                                             }).AddTo(this);

            // Out of moves means the count reached maxTurns while the player stands in no
            // end-stage trigger, so with a cap of 10 the tenth turn ends the level unless it
            // finishes inside a trigger.
            moveCounter.OnCountChangedAsObservable.Where(count =>
                                                         {
                                                             return count >= challengeData.maxTurns && endStageTriggers.All(trigger => trigger.hasPlayerInside == false);
                                                         })
                       .Subscribe(_ => { GameoverByOutOfMoves(); })
                       .AddTo(this);
            timer.OnTickAsObservable.Subscribe(time =>
                                               {
                                                   timerText.text = HardcoreStringFormatter.TimeToString(time);
                                               }).AddTo(this);
            // The timer starts from the full time limit, and both texts show their starting values
            // before the first tick or count change.
            timer.initialTime    = TimeSpan.FromSeconds(challengeData.maxTimeInSeconds);
            moveCounterText.text = string.Format("{0}/{1} {2}", 0, challengeData.maxTurns, localizedStringTurns);
            timerText.text       = HardcoreStringFormatter.TimeToString(timer.initialTime);
            player.OnDie         += GameoverByPlayerDeath;
            // Take(1) starts the stopwatch only once, on whichever comes first: a move or an item
            // use.
            player.OnBeginMoveAsObservable()
                  .AsUnitObservable()
                  .Merge(player.OnItemUsedAsObservable().AsUnitObservable())
                  .Take(1)
                  .Subscribe(_ => BeginLevel())
                  .AddTo(this);
        }

        void GameoverByOutOfMoves() {
            // DieByOutOfMoves raises OnDie with OutOfMoves, which GameoverByPlayerDeath ignores so
            // a life is not lost here.
            player.DieByOutOfMoves();
            timer.Stop();
            // With lives left, the out-of-moves menu shows after 2 s and the scene restarts 1.5 s
            // later; with none left, the life-over menu shows instead, and no life is spent here.
            if (inventory.life > 0)
                Observable.Timer(TimeSpan.FromSeconds(2))
                          .Do(_ =>
                              {
                                  HardcoreOutOfMovesMenu.Show();
                              })
                          .Delay(TimeSpan.FromSeconds(1.5))
                          .Subscribe(_ => Restart())
                          .AddTo(this);
            else
                Observable.Timer(TimeSpan.FromSeconds(2))
                          .Subscribe(_ =>
                                     {
                                         YourLifeIsOverMenu.Show();
                                     })
                          .AddTo(this);
            OnOutOfMoves?.Invoke();
        }

        /// <summary>
        /// Any other death costs a life first, so going from 1 life to 0 shows the life-over menu.
        /// </summary>
        void GameoverByPlayerDeath(DeathType deathType) {
            if (deathType == DeathType.OutOfMoves) return;
            inventory.life--;
            timer.Stop();
            Observable.Timer(TimeSpan.FromSeconds(2))
                      .Subscribe(_ =>
                                 {
                                     if (inventory.life > 0) GameoverMenu.Show();
                                     else YourLifeIsOverMenu.Show();
                                 })
                      .AddTo(this);
        }

        void BeginLevel() {
            timer.Begin();
        }

        public void StageCompleted() {
            var scene = SceneManager.GetActiveScene();
            analytics.LogEvent("end_hardcore", "scene", scene.name);
            timer.Stop();
            isStageCompleted    = true;
            var hardcoreScoreData = ProcessPlayerScore(scene.buildIndex);
            inventory.AddScoreData(hardcoreScoreData);
            HardcoreLevelCompletedMenu.Show(hardcoreScoreData, challengeData);
            OnStageCompleted?.Invoke();
        }

        public HardcoreScoreData ProcessPlayerScore(int levelBuildIndex) {
            // Uses the stored record for this build index, or else a record at the limits
            // (maxTurns turns, the full time) with no bonuses.
            var index = inventory.hardcoreStageData.FindIndex(data => data.levelBuildIndex == levelBuildIndex);
            var time  = TimeSpan.FromSeconds(challengeData.maxTimeInSeconds);
            HardcoreScoreData currentScoreData = index >= 0 ? inventory.hardcoreStageData[index] : new HardcoreScoreData(levelBuildIndex, challengeData.maxTurns, time);

            // The time taken is the limit minus what the timer reports, so a 120 s limit with 45 s
            // reported gives 75 s.
            TimeSpan timeTaken = time - timer.time;
            // Bonus flags are copied from the stored record, so a bonus earned before is not paid
            // again.
            HardcoreScoreData conqueredData = new HardcoreScoreData(levelBuildIndex, moveCounter.count, timeTaken) {
                gotTimeBonus = currentScoreData.gotTimeBonus,
                gotMoveCounterBonus = currentScoreData.gotMoveCounterBonus
            };

            // Pays 10 money the first time the turns used are within maxTurns.
            if (!currentScoreData.gotMoveCounterBonus && conqueredData.movesCounter <= challengeData.maxTurns)
            {
                conqueredData.gotMoveCounterBonus = true;
                inventory.AddMoney(10);
            }

            // Pays 15 money the first time the time taken is within the limit.
            if (!currentScoreData.gotTimeBonus && conqueredData.time <= time)
            {
                conqueredData.gotTimeBonus = true;
                inventory.AddMoney(15);
            }

            return conqueredData;
        }

        #region GameManager interface

        public void SaveTurn() => turnManager.SaveTurn();
        /// <summary>
        /// Undo resumes the stopwatch, which the game-over paths stop.
        /// </summary>
        public void UndoLastTurn() {
            turnManager.UndoLastTurn();
            timer.Continue();
        }

        public bool SkipEnemiesTurn() => turnManager.SkipEnemiesTurn();
        public bool CanSkipTurn() => turnManager.CanSkipTurn();

        public void QuitToMainMenu() {
            quit.Quit(QuitReason.Quit, GameMode.Hardcore, SceneManager.GetActiveScene().buildIndex);
        }

        /// <summary>
        /// With no lives left, the store menu opens instead of reloading the scene.
        /// </summary>
        public void Restart() {
            if(inventory.life <= 0)
                StoreMenu.Show();
            else{
                SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
            }
        }

        public void ContinueToMainMenu() {
            // The next hardcore scene comes from the level service and is loaded through
            // SceneLoader.
            int nextSceneIndex = nextLevelService.NextScene_HarcoreMode(SceneManager.GetActiveScene().buildIndex);
            
            SceneLoader.LoadScene(nextSceneIndex);
        }

        #endregion
    }
}
