/*
 * Each test writes save files or PlayerPrefs first, boots the game through the fixture's Boot, and
 * then checks the resolved Inventory and CollectableProgress, the files written back, or the text
 * that Run prints for its "show" commands. The inventory file and the clue progress file are read
 * at boot. The progress file sits at a fixed path shared by every test, so both fixtures delete it
 * before and after each test. CloudSaveTests also collect Error-level log lines in between.
 * ClueTests play through stages and menus with Run's drag, click, back and wait commands, and move
 * the mouse frame by frame with Input and FrameLoop.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using Menus.MainMenu.Clues;
using Services.SyncServices;
using UnityEngine;
using UniRx;
using Zenject;

/// <summary>
/// Cloud save: the inventory and the clue progress load from the first source that holds them
/// (PlayerPrefs, the local file, the cloud store once it initializes) and save to the file and the store.
/// </summary>
public class CloudSaveTests : HostFixture
{
    /// <summary>
    /// The store file is read at boot and rewritten on each save, as Store() shows in the
    /// assertions. It keeps the inventory as a JSON string nested inside the outer JSON, and the
    /// clue progress as an array.
    /// </summary>
    static string StorePath => Path.Combine(Application.persistentDataPath, "CloudServices.json");
    static string InventoryPath => Path.Combine(Application.persistentDataPath, "inventory.json");
    // Fixed for the process, as persistentDataPath is on a device: cleared around each test.
    static string ProgressPath => CollectableProgressSyncService.LOCAL_SAVE_PATH;

    /// <summary>
    /// These are the Error-level log texts received between SetUp and TearDown. Only
    /// WithoutAStoreTheDefaultsStay checks them.
    /// </summary>
    readonly List<string> errors = new List<string>();
    DiContainer container;

    [SetUp]
    public void ClearProgressFile()
    {
        // File.Delete does not throw when the file is absent, so this also works for the first
        // test. Without it, a progress file left by an earlier test would be loaded as the save.
        File.Delete(ProgressPath);
        errors.Clear();
        // This handler is removed again in TearDown. Otherwise each SetUp would add another one,
        // and every error would be recorded once per earlier test.
        Application.logMessageReceived += KeepErrors;
    }

    [TearDown]
    public void DeleteProgressFile()
    {
        Application.logMessageReceived -= KeepErrors;
        File.Delete(ProgressPath);
    }

    void KeepErrors(string text, string stack, LogType type)
    {
        if (type == LogType.Error)
            errors.Add(text);
    }

    /// <summary>
    /// Every CloudSaveTests test boots this way. The test seeds its sources first, so the
    /// assertions that follow read what was loaded rather than defaults waiting on the store.
    /// </summary>
    void BootFromTheStart()
    {
        Boot();
        container = ProjectContext.Instance.Container;
        // Both sync services must report initialized before any assertion. Otherwise the money or
        // the keys could still change once the store answered.
        Assert.That(container.Resolve<InventorySyncService>().hasInitialized
                    && container.Resolve<CollectableProgressSyncService>().hasInitialized);
    }

    /// <summary>
    /// These are resolved from the container each time, so they always read the booted game's live
    /// instances.
    /// </summary>
    Inventory inventory => container.Resolve<Inventory>();
    List<string> progress => container.Resolve<CollectableProgress>().keyList;
    static JObject Store() => JObject.Parse(File.ReadAllText(StorePath));

    [Test]
    public void ANewDeviceTakesTheCloudSaveAndSavesBackToIt()
    {
        // The store holds money 250 and build index 3 finished with its clue found, plus one
        // progress key. The inventory is escaped twice because it is a JSON string inside the
        // store's JSON.
        File.WriteAllText(StorePath, "{\"inventory\":\"{\\\"m_money\\\":250,\\\"m_stageData\\\":[{\\\"levelIndex\\\":3,\\\"finished\\\":true,\\\"clueFound\\\":true}]}\","
                                     + "\"collectableProgress\":[\"clue Stage 1-1\"]}");
        BootFromTheStart();

        StringAssert.Contains("moneyText \"250\"", Run("show"), "loaded before the main menu reads it");
        Assert.IsTrue(inventory.stageData.Single().clueFound);
        CollectionAssert.AreEqual(new[] { "clue Stage 1-1" }, progress);

        // Each change saves at once, with no explicit save call. The money becomes 250 + 10 = 260
        // in both the store and inventory.json.
        inventory.AddMoney(10);
        container.Resolve<CollectableProgress>().StoreKey("clue Stage 1-2");

        Assert.AreEqual(260, JObject.Parse((string)Store()["inventory"])["m_money"].Value<int>());
        Assert.AreEqual(260, JObject.Parse(File.ReadAllText(InventoryPath))["m_money"].Value<int>());
        CollectionAssert.AreEqual(new[] { "clue Stage 1-1", "clue Stage 1-2" }, Store()["collectableProgress"].ToObject<string[]>());
        // The local progress file joins the keys with '|' and has no trailing separator.
        Assert.AreEqual("clue Stage 1-1|clue Stage 1-2", File.ReadAllText(ProgressPath));
    }

    [TestCase(true, TestName = "The legacy PlayerPrefs save comes first, moves to the file and the store")]
    [TestCase(false, TestName = "An empty legacy save falls through to the local file, which wins over the store")]
    public void TheFirstSourceThatHoldsTheSaveWins(bool legacySaved)
    {
        // The sources are seeded with different values so the winner shows: PlayerPrefs holds 1
        // and a|b, the file holds 2 and c, and the store holds 3 and d. With legacySaved false,
        // the inventory key is set to an empty string and no progress key is set.
        PlayerPrefs.SetString("inventory", legacySaved ? "{\"m_money\":1}" : "");
        if (legacySaved)
            PlayerPrefs.SetString("collectableProgress", "a|b");
        File.WriteAllText(InventoryPath, "{\"m_money\":2}");
        File.WriteAllText(ProgressPath, "c");
        File.WriteAllText(StorePath, "{\"inventory\":\"{\\\"m_money\\\":3}\",\"collectableProgress\":[\"d\"]}");
        BootFromTheStart();

        Assert.AreEqual(legacySaved ? 1 : 2, inventory.money);
        CollectionAssert.AreEqual(legacySaved ? new[] { "a", "b" } : new[] { "c" }, progress);
        // The legacy keys are removed only when they held a save. An empty inventory string is
        // left in place, as the test case's name says.
        Assert.AreEqual(!legacySaved, PlayerPrefs.HasKey("inventory"), "an empty legacy value stays");
        Assert.IsFalse(PlayerPrefs.HasKey("collectableProgress"));
        // With the legacy save, 1 is written to both the store and the file. When the file wins
        // instead, nothing is saved during boot, so the store keeps 3 and the file keeps 2.
        Assert.AreEqual(legacySaved ? 1 : 3, JObject.Parse((string)Store()["inventory"])["m_money"].Value<int>());
        Assert.AreEqual(legacySaved ? 1 : 2, JObject.Parse(File.ReadAllText(InventoryPath))["m_money"].Value<int>());
    }

    /// <summary>
    /// The first case writes JSON that stops mid-object. The null case writes no store file at all.
    /// </summary>
    [TestCase("{\"inventory\": ", TestName = "A broken store is reported and the game goes on with the defaults")]
    [TestCase(null, TestName = "A missing store is an empty one, made by the first save")]
    public void WithoutAStoreTheDefaultsStay(string storeText)
    {
        if (storeText != null)
            File.WriteAllText(StorePath, storeText);
        BootFromTheStart();

        // These are the defaults: 3 lives, no money and no clue keys.
        Assert.AreEqual(3, inventory.life);
        Assert.AreEqual(0, inventory.money);
        CollectionAssert.IsEmpty(progress);
        if (storeText != null)
            CollectionAssert.IsSupersetOf(errors, new[] { "Erro ao inicializar CloudSave", "Erro ao inicializar cloud save" });
        else
            CollectionAssert.IsEmpty(errors);

        // Even after a broken or missing store, the first change writes a readable store: 0 + 5 =
        // 5.
        inventory.AddMoney(5);
        Assert.AreEqual(5, JObject.Parse((string)Store()["inventory"])["m_money"].Value<int>());
    }

    [Test]
    public void TheOlderCloudProgressIsAJsonString()
    {
        // In the older form, collectableProgress is a JSON string of an object with a keyList.
        // Loading it rewrites the store in the array form that the other tests expect.
        File.WriteAllText(StorePath, "{\"collectableProgress\":\"{\\\"keyList\\\":[\\\"a\\\",\\\"b\\\"]}\"}");
        BootFromTheStart();

        CollectionAssert.AreEqual(new[] { "a", "b" }, progress);
        CollectionAssert.AreEqual(new[] { "a", "b" }, Store()["collectableProgress"].ToObject<string[]>());
    }

    [Test]
    public void LegacyClueKeysJoinTheProgressOnce()
    {
        // The first and last legacy keys are set to 1 in PlayerPrefs. The progress file already
        // holds "found" and the last key, so only the first key is new.
        string first = CollectableMigration.legacyKeys[0], last = CollectableMigration.legacyKeys.Last();
        PlayerPrefs.SetInt(first, 1);
        PlayerPrefs.SetInt(last, 1);
        File.WriteAllText(ProgressPath, "found|" + last);
        BootFromTheStart();

        // The file's keys keep their order and come first. The last legacy key is not added again,
        // and the first is appended after them.
        CollectionAssert.AreEqual(new[] { "found", last, first }, progress);
        Assert.IsFalse(PlayerPrefs.HasKey(first) || PlayerPrefs.HasKey(last));
        Assert.AreEqual("found|" + last + "|" + first, File.ReadAllText(ProgressPath));
        CollectionAssert.AreEqual(progress, Store()["collectableProgress"].ToObject<string[]>());
    }
}

/// <summary>
/// Clues: found in a stage, recorded, shown by the chapter's badge and clues menu, and the tips menu.
/// </summary>
public class ClueTests : HostFixture
{
    [SetUp]
    public void ClearProgressFile() => File.Delete(CollectableProgressSyncService.LOCAL_SAVE_PATH);

    [TearDown]
    public void DeleteProgressFile() => File.Delete(CollectableProgressSyncService.LOCAL_SAVE_PATH);

    [Test]
    public void ACluePickedUpOpensInTheViewerAndIsRecorded()
    {
        Boot("Stage 1-5");
        // The drag ends on the stage's clue, which opens the viewer.
        Run("drag 0,0 1,0 1,1", "wait 1");

        var viewer = Menus.ManipulableClueMenu.instance;
        Assert.That(viewer.transform.parent, Is.EqualTo(Camera.main.transform));
        // The clue's graphics are a copy placed in the viewer, so the name carries Instantiate's
        // "(Clone)" suffix.
        var clue = viewer.GetComponentsInChildren<Transform>().Single(t => t.name == "graphics(Clone)");
        var turned = clue.rotation;
        // The mouse is pressed at (300, 300), held as it moves 100 pixels right over the next
        // frame, and then released. That drag must change the clue's rotation.
        Input.SetMouse(new Vector3(300, 300), true);
        FrameLoop.RunFrame();
        Input.SetMouse(new Vector3(400, 300), true);
        FrameLoop.RunFrame();
        Input.SetMouse(new Vector3(400, 300), false);
        Assert.That(clue.rotation, Is.Not.EqualTo(turned), "the finger turns it");
        // The clue's key is saved to the progress file as soon as it is picked up, before the
        // stage is finished.
        Assert.That(File.ReadAllText(CollectableProgressSyncService.LOCAL_SAVE_PATH), Is.EqualTo("clue 1-5"));

        // This closes the viewer, finishes the stage and quits to the menu.
        Run("click closeButton", "drag 1,1 2,1 2,2 2,3", "wait 2", "drag 2,2 2,3 2,4 3,4 4,4", "wait 1", "click quitButton", "wait 1");
        var inventory = ProjectContext.Instance.Container.Resolve<Inventory>();
        // Story levels start at build index 3, so level n is at index n + 2: Stage 1-5 is
        // levelIndex 7.
        Assert.That(inventory.stageData.Single(s => s.levelIndex == 7).clueFound);
    }

    [Test]
    public void TheTipsMenuShowsOnePageOfWhatCanBeFoundAndWrapsAround()
    {
        Boot();
        Run("click settingsButton", "click gameTipButton", "wait 1");
        string Shown() => Run("show AvailableCluesMenu");
        // The menu opens on the first tip. Previous from there wraps to the tenth, and Next wraps
        // back to the first.
        Assert.That(Shown(), Does.EndWith("showing: Tutorial 1 - Kill Zombies from Behind(Clone)"));

        Run("click previousButton", "wait 1");
        Assert.That(Shown(), Does.EndWith("showing: Tutorial 10 - Double action with collectables(Clone)"));
        Run("click nextButton", "wait 1");
        Assert.That(Shown(), Does.EndWith("showing: Tutorial 1 - Kill Zombies from Behind(Clone)"));
    }

    /// <summary>A save with the tutorials done and the first three stages finished, the clues of the first and third found.</summary>
    static void SaveCluesOfLevels1And3()
    {
        var saved = new Inventory(false) { tutorialGameMechanics = true, tutorialMenuNavigation = true };
        // Build indices 3 to 5 are chapter 1's levels 1 to 3. Each is finished, with the clue
        // found for every index but 4, which is level 2.
        for (int buildIndex = 3; buildIndex < 6; buildIndex++)
            saved.AddScoreData(new StageScoreData(buildIndex, true, buildIndex != 4, false));
        // This writes the same inventory.json that boot loads, the file CloudSaveTests call
        // InventoryPath.
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "inventory.json"), JsonUtility.ToJson(saved));
    }

    [Test]
    public void AChapterShowsItsNewClueBadgeUntilItsCluesMenuIsOpened()
    {
        SaveCluesOfLevels1And3();
        Boot();
        Run("click storyModeButton", "wait 1");

        // Two clues are found, levels 1 and 3, out of the eight stages of chapter 1.
        StringAssert.Contains("cluesFoundText \"02\", totalCluesText \"/08\"", Run("show Chapter 1"));
        Assert.That(Run("show Chapter 1/clueBadge"), Does.Contain("new clue"));
        // Chapter 2 has no found clue, so its badge object is not active. "show" prints "no active
        // object" for that.
        Assert.That(Run("show Chapter 2/clueBadge"), Does.StartWith("no active object"));

        // Opening the chapter's clues menu and going back marks its clues as seen, which hides the
        // badge.
        Run("click Chapter 1/showCluesButton", "back", "wait 1");
        Assert.That(Run("show Chapter 1/clueBadge"), Does.StartWith("no active object"));

        // What was seen stays seen after a restart; a new clue raises the badge again.
        FrameLoop.Reset();
        Boot();
        Run("click storyModeButton", "wait 1");
        Assert.That(Run("show Chapter 1/clueBadge"), Does.StartWith("no active object"));
        // Build index 6 is level 4, finished with its clue found, so chapter 1 has a clue not yet
        // seen.
        ProjectContext.Instance.Container.Resolve<Inventory>().AddScoreData(new StageScoreData(6, true, true, false));
        Run("back", "click storyModeButton", "wait 1");
        Assert.That(Run("show Chapter 1/clueBadge"), Does.Contain("new clue"));
    }

    [Test]
    public void TheCluesMenuHasAPageForEachFoundClue_HeadedByItsLevel()
    {
        SaveCluesOfLevels1And3();
        Boot();
        Run("click storyModeButton", "wait 1", "click Chapter 1/showCluesButton");
        var menu = ChapterCluesFoundMenu.instance;
        CollectionAssert.AreEqual(new[] { "Clue 1-1", "Clue 1-3" },
            menu.GetComponentsInChildren<ChapterClueDisplay>().Select(page => page.clueFile.titleText));
        string Header() => Run("show ChapterCluesFoundMenu(Clone)/chapterIndexText");
        StringAssert.Contains("Chapter 1 / Level 1", Header());

        // The "px" suffix gives screen pixels at height 500, rather than the cell coordinates used
        // by other drags.
        void Swipe(float fromX, float toX) => Run($"drag {fromX},500px {toX},500px");
        Swipe(600, 580);
        // The move from 600 to 580 covers 20 pixels, which counts as a tap and leaves the page
        // unchanged.
        StringAssert.Contains("Level 1", Header(), "a move of 20 pixels is a tap");
        Swipe(600, 200);
        // The second page's header reads Level 3 because it follows the stage of that page's clue,
        // not the page's position.
        StringAssert.Contains("Chapter 1 / Level 3", Header(), "the level of the page's stage, not the page's number");
        Swipe(600, 200);
        StringAssert.Contains("Level 3", Header(), "no page past the last");
        Swipe(200, 600);
        StringAssert.Contains("Chapter 1 / Level 1", Header());

        // Shown again, for chapter 2, while it is open: only that chapter's pages, headed by their level.
        var inventory = ProjectContext.Instance.Container.Resolve<Inventory>();
        inventory.AddScoreData(new StageScoreData(12, true, true, false));
        // Build index 12 is chapter 2's level 2, since chapter 1 covers indices 3 to 10. Show is
        // called again while the menu is open and replaces its pages with that chapter's.
        ChapterCluesFoundMenu.Show(ProjectContext.Instance.Container.Resolve<ApplicationSetup.Stages.AllStages>().chapters[1], inventory);
        FrameLoop.RunFrame();
        CollectionAssert.AreEqual(new[] { "Clue 2-2" }, menu.GetComponentsInChildren<ChapterClueDisplay>().Select(page => page.clueFile.titleText));
        StringAssert.Contains("Chapter 2 / Level 2", Header());
    }
}
