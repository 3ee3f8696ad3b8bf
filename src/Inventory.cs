/*
 * Holds the player's saved state in serialized fields: life, money, bullets, stage scores,
 * unlocked chapters, tutorial and daily-reward flags. Property setters update a field, push the
 * new value to a UniRx subject for life, money, bullets and pistol, and then call AutoSave.
 * AutoSave raises OnSave when autoSave is true, so persistence is done by whoever subscribes to
 * OnSave, not by this class. Editing a field in the Odin inspector also pushes into the matching
 * subject, but that path skips the setter and so never saves.
 */
using HardcoreMode;
using Newtonsoft.Json;
using Sirenix.OdinInspector;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using Zenject;

[Serializable]
public class Inventory : IInventory
{
    /// <summary>
    /// OnValueChanged together with Delayed fires the subject only once an inspector edit is
    /// committed, not on every keystroke.
    /// </summary>
    [OnValueChanged(nameof(InvokeLifeSubject))]
    [Delayed]
    public int m_life = 3;
    [OnValueChanged(nameof(InvokeMoneySubject))]
    [Delayed]
    public int m_money;

    [OnValueChanged(nameof(InvokeBulletsSubject))]
    [Delayed]
    public int m_bullets;

    [ListDrawerSettings(Expanded = false)]
    [SerializeField]
    List<StageScoreData> m_stageData;

    [ListDrawerSettings(Expanded = false)]
    [SerializeField]
    List<HardcoreScoreData> m_hardcoreStageData;

    [SerializeField]
    string m_lastDailyReward;

    [SerializeField] private bool m_gotPistol;

    [SerializeField] private int m_dailyRewardCount;

    [SerializeField] private bool m_infiniteLives;

    [SerializeField] private bool m_tutorial_GameMechanics;
    [SerializeField] private bool m_tutorial_MenuNavigation;
    [SerializeField] private List<int> m_purchacedChapters = new List<int>();

    readonly Subject<int> lifeSubject;
    readonly Subject<int> moneySubject;
    readonly Subject<int> bulletsSubject;
    readonly Subject<bool> gotPistolSubject;

    public event Action OnSave;

    public const string DefaultPlayerPrefsKey = "inventory";

    /// <summary>
    /// Setting this to false lets a caller make many changes without a save each time. The caller
    /// then calls Save once at the end.
    /// </summary>
    [NonSerialized] // this is not saved
    public bool autoSave = true;

    public bool tutorialGameMechanics
    {
        get => m_tutorial_GameMechanics;
        set
        {
            m_tutorial_GameMechanics = value;
            AutoSave();
        }
    }
    public bool tutorialMenuNavigation
    {
        get => m_tutorial_MenuNavigation;
        set
        {
            m_tutorial_MenuNavigation = value;
            AutoSave();
        }
    }
    public int dailyRewardCount
    {
        get => m_dailyRewardCount;
        set
        {
            m_dailyRewardCount = value;
            AutoSave();
        }
    }

    /// <summary>
    /// A missing or unparsable stored string reads back as DateTime.Now, so a fresh save looks as
    /// if a reward was just given. The setter stores ToString text, which keeps seconds but drops
    /// milliseconds.
    /// </summary>
    public DateTime lastDailyReward
    {
        get => DateTime.TryParse(m_lastDailyReward, out DateTime date) ? date : DateTime.Now;
        set
        {
            m_lastDailyReward = value.ToString();
            AutoSave();
        }
    }
    /// <summary>
    /// The getter returns a copy, so changing the array does not change the inventory. The setter
    /// replaces the list without an event or AutoSave.
    /// </summary>
    public StageScoreData[] stageData
    {
        get => m_stageData.ToArray();
        set
        {
            m_stageData = new List<StageScoreData>(value);
        }
    }

    public HardcoreScoreData[] hardcoreStageData
    {
        get => m_hardcoreStageData.ToArray();

        set =>
            m_hardcoreStageData = new List<HardcoreScoreData>(value);
    }


    /// <summary>
    /// Equal values return early with no event and no save. There is no lower bound, so SpendBullet
    /// can drive the count negative.
    /// </summary>
    public int bullets
    {
        get => m_bullets;
        set
        {
            if (value == m_bullets) return;

            m_bullets = value;
            bulletsSubject.OnNext(value);
            AutoSave();
        }
    }
    /// <summary>
    /// With infinite lives on, reads always give 999 and writes are ignored. For example, life -= 1
    /// tries to set 998, which is discarded, so m_life and the subject stay untouched.
    /// </summary>
    public int life
    {
        get => hasInfiniteLives ? 999 : m_life;

        set
        {
            if (hasInfiniteLives || value == m_life) return;

            m_life = value;
            lifeSubject.OnNext(value);
            AutoSave();
        }
    }

    public int money
    {
        get => m_money;
        set
        {
            if (value == m_money) return;
            m_money = value;
            moneySubject.OnNext(value);
            AutoSave();
        }
    }

    public bool gotPistol
    {
        get => m_gotPistol;
        set
        {
            if (m_gotPistol == value)
                return;

            m_gotPistol = value;
            gotPistolSubject.OnNext(value);
            AutoSave();
        }
    }

