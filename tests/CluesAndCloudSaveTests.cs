using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using NUnit.Framework;
using Services.SyncServices;
using UnityEngine;
using UnityEngine.SceneManagement;
using Zenject;

/// <summary>
/// Cloud save: the inventory and the clue progress load from the first source that holds them
/// (PlayerPrefs, the local file, the cloud store once it initializes) and save to the file and the store.
/// </summary>
public class CloudSaveTests : GameFixture
{
    static string StorePath => Path.Combine(Application.persistentDataPath, "CloudServices.json");
    static string InventoryPath => Path.Combine(Application.persistentDataPath, "inventory.json");
    // Fixed for the process, as persistentDataPath is on a device: cleared around each test.
    static string ProgressPath => CollectableProgressSyncService.LOCAL_SAVE_PATH;

    readonly List<string> errors = new List<string>();
    DiContainer container;

    [SetUp]
    public void ClearProgressFile()
    {
        File.Delete(ProgressPath);
        errors.Clear();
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

    void Boot()
    {
        container = ProjectContext.Instance.Container;
        SceneManager.LoadScene(2);
        RunUntil(() => container.Resolve<InventorySyncService>().hasInitialized
                       && container.Resolve<CollectableProgressSyncService>().hasInitialized);
    }

    Inventory inventory => container.Resolve<Inventory>();
    List<string> progress => container.Resolve<CollectableProgress>().keyList;
    static JObject Store() => JObject.Parse(File.ReadAllText(StorePath));

    [Test]
    public void ANewDeviceTakesTheCloudSaveAndSavesBackToIt()
    {
        File.WriteAllText(StorePath, "{\"inventory\":\"{\\\"m_money\\\":250,\\\"m_stageData\\\":[{\\\"levelIndex\\\":3,\\\"finished\\\":true,\\\"clueFound\\\":true}]}\","
                                     + "\"collectableProgress\":[\"clue Stage 1-1\"]}");
        Boot();

        Assert.AreEqual(250, inventory.money);
        Assert.IsTrue(inventory.stageData.Single().clueFound);
        CollectionAssert.AreEqual(new[] { "clue Stage 1-1" }, progress);

        inventory.AddMoney(10);
        container.Resolve<CollectableProgress>().StoreKey("clue Stage 1-2");

        Assert.AreEqual(260, JObject.Parse((string)Store()["inventory"])["m_money"].Value<int>());
        Assert.AreEqual(260, JObject.Parse(File.ReadAllText(InventoryPath))["m_money"].Value<int>());
        CollectionAssert.AreEqual(new[] { "clue Stage 1-1", "clue Stage 1-2" }, Store()["collectableProgress"].ToObject<string[]>());
        Assert.AreEqual("clue Stage 1-1|clue Stage 1-2", File.ReadAllText(ProgressPath));
    }

    [TestCase(true, TestName = "The legacy PlayerPrefs save comes first, moves to the file and the store")]
    [TestCase(false, TestName = "An empty legacy save falls through to the local file, which wins over the store")]
    public void TheFirstSourceThatHoldsTheSaveWins(bool legacySaved)
    {
        PlayerPrefs.SetString("inventory", legacySaved ? "{\"m_money\":1}" : "");
        if (legacySaved)
            PlayerPrefs.SetString("collectableProgress", "a|b");
        File.WriteAllText(InventoryPath, "{\"m_money\":2}");
        File.WriteAllText(ProgressPath, "c");
        File.WriteAllText(StorePath, "{\"inventory\":\"{\\\"m_money\\\":3}\",\"collectableProgress\":[\"d\"]}");
        Boot();

        Assert.AreEqual(legacySaved ? 1 : 2, inventory.money);
        CollectionAssert.AreEqual(legacySaved ? new[] { "a", "b" } : new[] { "c" }, progress);
        Assert.AreEqual(!legacySaved, PlayerPrefs.HasKey("inventory"), "an empty legacy value stays");
        Assert.IsFalse(PlayerPrefs.HasKey("collectableProgress"));
        Assert.AreEqual(legacySaved ? 1 : 3, JObject.Parse((string)Store()["inventory"])["m_money"].Value<int>());
        Assert.AreEqual(legacySaved ? 1 : 2, JObject.Parse(File.ReadAllText(InventoryPath))["m_money"].Value<int>());
    }

    [TestCase("{\"inventory\": ", TestName = "A broken store is reported and the game goes on with the defaults")]
    [TestCase(null, TestName = "A missing store is an empty one, made by the first save")]
    public void WithoutAStoreTheDefaultsStay(string storeText)
    {
        if (storeText != null)
            File.WriteAllText(StorePath, storeText);
        Boot();

        Assert.AreEqual(3, inventory.life);
        Assert.AreEqual(0, inventory.money);
        CollectionAssert.IsEmpty(progress);
        if (storeText != null)
            CollectionAssert.IsSupersetOf(errors, new[] { "Erro ao inicializar CloudSave", "Erro ao inicializar cloud save" });
        else
            CollectionAssert.IsEmpty(errors);

        inventory.AddMoney(5);
        Assert.AreEqual(5, JObject.Parse((string)Store()["inventory"])["m_money"].Value<int>());
    }

    [Test]
    public void TheOlderCloudProgressIsAJsonString()
    {
        File.WriteAllText(StorePath, "{\"collectableProgress\":\"{\\\"keyList\\\":[\\\"a\\\",\\\"b\\\"]}\"}");
        Boot();

        CollectionAssert.AreEqual(new[] { "a", "b" }, progress);
        CollectionAssert.AreEqual(new[] { "a", "b" }, Store()["collectableProgress"].ToObject<string[]>());
    }

    [Test]
    public void LegacyClueKeysJoinTheProgressOnce()
    {
        string first = CollectableMigration.legacyKeys[0], last = CollectableMigration.legacyKeys.Last();
        PlayerPrefs.SetInt(first, 1);
        PlayerPrefs.SetInt(last, 1);
        File.WriteAllText(ProgressPath, "found|" + last);
        Boot();

        CollectionAssert.AreEqual(new[] { "found", last, first }, progress);
        Assert.IsFalse(PlayerPrefs.HasKey(first) || PlayerPrefs.HasKey(last));
        Assert.AreEqual("found|" + last + "|" + first, File.ReadAllText(ProgressPath));
        CollectionAssert.AreEqual(progress, Store()["collectableProgress"].ToObject<string[]>());
    }
}
