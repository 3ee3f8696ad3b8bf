/*
 * Shows one story slot of a chapter card. Constructor stores the stage, the chapter, the 0-based
 * level index and the availability, then places the rotating red ring on the slot of the last
 * played stage and draws the lock, level label and skulls. If the chapter is not yet bought, it
 * polls the purchase every half second and redraws once it is. A click leads, in this order, to
 * buying the chapter, to a notice to finish the previous chapter, or to the stage report.
 */
using System;
using System.Runtime.CompilerServices;
using ApplicationSetup.Stages;
using JetBrains.Annotations;
using Renbevan.LocalizationTool;
using Services;
using Stores;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Zenject;
using Menus;

public class StageDisplay : MonoBehaviour, IPointerClickHandler
{
	[SerializeField] private Image lockImage;
	[SerializeField] private Image thumnailImage;
	[SerializeField] private TextMeshProUGUI levelNumberText;
	[SerializeField] private GameObject[] skulls;

	[Inject] private Inventory inventory;
	[Inject] private SceneBuildIndexUtilService sceneBuildIndexUtilService;
	[Inject] private AllStages allStages;
	[Inject] private Zenject.Lazy<SdkIntegration.Store.IStore> store;
	
	[CanBeNull] private Stage stage;
	[CanBeNull] private Chapter chapter;
	private int levelIndex;
	private bool isAvailable;

	[Header("Red ring")]
	public Transform redRingTransform;
	[SerializeField] private float redRingSpeed = 5f;

	public void Constructor([CanBeNull] Stage stage, [CanBeNull] Chapter chapter, Stage lastPlayedStage, int chapterIndex, int levelIndex, bool isAvailable)
	{
		this.stage = stage;
		this.chapter = chapter;
		this.levelIndex = levelIndex;
		this.isAvailable = isAvailable;
		
		if (chapter != null)
		{
			thumnailImage.overrideSprite = chapter.thumbnailImage;
			
			if (!chapter.HasPlayerPurchaced(inventory))
			{
				// Polling ends after the first tick that sees the purchase, because First
				// completes the sequence; AddTo(this) stops it if the slot is destroyed before
				// that.
				Observable.Interval(TimeSpan.FromSeconds(0.5)).First(_ => chapter.HasPlayerPurchaced(inventory))
					.Subscribe(_ =>
					{
						UpdateUI();
					}).AddTo(this);
			}
		}

		// The service turns the build index into a chapter and level index, and the ring shows
		// only on the slot whose pair matches this one.
		ChapterLevelStruct chapterLevelStruct = sceneBuildIndexUtilService.Evaluate(lastPlayedStage.buildIndex);

		redRingTransform.gameObject.SetActive(chapterLevelStruct.chapterIndex == chapterIndex && chapterLevelStruct.levelIndex == levelIndex);

		UpdateUI();
	}

	private void Update()
	{
		if (redRingTransform.gameObject.activeSelf)
		{
			// Rotate takes degrees, so the default speed of 5 turns the ring 5 degrees per second
			// around Z.
			redRingTransform.Rotate(new Vector3(0, 0, 1), Time.deltaTime * redRingSpeed);
		}
	}

	private void UpdateUI()
	{
		// The lock hides only when the slot is available and the chapter is bought.
		lockImage.gameObject.SetActive(!(isAvailable && chapter.HasPlayerPurchaced(inventory)));
		
		string levelText = LocalizationService.GetString("Generic/level");
		levelNumberText.text = $"{levelText} {levelIndex + 1}";
		
		for (int i = 0; i < skulls.Length; i++)
		{
			// Score counts lit skulls from the first: a score of 2 with three skulls lights the
			// first two, and an empty slot lights none.
			skulls[i].SetActive(stage != null && i < stage.GetScoreData(inventory).score);
		}
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		// Purchase is checked before unlock and availability, so a click on an unbought chapter
		// always leads to the store.
		if (!chapter.HasPlayerPurchaced(inventory))
		{
			this.store.Value.BuyChapter(chapter);
		}
		else if (!chapter.HasPlayerUnlocked(allStages, inventory))
		{
			string info = LocalizationService.GetString("Generic/end previous chapter");
			SimpleNotificationMenu.Show(info);
		}
		else if (this.isAvailable && stage != null)
		{
			StageReportMenu.Show(stage, stage.GetScoreData(inventory), levelIndex);
		}
	}

	private void OnGameLanguageChange(Language language)
	{
		string levelText = LocalizationService.GetString("Generic/level");
		// Rebuilds the same 1-based label as UpdateUI in the new language.
		levelNumberText.text = $"{levelText} {levelIndex + 1}";
	}
	
	private void OnEnable()
	{
		LocalizationService.instance.OnCurrentLanguageChange += OnGameLanguageChange;
	}

	private void OnDisable()
	{
		LocalizationService.instance.OnCurrentLanguageChange -= OnGameLanguageChange;
	}
}