    /// <summary>
    /// Toggling this emits nothing on lifeSubject, so subscribers keep the last real life value
    /// even though the getter now reports 999.
    /// </summary>
    public bool hasInfiniteLives
    {
        get => m_infiniteLives;
        set
        {
            m_infiniteLives = value;
            AutoSave();
        }
    }

    public int[] purchacedChapter => m_purchacedChapters.ToArray();

    /// <summary>
    /// Parameterless constructor used for Zenject injection; it chains to the full constructor with
    /// autoSave on.
    /// </summary>
    [Inject]
    public Inventory() : this(null, true)
    {
    }
    public Inventory(bool autoSave) : this(null, autoSave)
    {
    }
    [Obsolete]
    public Inventory(string playerPrefsKey = null, bool autoSave = true)
    {
        this.autoSave = autoSave;

        m_stageData = new List<StageScoreData>();
        m_hardcoreStageData = new List<HardcoreScoreData>();

        lifeSubject = new Subject<int>();
        moneySubject = new Subject<int>();
        bulletsSubject = new Subject<int>();
        gotPistolSubject = new Subject<bool>();
    }
    /// <summary>
    /// Keeps one entry per levelIndex and replaces it only for a strictly higher score. Stored 120
    /// with new 100 or 120 keeps the old entry, yet AutoSave still runs.
    /// </summary>
    public void AddScoreData(StageScoreData scoreData)
    {
        int index = m_stageData.FindIndex(s => s.levelIndex == scoreData.levelIndex);

        if (index >= 0)
        {
            if (scoreData.score > m_stageData[index].score)
                m_stageData[index] = scoreData;
        }
        else
        {
            m_stageData.Add(scoreData);
        }

        AutoSave();
    }
    /// <summary>
    /// Keeps one entry per levelBuildIndex. The incoming data is passed to Merge first and the
    /// stored data second.
    /// </summary>
    public void AddScoreData(HardcoreScoreData hardcoreScoreData)
    {
        int index = m_hardcoreStageData.FindIndex(s => s.levelBuildIndex == hardcoreScoreData.levelBuildIndex);

        if (index >= 0)
        {
            var storedScoreData = m_hardcoreStageData[index];

            // Mescla os dados, mantendo os melhores valores de cada categoria
            m_hardcoreStageData[index] = HardcoreScoreData.Merge(hardcoreScoreData, storedScoreData);

        }
        else
        {
            m_hardcoreStageData.Add(hardcoreScoreData);
        }

        AutoSave();
    }

    /// <summary>
    /// A chapter already in the list is ignored and nothing is saved.
    /// </summary>
    public void AddNewPurchacedChapter(int chapterIndex)
    {
        if (m_purchacedChapters.Contains(chapterIndex))
        {
            return;
        }
        m_purchacedChapters.Add(chapterIndex);
        AutoSave();
    }

    private void AutoSave()
    {
        if (autoSave)
            Save();
    }

    [Button(ButtonSizes.Small)]
    public void Save()
    {
        if (OnSave != null) OnSave();
    }

    /// <summary>
    /// Marked obsolete as an error, so any call fails to compile. A missing key yields a default
    /// inventory, otherwise JsonUtility fills one from the stored JSON.
    /// </summary>
    [Obsolete("",true)]
    public static Inventory Load(string playerPrefsKey = DefaultPlayerPrefsKey)
    {
        if (!PlayerPrefs.HasKey(playerPrefsKey))
        {
            return new Inventory(playerPrefsKey);
        }
        var json = PlayerPrefs.GetString(playerPrefsKey);

        Debug.Log("Inventario inicializado: " + json);
        return JsonUtility.FromJson<Inventory>(json);
    }

    /// <summary>
    /// These go through the properties, so they raise change events and AutoSave. Neither sign nor
    /// balance is checked.
    /// </summary>
    public void AddMoney(int amount)
    {
        money += amount;
    }

    public void SpendMoney(int amount)
    {
        money -= amount;
    }

    public void AddBullet(int amount)
    {
        bullets += amount;
    }

    public void SpendBullet(int amount)
    {
        bullets -= amount;
    }

    /// <summary>
    /// Subjects do not replay, so a new subscriber gets nothing until the next change.
    /// </summary>
    public IObservable<int> LifeAsObservable() => lifeSubject;
    public IObservable<int> MoneyAsObservable() => moneySubject;
    public IObservable<int> BulletsAsObservable() => bulletsSubject;
    public IObservable<bool> GotPistolAsObservable() => gotPistolSubject;

    /// <summary>
    /// Called by Odin's OnValueChanged for inspector edits only.
    /// </summary>
    void InvokeLifeSubject(int newLife)
    {
        lifeSubject.OnNext(newLife);
    }
    void InvokeMoneySubject(int newMoney)
    {
        moneySubject.OnNext(newMoney);
    }
    void InvokeBulletsSubject(int newBullets)
    {
        bulletsSubject.OnNext(newBullets);
    }
}
