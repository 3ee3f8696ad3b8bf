/*
 * Offers coin packs bought through the injected store and lives paid for in coins. The life
 * buttons stay enabled only while the inventory holds enough money for their price. Start wires
 * the buttons once, then rechecks affordability on every money change, with the subscription
 * disposed together with this component.
 */
using System;
using Sirenix.OdinInspector;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Menus.MainMenu
{
    public class YourLifeIsOverMainMenu : Menu<YourLifeIsOverMainMenu>
    {
        [Title("Coins Button")]
        [SerializeField] private Button coins1000Button;
        [SerializeField] private Button coins3000Button;
        [SerializeField] private Button coins5000Button;
        
        [Space]
        [SerializeField] private Button life1Button;
        [SerializeField] private Button life3Button;
        
        [Inject] private SdkIntegration.Store.IStore store;
        [Inject] private Inventory inventory;
        
        [Title("Prices")]
        [SerializeField] private int price1Life = 200;
        /// <summary>
        /// These prices are used both for the affordability check and as the coin amount passed to
        /// BuyLifeWithCoins. For example, 300 coins enables the 1-life button (200) but not the
        /// 3-life button (400).
        /// </summary>
        [SerializeField] private int price3Lifes = 400;

        private void Start()
        {
            BindButtons();
            // Sets the buttons' state right away instead of depending on whether the money stream
            // emits on subscription.
            UpdateCoinsButton();
            
            inventory.MoneyAsObservable()
                .Subscribe(_ => UpdateCoinsButton())
                .AddTo(this);
        }

        private void BindButtons()
        {
            coins1000Button.onClick.AddListener(store.BuyPack1000Coins);
            coins3000Button.onClick.AddListener(store.BuyPack3000Coins);
            coins5000Button.onClick.AddListener(store.BuyPack5000Coins);

            // The lambdas read the price fields when clicked, so edited prices apply to both the
            // purchase and the check.
            life1Button.onClick.AddListener(() => store.BuyLifeWithCoins(1, price1Life));
            life3Button.onClick.AddListener(() => store.BuyLifeWithCoins(3, price3Lifes));
        }

        private void UpdateCoinsButton()
        {
            life1Button.interactable = inventory.money >= price1Life;
            life3Button.interactable = inventory.money >= price3Lifes;
        }
        
        public static void Show()
        {
            Open();
        }
    }
}
