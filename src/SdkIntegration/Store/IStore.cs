/*
 * Store contract with product ID constants and purchase callbacks: buying coin packs, unlimited
 * lives, chapters or items by ID, spending coins on lives or ammo, restoring purchases and reading
 * prices, with successful purchases announced through OnPurchaseSuccess.
 */
using ApplicationSetup.Stages;
using UnityEngine;

namespace SdkIntegration.Store
{
    /// <summary>
    /// Product IDs as strings; each must match the store's product ID exactly.
    /// </summary>
    public static class StoreKeys
    {
        public const string _1000Coins = "pack_1000_coins";
        public const string _3000Coins = "pack_3000_coins";
        public const string _5000Coins = "pack_5000_coins";
        public const string unlimitedLives = "unlimited_lives";
    }

    public delegate void PurchaseDelegate(MyProduct myProduct);
    public delegate void StorePurchaseResult(bool success);

    public interface IStore
    {
        event PurchaseDelegate OnPurchaseSuccess;
        bool isReadyToShowPromotion { get; }

        void BuyPack1000Coins();
        void BuyPack3000Coins();
        void BuyPack5000Coins();
        void BuyUnlimitedLives();
        void RestorePurchases();
        decimal GetItemPrice(string itemID);
        void BuyChapter(Chapter chapter);
        void BuyLifeWithCoins(int lifes, int coins);
        void BuyAmmoWithCoins(int amount, int price);
        void BuyItem(string productID);
    }
}
