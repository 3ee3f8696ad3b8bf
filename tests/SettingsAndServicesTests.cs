/*
 * Drives the game through the host fixture's Boot, Run, RunUntil and FrameLoop helpers to test
 * settings, languages, Facebook connect, remote settings and promotions, analytics, notifications
 * and audio, reading results from menus, the container and the Unity log. A loopback HttpListener,
 * started once for the whole fixture, serves the same small PNG for every image URL, so promotion
 * and cache downloads work offline. Each test's remote values are written to a JSON file named by
 * the REMOTE_CONFIG_FILE variable, and this has to happen before Boot or Project. Log lines are
 * collected per test into a list, which Scheduled scans for notification scheduling and
 * cancelling.
 */
#pragma warning disable 0612, 0618
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using DynamicPromotion.Cache;
using DynamicPromotion.Service;
using Facebook.Unity;
using Menus;
using NUnit.Framework;
using Renbevan.LocalizationTool;
using Services;
using UniRx;
using UnityEngine;
using UnityEngine.Purchasing;
using Zenject;

/// <summary>
/// Settings and languages, Facebook connect, remote settings and promotions, audio, analytics and
/// attribution, notifications: through the main menu of the host's recipes and the project context.
/// </summary>
public class SettingsAndServicesTests : HostFixture
{
    /// <summary>
    /// Shared by every test: started in StartImageServer and closed only in StopImageServer.
    /// </summary>
    static HttpListener server;
    /// <summary>
    /// The server's base URL with its trailing slash, so a file name can be appended directly to
    /// build an image URL.
    /// </summary>
    static string images;
    /// <summary>
    /// Holds the text of each Unity log message received between SetUp and TearDown. Defaults
    /// clears it at the start of every test.
    /// </summary>
    readonly List<string> log = new List<string>();

    /// <summary>A local image server: any path gives a 4x3 PNG, a path with "missing" a 404.</summary>
    [OneTimeSetUp]
    public void StartImageServer()
    {
        // The prefix must end in "/" for HttpListener to accept it.
        images = $"http://127.0.0.1:{FreePort()}/";
        server = new HttpListener { Prefixes = { images } };
        server.Start();
        // Encoded once here, before the thread starts, and every request is answered with these
        // same bytes.
        var png = new Texture2D(4, 3).EncodeToPNG();
        // A background thread, so it cannot keep the process alive after the tests end.
        new Thread(() =>
        {
            while (server.IsListening)
            {
                try
                {
                    // Blocks until a request arrives. Once StopImageServer closes the listener
                    // this call throws, and the catch below ends the thread.
                    var context = server.GetContext();
                    // A path containing "missing" anywhere gets a 404 with an empty body, which
                    // lets tests produce a failed download on demand.
                    if (context.Request.Url.AbsolutePath.Contains("missing")) context.Response.StatusCode = 404;
                    else context.Response.OutputStream.Write(png, 0, png.Length);
                    // Closing the response sends it. Without this the client would wait until it
                    // timed out.
                    context.Response.Close();
                }
                catch (Exception) { return; }
            }
        }) { IsBackground = true }.Start();
    }

    /// <summary>
    /// Closing the listener also ends the serving thread, through the exception in GetContext.
    /// </summary>
    [OneTimeTearDown]
    public void StopImageServer() => server.Close();

    /// <summary>
    /// Binds port 0 so the system picks a free port, then releases it and returns the number. It is
    /// also used to build a URL where nothing is listening.
    /// </summary>
    static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    [SetUp]
    public void Defaults()
    {
        // Clears any file set by an earlier test, so a test that never calls RemoteValues boots
        // with the built-in defaults.
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", null);
        GamePlayerSettings.disableAudio.Value = false;
        GamePlayerSettings.disableMusic.Value = false;
        GamePlayerSettings.disableNotification.Value = false;
        // Resets the language, since a language test switches it and the choice is kept in
        // PlayerPrefs.
        LocalizationService.instance.SetCurrentLanguageByLanguageName("English");
        log.Clear();
        // Subscribed in every SetUp and removed in TearDown, so the handler never stacks up across
        // tests.
        Application.logMessageReceived += Collect;
    }

    [TearDown]
    public void StopCollecting() => Application.logMessageReceived -= Collect;

    void Collect(string text, string stackTrace, LogType type) => log.Add(text);

    /// <summary>Serves these remote values (a JSON object) from a file, as REMOTE_CONFIG_FILE names it.</summary>
    static void RemoteValues(string json)
    {
        // The same path every time: each call overwrites the previous test's file.
        var file = Path.Combine(Application.persistentDataPath, "remote-config.json");
        File.WriteAllText(file, json);
        // Nothing reads this at once. It takes effect only on the next Boot or Project.
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", file);
    }

