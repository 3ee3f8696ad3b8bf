/*
 * Tests RealStore's coin-pack purchases and price lookups inside a Zenject integration container.
 * Init binds an Inventory instance and single mocks for remote settings, promotion service and
 * analytics. It then builds a RealStore from the container and keeps handles to the same mock
 * instances, so a test can change the values the store reads. Every test first yields frames until
 * the store exposes a storeController, then sets mock values, calls the store and asserts on the
 * inventory or on the returned price.
 */
using DynamicPromotion.Parse;
using DynamicPromotion.Parse.Implementation;
using DynamicPromotion.Service;
using NUnit.Framework;
using SdkIntegration.Analytics;
using SdkIntegration.Store;
using System.Collections;
using UnityEngine.TestTools;
using Zenject;

[TestFixture]
public class StoreTest : ZenjectIntegrationTestFixture
{
    /// <summary>
    /// Every setting is a plain auto-property left at its default, so a test sets only the values
    /// it needs.
    /// </summary>
    class RemoteSettingsMock : IRemoteSettings
    {
        public event System.Action OnLocalDataInitialized;
        public bool isInitialized { get; set; }
        public bool showPrisionAvailableAtStart { get; set; }
        public bool hasPurchaseMultiplier1000coins { get; set; }
        public bool hasPurchaseMultiplier3000coins { get; set; }
        public bool hasPurchaseMultiplier5000coins { get; set; }
        public float purchaseMultiplier1000coins { get; set; }
        public float purchaseMultiplier3000coins { get; set; }
        public float purchaseMultiplier5000coins { get; set; }
        public bool hasDailyRewardMultiplier { get; set; }
        public float dailyRewardMultiplier { get; set; }
        public bool hasPromotion { get; set; }
        public bool promotionShowItemPrice { get; set; }
        public string promotionJson { get; set; }
        public string promotionMenuToOpen { get; set; }
        public bool hasImageAtMainMenu { get; set; }
        public string imageAtMainMenuUrl { get; set; }
        public DailyRewardSettings dailyRewardSettings { get; set; }
        public LifeProductionSettings lifeProductionSettings { get; set; }

        public RemoteSettingsMock()
        {
        }

        /// <summary>
        /// Lets a test raise OnLocalDataInitialized by hand; the null check skips the call when
        /// nobody has subscribed.
        /// </summary>
        public void Invoke_OnLocalDataInitialized()
        {
            if (OnLocalDataInitialized != null)
                OnLocalDataInitialized.Invoke();
        }
    }

    /// <summary>
    /// Tests set its flags and data directly; OnInitialized fires only when a test calls
    /// Invoke_OnInitialized.
    /// </summary>
    class PromotionServiceMock : IPromotionService
    {
        public event System.Action OnInitialized;

        public bool hasInitialized { get; set; }
        public bool hasPromotion { get; set; }
        public IPromoData promotionData { get; set; }

        public PromotionServiceMock()
        {
        }

        public void Invoke_OnInitialized()
        {
            if (OnInitialized != null)
                OnInitialized.Invoke();
        }
    }

    private RealStore realStore;
    private RemoteSettingsMock remoteSettingsMock;
    private PromotionServiceMock promotionServiceMock;

    [SetUp]
    public void Init()
    {
        // Bindings must sit between PreInstall and PostInstall; the container is finalized in
        // PostInstall, and only after that can RealStore be built from it.
        PreInstall();
        // The billing stand-in answers unpaid unless a test switches it to pay.
        UnityEngine.Purchasing.UnityPurchasing.ApprovePurchases = true;

        Container.Bind<Inventory>().FromInstance(new Inventory("mock", false)).AsSingle();
        // BindInterfacesAndSelfTo with AsSingle makes interface and concrete lookups return one
        // instance, so the mock resolved below is the one injected into RealStore.
        Container.BindInterfacesAndSelfTo<RemoteSettingsMock>().AsSingle();
        Container.BindInterfacesAndSelfTo<PromotionServiceMock>().AsSingle();
        Container.BindInterfacesAndSelfTo<MockFirebaseAnalyticsProxy>().AsSingle();

        PostInstall();

        // Instantiate injects RealStore's dependencies but does not bind it, so tests reach it
        // only through this field.
        realStore = Container.Instantiate<RealStore>();
        remoteSettingsMock = Container.Resolve<RemoteSettingsMock>();
        promotionServiceMock = Container.Resolve<PromotionServiceMock>();
    }


    /// <summary>
    /// The wait loop has no bound of its own; the 5000 ms timeout fails the test if the store never
    /// gets a controller.
    /// </summary>
    [UnityTest, Timeout(5000)]
    public IEnumerator BuyPack1000Coins_MultiplierIs2_Receive2000()
    {
        while (realStore.storeController == null)
            yield return null;

        Inventory inventory = Container.Resolve<Inventory>();
        // Set after the store is ready and before the purchase. From a zero balance the expected
        // total is pack size times multiplier: 1000 × 2 = 2000.
        remoteSettingsMock.purchaseMultiplier1000coins = 2;
        inventory.money = 0;

        realStore.BuyPack1000Coins();

        // The assertion follows the call directly, so the test expects the coins to be credited
        // synchronously.
        Assert.AreEqual(2000, inventory.money);
    }

    [UnityTest, Timeout(5000)]
    public IEnumerator BuyPack3000Coins_MultiplierIs2_Receive6000()
    {
        while (realStore.storeController == null)
            yield return null;

        Inventory inventory = Container.Resolve<Inventory>();
        // Same pattern as the 1000-coin test: 3000 × 2 = 6000.
        remoteSettingsMock.purchaseMultiplier3000coins = 2;
        inventory.money = 0;

        realStore.BuyPack3000Coins();

        Assert.AreEqual(6000, inventory.money);
    }

    [UnityTest, Timeout(5000)]
    public IEnumerator BuyPack5000Coins_MultiplierIs2_Receive10000()
    {
        while (realStore.storeController == null)
            yield return null;

        Inventory inventory = Container.Resolve<Inventory>();
        // Same pattern: 5000 × 2 = 10000.
        remoteSettingsMock.purchaseMultiplier5000coins = 2;
        inventory.money = 0;

        realStore.BuyPack5000Coins();

        Assert.AreEqual(10000, inventory.money);
    }

    /// <summary>
    /// Runs once per pack id; with no promotion active, each id is expected to return the same
    /// price.
    /// </summary>
    [UnityTest]
    public IEnumerator GetItemPrice_([Values("pack_1000_coins", "pack_3000_coins", "pack_5000_coins")] string itemId)
    {
        // Set before the wait, so the flags are already in place when the store finishes
        // initializing.
        promotionServiceMock.hasInitialized = true;
        promotionServiceMock.hasPromotion = false;

        while (realStore.storeController == null)
            yield return null;

        var price = realStore.GetItemPrice(itemId);
        Assert.AreEqual((decimal)0.01, price);
    }

    [UnityTest]
    public IEnumerator GetItemPrice__()
    {
        // Promotion data whose product id is "abc" on both platforms. The promotion is active, and
        // announced once the store is ready, so the store fetches "abc".
        promotionServiceMock.promotionData = new PromoData()
        {
            items = new PromoItems(10, 10, 10),
            PID_android = "abc",
            PID_iOS = "abc"
        };
        // hasInitialized stays false here, so the store learns of the promotion only through the
        // event raised after it is ready.
        promotionServiceMock.hasPromotion = true;

        while (realStore.storeController == null)
            yield return null;

        promotionServiceMock.Invoke_OnInitialized();

        Assert.AreEqual((decimal)0.01, realStore.GetItemPrice("abc"));
    }
}
