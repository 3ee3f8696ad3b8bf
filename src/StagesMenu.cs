/*
 * Shows one ChapterDisplay per chapter as a stack of pages. The pages are navigated through a tab
 * bar, NextTab/PreviousTab or vertical swipes. Show opens the menu and stores a starting page and
 * game mode on the instance, and Start reads them when it runs. Start builds the displays, fires
 * the hardcore signal, and then either jumps to the page or plays a staggered entry. Moving
 * forward plays exit animations on the pages being passed, and moving back replays their entry, so
 * currentPage is the only navigation state.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ApplicationSetup.Stages;
using DG.Tweening;
using Renbevan.LocalizationTool;
using Sirenix.OdinInspector;
using Sirenix.Utilities;
using TMPro;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;
using Menus;

public class StagesMenu : Menu<StagesMenu>
{
    [Header("Chapter display")]
    [SerializeField] private ChapterDisplay chapterDisplayPrefab;
    [SerializeField] private Transform chapterDisplayContainer;

    [Space]
    [SerializeField] private Transform rootCanvasTransform;
    [SerializeField] private TabIndexManager tabIndexManagerPrefab;

    [Header("Sound effects")]
    [SerializeField] private AudioSystem.AudioGroup nextPageSound;

    [Header("Actions")]
    [SerializeField] private Button closeButton;

    public List<ChapterDisplay> instantiatedChapters = new List<ChapterDisplay>();
    public int currentPage;

    /// <summary>
    /// The viewport position of the last press, compared with the release position to detect a
    /// swipe.
    /// </summary>
    private Vector2 init;

    /// <summary>
    /// A value of -1 means no starting page was requested, so Start plays the staggered entry
    /// instead.
    /// </summary>
    public int initialPage = -1;
    public GameMode initialGameMode;

    [Inject] private AllStages allStages;
    [Inject] private DiContainer container;
    [Inject] private Inventory inventory;
    [Inject] private HardcoreModeChangedSignal hardcoreModeChanged;

    private TabIndexManager tabIndexManager;

    private IEnumerator Start()
    {
        // Removes any chapter displays already present in the hierarchy before the real ones are
        // created from the prefab.
        GetComponentsInChildren<ChapterDisplay>(true).ForEach(cd => Destroy(cd.gameObject));

        closeButton.onClick.AddListener(Close);

        var closeButtonCanvasGroup = closeButton.GetComponent<CanvasGroup>();
        closeButtonCanvasGroup.alpha = 0;

        closeButtonCanvasGroup.DOFade(1, 0.25f)
            .SetDelay(0.25f);

        InstantiateChapters();

        // initialGameMode still holds the mode passed to Show here, because InstantiateChapters
        // has just read it. It is then reset to History.
        hardcoreModeChanged.Fire(initialGameMode == GameMode.Hardcore);
        initialGameMode = GameMode.History;

        // When hardcore mode is switched on while the current chapter has any stage whose clue was
        // not found, a localized notification is shown. The signal fired above happens before this
        // subscription exists.
        hardcoreModeChanged.AsObservable
            .Where(isHardcoreMode => isHardcoreMode && instantiatedChapters[currentPage].chapter.stages.Any(stage => !stage.GetScoreData(inventory).clueFound))
            .Subscribe(_ => SimpleNotificationMenu.Show(LocalizationService.GetString("Hardcore/need all clues")))
            .AddTo(this);

        // The tab bar is created under the root canvas, not under this menu, so the close
        // animation hides it explicitly.
        tabIndexManager = Instantiate(tabIndexManagerPrefab, rootCanvasTransform, false);
        tabIndexManager.CreateTabs(instantiatedChapters.Count);
        tabIndexManager.OnSelectedIndexChanged += SelectTab;

        // Chapter index 4 gets a notification badge on its tab. The predicate tells the tab
        // manager when to clear it, which is once the chapter is purchased.
        if (ShowPrisionNotification()) tabIndexManager.EnableNotification(4, () => !ShowPrisionNotification());

        if (initialPage >= 0)
        {
            // currentPage starts at 0, so jumping to page 2 plays the exit animation on chapters 0
            // and 1, leaving chapter 2 visible.
            SelectTab(initialPage);
            tabIndexManager.SelectTab(initialPage);
            tabIndexManager.Show();
            initialPage = -1;
        }
        else
        {
            tabIndexManager.SelectTab(0);
            tabIndexManager.Show();
            
            instantiatedChapters.ForEach(chapterDisplay => chapterDisplay.gameObject.SetActive(false));

            // The delays add up. With 4 chapters the waits are 0, 0.05, 0.10 and 0.15 seconds, so
            // the first chapter appears 0.30 s after the last one.
            int count = 0;
            for (int i = instantiatedChapters.Count - 1; i >= 0; i--)
            {
                yield return new WaitForSeconds(count * 0.05f); // Stagger effect
                instantiatedChapters[i].gameObject.SetActive(true);
                instantiatedChapters[i].RunEnterAnimation();
                count ++;
            }
        }
    }

    public override void MyUpdate()
    {
        // Touch input takes priority and only the first touch is read. Mouse input is used only
        // when there are no touches.
        if (Input.touchCount > 0)
        {
            Touch t = Input.GetTouch(0);
               
            switch (t.phase)
            {
                case TouchPhase.Began:
                    init = Camera.main.ScreenToViewportPoint(t.position);
                    break;
                
                    
                case TouchPhase.Ended:
                    CalculateSwype(t.position);
                    break;
            }
        }
        else
        {
            if (Input.GetMouseButtonDown(0))
            {
                init = Camera.main.ScreenToViewportPoint(Input.mousePosition);
            }
            if (Input.GetMouseButtonUp(0))
            {
                CalculateSwype(Input.mousePosition);
            }
        }
    }

    public static void Show(int initialPage, GameMode gameMode)
    {
        Open();
        instance.initialPage = initialPage;
        instance.initialGameMode = gameMode;
    }

    public static void Hide() => Close();

    protected override void RunCloseAnimation(System.Action onCompleted)
    {
        // Disables this component before the exit animations start.
        enabled = false;

        closeButton.GetComponent<CanvasGroup>().DOFade(0, 0.25f);
        tabIndexManager.Hide();
        
        instantiatedChapters.ForEach(c => c.RunExitAnimation());
        // The fixed one-second timer gives the chapter exit animations time to play before the
        // menu manager closes the menu. The timer is tied to this object.
        Observable.Timer(System.TimeSpan.FromSeconds(1))
            .Subscribe(_ => onCompleted?.Invoke())
            .AddTo(this);
    }

    private void CalculateSwype(Vector2 endPoint)
    {
        // init stays Vector2.zero until the first press, so a release with no recorded press is
        // ignored.
        if (init == Vector2.zero) return;
        
        Vector2 final = Camera.main.ScreenToViewportPoint(endPoint);
        float distance = Vector2.Distance(init, final);
        
        Vector2 direction = final - init;

        // Distance is measured in viewport units, so a swipe must cover a fifth of the screen. For
        // example, a press at (0.5, 0.3) released at (0.5, 0.6) gives a distance of 0.3 with a
        // positive y, which calls NextTab. A downward swipe calls PreviousTab.
        bool canSwype = distance >= .2f;
        bool isUpward = direction.y > 0;


        if (!canSwype) return;
        if (isUpward) NextTab();
        else PreviousTab();
    }

    private void InstantiateChapters()
    {
        var allStagesArray = allStages.chapters.SelectMany(c => c.stages).OrderBy(s => s.buildIndex).ToArray();
        // The target is the first stage, in build-index order, that is not completed. If every
        // stage is completed it falls back to the last stage.
        var targetStage = allStagesArray.FirstOrDefault(stage => !stage.IsCompleted(inventory)) ?? allStagesArray.Last();

        // Displays are created from the last chapter to the first, so chapter 0 is the last
        // sibling in the container. Reversing the list afterwards makes instantiatedChapters[i]
        // match chapters[i]. With 3 chapters the list goes from [2,1,0] to [0,1,2].
        for (int i = allStages.chapters.Length - 1; i >= 0; i--)
        {
            var display = Instantiate(chapterDisplayPrefab, chapterDisplayContainer, false);
            container.Inject(display);
            instantiatedChapters.Add(display);
            display.Constructor(allStages.chapters[i], inventory, i, targetStage);
        }
        
        instantiatedChapters.Reverse();
        instantiatedChapters.ForEach(display =>
        {
            if (initialGameMode == GameMode.Hardcore)
                display.SetHardcoreMode();
            else 
                display.SetHistoryMode();
        });
    }

    [ButtonGroup("tabs")]
    public void NextTab()
    {
        int targetPage = currentPage + 1;
        // Wraps around. Moving past the last page selects page 0, and SelectTab then replays the
        // entry animation on every earlier page.
        if (targetPage >= instantiatedChapters.Count)
            targetPage = 0;
        
        SelectTab(targetPage);
        // SelectTab has already run, so only the tab bar's highlight is updated here.
        tabIndexManager.SelectTab_NoEvent(targetPage);
    }

    [ButtonGroup("tabs")]
    public void PreviousTab()
    {
        int targetPage = currentPage - 1;
        if (targetPage < 0)
            targetPage = instantiatedChapters.Count - 1;
        
        SelectTab(targetPage);
        tabIndexManager.SelectTab_NoEvent(targetPage);
    }
    
    public void SelectTab(int targetPage)
    {
        if (targetPage > currentPage)
        {
            // Moving from page 1 to page 3 runs exit animations on chapters 1 and 2. Moving from 3
            // back to 1 runs entry animations on those same two chapters. If the target equals
            // currentPage, Take(0) animates nothing, but the sound still plays.
            instantiatedChapters.Skip(currentPage).Take(targetPage - currentPage).ForEach(c => c.RunExitAnimation());
        }
        else
        {
            instantiatedChapters.Skip(targetPage).Take(currentPage - targetPage).ForEach(c => c.RunEnterAnimation());
        }

        currentPage = targetPage;
        nextPageSound.Play();
    }

    private bool ShowPrisionNotification()
    {
        // Returns true while the chapter at index 4 is not purchased. This requires at least five
        // chapters.
        return !allStages.chapters[4].HasPlayerPurchaced(inventory);
    }
}
