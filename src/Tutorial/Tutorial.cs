/*
 * Base class for the tutorial steps that TutorialController runs in sequence. Each step implements
 * Init and Dispose, lists tiles the controller hides while it runs, and calls NextTutorial to hand
 * control back.
 */
using System;
using DG.Tweening;
using Interactables;
using Renbevan.LocalizationTool;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Tutorial
{
    public abstract class Tutorial : MonoBehaviour
    {
        /// <summary>
        /// The controller deactivates these tiles before Init and reactivates them after Dispose.
        /// </summary>
        public Tile[] tilesToDisable;

        [NonSerialized] [Inject] public TutorialController tutorialController;

        public LocalizedString objectiveMessage;

        TutorialGameManager m_tutorialGameManager;

        /// <summary>
        /// Tutorial instantiated and enabled
        /// </summary>
        public abstract void Init();


        /// <summary>
        /// Tutorial gets disabled/destroyed
        /// </summary>
        public abstract void Dispose();

        /// <summary>
        /// Found by a scene search on first use and then cached; if none exists the field stays
        /// null and each access searches again.
        /// </summary>
        public TutorialGameManager tutorialGameManager
            => m_tutorialGameManager ?? (m_tutorialGameManager = FindObjectOfType<TutorialGameManager>());


        public void NextTutorial()
        {
            tutorialController.NextTutorial();
        }
    }
}
