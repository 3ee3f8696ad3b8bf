#pragma warning disable 0612, 0618
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using DynamicPromotion.Cache;
using DynamicPromotion.Service;
using NUnit.Framework;
using Services;
using UniRx;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

/// <summary>
/// Settings and languages, Facebook connect, remote settings and promotions, audio, analytics and
/// attribution, notifications.
/// </summary>
public class SettingsAndServicesTests : GameFixture
{
    static HttpListener server;
    static string images;
    readonly List<string> log = new List<string>();

    /// <summary>A local image server: any path gives a 4x3 PNG, a path with "missing" a 404.</summary>
    [OneTimeSetUp]
    public void StartImageServer()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        images = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        server = new HttpListener { Prefixes = { images } };
        server.Start();
        var png = new Texture2D(4, 3).EncodeToPNG();
        new Thread(() =>
        {
            while (server.IsListening)
            {
                try
                {
                    var context = server.GetContext();
                    if (context.Request.Url.AbsolutePath.Contains("missing")) context.Response.StatusCode = 404;
                    else context.Response.OutputStream.Write(png, 0, png.Length);
                    context.Response.Close();
                }
                catch (Exception) { return; }
            }
        }) { IsBackground = true }.Start();
    }

    [OneTimeTearDown]
    public void StopImageServer() => server.Close();

    [SetUp]
    public void Defaults()
    {
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", null);
        GamePlayerSettings.disableAudio.Value = false;
        GamePlayerSettings.disableMusic.Value = false;
        GamePlayerSettings.disableNotification.Value = false;
        log.Clear();
        Application.logMessageReceived += Collect;
    }

    [TearDown]
    public void StopCollecting() => Application.logMessageReceived -= Collect;

    void Collect(string text, string stackTrace, LogType type) => log.Add(text);

    /// <summary>Serves these remote values (a JSON object) from a file, as REMOTE_CONFIG_FILE names it.</summary>
    static void RemoteValues(string json)
    {
        var file = Path.Combine(Application.persistentDataPath, "remote-config.json");
        File.WriteAllText(file, json);
        Environment.SetEnvironmentVariable("REMOTE_CONFIG_FILE", file);
    }

    /// <summary>The project context with the scene of that build index loaded, and remote values read.</summary>
    static DiContainer Boot(int buildIndex = 2)
    {
        var container = ProjectContext.Instance.Container;
        SceneManager.LoadScene(buildIndex);
        RunUntil(() => SceneManager.GetActiveScene().buildIndex == buildIndex && container.Resolve<IRemoteSettings>().isInitialized);
        return container;
    }

    /// <summary>The fire date of the last scheduling of that notification in the log, or null.</summary>
    DateTime? Scheduled(string id)
    {
        var line = log.LastOrDefault(l => l.StartsWith($"NPBinding: notification \"{id}\" scheduled for "));
        var cancelled = log.FindLastIndex(l => l == $"NPBinding: notification \"{id}\" cancelled" || l == "NPBinding: all local notifications cancelled");
        if (line == null || cancelled > log.LastIndexOf(line)) return null;
        return DateTime.ParseExact(Regex.Match(line, @"for (\S+ \S+):").Groups[1].Value, "yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
    }

    // ---- Settings and languages ----

    [Test]
    public void Localization_AnUnknownKeyGivesTheKey_AnUnknownLanguageIsReportedAndChangesNothing()
    {
        var service = Renbevan.LocalizationTool.LocalizationService.instance;
        service.SetCurrentLanguageByLanguageName("Portuguese");
        var changes = new List<Language>();
        service.OnCurrentLanguageChange += changes.Add;
        try
        {
            service.SetCurrentLanguageByLanguageName("Klingon");
            Assert.That(service.currentLanguage.name, Is.EqualTo("Portuguese"));
            Assert.That(log, Has.Some.Contains("Klingon"));
            Assert.That(Renbevan.LocalizationTool.LocalizationService.GetString("Generic/chapt"), Is.EqualTo("Capítulo"));
            Assert.That(Renbevan.LocalizationTool.LocalizationService.GetString("No/such key"), Is.EqualTo("No/such key"));

            service.SetCurrentLanguageByLanguageName("English");
            Assert.That(changes, Is.EqualTo(new[] { Language.English }));
        }
        finally
        {
            service.OnCurrentLanguageChange -= changes.Add;
            service.SetCurrentLanguageByLanguageName("English");
        }
    }

    // ---- Notifications ----

    [Test]
    public void Notifications_LivesReadyAndDailyRewardAreScheduled_AndCancelledWhenDisabled()
    {
        var container = Boot();
        container.Resolve<LifeProductionService>().Begin();
        container.Resolve<DailyRewardService>().GiveReward();

        Assert.That(Scheduled("lives ready"), Is.EqualTo(DateTime.Now.AddMinutes(180)).Within(TimeSpan.FromMinutes(1)));
        Assert.That(Scheduled("daily reward"), Is.EqualTo(DateTime.Now.AddMinutes(1440)).Within(TimeSpan.FromMinutes(1)));

        GamePlayerSettings.disableNotification.Value = true;
        Assert.That(Scheduled("lives ready"), Is.Null);
        Assert.That(Scheduled("daily reward"), Is.Null);
    }

    [Test]
    public void Notifications_SpeedingUpMovesLivesReadyEarlier_DisabledSchedulesNothing()
    {
        var container = Boot();
        var production = container.Resolve<LifeProductionService>();
        production.Begin();
        production.Advance();
        Assert.That(Scheduled("lives ready"), Is.EqualTo(DateTime.Now.AddMinutes(150)).Within(TimeSpan.FromMinutes(1)));

        GamePlayerSettings.disableNotification.Value = true;
        log.Clear();
        production.Begin();
        container.Resolve<DailyRewardService>().GiveReward();
        Assert.That(log.Where(l => l.Contains("scheduled")), Is.Empty);
    }

    // ---- Remote settings and promotions ----

    [Test]
    public void RemoteSettings_ValuesComeFromTheRemoteFile()
    {
        RemoteValues(@"{""purchase_multiplier_1000"": ""2"", ""purchase_multiplier_3000"": ""1,5"", ""purchase_multiplier_5000"": ""0.5"",
            ""daily_reward_multiplier"": ""3"", ""daily_reward_settings"": {""wait_minutes"": 60, ""reward_coins"": 10},
            ""life_production_settings"": {""production_minutes"": 90, ""lifes_per_production"": 2, ""ads_advance_minutes"": 15, ""ads_advance_reward_coins"": 5},
            ""show_prision_available_at_start"": ""yes""}");
        var container = Boot();
        var remote = container.Resolve<IRemoteSettings>();

        Assert.That(new[] { remote.purchaseMultiplier1000coins, remote.purchaseMultiplier3000coins, remote.purchaseMultiplier5000coins }, Is.EqualTo(new[] { 2f, 1.5f, 1f }));
        Assert.That(new[] { remote.hasPurchaseMultiplier1000coins, remote.hasPurchaseMultiplier3000coins, remote.hasPurchaseMultiplier5000coins }, Is.EqualTo(new[] { true, true, false }));
        Assert.That(remote.lifeProductionSettings.productionTimeMinutes, Is.EqualTo(90));
        Assert.That(remote.showPrisionAvailableAtStart, Is.True);

        var inventory = container.Resolve<Inventory>();
        int coins = inventory.money;
        container.Resolve<DailyRewardService>().GiveReward();
        Assert.That(inventory.money - coins, Is.EqualTo(30));
        Assert.That(Scheduled("daily reward"), Is.EqualTo(DateTime.Now.AddMinutes(60)).Within(TimeSpan.FromMinutes(1)));
    }

    [Test]
    public void RemoteSettings_UnreadableValuesGiveTheDefaults()
    {
        RemoteValues(@"{""purchase_multiplier_1000"": ""abc"", ""daily_reward_settings"": """", ""show_prision_available_at_start"": ""True"", ""promotion_show_item_price"": ""1""}");
        var remote = Boot().Resolve<IRemoteSettings>();
        Assert.That(remote.purchaseMultiplier1000coins, Is.EqualTo(1));
        Assert.That(remote.hasPurchaseMultiplier1000coins, Is.False);
        Assert.That(remote.dailyRewardSettings.rewardCoins, Is.EqualTo(100));
        Assert.That(remote.showPrisionAvailableAtStart, Is.False);
        Assert.That(remote.promotionShowItemPrice, Is.True);
    }

    [Test]
    public void RemoteSettings_ABrokenFileIsReportedAndTheDefaultsStay()
    {
        RemoteValues("{\"daily_reward_multiplier\": \"3\"");
        var container = ProjectContext.Instance.Container;
        SceneManager.LoadScene(2);
        FrameLoop.RunFrames(5);
        var remote = container.Resolve<IRemoteSettings>();

        Assert.That(remote.isInitialized, Is.False);
        Assert.That(log, Has.Some.Contains("Unexpected end of content"));
        Assert.That(remote.dailyRewardMultiplier, Is.EqualTo(1));
        Assert.That(remote.dailyRewardSettings.processTimeInMinutes, Is.EqualTo(1440));
    }

    [Test]
    public void Promotion_ImagesAreFetchedOverHttp_KeptInMemoryAndOnDisk()
    {
        string outside = Guid.NewGuid().ToString("N") + ".png", inside = Guid.NewGuid().ToString("N") + ".png";
        RemoteValues($@"{{""promotion"": {{""outsideBannerImage"": ""{images}{outside}"", ""insideBannerImage"": ""{images}{inside}"",
            ""PID_android"": ""promo_pack"", ""titleText"": ""Big sale"", ""items"": {{""coins"": 500, ""lifes"": 2}}}}}}");
        var container = Boot();
        var promotion = container.Resolve<IPromotionService>();
        RunUntil(() => promotion.hasInitialized);

        Assert.That(promotion.hasPromotion, Is.True);
        Assert.That(promotion.promotionData.titleText, Is.EqualTo("Big sale"));
        Assert.That(promotion.promotionData.items.coins, Is.EqualTo(500));
        var cache = container.Resolve<IFileCache>();
        Assert.That(cache.FetchFromMemory(inside).texture.width, Is.EqualTo(4));
        Assert.That(File.Exists(Path.Combine(FileCache.SAVE_PATH, outside)), Is.True);
    }

    [Test]
    public void Promotion_EmptyJsonMeansNoPromotion()
    {
        RemoteValues(@"{""promotion"": """"}");
        var promotion = Boot().Resolve<IPromotionService>();
        RunUntil(() => promotion.hasInitialized);
        Assert.That(promotion.hasPromotion, Is.False);
    }

    [Test]
    public void FileCache_AMissingImageOrASilentServerIsReported_ACachedFileNeedsNoServer()
    {
        var cache = Boot().Resolve<IFileCache>();
        Exception missing = null, silent = null;
        cache.Fetch(images + "missing.png").Subscribe(new Failure(e => missing = e));
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        string nobody = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        cache.Fetch(nobody + "nobody.png").Subscribe(new Failure(e => silent = e));
        RunUntil(() => missing != null && silent != null);
        Assert.That(missing.Message, Does.Contain("404"));
        Assert.That(log.Count(l => l.StartsWith("Exception")), Is.GreaterThanOrEqualTo(2));

        string name = Guid.NewGuid().ToString("N") + ".png";
        Sprite downloaded = null, fromDisk = null;
        cache.Fetch(images + name).Subscribe(s => downloaded = s);
        RunUntil(() => downloaded != null);
        cache.Fetch(nobody + name).Subscribe(s => fromDisk = s);
        RunUntil(() => fromDisk != null);
        Assert.That(fromDisk.texture.height, Is.EqualTo(3));
    }

    // ---- Audio ----

    /// <summary>The volume of the background music source that plays this clip.</summary>
    static float Music(string clip) =>
        UnityEngine.Object.FindObjectsOfType<AudioSource>().Single(s => s.name == $"BackgroundMusic ({clip})").volume;

    [Test]
    public void Audio_MusicFollowsTheSceneAndChapter_AndTheMusicSettingMutesIt()
    {
        Boot(2);
        FrameLoop.Run(2.1f);
        Assert.That(Music("music main menu"), Is.EqualTo(0.6f).Within(0.01f));

        SceneManager.LoadScene(ScenesFromBuildSettings.GetSceneIndexByName("Stage 2-1"));
        FrameLoop.Run(2.1f);
        Assert.That(new[] { Music("music main menu"), Music("Chapter 2 music") }, Is.EqualTo(new[] { 0f, 0.6f }).Within(0.01f));

        GamePlayerSettings.disableMusic.Value = true;
        FrameLoop.Run(2.1f);
        Assert.That(Music("Chapter 2 music"), Is.EqualTo(0f).Within(0.01f));
        Assert.That(AudioListener.volume, Is.EqualTo(1));
        GamePlayerSettings.disableAudio.Value = true;
        Assert.That(AudioListener.volume, Is.EqualTo(0));
    }

    [TestCase("Hardcore 1-1", "music hardcore")]
    [TestCase("Tutorial", "music tutorial")]
    public void Audio_HardcoreAndTutorialScenesHaveTheirOwnMusic(string scene, string clip)
    {
        Boot(ScenesFromBuildSettings.GetSceneIndexByName(scene));
        FrameLoop.Run(2.1f);
        Assert.That(new[] { Music("music main menu"), Music(clip) }, Is.EqualTo(new[] { 0f, 0.6f }).Within(0.01f));
    }

    [Test]
    public void Audio_SoundsPlayByName_AnUnknownNameIsReported()
    {
        var audio = Boot().Resolve<AudioSystem.AudioManager>();
        audio.Play("level start");
        audio.PlayGroup("atirar objeto");
        Assert.That(audio.GetAudioSource("level start").isPlaying, Is.True);
        Assert.That(audio.GetAudioGroup("atirar objeto").isPlaying, Is.True);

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
        var group = Boot().Resolve<AudioSystem.AudioManager>().GetAudioGroup("atirar objeto");
        group.audios = Counting().audios;
        var sync = ScriptableObject.CreateInstance<StateMachines.AudioSincronization.AudioSyncStateMachine>();
        sync.tracks = new[] { new StateMachines.AudioSincronization.SyncTrack { normalizedTime = 0.5f, audioGroupName = "atirar objeto" } };
        var animator = new GameObject("thrower").AddComponent<Animator>();
        animator.AddState("throw", "", 1f, "Throw", sync);

        animator.SetTrigger("Throw");
        FrameLoop.Run(0.4f);
        Assert.That(group.currentAudioIndex, Is.EqualTo(0));
        FrameLoop.Run(0.5f);
        Assert.That(group.currentAudioIndex, Is.EqualTo(1));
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
        timed.SetActive(false);
        var crows = timed.AddComponent<AudioSystem.Environment.EnvironmentSound>();
        crows.triggers = new AudioSystem.Environment.Trigger[] { new AudioSystem.Environment.TimeTrigger { min = 1, max = 1 } };
        crows.condition = new AudioSystem.Environment.RavenCondition { hasRavenOnScene = true };
        crows.audioGroup = Counting();
        timed.SetActive(true);
        FrameLoop.Run(2.5f);
        Assert.That(crows.audioGroup.currentAudioIndex, Is.EqualTo(0));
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
        var walker = new GameObject("walker").AddComponent<BoxCollider>();
        FrameLoop.RunFrames(3);
        Assert.That(door.audioGroup.currentAudioIndex, Is.EqualTo(0));
        walker.transform.position = new Vector3(5, 0, 0);
        FrameLoop.RunFrames(3);
        Assert.That(door.audioGroup.currentAudioIndex, Is.EqualTo(1));

        Assert.That(new AudioSystem.Environment.AndCondition { a = new AudioSystem.Environment.OrCondition() }.IsValid(), Is.False);
        Assert.That(new AudioSystem.Environment.OrCondition { a = new AudioSystem.Environment.AndCondition() }.IsValid(), Is.True);
    }

    sealed class Failure : IObserver<Sprite>
    {
        readonly Action<Exception> onError;
        public Failure(Action<Exception> onError) => this.onError = onError;
        public void OnNext(Sprite value) { }
        public void OnError(Exception error) => onError(error);
        public void OnCompleted() { }
    }
}
