/*
 * Shows one hardcore slot of a chapter card. ChapterDisplay calls Constructor right after
 * instantiation with the stage, the score, the 1-based level number, the chapter thumbnail and the
 * availability. Start then writes the time, the turn count, the level label and the lock from
 * those values. A click calls TryOpen, which opens the score report for an available stage or, for
 * a locked one, explains when story clues are still missing.
 */
using HardcoreMode;
using JetBrains.Annotations;
using Renbevan.LocalizationTool;
using System;
using System.Linq;
using ApplicationSetup.Stages;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using Menus;

public class HardcoreStageDisplay : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private Image stageThumbnailImage;
    [SerializeField] private Image lockImage;
    [SerializeField] private TextMeshProUGUI turnsText;
    [SerializeField] private TextMeshProUGUI timerText;
    [SerializeField] private TextMeshProUGUI levelNumberText;
    
    [Inject] Inventory inventory;
    [Inject] AllStages allStages;

    [CanBeNull] public HardcoreStage hardcoreStage;
    public HardcoreScoreData hardcoreScore;
    public int levelNumber;
    private bool m_isAvailable;

    /// <summary>
    /// Requires both the flag from the card and a real stage, so placeholder slots stay locked.
    /// </summary>
    public bool isAvailable => m_isAvailable && hardcoreStage != null;
    
    public void Constructor(HardcoreStage hardcoreStage, HardcoreScoreData hardcoreScore, int levelNumber, Sprite thumbnailSprite, bool isAvailable)
    {
	    this.levelNumber = levelNumber;
	    m_isAvailable = isAvailable;
	    this.hardcoreStage = hardcoreStage;
	    this.hardcoreScore = hardcoreScore;
	    
	    stageThumbnailImage.sprite = thumbnailSprite;
    }

    private void Start()
    {
	    // Placeholder slots show 99 as the turn limit, matching the placeholder score's 99 moves.
	    int turnsAmount = hardcoreStage != null ? hardcoreStage.challengeData.maxTurns : 99;

	    timerText.text = HardcoreStringFormatter.TimeToString(hardcoreScore.time);
	    // With 12 moves and a 30-turn limit, this reads 12/30 followed by the localized word for
	    // turns.
	    turnsText.text = $"{hardcoreScore.movesCounter}/{turnsAmount} {LocalizationService.GetString("Generic/turns")}";
	    
	    string levelText = LocalizationService.GetString("Generic/level") + " ";
	    levelNumberText.text = levelText + levelNumber;

	    lockImage.gameObject.SetActive(!isAvailable);
    }

    /// <returns>Se conseguiu abrir a stage ou não</returns>
    public bool TryOpen()
    {
	    if (hardcoreStage == null)
	    {
			Debug.LogErrorFormat("{0}: {1}", GetType(), new Exception("Impossivel abrir essa fase porque a variavel \"hardcoreStage\" não foi definida"));
		    return false;
	    }
	    
	    if (isAvailable)
	    {
		    HardcoreScoreReportMenu.Show(hardcoreStage, hardcoreScore, levelNumber);
		    return true;
	    }
	    else
	    {
			// Finds the owning chapter by matching build index across all chapters; First throws
			// if no chapter lists this stage.
			Chapter chapter = allStages.chapters.First(chapter => chapter.hardcoreStages.Any(stage => stage.buildIndex == this.hardcoreStage.buildIndex));
		    bool notAllCluesAreGrabbed = chapter.stages.Any(stage => !stage.GetScoreData(inventory).clueFound);

		    if (notAllCluesAreGrabbed)
		    {
				SimpleNotificationMenu.Show(LocalizationService.GetString("Hardcore/need all clues"));
				return false;
		    }
	    }
		// A locked stage whose clues are all found is locked by order, so the click returns false
		// with no message.
		return false;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
	    TryOpen();
    }
}
