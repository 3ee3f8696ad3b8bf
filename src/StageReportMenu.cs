/*
 * Shows the report for a stage. Show opens the menu, stores the score data and stage, turns on the
 * result lines and skulls, and titles it with the one-based level. Play loads the stage when lives
 * remain and shows the life-over menu otherwise.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using AudioSystem;
using UniRx;
using UniRx.Triggers;
using Zenject;
using ApplicationSetup.Stages;

public class StageReportMenu : Menu<StageReportMenu>
{
    [SerializeField] private TextMeshProUGUI levelTitleText;

    [Header("Stage Report texts")]
    [SerializeField] private GameObject levelFinishLineGo;
    [SerializeField] private GameObject clueFoundLineGo;
    [SerializeField] private GameObject allEnemiesDeadLineGo;

    [Header("Actions")]
    [SerializeField] private Button closeButton;
    [SerializeField] private Button playButton;

    [Header("Others")]
    [SerializeField] private GameObject[] skulls;
    [SerializeField] private AudioGroup playSound;

    private StageScoreData scoreData;
    private Stage stage;

    [Inject] private Inventory inventory;
    [Inject] private Services.SceneBuildIndexUtilService sceneBuildIndexUtilService;

    private void Start()
    {
        playButton.onClick.AddListener(Play);
        closeButton.onClick.AddListener(Close);
    }

    private void UpdateReport()
    {
        clueFoundLineGo.SetActive(scoreData.clueFound);
        levelFinishLineGo.SetActive(scoreData.finished);
        allEnemiesDeadLineGo.SetActive(scoreData.killedAllEnemies);

        for (var i = 0; i < 3; i++)
        {
            // Skull i shows when score is above i, so a score of 2 lights skulls 0 and 1.
            skulls[i].SetActive(scoreData.score > i);
        }
    }

    public void Play()
    {
        if (inventory.life > 0)
        {
            playSound.Play();
            // The play sound is kept across the scene load, and its object is destroyed on the
            // first frame it is no longer playing.
            playSound.audioSource
                .UpdateAsObservable()
                .First(_ => !playSound.audioSource.isPlaying)
                .Subscribe(_ => Destroy(playSound.audioSource.gameObject))
                .AddTo(playSound.audioSource);
            DontDestroyOnLoad(playSound.audioSource);
            SceneLoader.LoadScene(stage.buildIndex);
            // Logs a gameplay begin event carrying the evaluated build index, then a story begin
            // event.
            Firebase.Analytics.FirebaseAnalytics.LogEvent("gameplay", "begin", sceneBuildIndexUtilService.Evaluate(stage.buildIndex).ToString());
            Firebase.Analytics.FirebaseAnalytics.LogEvent("begin_history");
        }
        else
        {
            Menus.MainMenu.YourLifeIsOverMainMenu.Show();
        }
    }

    public static void Show(Stage stage, StageScoreData stageScoreData, int index)
    {
        Open(true);
        instance.scoreData = stageScoreData;
        instance.stage = stage;
        instance.UpdateReport();
        var levelLabel = Renbevan.LocalizationTool.LocalizationService.GetString("Generic/level");
        // The index passed in is zero-based, so index 0 shows level 1.
        instance.levelTitleText.text = $"{levelLabel} {index + 1}";
    }
}
