using System;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The score of the stage just completed, closed by Restart, Continue or Quit; the caller gets
/// the reason once the menu has closed.
/// </summary>
public class StageScoreReportMenuInGame : Menu<StageScoreReportMenuInGame>
{
    public enum CloseReason
    {
        None,
        Restart,
        Continue,
        QuitLevel
    }

    [Header("Stage Report texts")]
    [SerializeField] private GameObject levelFinishLineGo;
    [SerializeField] private GameObject clueFoundLineGo;
    [SerializeField] private GameObject allEnemiesDeadLineGo;

    [Header("Actions")]
    [SerializeField] private Button restartButton;
    [SerializeField] private Button continueButton;
    [SerializeField] private Button quitButton;

    private CloseReason closeReason;

    private void Start()
    {
        restartButton.onClick.AddListener(() => CloseWith(CloseReason.Restart));
        continueButton.onClick.AddListener(() => CloseWith(CloseReason.Continue));
        quitButton.onClick.AddListener(() => CloseWith(CloseReason.QuitLevel));
    }

    public static IObservable<CloseReason> ShowAsObservable(StageScoreData scoreData)
    {
        return Observable.Create<CloseReason>(observer =>
        {
            Open();
            var menu = instance;
            menu.levelFinishLineGo.SetActive(scoreData.finished);
            menu.clueFoundLineGo.SetActive(scoreData.clueFound);
            menu.allEnemiesDeadLineGo.SetActive(scoreData.killedAllEnemies);
            return menu.OnClosedAsObservable()
                .Select(_ => menu.closeReason)
                .Subscribe(observer);
        });
    }

    private void CloseWith(CloseReason reason)
    {
        closeReason = reason;
        Close();
    }

    /// <summary>
    /// Left empty: the stage is over, so one of the actions must be chosen.
    /// </summary>
    public override void OnBackPressed() { }
}
