/*
 * Sells lives and bullets for in-game money after a localized yes/no confirmation. Each purchase
 * subscribes to the dialog's observable. Only a yes answer, with enough money at the moment the
 * answer arrives, deducts the price and adds the items. A successful purchase then logs one
 * generic and one amount-specific analytics event.
 */
using System;
using SdkIntegration.Analytics;
using Renbevan.LocalizationTool;
using UniRx;
using Menus;

namespace SdkIntegration.Store
{
    public class GameMoneyStore
    {
        private readonly IAnalytics analytics;

        public GameMoneyStore(IAnalytics analytics)
        {
            this.analytics = analytics;
        }

        public void BuyLife(int amount, int price, IInventory inventory, StorePurchaseResult purchaseResult = null)
        {
            var loc = LocalizationService.GetString("YesNo Dialog/purchase");
            YesNoDialogMenu.ShowAsObservable(loc).Subscribe(success =>
            {
                // Money is checked inside the callback, so spending that happens while the dialog
                // is open is taken into account. For example, money 50 with price 60 makes no
                // change and reports false.
                if (success && CanSpendMoney(price, inventory))
                {
                    inventory.SpendMoney(price);
                    inventory.life += amount;
                    purchaseResult?.Invoke(true);
                    analytics.LogEvent("store_purchase_success");
                    // For example, an amount of 3 logs store_purchase_success_3_lifes.
                    analytics.LogEvent(string.Format("store_purchase_success_{0}_lifes", amount));
                }
                else
                {
                    purchaseResult?.Invoke(false);
                }
            });
        }

        public bool CanSpendMoney(int amount, IInventory inventory)
        {
            // Money equal to the price is enough: 100 can pay a price of 100.
            return inventory.money >= amount;
        }

        public void BuyBullet(int amount, int price, IInventory inventory)
        {
            var loc = LocalizationService.GetString("YesNo Dialog/purchase");
            YesNoDialogMenu.ShowAsObservable(loc).Subscribe(success =>
            {
                // Unlike BuyLife, this reports no result to the caller whether the purchase
                // succeeds or is refused.
                if (success && CanSpendMoney(price, inventory))
                {
                    inventory.SpendMoney(price);
                    inventory.AddBullet(amount);
                    analytics.LogEvent("store_purchase_success");
                    analytics.LogEvent(string.Format("store_purchase_success_{0}_bullets", amount));
                }
            });
        }
    }
}