    /// <summary>Boots that scene and waits for the remote values; gives the project's container.</summary>
    static DiContainer Project(int buildIndex = 2)
    {
        // Build index 2 unless a caller gives another.
        Boot(buildIndex);
        var container = ProjectContext.Instance.Container;
        // Waits until the remote values have loaded. When the file is broken, isInitialized stays
        // false, so that test calls Boot directly instead.
        RunUntil(() => container.Resolve<IRemoteSettings>().isInitialized);
        return container;
    }

    /// <summary>The fire date of that notification if it is scheduled now (per the stand-in's log), else null.</summary>
    DateTime? Scheduled(string id)
    {
        // Takes the latest scheduling line for this id. Lines that carry the fire time have the
        // form: notification "id" scheduled for date time: text.
        var line = log.LastOrDefault(l => l.StartsWith($"NPBinding: notification \"{id}\" scheduled for "));
        // Either a cancel for this id or a cancel of all local notifications counts.
        var cancelled = log.FindLastIndex(l => l == $"NPBinding: notification \"{id}\" cancelled" || l == "NPBinding: all local notifications cancelled");
        // Null if the id was never scheduled or was cancelled afterwards. For example, log
        // [scheduled "daily reward", all cancelled] gives cancelled = 1, which is greater than 0,
        // so the result is null.
        if (line == null || cancelled > log.LastIndexOf(line)) return null;
        // Captures the two space-separated tokens between "for " and the colon and parses them as
        // yyyy-MM-dd HH:mm, so the result is accurate only to the minute.
        return DateTime.ParseExact(Regex.Match(line, @"for (\S+ \S+):").Groups[1].Value, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Resolved on every access, so after a reboot it reads the inventory of the current container.
    /// </summary>
    static Inventory Inventory => ProjectContext.Instance.Container.Resolve<Inventory>();

    // ---- Settings and languages ----

    [Test]
    public void Settings_ShowTheBuild_TheirSwitchesSilenceSoundMusicAndNotifications_AndAreKept()
    {
        Boot();
        Run("click settingsButton");
        // The settings menu shows the build version text.
        Assert.That(Run("show"), Does.Contain("buildInfoText \"v1.0.0 - December 2026\""));

        // The credits scroll by themselves until the player drags them: then they stay where he puts them.
        var credits = Menu<Menus.MainMenu.SettingsMenu>.instance.transform.Find("creditsScrollRect").GetComponent<UnityEngine.UI.ScrollRect>();
        // After the first few seconds, one more second must move the credits downward. In a
        // ScrollRect, vertical position 1 is the top and 0 is the bottom.
        Run("wait 3");
        float scrolled = credits.verticalNormalizedPosition;
        Run("wait 1");
        Assert.That(credits.verticalNormalizedPosition, Is.LessThan(scrolled));
        // Starts a drag on every handler attached to the scroll rect, as a player's touch would,
        // which stops the automatic scroll.
        foreach (var drag in credits.GetComponents<UnityEngine.EventSystems.IBeginDragHandler>())
            drag.OnBeginDrag(new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current));
        // Once a drag has happened, the position set here must still hold a second later.
        credits.verticalNormalizedPosition = 0.8f;
        Run("wait 1");
        Assert.That(credits.verticalNormalizedPosition, Is.EqualTo(0.8f));

        // Opening life production with notifications switched off would otherwise schedule the
        // lives-ready notification.
        Run("slide soundOnOffSlider 0", "slide musicOnOffSlider 0", "slide notificationsOnOffSlider 0", "wait 2", "click openLifeProductionButton");

        // The fixture's show output has its "audio muted: " line followed directly by a line
        // break.
        Assert.That(Run("show"), Does.Contain("audio muted: " + Environment.NewLine));
        Assert.That(log, Has.None.Contains("scheduled"));
        // Each switch is kept in PlayerPrefs as 1 when it is disabled, so it survives a restart.
        Assert.That(new[] { PlayerPrefs.GetInt("disable_audio"), PlayerPrefs.GetInt("disable_music"), PlayerPrefs.GetInt("disable_notification") },
            Is.EqualTo(new[] { 1, 1, 1 }));
    }

    [Test]
    public void Languages_SwitchTheOpenLabels_AndTheRateAppPrompt()
    {
        Boot();
        // Choosing a language relabels the main menu already on screen, with no reload.
        Run("click settingsButton", "click languagesButton", "click LanguagesMenu/Portuguese");
        Assert.That(MainMenu.instance.currentStageText.text, Is.EqualTo("Capítulo 1 / Fase 1"));
        Assert.That(PlayerPrefs.GetString("language"), Is.EqualTo("Portuguese"));

        // After a reload, the rate-app prompt is logged with its Portuguese title first.
        Run("scene Main Menu");
        Assert.That(log, Has.Some.StartsWith("RateMyApp: Avalie o jogo / "));

        // Switching back needs the okButton click before the English label is shown.
        Run("click settingsButton", "click languagesButton", "click LanguagesMenu/English", "click okButton");
        Assert.That(MainMenu.instance.currentStageText.text, Is.EqualTo("Chapter 1 / Level 1"));
    }

    // ---- Facebook connect ----

    [Test]
    public void FacebookConnect_SignsInAndReportsIt_ThenSaysAlreadyConnected()
    {
        Boot();
        var reported = new List<bool>();
        // Records every value sent on the login-changed signal, so the assert below checks both
        // how many were sent and what they were.
        ProjectContext.Instance.Container.Resolve<FacebookLoginChangedSignal>().AsObservable.Subscribe(reported.Add);

        Run("click facebookLoginButton", "click connectButton", "wait 1");
        // A successful login sends true exactly once, pays 500 coins and closes the connect menu.
        Assert.That(reported, Is.EqualTo(new[] { true }));
        Assert.That(Inventory.money, Is.EqualTo(500));
        Assert.That(Menu<Menus.MainMenu.FacebookConnectMenu>.instance == null);

        // A second connect shows an error instead, and pays nothing more.
        Run("click facebookLoginButton", "click connectButton");
        Assert.That(Run("show"), Does.Contain("errorMessageText \"You are already connected\""));
        Run("click closeButton", "wait 1");
        Assert.That(Menu<Menus.MainMenu.FacebookConnectMenu>.instance == null);
        Assert.That(Inventory.money, Is.EqualTo(500));
    }

    [Test]
    public void FacebookConnect_AFailedLoginShowsTheError_ACancelledOneClosesQuietly()
    {
        Boot();
        // Makes the next login fail with this message, which the error text then shows.
        FB.LoginError = "network is down";
        Run("click facebookLoginButton", "click connectButton");
        Assert.That(Run("show"), Does.Contain("errorMessageText \"network is down\""));
        Run("click closeButton", "wait 1");
        Assert.That(Menu<Menus.MainMenu.FacebookConnectMenu>.instance == null);

        // The error has to be cleared, otherwise it would take precedence over the cancel.
        FB.LoginError = null;
        FB.LoginCancelled = true;
        Run("click facebookLoginButton", "click connectButton", "wait 1");
        Assert.That(Menu<Menus.MainMenu.FacebookConnectMenu>.instance == null);
        Assert.That(Menu<ErrorMenu>.instance == null);
        // A cancelled login leaves no error menu, no session and no coins.
        Assert.That(ProjectContext.Instance.Container.Resolve<FacebookLogin>().IsLogged(), Is.False);
        Assert.That(Inventory.money, Is.EqualTo(0));
    }

    // ---- Remote settings and promotions ----

    /// <summary>A promotion whose banners come from the local server, under new names.</summary>
    static string Promotion(string outside = null) =>
        $@"{{""outsideBannerImage"": ""{outside ?? images + Guid.NewGuid().ToString("N") + ".png"}"", ""insideBannerImage"": ""{images}{Guid.NewGuid():N}.png"",
            ""PID_android"": ""promo_pack"", ""titleText"": ""Big sale"", ""bodyText"": ""500 coins, 2 lives"", ""items"": {{""coins"": 500, ""lifes"": 2}}}}";

    [Test]
    public void Promotion_TheBannerAndMenuShowTheRemotePromotion_ABuyIsAnsweredUnpaid()
    {
        // promotion_show_item_price "true" makes the banner and menu show the price text.
        RemoteValues($@"{{""promotion"": {Promotion()}, ""promotion_show_item_price"": ""true""}}");
        Boot();
        var banner = UnityEngine.Object.FindObjectOfType<DynamicPromotionBanner>();
        // The banner turns on only after both images have been downloaded from the local server.
        RunUntil(() => banner.promotionBannerGO.activeSelf);
        Assert.That(Run("show"), Does.Contain("titleText \"Big sale\", priceText \"0.01\", bodyText \"500 coins, 2 lives\"").And.Contain("images: backgroundImage 4x3"));

        Run("click promotionBannerGO");
        Assert.That(Run("show"), Does.Match(@"\[DynamicPromotionMenu\] titleText ""Big sale"", bodyText ""500 coins, 2 lives"", priceText ""0.01"".*images: backgroundImage 4x3"));
        // Purchases are not approved here, so the buy leaves money at 0 and only the product id
        // shows up in the log.
        Run("click buyButton");
        Assert.That(Inventory.money, Is.EqualTo(0));
        Assert.That(log, Has.Some.Contains("promo_pack"));
    }

    [Test]
    public void Promotion_TheCarouselTurnsUntilTouched_ATapOpensThePromotion_ASwipeDoesNot()
    {
        RemoteValues($@"{{""promotion"": {Promotion()}}}");
        Boot();
        var carousel = UnityEngine.Object.FindObjectOfType<UnityEngine.UI.Extensions.ScrollSnap>();
        // Waits for the promotion service so the carousel has its promotion page before the timing
        // starts.
        RunUntil(() => ProjectContext.Instance.Container.Resolve<IPromotionService>().hasInitialized);
        int page = carousel.CurrentPage();
        Run("wait 2");
        // With two pages, a flip every two seconds alternates 1 - page and page.
        Assert.That(carousel.CurrentPage(), Is.EqualTo(1 - page));
        Run("wait 2");
        Assert.That(carousel.CurrentPage(), Is.EqualTo(page));

        // A press at x=100 and a release at x=160 is a 60-pixel swipe, which must not open the
        // promotion.
        Input.SetMouse(new Vector3(100, 100), true);
        FrameLoop.RunFrame();
        UnityEngine.EventSystems.EventSystem.PointerDown(carousel.gameObject);
        Input.SetMouse(new Vector3(160, 100), false);
        FrameLoop.RunFrame();
        UnityEngine.EventSystems.EventSystem.PointerUp(carousel.gameObject);
        Run("wait 1");
        Assert.That(Menu<DynamicPromotionMenu>.instance == null);

        // While the banner is held down, four seconds pass without a flip. Releasing it is a tap
        // and opens the promotion menu.
        Run("press PromoBanner", "wait 4");
        Assert.That(carousel.CurrentPage(), Is.EqualTo(page));
        Run("release PromoBanner");
        Assert.That(Menu<DynamicPromotionMenu>.instance != null);
    }

    [Test]
    public void Promotion_TheBannerOpensTheMenuTheRemoteValueNames()
    {
        // promotion_menu_to_open sends the banner click to the named menu, here settings, in place
        // of the promotion menu.
        RemoteValues($@"{{""promotion"": {Promotion()}, ""promotion_menu_to_open"": ""settings""}}");
        Boot();
        RunUntil(() => UnityEngine.Object.FindObjectOfType<DynamicPromotionBanner>().promotionBannerGO.activeSelf);
        Run("click promotionBannerGO");
        Assert.That(Menu<Menus.MainMenu.SettingsMenu>.instance != null);
        Assert.That(Menu<DynamicPromotionMenu>.instance == null);
    }

    [Test]
    public void Promotion_AnEmptyPromotionShowsNoBanner()
    {
        // A promotion given as an empty string finishes initialising with no promotion and a
        // hidden banner.
        RemoteValues(@"{""promotion"": """"}");
        Project();
        var promotion = ProjectContext.Instance.Container.Resolve<IPromotionService>();
        RunUntil(() => promotion.hasInitialized);
        Assert.That(promotion.hasPromotion, Is.False);
        Assert.That(UnityEngine.Object.FindObjectOfType<DynamicPromotionBanner>().promotionBannerGO.activeSelf, Is.False);
    }

    [Test]
    public void Promotion_ImagesAreKeptInMemoryAndOnDisk_AMissingOneStopsThePromotion()
    {
        // The outer banner's file name is kept so the file can be found on disk afterwards.
        string outside = Guid.NewGuid().ToString("N") + ".png";
        RemoteValues($@"{{""promotion"": {Promotion(images + outside)}}}");
        var container = Project();
        var promotion = container.Resolve<IPromotionService>();
        RunUntil(() => promotion.hasInitialized);
        var cache = container.Resolve<IFileCache>();
        // The inside banner is held in memory at the server image's width of 4.
        Assert.That(cache.FetchFromMemory(promotion.promotionData.insideBannerImage).texture.width, Is.EqualTo(4));
        // The outside banner is written under FileCache.SAVE_PATH using its own file name.
        Assert.That(File.Exists(Path.Combine(FileCache.SAVE_PATH, outside)), Is.True);

        // Resets the frame loop before the second boot in this test.
        FrameLoop.Reset();
        RemoteValues($@"{{""promotion"": {Promotion(images + "missing.png")}}}");
        promotion = Project().Resolve<IPromotionService>();
        // Waits in real time for the 404 to reach the log, then runs ten more frames so the
        // service can finish reacting.
        RunUntil(() => log.Any(l => l.Contains("404")));
        FrameLoop.RunFrames(10);
        // A failed image still lets initialisation finish, but with no promotion.
        Assert.That((promotion.hasInitialized, promotion.hasPromotion), Is.EqualTo((true, false)));
    }

    [Test]
    public void FileCache_AMissingImageOrASilentServerIsReported_ACachedFileNeedsNoServer()
    {
        var cache = Project().Resolve<IFileCache>();
        Exception missing = null, silent = null;
        // A port that was free a moment ago, so a request there finds nothing listening.
        string nobody = $"http://127.0.0.1:{FreePort()}/";
        // Failure records only the error. Both fetches must fail, one with a 404 and one with a
        // refused connection.
        cache.Fetch(images + "missing.png").Subscribe(new Failure(e => missing = e));
        cache.Fetch(nobody + "nobody.png").Subscribe(new Failure(e => silent = e));
        RunUntil(() => missing != null && silent != null);
        Assert.That(missing.Message, Does.Contain("404"));
        // Each failure is also logged as a line starting with "Exception".
        Assert.That(log.Count(l => l.StartsWith("Exception")), Is.GreaterThanOrEqualTo(2));

        string name = Guid.NewGuid().ToString("N") + ".png";
        Sprite downloaded = null, fromDisk = null;
        cache.Fetch(images + name).Subscribe(s => downloaded = s);
        RunUntil(() => downloaded != null);
        // The same file name on the unreachable host is served from disk, because cached files are
        // found by name, not by host.
        cache.Fetch(nobody + name).Subscribe(s => fromDisk = s);
        RunUntil(() => fromDisk != null);
        Assert.That(fromDisk.texture.height, Is.EqualTo(3));

        // Fetched twice at once to be kept in memory: both get the image.
        string twice = images + Guid.NewGuid().ToString("N") + ".png";
        Sprite first = null, second = null;
        // The second argument asks for the image to be kept in memory. Two fetches in flight at
        // the same time must each deliver it.
        cache.Fetch(twice, true).Subscribe(s => first = s);
        cache.Fetch(twice, true).Subscribe(s => second = s);
        RunUntil(() => first != null && second != null);
    }

    [Test]
    public void RemoteSettings_ValuesComeFromTheRemoteFile()
    {
        // "1,5" reads as 1.5, while "0.5" reads as 1 with its flag false.
        RemoteValues(@"{""purchase_multiplier_1000"": ""2"", ""purchase_multiplier_3000"": ""1,5"", ""purchase_multiplier_5000"": ""0.5"",
            ""daily_reward_multiplier"": ""3"", ""daily_reward_settings"": {""wait_minutes"": 60, ""reward_coins"": 10},
            ""life_production_settings"": {""production_minutes"": 90, ""lifes_per_production"": 2, ""ads_advance_minutes"": 15, ""ads_advance_reward_coins"": 5}}");
        var container = Project();
        var remote = container.Resolve<IRemoteSettings>();

        Assert.That(new[] { remote.purchaseMultiplier1000coins, remote.purchaseMultiplier3000coins, remote.purchaseMultiplier5000coins }, Is.EqualTo(new[] { 2f, 1.5f, 1f }));
        Assert.That(new[] { remote.hasPurchaseMultiplier1000coins, remote.hasPurchaseMultiplier3000coins, remote.hasPurchaseMultiplier5000coins }, Is.EqualTo(new[] { true, true, false }));
        Assert.That(remote.lifeProductionSettings.productionTimeMinutes, Is.EqualTo(90));

        // 10 reward coins times the daily multiplier of 3 gives 30, and the next reward is
        // scheduled wait_minutes (60) later.
        container.Resolve<DailyRewardService>().GiveReward();
        Assert.That(Inventory.money, Is.EqualTo(30));
        Assert.That(Scheduled("daily reward"), Is.EqualTo(DateTime.Now.AddMinutes(60)).Within(TimeSpan.FromMinutes(1)));
    }

    [Test]
    public void RemoteSettings_UnreadableValuesGiveTheDefaults()
    {
        // A non-number or a number with a prefix gives multiplier 1 and flag false. An empty
        // settings value gives the default of 100 coins. For the booleans, "True" reads as false
        // and "1" reads as true.
        RemoteValues(@"{""purchase_multiplier_1000"": ""abc"", ""daily_reward_multiplier"": ""x2"", ""daily_reward_settings"": """", ""show_prision_available_at_start"": ""True"", ""promotion_show_item_price"": ""1""}");
        var remote = Project().Resolve<IRemoteSettings>();
        Assert.That(remote.purchaseMultiplier1000coins, Is.EqualTo(1));
        Assert.That(remote.hasPurchaseMultiplier1000coins, Is.False);
        Assert.AreEqual((false, 1f), (remote.hasDailyRewardMultiplier, remote.dailyRewardMultiplier));
        Assert.That(remote.dailyRewardSettings.rewardCoins, Is.EqualTo(100));
        Assert.That(remote.showPrisionAvailableAtStart, Is.False);
        Assert.That(remote.promotionShowItemPrice, Is.True);
    }

    [Test]
    public void RemoteSettings_ABrokenFileIsReportedAndTheDefaultsStay()
    {
        // The JSON has no closing brace, so it cannot be parsed.
        RemoteValues("{\"daily_reward_multiplier\": \"3\"");
        Boot();
        var remote = ProjectContext.Instance.Container.Resolve<IRemoteSettings>();

        Assert.That(remote.isInitialized, Is.False);
        Assert.That(log, Has.Some.Contains("Unexpected end of content"));
        Assert.That(remote.dailyRewardMultiplier, Is.EqualTo(1));
        // The daily reward wait keeps its default of 1440 minutes.
        Assert.That(remote.dailyRewardSettings.processTimeInMinutes, Is.EqualTo(1440));
    }

    /// <summary>ShowContentAtStartup's session: nothing fetched or shown yet.</summary>
    static void NewSession()
    {
        // Session values and the fetch flag are static and outlive scene boots, so they are
        // cleared through reflection on their non-public members.
        typeof(SessionPlayerPrefs).GetMethod("DeleteAll", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
        typeof(ShowContentAtStartup).GetField("isFetchingContent", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        ShowContentAtStartup.contentToShow = null;
    }

    [Test]
    public void StartupImage_ShowsOncePerSession_AfterTheTutorials()
    {
        NewSession();
        RemoteValues($@"{{""show_image_at_main_menu"": ""{images}{Guid.NewGuid():N}.png""}}");
        Boot();
        // The image comes over HTTP, in real time: frames run until it has arrived. The tutorials
        // are not done, so it waits.
        RunUntil(() => ShowContentAtStartup.contentToShow != null);
        // The image has arrived, but with the tutorials unfinished it is not shown.
        Run("wait 2");
        Assert.That(Menu<ShowImageMenu>.instance == null);

        // On the main menu's next start after them, it is shown once, when the menu has started.
        Inventory.tutorialGameMechanics = Inventory.tutorialMenuNavigation = true;
        int opened = 0;
        // Counts only openings, meaning ShowImageMenu events whose second item is true.
        ProjectContext.Instance.Container.Resolve<MenuStateChangedSignal>().AsObservable.Where(change => change.Item1 is ShowImageMenu && change.Item2).Subscribe(_ => opened++);
        Run("scene Main Menu", "wait 1.5");
        Assert.That(opened, Is.EqualTo(1));
        Assert.That(Run("show"), Does.Contain("[ShowImageMenu]   images: image 4x3"));

        // Shown again while open, with another image: that one is shown.
        ShowImageMenu.Show(FileCache.ConvertToSprite(new Texture2D(2, 2)));
        Assert.That(Run("show"), Does.Contain("[ShowImageMenu]   images: image 2x2"));

        // In the same session, a later main menu start does not show the image again.
        Run("back", "scene Main Menu", "wait 1.5");
        Assert.That(Menu<ShowImageMenu>.instance == null);
    }

    [Test]
    public void WhatIsNew_TheBadgeCountsUntilTheNewsAreOpened()
    {
        Boot();
        // The badge counts one piece of news until the news menu is opened.
        Assert.That(Run("show"), Does.Contain("notificationCountText \"1\""));
        Run("click whatsNewButton");
        Assert.That(Run("show"), Does.Contain("newsText \"In this version"));
        Run("click closeButton", "wait 1");
        Assert.That(Run("show"), Does.Not.Contain("notificationCountText"));
    }

    // ---- Analytics and attribution ----

    [Test]
    public void Analytics_TheMainMenuLogsUserPropertiesAndEvents_AttributionConnectsOnStartAndResume()
    {
        Boot();
        Assert.That(log, Has.Some.EqualTo("FirebaseAnalytics: user property inventory_lifes=3"));
        // Attribution connects once on start, and once more after each pause and resume.
        Assert.That(log.Count(l => l == "Tenjin: connect"), Is.EqualTo(1));

        Run("click openLifeProductionButton", "pause", "resume");
        Assert.That(log, Has.Some.EqualTo("FirebaseAnalytics: event life_production_begin"));
        Assert.That(log.Count(l => l == "Tenjin: connect"), Is.EqualTo(2));
    }

    [Test]
    public void Attribution_PaidPurchasesAreReported_WithTheRemoteMultiplierAndThePromotionsItems()
    {
        RemoteValues($@"{{""purchase_multiplier_1000"": ""2"", ""promotion"": {Promotion()}}}");
        Boot();
        RunUntil(() => ProjectContext.Instance.Container.Resolve<IPromotionService>().hasInitialized);
        // From here on, purchases are approved and paid.
        UnityPurchasing.ApprovePurchases = true;
        var store = ProjectContext.Instance.Container.Resolve<SdkIntegration.Store.IStore>();
        store.BuyItem("pack_1000_coins");
        store.BuyItem("promo_pack");
        Run("wait 0.5");
        // pack_1000_coins doubled by the multiplier gives 2000, plus 500 from promo_pack, for
        // 2500. Lives go from 3 to 5 with the promotion's 2.
        Assert.That(Inventory.money, Is.EqualTo(2500));
        Assert.That(Inventory.life, Is.EqualTo(5));
        // Word 2 of each transaction line is the product id, so this also checks the order of
        // purchase.
        Assert.That(log.Where(l => l.StartsWith("Tenjin: transaction ")).Select(l => l.Split(' ')[2]), Is.EqualTo(new[] { "pack_1000_coins", "promo_pack" }));
        Assert.That(log, Has.Some.EqualTo("FirebaseAnalytics: event store_purchase_success_promo_pack"));
    }

    // ---- Notifications ----

    [Test]
    public void Notifications_ProducingLivesAndTakingTheDailyRewardScheduleThem_DisablingCancelsThem()
    {
        Boot();
        // With default settings, lives are ready in 180 minutes and the next daily reward comes in
        // 1440.
        Run("click openLifeProductionButton", "click openDailyRewardButton", "click getRewardButton");
        Assert.That(Scheduled("lives ready"), Is.EqualTo(DateTime.Now.AddMinutes(180)).Within(TimeSpan.FromMinutes(1)));
        Assert.That(Scheduled("daily reward"), Is.EqualTo(DateTime.Now.AddMinutes(1440)).Within(TimeSpan.FromMinutes(1)));

        // Turning notifications off cancels both notifications already scheduled.
        Run("wait 2", "click settingsButton", "slide notificationsOnOffSlider 0");
        Assert.That(Scheduled("lives ready"), Is.Null);
        Assert.That(Scheduled("daily reward"), Is.Null);
    }

    [Test]
    public void Notifications_SpeedingUpMovesLivesReadyEarlier_DisabledSchedulesNothing()
    {
        var container = Project();
        var production = container.Resolve<LifeProductionService>();
        production.Begin();
        // Advance brings the lives-ready time forward, from 180 minutes to 150.
        production.Advance();
        Assert.That(Scheduled("lives ready"), Is.EqualTo(DateTime.Now.AddMinutes(150)).Within(TimeSpan.FromMinutes(1)));

        GamePlayerSettings.disableNotification.Value = true;
        // The log is cleared so only lines written after disabling are checked.
        log.Clear();
        production.Begin();
        container.Resolve<DailyRewardService>().GiveReward();
        Assert.That(log.Where(l => l.Contains("scheduled")), Is.Empty);
    }

    // ---- Audio ----

    /// <summary>The volume of the background music source that plays this clip.</summary>
    static float Music(string clip) =>
        UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.name == $"BackgroundMusic ({clip})").volume;

    [Test]
    public void Audio_MusicFollowsTheSceneAndChapter_AndTheMusicSettingMutesIt()
    {
        Boot();
        Run("wait 2");
        // Music plays at 0.6 once its fade has had two seconds.
        Assert.That(Music("music main menu"), Is.EqualTo(0.6f).Within(0.01f));

        Run("scene Stage 2-1", "wait 2");
        // On a chapter 2 stage, the main menu music fades to 0 and the chapter's music comes up to
        // 0.6.
        Assert.That(new[] { Music("music main menu"), Music("Chapter 2 music") }, Is.EqualTo(new[] { 0f, 0.6f }).Within(0.01f));

        GamePlayerSettings.disableMusic.Value = true;
        Run("wait 2");
        Assert.That(Music("Chapter 2 music"), Is.EqualTo(0f).Within(0.01f));
        // Muting music lowers only the music source, leaving the listener volume at 1. Disabling
        // audio sets the listener to 0 at once, with no frames run in between.
        Assert.That(AudioListener.volume, Is.EqualTo(1));
        GamePlayerSettings.disableAudio.Value = true;
        Assert.That(AudioListener.volume, Is.EqualTo(0));
    }

    [Test]
    public void Audio_AHardcoreSceneHasItsOwnMusic()
    {
        Boot("Hardcore 1-1");
        Run("wait 2");
        Assert.That(new[] { Music("music main menu"), Music("music hardcore") }, Is.EqualTo(new[] { 0f, 0.6f }).Within(0.01f));
    }

    [Test]
    public void Audio_AStagePlaysItsStartSoundByName_AnUnknownNameIsReported()
    {
        Boot("Stage 1-1");
        var audio = AudioSystem.AudioManager.instance;
        // The stage's start sound is playing on its own audio source as soon as the stage has
        // booted.
        Assert.That(audio.GetAudioSource("level start").isPlaying, Is.True);
        Assert.That(Run("show"), Does.Contain("level start / Audio Source 1"));

        // An unknown sound name is reported in the log.
        audio.Play("no such sound");
        Assert.That(log, Has.Some.Contains("no such sound"));
    }

    /// <summary>A group of three clips played in turn: its index counts its plays.</summary>
    static AudioSystem.AudioGroup Counting() => new AudioSystem.AudioGroup
    {
        audios = Enumerable.Range(0, 3).Select(i => new AudioSystem.Audio { name = "clip " + i, clip = new AudioClip() }).ToArray(),
    };

    [Test]
    public void Audio_AnimationSyncPlaysEachTrackOncePerStateEntry()
    {
        // The group's clips are swapped for three counting clips, so its index shows how many
        // times it has played.
        var group = Project().Resolve<AudioSystem.AudioManager>().GetAudioGroup("atirar objeto");
        group.audios = Counting().audios;
        var sync = ScriptableObject.CreateInstance<StateMachines.AudioSincronization.AudioSyncStateMachine>();
        // A one-second state with a single track at normalized time 0.5 fires about 0.5 s after
        // the state is entered.
        sync.tracks = new[] { new StateMachines.AudioSincronization.SyncTrack { normalizedTime = 0.5f, audioGroupName = "atirar objeto" } };
        var animator = new GameObject("thrower").AddComponent<Animator>();
        animator.AddState("throw", "", 1f, "Throw", sync);

        animator.SetTrigger("Throw");
        FrameLoop.Run(0.4f);
        // At 0.4 s the track has not fired. By 0.9 s it has fired once.
        Assert.That(group.currentAudioIndex, Is.EqualTo(0));
        FrameLoop.Run(0.5f);
        Assert.That(group.currentAudioIndex, Is.EqualTo(1));
        // The state runs past its end, is entered again, and 0.8 s later has fired once more: one
        // play per entry.
        FrameLoop.Run(0.5f);
        animator.SetTrigger("Throw");
        FrameLoop.Run(0.8f);
        Assert.That(group.currentAudioIndex, Is.EqualTo(2));
    }

    [Test]
    public void Audio_EnvironmentSoundPlaysOnItsTriggerOnlyWhenItsConditionHolds()
    {
        Boot();
        var timed = new GameObject("crows");
        // Kept inactive while its fields are filled in, then activated.
        timed.SetActive(false);
        var crows = timed.AddComponent<AudioSystem.Environment.EnvironmentSound>();
        // min and max are both 1, so the trigger fires every second, but the raven condition
        // blocks it while no Raven exists.
        crows.triggers = new AudioSystem.Environment.Trigger[] { new AudioSystem.Environment.TimeTrigger { min = 1, max = 1 } };
        crows.condition = new AudioSystem.Environment.RavenCondition { hasRavenOnScene = true };
        crows.audioGroup = Counting();
        timed.SetActive(true);
        FrameLoop.Run(2.5f);
        Assert.That(crows.audioGroup.currentAudioIndex, Is.EqualTo(0));
        // Once a Raven exists, one second gives exactly one play.
        new GameObject("raven").AddComponent<Raven>();
        FrameLoop.Run(1f);
        Assert.That(crows.audioGroup.currentAudioIndex, Is.EqualTo(1));

        var area = new GameObject("door");
        area.SetActive(false);
        var door = area.AddComponent<AudioSystem.Environment.EnvironmentSound>();
        var box = area.AddComponent<BoxCollider>();
        box.isTrigger = true;
        door.triggers = new AudioSystem.Environment.Trigger[] { new AudioSystem.Environment.ColliderTrigger { collider = box, mode = AudioSystem.Environment.ColliderTrigger.Mode.Exit } };
        door.audioGroup = Counting();
        area.SetActive(true);
        // The walker's collider starts at the origin, inside the door's box. Moving it to x=5
        // takes it out and fires the exit trigger once.
        var walker = new GameObject("walker").AddComponent<BoxCollider>();
        FrameLoop.RunFrames(3);
        Assert.That(door.audioGroup.currentAudioIndex, Is.EqualTo(0));
        walker.transform.position = new Vector3(5, 0, 0);
        FrameLoop.RunFrames(3);
        Assert.That(door.audioGroup.currentAudioIndex, Is.EqualTo(1));

        // An And holding an empty Or is not valid, while an Or holding an empty And is.
        Assert.That(new AudioSystem.Environment.AndCondition { a = new AudioSystem.Environment.OrCondition() }.IsValid(), Is.False);
        Assert.That(new AudioSystem.Environment.OrCondition { a = new AudioSystem.Environment.AndCondition() }.IsValid(), Is.True);
    }

    /// <summary>
    /// An observer that records only the error and ignores values and completion, so the failure
    /// tests can capture what a fetch reports.
    /// </summary>
    sealed class Failure : IObserver<Sprite>
    {
        readonly Action<Exception> onError;
        public Failure(Action<Exception> onError) => this.onError = onError;
        public void OnNext(Sprite value) { }
        public void OnError(Exception error) => onError(error);
        public void OnCompleted() { }
    }
}
