using Menus.MainMenu.Clues;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

/// <summary>
/// The clue parts of the main menu's prefabs: the chapter card's new-clue badge, shown while its
/// animator's "hasClue" is on, and the chapter clues menu, whose pages scroll in its container.
/// </summary>
public static partial class Scenes
{
    static void CluePrefabs(MenuManager manager, ChapterDisplay chapter)
    {
        var showBadge = ScriptableObject.CreateInstance<ShowWhileInState>();
        showBadge.child = "clueBadge";
        showBadge.text = "new clue";
        chapter.GetComponent<Animator>().AddState("new clue", "", 0, "hasClue", showBadge);

        var clues = Prefab<ChapterCluesFoundMenu>("ChapterCluesFoundMenu");
        var scroll = Child<HorizontalScrollSnap>(clues, "scrollController");
        var pages = Make("cluesContainer", scroll.transform).AddComponent<RectTransform>();
        scroll.GetComponent<ScrollRect>().content = pages;
        Set(clues, "cluesContainer", pages);
        Set(clues, "chapterClueDisplayPrefab", Prefab<ChapterClueDisplay>("ChapterClueDisplay"));
        manager.menuPrefabs.Add(clues);
    }

    /// <summary>
    /// The art of an animator state: a labelled child of that name (made when first shown, so it comes
    /// after the card's texts), shown while the state plays.
    /// </summary>
    sealed class ShowWhileInState : StateMachineBehaviour
    {
        public string child, text;

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            var art = animator.transform.Find(child);
            if (art == null)
                Label((art = Make(child, animator.transform).transform).gameObject, text);
            art.gameObject.SetActive(true);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) =>
            animator.transform.Find(child).gameObject.SetActive(false);
    }
}
