using System;
using System.Collections.Generic;
using System.Linq;
using ApplicationSetup.Stages;
using UniRx;
using UnityEngine;

/// <summary>
/// The "new clue" badge of each chapter: on while the chapter has a found clue the player has not
/// looked at in its clues menu. The clues already seen are kept in PlayerPrefs.
/// </summary>
public class ClueNotification
{
    const string SEEN_KEY = "clueNotification.seen";

    private readonly Inventory inventory;
    private readonly AllStages allStages;
    private readonly Subject<int> dismissed = new Subject<int>();

    public ClueNotification(Inventory inventory, AllStages allStages)
    {
        this.inventory = inventory;
        this.allStages = allStages;
    }

    public IObservable<int> OnNotificationDismissObservable => dismissed;

    public bool HasNotificationFor(int chapterIndex)
    {
        var seen = LoadSeen();
        return FoundClues(chapterIndex).Any(buildIndex => !seen.Contains(buildIndex));
    }

    public void DismissNotificationFor(int chapterIndex)
    {
        var seen = LoadSeen();
        seen.UnionWith(FoundClues(chapterIndex));
        PlayerPrefs.SetString(SEEN_KEY, string.Join(",", seen));
        dismissed.OnNext(chapterIndex);
    }

    private IEnumerable<int> FoundClues(int chapterIndex)
    {
        return allStages[chapterIndex].stages
            .Where(stage => stage.GetScoreData(inventory).clueFound)
            .Select(stage => stage.buildIndex);
    }

    private static HashSet<int> LoadSeen()
    {
        return new HashSet<int>(PlayerPrefs.GetString(SEEN_KEY, "")
            .Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(int.Parse));
    }
}
