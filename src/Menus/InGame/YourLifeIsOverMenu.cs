/*
 * Offers coin packs, lives bought with coins, and restart and home actions. Reload is enabled only
 * while the inventory holds at least one life, and each life button only while money covers its
 * price. Both states are kept current through the inventory's observables, and the back press is
 * ignored.
 */
using System;
using Renbevan.LocalizationTool;
using Services;
using SdkIntegration.Store;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Menus.InGame
{
    public class YourLifeIsOverMenu : SimpleMenu<YourLifeIsOverMenu>
    {
        [Title("Actions")] [SerializeField] private Button homeButton;
        [SerializeField] private Button reloadButton;

        [Title("Coins Button")] [SerializeField]
        private Button coins1000Button;

        [SerializeField] private Button coins3000Button;
        [SerializeField] private Button coins5000Button;

        [Space]
        [SerializeField]
        private Button life1Button;

        [SerializeField] private Button life3Button;

        /// <summary>
        /// Coin prices for one and three lives, passed to BuyLifeWithCoins and compared with money
        /// in UpdateCoinsButton.
        /// </summary>
        [Title("Prices")] [SerializeField] private int price1Life = 200;
        [SerializeField] private int price3Lifes = 400;

        [Inject] private IStore store;
        [Inject] private IInventory inventory;
        [Inject] private IGameManager gameManager;

        private void Start()
        {
            BindButtons();
            UpdateCoinsButton();

            inventory.MoneyAsObservable().Subscribe(_ => { UpdateCoinsButton(); })
                .AddTo(this);
        }

        private void BindButtons()
        {
            coins1000Button.onClick.AddListener(store.BuyPack1000Coins);

            coins3000Button.onClick.AddListener(store.BuyPack3000Coins);

            coins5000Button.onClick.AddListener(store.BuyPack5000Coins);

            life1Button.onClick.AddListener(() => { store.BuyLifeWithCoins(1, price1Life); });

            life3Button.onClick.AddListener(() => { store.BuyLifeWithCoins(3, price3Lifes); });

            // Keeps reload enabled only while lives exceed zero; the line after sets the starting
            // state directly.
            inventory.LifeAsObservable().Subscribe(lifes => { reloadButton.interactable = lifes > 0; })
                .AddTo(this);

            reloadButton.interactable = inventory.life > 0;

            reloadButton.onClick.AddListener(gameManager.Restart);
            homeButton.onClick.AddListener(() => { gameManager.QuitToMainMenu(); });
        }

        private void UpdateCoinsButton()
        {
            // With 300 coins, the one-life button (200) is enabled and the three-life button (400)
            // is disabled.
            life1Button.interactable = inventory.money >= price1Life;
            life3Button.interactable = inventory.money >= price3Lifes;
        }

        /// <summary>
        /// Empty override, so the back press does nothing on this menu.
        /// </summary>
        public override void OnBackPressed() { }
    }
}
