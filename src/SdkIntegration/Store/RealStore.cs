/*
 * Connects the game's store to Unity IAP. The constructor registers three consumable coin packs
 * and the non-consumable unlimited-lives product. It also registers the current promotion's
 * product when the promotion service already has one, then starts Unity Purchasing with this
 * object as the listener. Once IAP is ready, the class waits for the promotion service if needed
 * and fetches the promotion product if it was not in the initial catalogue; isReadyToShowPromotion
 * becomes true only after that step. ProcessPurchase applies each delivered purchase to the
 * inventory, raises OnPurchaseSuccess and logs analytics. Lives, ammo and chapters bought with
 * coins use in-game money through confirmation dialogs instead of IAP.
 */
using System;
using System.Collections.Generic;
using ApplicationSetup.Stages;
using DynamicPromotion.Parse.Implementation;
using DynamicPromotion.Service;
using SdkIntegration.Analytics;
using Renbevan.LocalizationTool;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using Menus;

namespace SdkIntegration.Store
{
    // Deriving the Purchaser class from IStoreListener enables it to receive messages from Unity Purchasing.
    public class RealStore : IStoreListener, IStore
    {
        /// <summary>
        /// Null until OnInitialized runs. BuyItem dereferences it directly, while GetItemPrice
        /// catches the resulting exception and returns 0.
        /// </summary>
        public IStoreController storeController; // The Unity Purchasing system.
        public IExtensionProvider extensions; // The store-specific Purchasing subsystems.

        private readonly Inventory inventory;
        /// <summary>
        /// Stays true unless the promotion product was added to the initial catalogue;
        /// PromotionService_OnInitialized uses it to decide whether a separate fetch is needed.
        /// </summary>
        private readonly bool requireFetchAdditionalProducts = true;
        private readonly IAnalytics analytics;
        private readonly GameMoneyStore gameMoneyStore;
        private readonly IRemoteSettings remoteSettings;
        private readonly IPromotionService promotionService;

        public RealStore(Inventory inventory, IPromotionService promotionService, IAnalytics analytics,
            IRemoteSettings remoteSettings, GameMoneyStore gameMoneyStore)
        {
            this.inventory = inventory;
            this.promotionService = promotionService;
            this.analytics = analytics;
            this.remoteSettings = remoteSettings;
            this.gameMoneyStore = gameMoneyStore;

            // Create a builder, first passing in a suite of Unity provided stores.
            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());
            // These IDs must match the cases in ProcessPurchase and the Buy methods. A registered
            // ID with no case there, other than the promotion's, is left pending.
            builder.AddProduct("pack_1000_coins", ProductType.Consumable);
            builder.AddProduct("pack_3000_coins", ProductType.Consumable);
            builder.AddProduct("pack_5000_coins", ProductType.Consumable);
            builder.AddProduct("unlimited_lives", ProductType.NonConsumable);

            // promotionData is read only when the service has finished initialising and reports a
            // promotion; otherwise the product is fetched later, once the service is ready.
            if (promotionService.hasInitialized && promotionService.hasPromotion)
            {
                builder.AddProduct(promotionService.promotionData.productID, ProductType.Consumable);
                requireFetchAdditionalProducts = false;
            }

            // Initialisation is asynchronous; Unity IAP reports the outcome by calling
            // OnInitialized or OnInitializeFailed on this object.
            UnityPurchasing.Initialize(this, builder);
        }

        public event PurchaseDelegate OnPurchaseSuccess;

        public bool isReadyToShowPromotion { get; private set; }

        /// <summary>
        /// Called when Unity IAP is ready to make purchases.
        /// </summary>
        public void OnInitialized(IStoreController storeController, IExtensionProvider extensions)
        {
            // Overall Purchasing system, configured with products for this application.
            this.storeController = storeController;
            // Store specific subsystem, for accessing device-specific store features.
            this.extensions = extensions;

            // Handles either order: the promotion service may become ready before or after IAP
            // does.
            if (promotionService.hasInitialized)
            {
                PromotionService_OnInitialized();
            }
            else
            {
                // Take(1) runs the handler on the first OnInitialized event and then detaches it
                // from the event.
                Observable.FromEvent(e => promotionService.OnInitialized += e, e => promotionService.OnInitialized -= e)
                    .Take(1).Subscribe(_ => { PromotionService_OnInitialized(); });
            }
        }

