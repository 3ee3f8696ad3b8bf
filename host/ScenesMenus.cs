using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The menu prefabs that a scene's MenuManager holds: what a prefab places beyond the blanks that the
/// Unity stand-in gives (components on its children, the length of its arrays), with a label on the art
/// whose state a player reads (a lock, a skull, a report line), so that `show` tells it.
/// </summary>
public static partial class Scenes
{
    static void MainMenuPrefabs(MenuManager manager)
    {
        var stagesMenu = Prefab<StagesMenu>("StagesMenu");
        Child<Button>(stagesMenu, "closeButton").gameObject.AddComponent<CanvasGroup>();
        var chapter = Prefab<ChapterDisplay>("ChapterDisplay");
        chapter.gameObject.AddComponent<Animator>();
        Set(stagesMenu, "chapterDisplayPrefab", chapter);
        var stage = Prefab<StageDisplay>("Stage");
        Child<TextMeshProUGUI>(stage, "levelNumberText");
        Label(Child<Image>(stage, "lockImage").gameObject, "locked");
        Set(stage, "skulls", Labels(stage, "skull", "skull", "skull"));
        Set(chapter, "stageDisplayPrefab", stage);
        var hardcore = Prefab<HardcoreStageDisplay>("Hardcore stage");
        Label(Child<Image>(hardcore, "lockImage").gameObject, "locked");
        Set(chapter, "hardcoreStageDisplayPrefab", hardcore);

        var report = Prefab<StageReportMenu>("StageReportMenu");
        Child<TextMeshProUGUI>(report, "levelTitleText");
        Label(Child<Transform>(report, "levelFinishLineGo").gameObject, "finished");
        Label(Child<Transform>(report, "clueFoundLineGo").gameObject, "clue found");
        Label(Child<Transform>(report, "allEnemiesDeadLineGo").gameObject, "all enemies killed");
        Set(report, "skulls", Labels(report, "skull", "skull", "skull"));

        var prison = Prefab<Menus.PrisionAvailableMenu>("PrisionAvailableMenu");
        Label(Make("image", prison.transform), "the prison chapter is out");

        var languages = Prefab<LanguagesMenu>("LanguagesMenu");
        languages.languageButtonPrefab = Prefab<Button>("languageButton");
        Make("Text", languages.languageButtonPrefab.transform).AddComponent<TextMeshProUGUI>();

        manager.menuPrefabs.AddRange(new Menu[] { stagesMenu, report, prison, languages });
        CluePrefabs(manager, chapter);
    }

    /// <summary>A prefab asset: a root that is never woken itself, holding the component.</summary>
    static T Prefab<T>(string name) where T : Component =>
        new GameObject(name) { isPrefabAsset = true }.AddComponent<T>();

    static void Label(GameObject art, string text)
    {
        var label = Make(art.name, art.transform).AddComponent<TextMeshProUGUI>();
        label.text = text;
    }

    static GameObject[] Labels(Component owner, params string[] texts)
    {
        var objects = new GameObject[texts.Length];
        for (int i = 0; i < texts.Length; i++)
            Label(objects[i] = Make(texts[i] + " " + (i + 1), owner.transform), texts[i]);
        return objects;
    }
}
