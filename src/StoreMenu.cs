/*
 * Sells lives and ammo for in-game coins, and sells coin packs and an unlimited-lives pack for
 * real money, all through the injected store. Start fills the price labels and the multiplier
 * badges once, from the store and the remote settings. It then binds the buttons and re-evaluates
 * the coin-priced buttons whenever money changes. Only the affordability of the coin-priced
 * buttons is kept up to date. Labels and badges keep the values they had when Start ran.
 */
using System;
using Renbevan.LocalizationTool;
using Sirenix.OdinInspector;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class StoreMenu : SimpleMenu<StoreMenu>
{
    [Title("Game Money")]
    [SerializeField] private Button item1LifeButton;
    [SerializeField] private Button item1BulletButton;

    [Title("Real Money")]
    [SerializeField] private Button moneyPack1000Button;
    [SerializeField] private Button moneyPack3000Button;
    [SerializeField] private Button moneyPack5000Button;
    [SerializeField] private Button premiumPackBuyButton;

    [Header("String Values")]
    [SerializeField] private TextMeshProUGUI pack1000CoinsText;
    [SerializeField] private TextMeshProUGUI pack3000CoinsText;
    [SerializeField] private TextMeshProUGUI pack5000CoinsText;
    [SerializeField] private TextMeshProUGUI premiumPackText;

    [Title("Multiplier")]
    public GameObject _1000CoinsMultiplierGO;
    public GameObject _3000CoinsMultiplierGO;
    public GameObject _5000CoinsMultiplierGO;

    [Header("Strings")]
    public TextMeshProUGUI _1000CoinsMultiplierText;
    public TextMeshProUGUI _3000CoinsMultiplierText;
    public TextMeshProUGUI _5000CoinsMultiplierText;

    [Inject] private SdkIntegration.Store.IStore store;
    [Inject] private IInventory inventory;
    [Inject] private IRemoteSettings remoteSettings;

    [SerializeField] private int life1Price = 150;
    [SerializeField] private int bullet1Price = 500;

    private void Start()
    {
        UpdateTexts();
        // Sets the initial enabled state directly instead of depending on whether the money stream
        // emits on subscription.
        UpdateButtons();
        UpdateMultiplierUIs();

        item1LifeButton.onClick.AddListener(() => store.BuyLifeWithCoins(lifes: 1, coins: life1Price));
        item1BulletButton.onClick.AddListener(() => store.BuyAmmoWithCoins(amount: 1, price: bullet1Price));
        moneyPack1000Button.onClick.AddListener(store.BuyPack1000Coins);
        moneyPack3000Button.onClick.AddListener(store.BuyPack3000Coins);
        moneyPack5000Button.onClick.AddListener(store.BuyPack5000Coins);
        premiumPackBuyButton.onClick.AddListener(store.BuyUnlimitedLives);

        inventory.MoneyAsObservable()
            .Subscribe(_ => UpdateButtons())
            .AddTo(this);
    }

    private void UpdateTexts()
    {
        // Prices are formatted with "F", which gives fixed-point notation with the culture's
        // default decimals. For example, 0.99 typically shows as "0.99". The amount is whatever
        // the store returns for that item id.
        premiumPackText.text = store.GetItemPrice("unlimited_lives").ToString("F");
        pack5000CoinsText.text = store.GetItemPrice("pack_5000_coins").ToString("F");
        pack1000CoinsText.text = store.GetItemPrice("pack_1000_coins").ToString("F");
        pack3000CoinsText.text = store.GetItemPrice("pack_3000_coins").ToString("F");
    }
    
    private void UpdateButtons()
    {
        // For example, 300 coins enables the life button (150) but not the bullet button (500).
        item1LifeButton.interactable = inventory.money >= life1Price;
        item1BulletButton.interactable = inventory.money >= bullet1Price;
    }

    private void UpdateMultiplierUIs()
    {
        // Each pack's multiplier badge is shown only when the matching remote flag is set.
        _1000CoinsMultiplierGO.SetActive(remoteSettings.hasPurchaseMultiplier1000coins);
        _3000CoinsMultiplierGO.SetActive(remoteSettings.hasPurchaseMultiplier3000coins);
        _5000CoinsMultiplierGO.SetActive(remoteSettings.hasPurchaseMultiplier5000coins);

        // The label shows the pack size multiplied by its remote multiplier. For example, a
        // multiplier of 1.5 gives "1500". It is formatted with the current culture.
        _1000CoinsMultiplierText.text = (1000f * remoteSettings.purchaseMultiplier1000coins).ToString();
        _3000CoinsMultiplierText.text = (3000f * remoteSettings.purchaseMultiplier3000coins).ToString();
        _5000CoinsMultiplierText.text = (5000f * remoteSettings.purchaseMultiplier5000coins).ToString();
    }
}
