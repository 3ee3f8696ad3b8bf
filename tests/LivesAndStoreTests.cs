using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AppodealAds.Unity.Common;
using Menus;
using NUnit.Framework;
using SdkIntegration.Ads;
using SdkIntegration.Analytics;
using SdkIntegration.Store;
using Services;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Zenject;

/// <summary>
/// The rules under lives, life production, the daily reward, the store and the rewarded ads, through
/// the project context's bindings; a clock the test moves stands in for the device's.
/// </summary>
public class LivesAndStoreTests : GameFixture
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

    /// <summary>The menus of a scene: a menu manager injected by the project's container.</summary>
    static void OpenMenuManager()
    {
        ProjectContext.Instance.Container.Inject(new GameObject("MenuManager").AddComponent<MenuManager>());
        FrameLoop.RunFrame();
    }

    static void Click<T>(Menu<T> menu, string button) where T : Menu<T>
    {
        var field = typeof(T).GetField(button, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
        ((Button)field.GetValue(menu)).OnPointerClick(null);
        FrameLoop.Run(0.5f);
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
    public void RemoteMultipliers_BelowOneOrUnreadable_CountAsOneWithNoBadge()
    {
        var remote = ProjectContext.Instance.Container.Resolve<RemoteSettings>();
        remote.SetPurchaseMultipliers("2,5", "0.5", "many");
        remote.SetDailyRewardMultiplier("x2");

        Assert.AreEqual((true, 2.5f), (remote.hasPurchaseMultiplier1000coins, remote.purchaseMultiplier1000coins));
        Assert.AreEqual((false, 1f), (remote.hasPurchaseMultiplier3000coins, remote.purchaseMultiplier3000coins));
        Assert.AreEqual((false, 1f), (remote.hasPurchaseMultiplier5000coins, remote.purchaseMultiplier5000coins));
        Assert.AreEqual((false, 1f), (remote.hasDailyRewardMultiplier, remote.dailyRewardMultiplier));
    }

    [Test]
    public void CoinPurchase_NeedsAYesAndEnoughCoins()
    {
        OpenMenuManager();
        var store = ProjectContext.Instance.Container.Resolve<IStore>();
        inventory.life = 1;
        inventory.money = 150;

        store.BuyLifeWithCoins(1, 150);
        Click(YesNoDialogMenu.instance, "noButton");
        store.BuyLifeWithCoins(1, 200);
        Click(YesNoDialogMenu.instance, "yesButton");
        Assert.AreEqual((1, 150), (inventory.life, inventory.money));

        store.BuyLifeWithCoins(1, 150);
        Click(YesNoDialogMenu.instance, "yesButton");
        Assert.AreEqual((2, 0), (inventory.life, inventory.money));
    }

    [Test]
    public void ChapterWithTooFewCoins_OpensTheNoMoneyMenu_WhichLeadsToTheStore()
    {
        OpenMenuManager();
        var project = ProjectContext.Instance.Container;
        project.Bind<IInventory>().To<Inventory>().FromResolve().AsSingle();
        var paidChapter = project.Resolve<ApplicationSetup.Stages.AllStages>().chapters[4];
        inventory.money = paidChapter.price - 1;

        project.Resolve<IStore>().BuyChapter(paidChapter);
        Click(YesNoDialogMenu.instance, "yesButton");
        Assert.IsNotNull(NoMoneyMenu.instance);
        Assert.AreEqual(paidChapter.price - 1, inventory.money);
        Assert.IsFalse(paidChapter.HasPlayerPurchaced(inventory));

        Click(NoMoneyMenu.instance, "openStoreButton");
        Assert.IsNull(NoMoneyMenu.instance);
        Assert.IsNotNull(StoreMenu.instance);
    }

    [Test]
    public void RealMoneyPurchase_Unpaid_GrantsNothingAndReportsTheFailure()
    {
        var store = (RealStore)ProjectContext.Instance.Container.Resolve<IStore>();
        FrameLoop.RunFrames(2);
        var bought = new List<MyProduct>();
        store.OnPurchaseSuccess += bought.Add;
        inventory.life = 1;

        store.BuyPack5000Coins();
        store.BuyUnlimitedLives();

        Assert.AreEqual((0, 1, false), (inventory.money, inventory.life, inventory.hasInfiniteLives));
        Assert.IsEmpty(bought);
        Assert.AreEqual(2, errors.FindAll(e => e.Contains("PaymentDeclined")).Count);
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

    [Test]
    public void RewardedAd_OnlyAnAdWatchedToTheEndPays_AndOnlyOnce()
    {
        var production = NewLifeProduction();
        production.Begin();
        inventory.money = 0;
        var ads = (AdsManager_Appodeal)ProjectContext.Instance.Container.Resolve<IAdsManager>();
        ads.RequestAdvanceLifeProduction(production);
        FrameLoop.Run(3);
        Assert.AreEqual(25, inventory.money);

        ((IRewardedVideoAdListener)ads).onRewardedVideoClosed(false);
        FrameLoop.Run(2);
        Assert.AreEqual(25, inventory.money);
    }
}
