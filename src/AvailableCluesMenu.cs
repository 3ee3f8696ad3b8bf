/*
 * Builds a pager of tutorial canvases. On start it loads one canvas prefab per entry from
 * SceneLoader, instantiates each under the container hidden at alpha 0, and fades in the first.
 * Next and Previous move a wrapping index over that list and pass the chosen canvas to the
 * instance Show, which cross-fades from the canvas held in currentCanvas. Buttons are wired in
 * Start, and unused resources are released on destroy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Renbevan.LocalizationTool;
using Services;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class AvailableCluesMenu : Menu<AvailableCluesMenu>
{
	[Title("Actions")]
	[SerializeField]
	private Button nextButton;

	[SerializeField]
	private Button previousButton;

	[SerializeField]
	private Button closeButton;

	[Title("Transition Settings")]
	[SerializeField]
	private float transitionTime;

	[SerializeField]
	private Ease transitionEase;


	[Title("Spawn Settings")]
	[SerializeField]
	private Transform containerTransform;


	[Inject]
	private Inventory inventory;
	
	private List<Canvas> clueCanvases;

	[CanBeNull]
	private Canvas currentCanvas;

	/// <summary>
	/// Index into clueCanvases of the canvas being shown; it starts at 0, matching the first canvas
	/// shown in Start.
	/// </summary>
	private int clueIndex;

	private void Start()
	{
		BindButtons();

		clueCanvases = new List<Canvas>();

		KeyValuePair<int, string>[] allTutorialsToLoad = SceneLoader.GetAllTutorialsToLoad();
		foreach (var cluePair in allTutorialsToLoad)
		{
			// The pair's Value names the prefab under the Loadscreen resources folder; the Key is
			// not used here.
			Canvas prefab = Resources.Load<Canvas>("Loadscreen/"+cluePair.Value);
			
			Canvas clue = Instantiate(prefab);
			clue.transform.SetParent(containerTransform);
			CanvasGroup canvasGroup = clue.GetComponent<CanvasGroup>();
			// Show fades through CanvasGroup, so one is added when the prefab lacks it.
			if (canvasGroup == null)
			{
				canvasGroup = clue.gameObject.AddComponent<CanvasGroup>();
			}

			canvasGroup.alpha = 0;
			clueCanvases.Add(clue);
		}

		// Requires at least one tutorial entry; an empty list makes this indexer throw.
		currentCanvas = clueCanvases[0];


		Show(currentCanvas);
	}

	private void BindButtons()
	{
		nextButton.onClick.AddListener(Next);
		previousButton.onClick.AddListener(Previous);

		closeButton.onClick.AddListener(Close);
	}

	[Button(ButtonSizes.Medium)]
	public void Previous()
	{
		clueIndex -= 1;

		if (clueIndex < 0)
		{
			// Wraps to the last canvas; with three canvases, Previous from 0 gives -1 and lands on
			// 2.
			clueIndex = clueCanvases.Count - 1;
		}

		Show(clueCanvases[clueIndex]);
	}

	[Button(ButtonSizes.Medium)]
	public void Next()
	{
		clueIndex += 1;

		if (clueIndex >= clueCanvases.Count)
		{
			// With three canvases, Next from 2 gives 3 and wraps to 0.
			clueIndex = 0;
		}

		Show(clueCanvases[clueIndex]);
	}


	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Lets the prefabs loaded through Resources be released once nothing references them.
		Resources.UnloadUnusedAssets();
	}

	private void Show(Canvas canvas)
	{
		//Hide
		if (currentCanvas != null)
		{
			CanvasGroup canvasGroup = currentCanvas.GetComponent<CanvasGroup>();
			// Both fades run at the same time with the same duration and ease, so the old canvas
			// fades out while the new one fades in.
			canvasGroup.DOFade(0, transitionTime).SetEase(transitionEase);
		}

		//Show
		{
			CanvasGroup canvasGroup = canvas.GetComponent<CanvasGroup>();
			canvasGroup.DOFade(1, transitionTime).SetEase(transitionEase);
		}

		currentCanvas = canvas;
	}

	public static void Show()
	{
		AvailableCluesMenu.Open(true);
	}
}
