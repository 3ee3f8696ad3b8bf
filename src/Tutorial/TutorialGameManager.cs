/*
 * Game manager for the tutorial scene, built around a list of registered enemies. When the player
 * ends a turn, every enemy processes its turn, and the player's next turn starts only after all of
 * them finish. Restart fades out, rewinds the player and every registered enemy that supports
 * rewinding, then fades back in. Tutorial steps register their zombies on Init and unregister them
 * on Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Entities.Human;
using Interactables;
using Renbevan.LocalizationTool;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tutorial
{
    public class TutorialGameManager : MonoBehaviour, IGameManager
    {
        [SerializeField] private Image fadeImage;

        Player player;

        [Inject] Inventory inventory;

        public bool hasCutscene { get; private set; }
        public bool hasDialog { get; private set; }

        public bool isStageCompleted { get; private set; }

        public event Action OnInitialCutsceneEnd;

        public event Action OnStageCompleted;

        /// <summary>
        /// Shown read-only in the Odin inspector. The list allows the same enemy twice, and Remove
        /// drops only the first copy.
        /// </summary>
        [ShowInInspector] [ReadOnly] List<IEnemy> enemies = new List<IEnemy>();

        void Awake()
        {
            // Found in Awake so it is already set when Start subscribes to it.
            player = FindObjectOfType<Player>();
        }

        void Start()
        {
            player.OnEndTurn += Player_OnEndTurn;
            // Saves the player's starting state, so the first rewind has a turn to go back to.
            player.SaveTurnData();
        }

        void Player_OnEndTurn()
        {
            // ToArray calls ProcessTurn on each enemy right away, in list order, and WhenAll then
            // waits until every returned stream completes.
            var obs = enemies.Select(z => z.ProcessTurn())
                             .ToArray();

            Observable.WhenAll(obs)
                      .Subscribe(_ =>
                      {
                          // AddTo(this) ends the wait if this game object is destroyed first.
                          player.BeginTurn();
                      }).AddTo(this);
        }

        public void QuitToMainMenu()
        {
            SceneLoader.LoadScene(2);
            inventory.tutorialGameMechanics = true;

        }

        public void Restart()
        {
            StartCoroutine(RestartRoutine());
        }

        IEnumerator RestartRoutine()
        {
            // Remembers whether input was on, so a restart during a step that keeps the player
            // disabled leaves the player disabled.
            bool hasActiveBefore = player.enabled;
            player.enabled = false;

            yield return fadeImage.DOFade(1, 1).WaitForCompletion();

            player.UndoLastTurn();
            enemies.ForEach(z =>
            {
                // Only enemies that implement ITurnRewindable are rewound; the others keep their
                // current state.
                if (z as ITurnRewindable != null)
                    (z as ITurnRewindable).UndoLastTurn();
            });

            player.enabled = hasActiveBefore;

            yield return fadeImage.DOFade(0, 1).WaitForCompletion();
        }

        public void SaveTurn()
        {
        }

        public void SkipCutscene()
        {
        }

        public bool SkipEnemiesTurn()
        {
            // Stops at the first enemy that reports false, so later enemies are not asked; an
            // empty list returns true.
            for (var i = 0; i < enemies.Count; i++)
            {
                if (enemies[i].SkipTurnAnimation() == false)
                    return false;
            }
            return true;
        }

        public void StageCompleted()
        {
        }

        public void UndoLastTurn()
        {
        }

        public void RegisterZombie(Zombie zombie)
        {
            enemies.Add(zombie);
            // Unlike the params overload, this saves turn data even when some already exists.
            zombie.SaveTurnData();
        }

        /// <summary>
        /// The zombies are added only after the loop, so each has at least one saved turn before
        /// the manager can rewind it.
        /// </summary>
        public void RegisterZombie(params Zombie[] zombie)
        {
            foreach (var item in zombie)
            {
                // Save initial turn
                if (item.turnData.Count == 0)
                    item.SaveTurnData();
            }

            enemies.AddRange(zombie);
        }

        public void UnRegisterEnemy(IEnemy enemy)
        {
            enemies.Remove(enemy);
        }

        /// <summary>
        /// Removes one copy of each zombie; zombies not in the list are ignored.
        /// </summary>
        public void UnRegisterZombie(params Zombie[] zombie)
        {
            foreach (var item in zombie)
            {
                enemies.Remove(item);
            }
        }

        public bool CanSkipTurn()
        {
            return true;
        }

        #region IGameManager member

        public void ContinueToMainMenu()
        {
        }

        public IObservable<Unit> OnInitialCutsceneEndAsObservable()
        {
            // An empty observable completes at once without emitting, so subscribers receive no
            // end-of-cutscene value.
            return Observable.Empty<Unit>();
        }

        #endregion
    }
}
