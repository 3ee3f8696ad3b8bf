/*
 * Runs the settings panel. On Start, three sliders show stored on/off flags and write changes
 * back, buttons open other menus or links, and a build label is built from a resource asset. A
 * coroutine then scrolls the credits down, jumps to the top and scrolls back to where they began.
 * The player's first drag stops that coroutine and its tween. Either that drag or the routine's
 * end sets playerOnControll, after which Update keeps the scroll position inside clampScroll.
 */
using System;
using System.Collections;
using System.Linq;
using DG.Tweening;
using Firebase;
using Firebase.Analytics;
using Renbevan.LocalizationTool;
using SdkIntegration.Store;
using Services;
using Sirenix.OdinInspector;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Zenject;
using UniRx;
using UniRx.Triggers;
using TMPro;

namespace Menus.MainMenu {
	public class SettingsMenu : SimpleMenu<SettingsMenu> {
		[Title("Sliders")]
		[SerializeField] private Slider soundOnOffSlider;
		[SerializeField] private Slider musicOnOffSlider;
		[SerializeField] private Slider notificationsOnOffSlider;

		[Title("Actions")]
		[SerializeField] private Button gameTipButton;
		[SerializeField] private Button helpSupportButton;
		[SerializeField] private Button languagesButton;
		[SerializeField] private Button privacyTermsButton;
		[SerializeField] private Button restorePurchasesButton;

		[Header("Links")]
		[FormerlySerializedAs("supportLinkText")]
		[SerializeField] private string supportLink;
		[FormerlySerializedAs("sprivacyLinkText")]
		[SerializeField] private string privacyLink;

		[Space]
		[SerializeField] private string chorusSupportLink;
		[SerializeField] private string chorusPrivacyLink;

		[Space]
		[SerializeField] private float scrollSpeed = 0.03f;
		[SerializeField] private float autoScrollDelay = 2f;
		/// <summary>
		/// Lower and upper bounds for the player's scroll position, within 0 to 1.
		/// </summary>
		[SerializeField, MinMaxSlider(0f, 1f, true)] private Vector2 clampScroll = new Vector2(0f, 1f);

		[SerializeField] private ScrollRect creditsScrollRect = null;

		private float initialScrollPosition = 0f;
		private Coroutine autoScrollCoroutine;
		private bool playerOnControll = false;

		[SerializeField] private TextMeshProUGUI buildInfoText;

		[Inject] private IStore store;

		void Start() {
			Bind_AudioOnOff();
			Bind_MusicOnOff();
			Bind_NotificationOnOff();
			Bind_ActionButtons();
			Update_LastBuildInformation();

			initialScrollPosition = creditsScrollRect.verticalNormalizedPosition;
			autoScrollCoroutine = StartCoroutine(AutoScrollRoutine());

			// Do runs before Take, so the coroutine and its scroll tween are stopped on the first
			// drag; Take(1) then completes the subscription.
			creditsScrollRect
				.OnBeginDragAsObservable()
				.Do(_ => { StopCoroutine(autoScrollCoroutine); DOTween.Kill(creditsScrollRect); })
				.Take(1)
				.Subscribe(_ => playerOnControll = true)
				.AddTo(this);
		}

		void Bind_AudioOnOff() {
			// Each slider acts as a switch: a value under 0.5 stores disabled, so 0.4 turns sound
			// off and 0.6 turns it on.
			soundOnOffSlider.value = GamePlayerSettings.disableAudio.Value ? 0 : 1;
			soundOnOffSlider
				.onValueChanged
				.AddListener((volume) => GamePlayerSettings.disableAudio.Value = volume < 0.5f);
		}

		void Bind_MusicOnOff() {
			musicOnOffSlider.value = GamePlayerSettings.disableMusic.Value ? 0 : 1;
			musicOnOffSlider
				.onValueChanged
				.AddListener((volume) => GamePlayerSettings.disableMusic.Value = volume < 0.5f);
		}

		void Bind_NotificationOnOff() {
			notificationsOnOffSlider.value = GamePlayerSettings.disableNotification.Value ? 0 : 1;
			notificationsOnOffSlider
				.onValueChanged
				.AddListener((volume) => { GamePlayerSettings.disableNotification.Value = volume < 0.5f; });
		}

		void Bind_ActionButtons() {
			// The restore button is hidden, though its listener is still bound below.
			restorePurchasesButton.gameObject.SetActive(false);
			gameTipButton
				.onClick
				.AddListener(AvailableCluesMenu.Show);

			languagesButton
				.onClick
				.AddListener(LanguagesMenu.Show);

			restorePurchasesButton
				.onClick
				.AddListener(store.RestorePurchases);
			

			// The links are copied at bind time, so the listeners keep these values even if the
			// fields change later.
			string supLink = supportLink;
			string privLink = privacyLink;

			helpSupportButton
				.onClick
				.AddListener(() => TryOpenLink(supLink));

			privacyTermsButton
				.onClick
				.AddListener(() => TryOpenLink(privLink));
		}

		private void Update_LastBuildInformation()
		{
			string[] months = new[]
			{
				"janeiro",
				"fevereiro",
				"marco",
				"abril",
				"maio",
				"junho",
				"julho",
				"agosto",
				"setembro",
				"outubro",
				"novembro",
				"dezembro",
			};

			// Loads the BuildInfo asset from Resources and formats it as v, the bundle version, a
			// dash, the localized month and the year.
			var buildInformation = Resources.Load<BuildInfo>("BuildInfo");

			var bundleVersion = buildInformation.bundleVersion;
			var date = buildInformation.buildDate;
			// Month runs from 1 to 12, so subtracting 1 indexes the array; month 3 picks its third
			// entry.
			string month = LocalizationService.GetString("Month/" + months[date.Month - 1]);

			buildInfoText.text = $"v{bundleVersion} - {month} {date.Year}";
		}

		private void TryOpenLink(string url)
		{
			// Null or empty links do nothing.
			if (!string.IsNullOrEmpty(url))
				Application.OpenURL(url);
		}
		
		void Update() {
			// Clamping starts only after the player has taken control, so it cannot fight the
			// automatic scroll.
			if (playerOnControll) {
				ClampUserScroll();
			}
		}

		void UpdateAutoScroll() {
			creditsScrollRect.verticalNormalizedPosition -= Time.deltaTime * scrollSpeed;
			if (creditsScrollRect.verticalNormalizedPosition <= 0f) {
				creditsScrollRect.verticalNormalizedPosition = 1f;
			}
		}

		void ClampUserScroll() {
			creditsScrollRect.verticalNormalizedPosition = Mathf.Clamp(creditsScrollRect.verticalNormalizedPosition, clampScroll.x, clampScroll.y);
		}

		/// <summary>
		/// Waits autoScrollDelay seconds, then scrolls to the bottom at scrollSpeed per second,
		/// which at 0.03 takes about 33 s for the full height. It then jumps to the top, scrolls
		/// back to the starting position and hands control to the player.
		/// </summary>
		IEnumerator AutoScrollRoutine() {
			yield return new WaitForSeconds(autoScrollDelay);
			yield return creditsScrollRect.DOVerticalNormalizedPos(0f, scrollSpeed, false).SetSpeedBased().SetEase(Ease.InSine).WaitForCompletion();
			creditsScrollRect.verticalNormalizedPosition = 1f;
			yield return creditsScrollRect.DOVerticalNormalizedPos(initialScrollPosition, scrollSpeed, false).SetEase(Ease.OutSine).SetSpeedBased().WaitForCompletion();
			playerOnControll = true;
		}
	}
}
