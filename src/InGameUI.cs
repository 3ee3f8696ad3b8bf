using TMPro;
using UniRx;
using UniRx.Triggers;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// The stage's HUD: pistol and brick buttons with their counts, the key icon, and the panorama
/// button, which shows the whole stage while it is held.
/// </summary>
public class InGameUI : Menu<InGameUI>
{
    public Button usePistolButton;
    public Button useBrickButton;
    public Button togglePanoramaModeButton;
    public Image keyImage;

    [SerializeField] private TextMeshProUGUI bulletsText;
    [SerializeField] private TextMeshProUGUI bricksText;

    [Inject] private Player player;
    [Inject] private IInventory inventory;
    [Inject] private IGameManager gameManager;
    [InjectOptional] private CameraController cameraController;

    private void Start()
    {
        // Every action saves the turn first, so the game-over rewind undoes only the last one.
        usePistolButton.onClick.AddListener(() => { gameManager.SaveTurn(); player.UsePistol(); });
        useBrickButton.onClick.AddListener(() => { gameManager.SaveTurn(); player.UseBrick(); });

        if (cameraController != null)
        {
            var followModule = cameraController.GetModule<FollowModule>();
            togglePanoramaModeButton.OnPointerDownAsObservable()
                .Subscribe(_ => followModule.SetPanoramaMode(true))
                .AddTo(this);
            togglePanoramaModeButton.OnPointerUpAsObservable()
                .Subscribe(_ => followModule.SetPanoramaMode(false))
                .AddTo(this);
        }
    }

    private void Update()
    {
        bulletsText.text = inventory.bullets.ToString();
        bricksText.text = player.brickCount.ToString();
        useBrickButton.gameObject.SetActive(player.brickCount > 0);
        usePistolButton.gameObject.SetActive(inventory.gotPistol);
        keyImage.gameObject.SetActive(player.keyCount > 0);
    }

    /// <summary>
    /// The HUD stays; back does nothing here.
    /// </summary>
    public override void OnBackPressed() { }
}
