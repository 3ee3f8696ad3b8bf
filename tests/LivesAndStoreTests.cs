using System;
using System.Collections.Generic;
using AppodealAds.Unity.Common;
using Menus;
using NUnit.Framework;
using SdkIntegration.Ads;
using SdkIntegration.Store;
using Services;
using UnityEngine;
using UnityEngine.Purchasing;
using Zenject;
using Object = UnityEngine.Object;

/// <summary>
/// Lives, life production, the daily reward, the store and the rewarded ads: each job through the
/// host's scenes and commands, then the rules under them through the project context's bindings, where a
/// clock the test moves stands in for the device's.
/// </summary>
public class LivesAndStoreTests : HostFixture
{
    class Clock : IDateTime
    {
        public DateTime Now { get; set; } = new DateTime(2026, 3, 1, 10, 0, 0);
    }

    Clock clock;
    DiContainer container;
    Inventory inventory;
    readonly List<string> errors = new List<string>();

    [SetUp]
    public void JoinProject()
    {
        clock = new Clock();
        var project = ProjectContext.Instance.Container;
        container = project.CreateSubContainer();
        container.Bind<IDateTime>().FromInstance(clock).AsSingle();
        inventory = project.Resolve<Inventory>();
        errors.Clear();
        Application.logMessageReceived += KeepError;
    }

    [TearDown]
    public void StopListening() => Application.logMessageReceived -= KeepError;

    void KeepError(string text, string _, LogType type)
    {
        if (type == LogType.Error) errors.Add(text);
    }

    [Test]
    public void LifeProduction_BegunThenSpedUpByAds_GivesItsLives()
    {
        Boot();
        inventory.life = 1;

        Run("click openLifeProductionButton", "click closeButton", "click openLifeProductionButton");
        for (int ad = 0; ad < 6; ad++)
            Run("click showAdButton", "wait 1.5");
        Assert.That(Run("show"), Does.Contain("timerText \"00:00:00\"").And.Contains("availableProducedLifesText \"+3\""));

        Run("click closeButton", "click openLifeProductionButton");
        Assert.AreEqual((4, 150), (inventory.life, inventory.money));
        Assert.IsTrue(LifeProductionMenu.instance == null);
    }

    [Test]
    public void Store_LivesForCoinsAfterYes_RealMoneyAnswersUnpaid()
    {
        Boot();
        inventory.money = 150;

        Run("click openStoreButton", "click item1BulletButton", "click item1LifeButton", "click yesButton",
            "click moneyPack1000Button", "click premiumPackBuyButton");

        Assert.AreEqual((4, 0, 0), (inventory.life, inventory.money, inventory.bullets));
        Assert.IsFalse(inventory.hasInfiniteLives);
        Assert.AreEqual(2, errors.FindAll(e => e.Contains("PaymentDeclined")).Count);
    }

    LifeProductionService NewLifeProduction()
    {
        var service = container.Instantiate<LifeProductionService>();
        service.Initialize();
        return service;
    }

    [Test]
    public void LifeProduction_GivesALifeAnHourCollectedOnce_AndEndsWhenAllAreCollected()
    {
        inventory.life = 0;
        var production = NewLifeProduction();
        production.Begin();

        clock.Now = clock.Now.AddMinutes(59);
        production.CollectAvailableLifes();
        Assert.AreEqual(0, inventory.life);

        clock.Now = clock.Now.AddMinutes(1);
        production.CollectAvailableLifes();
        Assert.AreEqual((1, 0, true), (inventory.life, production.GetAvailableLifes(), production.isProducing));

        clock.Now = clock.Now.AddHours(5);
        Assert.IsTrue(production.hasProductionFinalized);
        production.CollectAvailableLifes();
        Assert.AreEqual((3, false), (inventory.life, production.isProducing));
        Assert.AreEqual(0, production.GetAvailableLifes());
    }

    [Test]
    public void LifeProduction_SpeedUpTakesHalfAnHourAndPays_AndAllSurvivesARestart()
    {
        inventory.money = 0;
        var production = NewLifeProduction();
        production.Begin();
        production.Advance();
        production.Advance();
        clock.Now = clock.Now.AddMinutes(1);
        production.CollectAvailableLifes();

        var restarted = NewLifeProduction();

        Assert.AreEqual(50, inventory.money);
        Assert.IsTrue(restarted.isProducing);
        Assert.AreEqual(TimeSpan.FromMinutes(119), restarted.GetRemainingTime());
        Assert.AreEqual(0, restarted.GetAvailableLifes(), "the life collected before the restart is not given again");
    }

