/*
 * Runs the tutorial steps in array order. Start fixes the camera and starts the first step. Each
 * NextTutorial call fades to black, disposes the current step and restores its tiles. It then
 * either starts the next step and fades back in or, after the last step, sets the inventory flag
 * and loads scene 2.
 */
using System.Collections;
using DG.Tweening;
using Renbevan.LocalizationTool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tutorial
{
    public class TutorialController : MonoBehaviour
    {
        public Tutorial[] tutorials;

        public TextMeshProUGUI commandText;

        public Image fadeImage;

        public LocalizedString tutorialPrefix;

        Tutorial currentTutorial;

        /// <summary>
        /// Index of the running step; it starts at 0, so an empty array throws in Start.
        /// </summary>
        int tutorialIndex;

        [Inject] CameraController cameraController;

        [Inject] Player player;

        [Inject] Inventory inventory;

        void Start()
        {
            cameraController.setup.followPlayer = false;
            cameraController.setup.playerCanMoveCamera = false;
            currentTutorial = tutorials[tutorialIndex];
            // Numbered from 1 for display; index 0 gives "<prefix> 1: <objective>".
            commandText.text = $"{tutorialPrefix} {tutorialIndex + 1}: {currentTutorial.objectiveMessage}";
            DisableTiles(currentTutorial.tilesToDisable);
            currentTutorial.Init();
        }

        public void NextTutorial()
        {
            StartCoroutine(NextTutorialRoutine());
        }

        void DisableTiles(Tile[] tiles)
        {
            foreach (var tile in tiles)
            {
                tile.gameObject.SetActive(false);
            }
        }
        void EnableTiles(Tile[] tiles)
        {
            foreach (var tile in tiles)
            {
                tile.gameObject.SetActive(true);
            }
        }

        IEnumerator NextTutorialRoutine()
        {
            // Input stays off while the screen fades out and the steps are swapped.
            player.enabled = false;

            yield return fadeImage.DOFade(1, 1).WaitForCompletion();

            if (currentTutorial != null)
            {
                currentTutorial.Dispose();
                EnableTiles(currentTutorial.tilesToDisable);
                currentTutorial = null;
            }

            player.enabled = true;

            // With three steps, finishing the third makes the index 3, which ends the tutorial.
            if (++tutorialIndex < tutorials.Length)
            {
                // Rewinds the player's last turn before the new step's Init runs.
                player.UndoLastTurn();
                currentTutorial = tutorials[tutorialIndex];
                commandText.text = $"{tutorialPrefix} {tutorialIndex + 1}: {currentTutorial.objectiveMessage}";
                DisableTiles(currentTutorial.tilesToDisable);
                currentTutorial.Init();
                yield return fadeImage.DOFade(0, 1).WaitForCompletion();
            }
            else
            {
                inventory.tutorialGameMechanics = true;
                // The screen stays black here; there is no fade back in before the scene load.
                SceneLoader.LoadScene(2);
            }
        }
    }
}
