/*
 * Pages through the clues found in one chapter. Show opens the menu and calls Constructor, which
 * rebuilds one card per stage whose score data has clueFound set. A header with the chapter and
 * stage numbers follows the scroll snap's current page. Touch or mouse drags longer than 20 units
 * move the scroll snap one screen.
 */
using System.Collections.Generic;
using ApplicationSetup.Stages;
using Extensions;
using Renbevan.LocalizationTool;
using Services;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using TMPro;


namespace Menus.MainMenu.Clues
{
	public class ChapterCluesFoundMenu : Menu<ChapterCluesFoundMenu>
	{
	    [SerializeField]
	    private ChapterClueDisplay chapterClueDisplayPrefab;


	    [SerializeField]
		private Transform cluesContainer;

		[Space]
		[SerializeField]
		private TextMeshProUGUI chapterIndexText;

		[SerializeField]
		private HorizontalScrollSnap scrollController;

		[Space]
		[SerializeField]
		private GameObject noCluesGO;

		[SerializeField]
		private GameObject hasCluesGO;
	    
	    [ShowInInspector]
	    [DisableInEditorMode]
	    [InlineEditor]
	    private List<ChapterClueDisplay> clueDisplayList = new List<ChapterClueDisplay>();

		private Chapter chapter;
		private Inventory inventory;

		public void Constructor(Chapter chapter, Inventory inventory )
		{
			this.chapter = chapter;
			this.inventory = inventory;
			// Clears cards left from a previous chapter so repeated Show calls do not stack them.
			cluesContainer.RemoveChildren();
			clueDisplayList.Clear();


		    for (int i = 0; i < chapter.stages.Length; i++)
		    {
		        var stage = chapter.stages[i];
		        var scoreData = stage.GetScoreData(inventory);
		        if (scoreData.clueFound == false) continue;

                ChapterClueDisplay clueDisplay = Instantiate(chapterClueDisplayPrefab, cluesContainer, false);
		        // Passes the stage index i, not the card position, so skipped stages keep their
		        // real numbers in the header.
		        clueDisplay.Constructor(stage.clueFile, i);

		        clueDisplayList.Add(clueDisplay);
		    }

		    // With no found clues there is no card to index, so the header is left unset.
		    if (clueDisplayList.Count > 0)
		    {
		        OnPageChanged(0);
            }
		}

		private void Start()
		{
		    scrollController.OnSelectionPageChangedEvent.AddListener(OnPageChanged);
		}

		private Vector2 initPoint = Vector2.zero;

		private void Update()
		{
			// Touch input takes priority; the mouse is read only when no finger is down.
			if (Input.touchCount > 0)
			{
				Touch t = Input.GetTouch(0);

				if (t.phase == TouchPhase.Began)
				{
					initPoint = t.position;
				}
				else if (t.phase == TouchPhase.Ended)
				{
					Calculate(initPoint, t.position);
				}
			}
			else
			{
				if (Input.GetMouseButtonDown(0))
				{
					initPoint = Input.mousePosition;
				}

				if (Input.GetMouseButtonUp(0))
				{
					Calculate(initPoint, Input.mousePosition);
				}
			}
		}

		private void Calculate(Vector2 init, Vector2 end)
		{
			Vector2 distance = init - end;
			// Drags of 20 units or less count as taps. Dragging from (300,100) to (200,110) gives
			// (100,-10), about 100 long, and its positive x selects NextScreen.
			if (distance.magnitude <= 20) return;

			if (distance.x > 0)
			{
				scrollController.NextScreen();
			}
			else
			{
				scrollController.PreviousScreen();
			}
		}

		private void OnPageChanged(int i)
		{
		    var chapterText = LocalizationService.GetString("Generic/chapt");
            var levelText = LocalizationService.GetString("Generic/level");
		    
		    
			// Format slots are 0 chapter label, 2 chapter number, 1 level label, 3 stage number;
			// chapter index 0 and stage index 4 give "<chapter> 1 / <level> 5".
			chapterIndexText.text = string.Format("{0} {2} / {1} {3}", chapterText, levelText, chapter.index + 1, clueDisplayList[i].stageIndex + 1);
		}

		public static void Show(Chapter chapter, Inventory inventory)
		{
			ChapterCluesFoundMenu.Open(true);
			instance.Constructor(chapter, inventory);
		}

	}
}
