/*
 * Shows the result screen after a hardcore level is completed. Show opens the menu and then stores
 * the score and challenge data on its instance. Start reads them to fill the time and turn lines,
 * reveals only the lines whose bonus was earned, and wires the four buttons to the injected game
 * manager and to sharing. Animation events play named clips through the serialized audio source.
 */
using System;
using System.Linq;
using Renbevan.LocalizationTool;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.Serialization;
using VoxelBusters.NativePlugins;
using Zenject;
using AudioSystem;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;
using AudioSource = UnityEngine.AudioSource;
using Button = UnityEngine.UI.Button;

public class HardcoreLevelCompletedMenu : Menu<HardcoreLevelCompletedMenu> {
    [Header("Texts")]
    [FormerlySerializedAs("movesCountText")]
    public TextMeshProUGUI turnsText;
    public TextMeshProUGUI timerText;
    [Header("Lines")]
    [FormerlySerializedAs("moveCounterLineGo")]
    public GameObject turnsLineGO;
    [FormerlySerializedAs("timerLineGo")]
    public GameObject timerLineGO;
    [Header("Buttons")]
    public Button homeButton;
    public Button shareButton;
    public Button restartButton;
    public Button continueButton;
    [Header("Audio")]
    [SerializeField] private AudioSource source;
    [SerializeField] private Audio[]     audios;
    
    [Header("Localization")]
    [SerializeField] private LocalizedString turnsLocalizedString;
    [SerializeField] private LocalizedString timeLocalizedString;
    /// <summary>
    /// Start reads both of these fields, so the menu depends on Show assigning them before Start
    /// runs.
    /// </summary>
    [NonSerialized] public HardcoreMode.HardcoreScoreData scoreData;
    [NonSerialized] public HardcoreChallengeData challengeData;

    [Inject] IGameManager gameManager;
    [Inject] Services.SceneBuildIndexUtilService sceneBuildIndexUtilService;

    void Start() {
        timerText.text    = $"• {timeLocalizedString} {HardcoreMode.HardcoreStringFormatter.TimeToString(scoreData.time)}";
        // The "00" format pads to two digits, so 7 turns out of 10 reads "07/10".
        turnsText.text = $"• {scoreData.movesCounter:00}/{challengeData.maxTurns:00} {turnsLocalizedString}";
        // Each line is shown only when its bonus flag is set in the score data.
        timerLineGO.SetActive(scoreData.gotTimeBonus);
        turnsLineGO.SetActive(scoreData.gotMoveCounterBonus);
        BindButtons();
    }

    public static void Show(HardcoreMode.HardcoreScoreData scoreData, HardcoreChallengeData challengeData) {
        Open();
        instance.scoreData = scoreData;
        instance.challengeData = challengeData;
    }

    void BindButtons() {
        homeButton.onClick.AddListener(() => gameManager.QuitToMainMenu());
        restartButton.onClick.AddListener(() => gameManager.Restart());
        continueButton.onClick.AddListener(() => gameManager.ContinueToMainMenu());
        shareButton.onClick.AddListener(ShareScore);
    }

    void ShareScore() {
        var sheet = new ShareSheet();
        
        var sceneData = sceneBuildIndexUtilService.EvaluateCurrentScene();
        string localString = LocalizationService.GetString("Share/message");
        // Level and chapter indices are zero-based, so one is added for display; the localized
        // message supplies the {0} level and {1} chapter placeholders.
        sheet.Text = string.Format(localString, sceneData.levelIndex + 1, sceneData.chapterIndex + 1);
        
        sheet.AttachScreenShot();
        sheet.URL = "https://play.google.com/store/apps/details?id=YOUR_APP_ID";
        NPBinding.UI.SetPopoverPointAtLastTouchPosition();
        // The share result is ignored by the empty callback.
        NPBinding.Sharing.ShowView(sheet, result => { });
    }

    #region Animation Events

    /// <summary>
    /// <para>IMPLEMENTADO PARA USO EM ANIMAÇÕES, não usar via script</para>
    /// Toca a sound de nome "soundName" conetido em "audios"
    /// </summary>
    [CalledByAnimation]
    void PlaySound(string soundName) {
        // Names are matched ignoring case with invariant culture, and on duplicate names the first
        // entry wins.
        var audio = audios.FirstOrDefault(a => string.Equals(a.name, soundName, StringComparison.InvariantCultureIgnoreCase));
        // A missing entry or one without a clip logs an error and plays nothing.
        if (audio == null || audio.clip == null) {
            Debug.LogErrorFormat(this, "Audio de nome \"{0}\" não foi encontrado ou \"{0}\".clip é nulo", soundName);
            return;
        }
        source.PlayOneShot(audio.clip);
    }

    #endregion
}
