/*
 * Implements IStore without any payment platform. Each coin pack and the unlimited-lives purchase
 * changes the inventory at once and raises OnPurchaseSuccess with a fixed USD price, quantity 1,
 * and an empty transaction ID and receipt. Coin-priced lives and ammo are added without deducting
 * coins. Chapters unlock with no price check, and restore and generic item purchases only log.
 */
using ApplicationSetup.Stages;
using UnityEngine;

namespace SdkIntegration.Store
{
    public class MockStore : IStore
    {
        private readonly Inventory inventory;

        public MockStore(Inventory inventory)
        {
            this.inventory = inventory;
        }

        public event PurchaseDelegate OnPurchaseSuccess;

        public bool isReadyToShowPromotion
        {
            // Always true, so promotions can be shown without waiting for any product fetch.
            get { return true; }
        }

        private void InvokePurchaseSuccess(string itemId, double price)
        {
            // With no subscribers, only the event is skipped; the inventory was already changed by
            // the caller.
            if (OnPurchaseSuccess == null)
            {
                return;
            }

            var purchaseEventArgs = new MyProduct(itemId, price, 1, "USD", string.Empty, string.Empty);
            OnPurchaseSuccess(purchaseEventArgs);
        }

        public void BuyUnlimitedLives()
        {
            inventory.hasInfiniteLives = true;
            InvokePurchaseSuccess("unlimited lives", 90);
        }

        public decimal GetItemPrice(string itemID)
        {
            // Reports the same price, 0.01, for every item ID, including unknown ones.
            return 0.01m;
        }

        public void BuyChapter(Chapter chapter)
        {
            inventory.AddNewPurchacedChapter(chapter.index);
        }

        public void RestorePurchases()
        {
            Debug.Log("MockStore.RestorePurchases()");
        }

        public void BuyPack1000Coins()
        {
            inventory.money += 1000;
            InvokePurchaseSuccess("pack 1000 coins", 1.99d);
        }

        public void BuyPack3000Coins()
        {
            inventory.money += 3000;
            InvokePurchaseSuccess("pack 3000 coins", 3.99d);
        }

        public void BuyPack5000Coins()
        {
            inventory.money += 5000;
            InvokePurchaseSuccess("pack 5000 coins", 5.99d);
        }

        public void BuyLifeWithCoins(int lifes, int coins)
        {
            // The coins argument is ignored; lives are added without spending money.
            inventory.life += lifes;
        }

        public void BuyAmmoWithCoins(int amount, int price)
        {
            inventory.bullets += amount;
        }

        public void BuyItem(string itemId)
        {
            Debug.LogFormat("Buy Item ID \"{0}\" called", itemId);
        }
    }
}
