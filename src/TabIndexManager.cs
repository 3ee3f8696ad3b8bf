using System;
using System.Collections.Generic;
using DG.Tweening;
using Extensions;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One tab button per page of the stages menu: a press selects the tab and reports it, a tab may
/// carry a badge until its condition is met, and the bar fades in and out.
/// </summary>
public class TabIndexManager : MonoBehaviour
{
    [SerializeField] private Button tabPrefab;
    [SerializeField] private Transform tabsContainer;

    private readonly List<Button> tabs = new List<Button>();

    public event Action<int> OnSelectedIndexChanged;

    public void CreateTabs(int count)
    {
        for (int i = 0; i < count; i++)
        {
            int index = i;
            var tab = Instantiate(tabPrefab, tabsContainer, false);
            tab.name = "Tab " + (i + 1);
            tab.onClick.AddListener(() => SelectTab(index));
            tabs.Add(tab);
        }
    }

    /// <summary>
    /// Shows a badge on the tab until hideWhen turns true.
    /// </summary>
    public void EnableNotification(int tabIndex, Func<bool> hideWhen)
    {
        var badge = new GameObject("Notification");
        badge.transform.SetParent(tabs[tabIndex].transform, false);
        Observable.EveryUpdate()
            .First(_ => hideWhen())
            .Subscribe(_ => badge.SetActive(false))
            .AddTo(this);
    }

    public void SelectTab(int index)
    {
        SelectTab_NoEvent(index);
        OnSelectedIndexChanged?.Invoke(index);
    }

    public void SelectTab_NoEvent(int index)
    {
        // The selected tab is the one that cannot be pressed.
        for (int i = 0; i < tabs.Count; i++)
            tabs[i].interactable = i != index;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        gameObject.GetOrAddComponent<CanvasGroup>().DOFade(1f, 0.25f);
    }

    public void Hide()
    {
        gameObject.GetOrAddComponent<CanvasGroup>().DOFade(0f, 0.25f).OnComplete(() => gameObject.SetActive(false));
    }
}
