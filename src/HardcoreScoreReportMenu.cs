using ApplicationSetup.Stages;
using Renbevan.LocalizationTool;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// The best result of a hardcore stage, with Play to try it again.
/// </summary>
public class HardcoreScoreReportMenu : Menu<HardcoreScoreReportMenu>
{
    [SerializeField] private TextMeshProUGUI levelTitleText;
    [SerializeField] private TextMeshProUGUI turnsText;
    [SerializeField] private TextMeshProUGUI timeText;

    [Header("Actions")]
    [SerializeField] private Button closeButton;
    [SerializeField] private Button playButton;

    [Inject] private Inventory inventory;

    private HardcoreStage stage;

    private void Start()
    {
        playButton.onClick.AddListener(Play);
        closeButton.onClick.AddListener(Close);
    }

    /// <summary>
    /// levelNumber is one-based.
    /// </summary>
    public static void Show(HardcoreStage stage, HardcoreMode.HardcoreScoreData score, int levelNumber)
    {
        Open();
        instance.stage = stage;
        instance.levelTitleText.text = $"{LocalizationService.GetString("Generic/level")} {levelNumber}";
        instance.turnsText.text = $"{score.movesCounter:00}/{stage.challengeData.maxTurns:00} {LocalizationService.GetString("Generic/turns")}";
        instance.timeText.text = HardcoreMode.HardcoreStringFormatter.TimeToString(score.time);
    }

    /// <summary>
    /// Without lives the stage does not start and the out-of-lives menu appears instead.
    /// </summary>
    public void Play()
    {
        if (inventory.life > 0)
        {
            SceneLoader.LoadScene(stage.buildIndex);
        }
        else
        {
            Menus.MainMenu.YourLifeIsOverMainMenu.Show();
        }
    }
}