        /// <summary>
        /// Called when Unity IAP encounters an unrecoverable initialization error.
        /// 
        /// Note that this will not be called if Internet is unavailable; Unity IAP
        /// will attempt initialization until it becomes available.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            // No retry happens here; storeController stays null and isReadyToShowPromotion stays
            // false.
            Debug.LogError(error);
        }

        private void PromotionService_OnInitialized()
        {
            Debug.Log("Store: On promotion initialized, checking for fetch additional products");
            // A fetch is needed only when a promotion exists that was not registered at
            // construction. With no promotion, or one already registered, the store is ready at
            // once.
            if (promotionService.hasPromotion && requireFetchAdditionalProducts)
            {
                try
                {
                    var productsToFetch = new HashSet<ProductDefinition>
                    {
                        new ProductDefinition(promotionService.promotionData.productID, ProductType.Consumable),
                    };

                    // Success sets the ready flag. A failure is only logged, so the flag stays
                    // false and the promotion is never marked showable.
                    storeController.FetchAdditionalProducts(productsToFetch,
                        () => { isReadyToShowPromotion = true; },
                        failReason => { Debug.LogError(failReason); });
                }
                catch (Exception e)
                {
                    // An exception thrown while starting the fetch is logged, and the ready flag
                    // stays false.
                    Debug.LogException(e);
                }
            }
            else
            {
                isReadyToShowPromotion = true;
            }
        }

        /// <summary>
        /// Unity IAP calls this for each purchase to deliver. Complete closes the transaction,
        /// while Pending leaves it open so IAP delivers it again later.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs purchaseEventArgs)
        {
            var purchasedProduct = purchaseEventArgs.purchasedProduct;
            string productId = purchasedProduct.definition.id;
            switch (productId)
            {
                case "pack_1000_coins":
                    // The remote multiplier scales the pack and the result is rounded up. For
                    // example, 1.5 gives 1500 coins, and 0.3333 gives about 333.3, which becomes
                    // 334.
                    inventory.money += Mathf.CeilToInt(1000 * remoteSettings.purchaseMultiplier1000coins);
                    break;

                case "pack_3000_coins":
                    inventory.money += Mathf.CeilToInt(3000 * remoteSettings.purchaseMultiplier3000coins);
                    break;

                case "pack_5000_coins":
                    inventory.money += Mathf.CeilToInt(5000 * remoteSettings.purchaseMultiplier5000coins);
                    break;
                case "unlimited_lives":
                    inventory.hasInfiniteLives = true;
                    break;

                default:
                    // The promotion's product ID is not a constant, so it is matched here. It
                    // grants the promotion's lives, coins and bullets together.
                    if (promotionService.hasPromotion && promotionService.promotionData.productID == productId)
                    {
                        var items = promotionService.promotionData.items;
                        inventory.life += items.lifes;
                        inventory.money += items.coins;
                        inventory.bullets += items.bullets;
                    }
                    else
                    {
                        Debug.LogErrorFormat("Ação para compra do produto {0} não foi definida", productId);
                        // For an unknown product, the inventory is untouched, no success event or
                        // analytics are sent, and the transaction stays pending.
                        return PurchaseProcessingResult.Pending;
                    }

                    break;
            }

            // Executa o evento de sucesso na compra caso ele tenha sido registrado
            // A UI pode registrar para mostrar um popup ou notificar o sucesso da compra
            if (OnPurchaseSuccess != null)
            {
                // The decimal localized price is converted to double for MyProduct. The receipt
                // becomes an empty string when the product has none.
                var unitPrice = purchasedProduct.metadata.localizedPrice;
                var currencyCode = purchasedProduct.metadata.isoCurrencyCode;
                var transactionId = purchasedProduct.transactionID;
                var receipt = purchasedProduct.hasReceipt ? purchasedProduct.receipt : string.Empty;
                OnPurchaseSuccess(new MyProduct(productId, (double) unitPrice, 1, currencyCode, transactionId,
                    receipt));
            }

            // Analytics are logged only for handled products, whether or not anyone subscribed to
            // OnPurchaseSuccess.
            analytics.LogEvent("store_purchase_success");
            analytics.LogEvent("store_purchase_success_" + productId);
            return PurchaseProcessingResult.Complete;
        }

        public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
        {
            // A failure is only logged; no event is raised and the inventory is unchanged.
            Debug.LogErrorFormat("Falha ao comprar o produto {0}: {1}", product, failureReason);
        }

        public void RestorePurchases()
        {
        }

        public void BuyItem(string productId)
        {
            var product = storeController.products.WithID(productId);
            // The "show product" events are logged before the availability check, so they are
            // recorded even when no purchase starts.
            analytics.LogEvent("store_show_product");
            analytics.LogEvent("store_show_product_" + productId);
            // WithID yields null for an ID not in the catalogue, and a listed product may still be
            // unavailable; neither case starts a purchase.
            if (product != null && product.availableToPurchase)
            {
                storeController.InitiatePurchase(product);
            }
            else
            {
                Debug.LogError(
                    "BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            }
        }

        public void BuyPack1000Coins()
        {
            BuyItem("pack_1000_coins");
        }

        public void BuyPack3000Coins()
        {
            BuyItem("pack_3000_coins");
        }

        public void BuyPack5000Coins()
        {
            BuyItem("pack_5000_coins");
        }

        public void BuyUnlimitedLives()
        {
            BuyItem("unlimited_lives");
        }

        public decimal GetItemPrice(string itemID)
        {
            try
            {
                // An unknown ID or an uninitialised controller makes this chain throw; the
                // exception is logged and 0 is returned.
                return storeController.products.WithID(itemID).metadata.localizedPrice;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return 0;
            }
        }

        public void BuyChapter(Chapter chapter)
        {
            var loc = LocalizationService.GetString("Store/unlock item");
            // Do runs the purchase logic for each answer, and Subscribe is what shows the dialog.
            // For example, with money 200 and price 150, a yes answer leaves 50 and unlocks the
            // chapter. With money 100, the no-money menu opens instead. No analytics are logged
            // for chapter purchases.
            YesNoDialogMenu.ShowWithPriceAsObservable(loc, chapter.price).Do(success =>
            {
                if (!success) return;

                if (inventory.money >= chapter.price)
                {
                    inventory.money -= chapter.price;
                    inventory.AddNewPurchacedChapter(chapter.index);
                }
                else
                {
                    NoMoneyMenu.Show();
                }
            }).Subscribe();
        }

        public void BuyLifeWithCoins(int lifes, int coins)
        {
            // No purchaseResult callback is passed, so the caller is never told whether the
            // purchase happened.
            gameMoneyStore.BuyLife(lifes, coins, inventory);
        }

        public void BuyAmmoWithCoins(int amount, int price)
        {
            gameMoneyStore.BuyBullet(amount, price, inventory);
        }
    }
}
