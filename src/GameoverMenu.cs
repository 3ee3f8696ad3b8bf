using SdkIntegration.Ads;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// Shown on death while lives are left: rewind the turn by watching an ad, restart, or quit.
/// </summary>
public class GameoverMenu : SimpleMenu<GameoverMenu>
{
    [SerializeField] private Button rewindButton;
    [SerializeField] private Button restartButton;
    [SerializeField] private Button quitButton;

    [Inject] private IAdsManager adsManager;
    [Inject] private IGameManager gameManager;

    private void Start()
    {
        // The ads manager undoes the turn and hides this menu once the ad is watched.
        rewindButton.onClick.AddListener(() => adsManager.RequestRewindTurn(gameManager));
        restartButton.onClick.AddListener(gameManager.Restart);
        quitButton.onClick.AddListener(gameManager.QuitToMainMenu);
    }

    /// <summary>
    /// Left empty so the back key cannot dismiss this screen.
    /// </summary>
    public override void OnBackPressed() { }
}
