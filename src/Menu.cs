using System;
using AudioSystem;
using DG.Tweening;
using Extensions;
using JetBrains.Annotations;
using Sirenix.OdinInspector;
using UnityEngine;
using UniRx;

/// <summary>
/// Base menu class. Every new menu should inherit from this class.
/// </summary>
public abstract class Menu<T> : Menu where T : Menu<T>
{
    private const string OPEN_CLOSE_GROUP = "Open Close Audio Settings";
    
    [Title("Open")]
    [FoldoutGroup(OPEN_CLOSE_GROUP), SerializeField] private bool useDefaultOpenSound;
    [FoldoutGroup(OPEN_CLOSE_GROUP), HideIf("useDefaultOpenSound", true), SerializeField]
    private AudioGroup m_customOpenSound;

    [Title("Close")]
    [FoldoutGroup(OPEN_CLOSE_GROUP), SerializeField] private bool useDefaultCloseSound;
    [FoldoutGroup(OPEN_CLOSE_GROUP), HideIf("useDefaultCloseSound", true), SerializeField]
    private AudioGroup m_customCloseSound;

    /// <summary>
    /// One live instance per menu type; set in Awake and cleared on Close before the close
    /// animation.
    /// </summary>
    public static T instance { get; private set; }
    
    public AudioGroup openSound => useDefaultOpenSound ? 
        AudioManager.instance.GetAudioGroupOrEmpty("menu-open") : m_customOpenSound;
    
    public AudioGroup closeSound => useDefaultCloseSound ? 
        AudioManager.instance.GetAudioGroupOrEmpty("menu-close") : m_customCloseSound;

    protected virtual void Awake()
    {
        // Registers itself so menus placed in a scene are found without going through Open.
        instance = this as T;
    }

    protected virtual void OnDestroy()
    {
    }

    #region Editor

    [ButtonGroup("OpenClose"), Button("Open", ButtonSizes.Small), DisableInEditorMode]
    private void InternalShow()
    {
        Open();
    }
    
    [ButtonGroup("OpenClose"), Button("Close", ButtonSizes.Small), DisableInEditorMode]
    private void InternalClose()
    {
        Close();
    }

    #endregion
    
    /// <summary>
    /// Reuses a deactivated instance if one exists, otherwise asks MenuManager to create it.
    /// </summary>
    protected static void Open(bool animate = true)
    {
        if (instance == null)
        {
            instance = MenuManager.instance.CreateInstance<T>();
        }
        else
        {
            instance.gameObject.SetActive(true);
        }

        MenuManager.instance.OpenMenu(instance);
        
        if (animate)
            instance.RunOpenAnimation();
        
        instance.openSound.Play();
    }

    protected static void Close()
    {
        if (instance == null)
        {
            Debug.LogErrorFormat("Trying to close menu \"{0}\" but Instance is null", typeof(T));
            return;
        }

        T self = instance;
        // Cleared before the animation so a new Open during the fade builds or reactivates a fresh
        // instance.
        instance = null;
      
        self.RunCloseAnimation(onCompleted: () =>
        {
            MenuManager.instance.CloseMenu(self);
        });
        self.closeSound.Play();
    }

    [ButtonGroup("Menu animation"), DisableInEditorMode]
    protected virtual void RunOpenAnimation()
    {
        // A legacy Animation clip whose name ends in show is preferred; otherwise the menu fades
        // in over 0.25 s.
        var legacyAnimation = gameObject.GetComponent<Animation>();
        if (legacyAnimation != null)
        {
            foreach (AnimationState state in legacyAnimation)
            {
                if (state.name.EndsWith("show", StringComparison.OrdinalIgnoreCase))
                {
                    legacyAnimation.Play(state.name);
                    return;
                }
            }
        }

        var canvasGroup = gameObject.GetOrAddComponent<CanvasGroup>();

        canvasGroup.alpha = 0;
        canvasGroup.DOFade(1, 0.25f);
    }

    [ButtonGroup("Menu animation"), DisableInEditorMode]
    private void RunCloseAnimation()
    {
        RunCloseAnimation(null);
    }

    protected virtual void RunCloseAnimation([CanBeNull] Action onCompleted)
    {
        var legacyAnimation = gameObject.GetComponent<Animation>();
        if (legacyAnimation != null)
        {
            foreach (AnimationState state in legacyAnimation)
            {
                if (state.name.EndsWith("hide", StringComparison.OrdinalIgnoreCase))
                {
                    legacyAnimation.Play(state.name);

                    // Completion is scheduled after the clip length.
                    Observable
                        .Timer(TimeSpan.FromSeconds(state.length))
                        .Subscribe(_ => onCompleted?.Invoke());
                    
                    return;
                }
            }
        }

        // Fallback fade; the close only reaches MenuManager when the fade completes.
        gameObject
            .GetOrAddComponent<CanvasGroup>()
            .DOFade(0, 0.25f)
            .OnComplete(() => onCompleted?.Invoke());
    }

    /// <summary>
    /// Emits once, on the first close of any menu of type T, then completes.
    /// </summary>
    public IObservable<Unit> OnClosedAsObservable()
    {
        return MenuManager.instance
            .OnMenuClosedAsObservable()
            .First(menu => menu is T)
            .AsSingleUnitObservable();
    }

    public override void OnBackPressed() => Close();
}

/// <summary>
/// This is a convenience class to bundle all navigationButtons in one spot (e.g can be used for input navigation).
/// Optional: Use or implement this class to bundle navigation buttons. Or don't implement this at all.
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class NavigationButtonList<T> where T : Menu<T>
{
    public abstract NavigationButtonEntry[] entries { get; }
}

/// <summary>
/// Defines a NavigationButton within a NavigationButtonList. Matches a button with a specific Button
/// Can optionally be assigned an owner GameObject that will be enabled/disabled together with the button.
/// </summary>
[Serializable]
public class NavigationButtonEntry
{
    [SerializeField] private GameObject m_rootContainer;
    [Required] public UnityEngine.UI.Button button;

    /// <summary>
    /// Falls back to the button's own object when no container is set.
    /// </summary>
    public GameObject rootGameObject
    {
        get
        {
            if (m_rootContainer != null)
            {
                return m_rootContainer;
            }

            return button.gameObject;
        }
    }

}

/// <summary>
/// Manges the menu and how it is displayed on the screen. Every menu should inherit from this class.
/// </summary>
public abstract class Menu : MonoBehaviour
{
    /// <summary>
    /// Base for all menus; settings read by MenuManager for stacking and cleanup.
    /// </summary>
    [FoldoutGroup("Menu")]
    [Tooltip("Disable menus that are under this one in the stack")]
    public bool DisableMenusUnderneath;

    [FoldoutGroup("Menu")]
    [Tooltip("Destroy the Game Object when menu is closed (reduces memory usage)")]
    public bool DestroyWhenClosed = true;

    private void Update()
    {
        
    }

    /// <summary>
    /// Handle the behaviour on the back button. By default it closes the menu.
    /// </summary>
    public abstract void OnBackPressed();

    /// <summary>
    /// Only override if really necessary.
    /// </summary>
    public virtual void MyUpdate()
    {

    }
}