    [Test]
    public void DailyReward_OncePerPeriod_TimesTheRemoteMultiplierRoundedUp()
    {
        var remote = ProjectContext.Instance.Container.Resolve<RemoteSettings>();
        remote.SetDailyRewardMultiplier("1,005");
        var daily = container.Instantiate<DailyRewardService>();
        inventory.money = 0;

        Assert.IsTrue(daily.HaveReward());
        daily.TryGiveReward();
        clock.Now = clock.Now.AddMinutes(1439);
        daily.TryGiveReward();
        Assert.AreEqual((101, false), (inventory.money, daily.HaveReward()));

        clock.Now = clock.Now.AddMinutes(1);
        Assert.IsTrue(daily.HaveReward());
    }

    [Test]
    public void CoinPurchase_NeedsAYesAndEnoughCoins()
    {
        Boot();
        var store = ProjectContext.Instance.Container.Resolve<IStore>();
        inventory.life = 1;
        inventory.money = 150;

        store.BuyLifeWithCoins(1, 150);
        Run("click noButton");
        store.BuyLifeWithCoins(1, 200);
        Run("click yesButton");

        Assert.AreEqual((1, 150), (inventory.life, inventory.money));
        Assert.IsTrue(YesNoDialogMenu.instance == null);
    }

    [Test]
    public void PlayWithNoLives_OpensTheMainMenusLifeOverMenu_WhichSellsThreeForCoins()
    {
        inventory.tutorialGameMechanics = inventory.tutorialMenuNavigation = true;
        inventory.life = 0;
        inventory.money = 400;
        Boot();

        Run("click storyModeButton", "wait 1", "click Chapter 1/Level 1", "click playButton", "click life3Button", "click yesButton");

        Assert.AreEqual((3, 0), (inventory.life, inventory.money));
        Assert.IsNotNull(Menus.MainMenu.YourLifeIsOverMainMenu.instance);
        Assert.AreEqual("Main Menu", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Run("back", "back"); // closed, so no menu instance outlives the test
    }

    [Test]
    public void NoMoneyMenu_LeadsToTheStore()
    {
        Boot();

        NoMoneyMenu.Show();
        Run("wait 0.5", "click openStoreButton");

        Assert.IsTrue(NoMoneyMenu.instance == null);
        Assert.IsNotNull(StoreMenu.instance);
    }

    [Test]
    public void UnlimitedLives_Paid_NoDeathTakesALife()
    {
        var store = (RealStore)ProjectContext.Instance.Container.Resolve<IStore>();
        FrameLoop.RunFrames(2);
        UnityPurchasing.ApprovePurchases = true;
        inventory.life = 1;

        store.BuyUnlimitedLives();
        inventory.life--;

        Assert.IsTrue(inventory.hasInfiniteLives);
        Assert.AreEqual(999, inventory.life);
    }

    class Promotion : DynamicPromotion.Service.IPromotionService
    {
        public event Action OnInitialized { add { } remove { } }
        public bool hasInitialized => true;
        public bool hasPromotion => true;
        public DynamicPromotion.Parse.IPromoData promotionData { get; } = new DynamicPromotion.Parse.Implementation.PromoData
        {
            PID_android = "promo_pack", PID_iOS = "promo_pack", items = new DynamicPromotion.Parse.Implementation.PromoItems(2, 1, 300),
        };
    }

    [Test]
    public void Promotion_GoesThroughBilling_AndOnlyAPaidOneGivesItsItems()
    {
        container.Bind<DynamicPromotion.Service.IPromotionService>().To<Promotion>().AsSingle();
        var store = container.Instantiate<RealStore>();
        FrameLoop.RunFrames(2);
        inventory.life = 1;

        store.BuyItem("promo_pack");
        Assert.AreEqual((1, 0, 0), (inventory.life, inventory.money, inventory.bullets));

        UnityPurchasing.ApprovePurchases = true;
        store.BuyItem("promo_pack");
        Assert.AreEqual((2, 300, 2), (inventory.life, inventory.money, inventory.bullets));
    }

    [Test]
    public void RewardedAd_ClosedBeforeItsEnd_GivesNothing()
    {
        var production = NewLifeProduction();
        production.Begin();
        var ads = (AdsManager_Appodeal)ProjectContext.Instance.Container.Resolve<IAdsManager>();
        ads.RequestAdvanceLifeProduction(production);
        FrameLoop.Run(2);

        ((IRewardedVideoAdListener)ads).onRewardedVideoClosed(false);
        FrameLoop.Run(2);

        Assert.AreEqual(TimeSpan.FromMinutes(150), production.GetRemainingTime());
        Assert.AreEqual(25, inventory.money);
    }
}
