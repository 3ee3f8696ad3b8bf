/*
 * Drives the life-production button from the injected LifeProductionService. Start sets up three
 * watchers. One plays the show or hide clip while production runs and is not yet finalized. One
 * refreshes the available-lives counter, and a once-a-second interval rewrites the button text
 * with a countdown or a collect label. The button handler either collects available lives and
 * plays a flying-heart animation, or opens the production menu, starting production first when
 * none is running.
 */
using System;
using Components.Extensions;
using DG.Tweening;
using Renbevan.LocalizationTool;
using Services;
using Sirenix.OdinInspector;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class LifeProductionManager : MonoBehaviour
{
	[Space]
	[SerializeField] private Animation lifeProductionAnimation;
	[SerializeField] private AnimationClip showAnimationClip;
	[SerializeField] private AnimationClip hideAnimationClip;

	private const string COLLECT_PRODUCTION_ANIMATION_GROUP = "Collect Production Animation";
	[FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SerializeField] private Image lifeImagePrefab;
	[FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SerializeField] private Transform lifeImagesContainer;
	[FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SerializeField, Title("Moviment"), LabelText("Life initial point")] private Transform lifeAnimationInitialPoint;
	[FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SerializeField, LabelText("Life end point")] private Transform lifeAnimationEndPoint;
	[FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SerializeField, Title("Time Setup"), SuffixLabel("sec")] private float initialScale;
	[FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SerializeField, SuffixLabel("sec")] private float finalScale = 0.5f;
	[FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SerializeField, Space, SuffixLabel("sec")] private float intervalBetweenHearts = 0.2f;
	[FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SerializeField, SuffixLabel("sec")] private float scaleDuration = 0.2f;
	[FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SerializeField, SuffixLabel("sec")] private float movimentDuration = 0.5f;
	[FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SerializeField, Space, SuffixLabel("sec")] private float hideFadeDuration = 0.5f;
	[FoldoutGroup(COLLECT_PRODUCTION_ANIMATION_GROUP), SerializeField, Space] private AudioSystem.AudioGroup lifeProductionSound;
	
	public TextMeshProUGUI lifeProductionTextButton;
	public TextMeshProUGUI availableProducedLifesText;

	[Inject] private LifeProductionService lifeProduction = null;

	private void Start()
	{
		// The poll emits its first value at once and DistinctUntilChanged drops repeats, so a clip
		// plays at start and then only when the combined condition flips.
		this.ObserveEveryValueChanged(_ => lifeProduction.isProducing && !lifeProduction.hasProductionFinalized)
			.DistinctUntilChanged()
			.Subscribe(isShowing => lifeProductionAnimation.Play((isShowing ? showAnimationClip : hideAnimationClip).name))
			.AddTo(this);
		
		// The counter is cleared first. The poll below then emits the real count, so for example 2
		// shows "+2".
		UpdateAvailableLifesCounter(0);
		lifeProduction.ObserveEveryValueChanged(l => l.GetAvailableLifes())
			.DistinctUntilChanged()
			.Subscribe(UpdateAvailableLifesCounter)
			.AddTo(this);
		
		// Updates only happen while producing, and the first one comes about one second after
		// Start.
		Observable.Interval(TimeSpan.FromSeconds(1))
			.Where(_ => lifeProduction.isProducing)
			.Subscribe(_ => UpdateProducingTimer())
			.AddTo(this);
	}
	
	private void UpdateAvailableLifesCounter(int lifeCounter)
	{
		// Zero or negative counts leave the text empty instead of showing "+0".
		if (lifeCounter > 0)
		{
			availableProducedLifesText.text = "+" + lifeCounter;
		}
		else
		{
			availableProducedLifesText.text = string.Empty;
		}
	}
	
	private void UpdateProducingTimer()
	{
		if (lifeProduction.hasProductionFinalized == false)
		{
			var time = lifeProduction.GetRemainingTime();
			// One hour, five minutes and nine seconds shows as "01:05:09". TimeSpan.Hours leaves
			// out whole days, so a day or more wraps around.
			lifeProductionTextButton.text = $"{time.Hours:00}:{time.Minutes:00}:{time.Seconds:00}";
			return;
		}

		// Once production is finalized, the button shows the localized collect label instead of a
		// countdown.
		lifeProductionTextButton.text = LocalizationService.GetString("Life Production/collect");
	}

	public void LifeProductionButtonInteracted()
	{
		// The count is read before collecting, because the animation needs to know how many hearts
		// were gathered.
		var availableLifes = lifeProduction.GetAvailableLifes();
		
		if (availableLifes > 0)
		{
			if (lifeProduction.hasProductionFinalized)
			{
				// Collecting a finalized production resets the button label to the localized
				// produce text.
				lifeProductionTextButton.text = LocalizationService.GetString("Main Menu/produce");
			}
			
			lifeProduction.CollectAvailableLifes();
			PlayLifeAnimation(availableLifes);
		}
		else
		{
			if (lifeProduction.isProducing)
			{
				LifeProductionMenu.Show();
			}
			else
			{
				// The tutorial is found by scene search. When it is running, production still
				// begins but the menu stays closed.
				TutorialMainMenu tutorialMainMenu = FindObjectOfType<TutorialMainMenu>();
				lifeProduction.Begin();
				
				if (tutorialMainMenu == null || tutorialMainMenu.isRunningTutorial == false)
				{
					LifeProductionMenu.Show();
				}
			}
		}
	}
	
	[Button, DisableInEditorMode]
	private void PlayLifeAnimation(int numOfHearts)
	{
		lifeProductionSound.Play();
		
		// The hearts are kept here so OnComplete can destroy every one of them.
		var imagesList = new Image[numOfHearts];
		
		Sequence sequence = DOTween.Sequence();
		for (int i = 0; i < numOfHearts; i++)
		{
			var image = Instantiate(lifeImagePrefab, lifeImagesContainer, true);
			imagesList[i] = image;
			
			image.transform.localScale = Vector3.one * initialScale;
			image.transform.position = lifeAnimationInitialPoint.position;

			// Heart i waits i * intervalBetweenHearts, then scales, moves and fades. With the
			// defaults, heart 2 starts at 0.4 s and ends at 0.4 + 0.2 + 0.5 + 0.5 = 1.6 s.
			var singleImageSequence = DOTween.Sequence()
				.AppendInterval(i * intervalBetweenHearts)
				.Append(image.transform.DOScale(finalScale, scaleDuration))
				.Append(image.transform.DOMove(lifeAnimationEndPoint.position, movimentDuration))
				.Append(image.DOFade(0, hideFadeDuration));
			
			// Join starts every heart's sequence at time zero of the outer sequence, so the outer
			// sequence completes when the last heart finishes.
			sequence.Join(singleImageSequence);
		}

		sequence.OnComplete(() =>
		{
			for (int i = 0; i < imagesList.Length; i++)
			{
				Destroy(imagesList[i].gameObject);
			}
		});
	}
	
	[Button, DisableInEditorMode]
	private void AdvanceProduction()
	{
		// Exposed as an inspector button in play mode and passed straight to the service.
		lifeProduction.Advance();
	}
}
