using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Keeps the open menus as a stack: creates menus through the scene container so they are
/// injected, hides the ones under a menu that asks for it, and updates and sends back presses to
/// the menu on top.
/// </summary>
public class MenuManager : MonoBehaviour
{
    /// <summary>The menus that are made from a prefab; the others are made blank.</summary>
    public List<Menu> menuPrefabs = new List<Menu>();

    [Inject] private DiContainer container;
    [Inject] private MenuStateChangedSignal menuStateChangedSignal;

    private readonly List<Menu> menuStack = new List<Menu>();
    private readonly Subject<Menu> menuClosed = new Subject<Menu>();

    public static MenuManager instance { get; private set; }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    /// <summary>
    /// Makes the menu from its prefab, or on a new object, under this one; it is injected before it wakes.
    /// </summary>
    public T CreateInstance<T>() where T : Menu
    {
        var prefab = menuPrefabs.OfType<T>().FirstOrDefault();
        if (prefab != null)
            return container.InstantiatePrefab(prefab, Vector3.zero, Quaternion.identity, transform).GetComponent<T>();
        var menuObject = new GameObject(typeof(T).Name);
        menuObject.SetActive(false);
        menuObject.transform.SetParent(transform, false);
        var menu = menuObject.AddComponent<T>();
        container.Inject(menu);
        menuObject.SetActive(true);
        return menu;
    }

    public void OpenMenu(Menu menu)
    {
        if (menu.DisableMenusUnderneath)
        {
            for (int i = menuStack.Count - 1; i >= 0; i--)
            {
                menuStack[i].gameObject.SetActive(false);
                if (menuStack[i].DisableMenusUnderneath)
                    break;
            }
        }

        menuStack.Remove(menu);
        menuStack.Add(menu);
        menuStateChangedSignal.Fire(menu, true);
    }

    /// <summary>
    /// Removes the menu from the stack, destroys or hides it, and shows again what it had hidden.
    /// </summary>
    public void CloseMenu(Menu menu)
    {
        if (!menuStack.Remove(menu))
        {
            Debug.LogErrorFormat("{0} cannot be closed because it is not open", menu.GetType());
            return;
        }

        if (menu.DestroyWhenClosed)
            Destroy(menu.gameObject);
        else
            menu.gameObject.SetActive(false);

        for (int i = menuStack.Count - 1; i >= 0; i--)
        {
            menuStack[i].gameObject.SetActive(true);
            if (menuStack[i].DisableMenusUnderneath)
                break;
        }

        menuStateChangedSignal.Fire(menu, false);
        menuClosed.OnNext(menu);
    }

    public IObservable<Menu> OnMenuClosedAsObservable() => menuClosed;

    public void OnBackPressed()
    {
        if (menuStack.Count > 0)
            menuStack[menuStack.Count - 1].OnBackPressed();
    }

    private void Update()
    {
        if (menuStack.Count > 0)
            menuStack[menuStack.Count - 1].MyUpdate();
    }
}
