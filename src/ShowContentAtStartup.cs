/*
 * Shows a remotely configured image once per session when the main menu runs. Once remote settings
 * are ready, Initialize checks the session flag and the image setting. If the image is not held
 * yet, it downloads it through the file cache into a static sprite shared by every instance. It
 * then waits for MainMenu_Run to set canShow before calling Show, which marks the session flag,
 * opens ShowImageMenu and drops the sprite when that menu closes.
 */
using System;
using UniRx;
using Zenject;
using UnityEngine;
using DynamicPromotion.Cache;

public class ShowContentAtStartup : MonoBehaviour
{
    [Inject]
    private IFileCache fileCache;
    [Inject]
    private Inventory inventory;
    [Inject]
    private IRemoteSettings remoteSettings;

    private const string KEY_SHOWED_IN_THIS_SESSION = "showContentAtStartup.showed";
    /// <summary>
    /// Static, so a sprite fetched by one instance is reused by the next until Dispose clears it.
    /// </summary>
    public static Sprite contentToShow;
    private static bool isFetchingContent;
    private bool canShow;

    void Start()
    {
        if (remoteSettings.isInitialized)
            Initialize();
        else
            remoteSettings.OnLocalDataInitialized += this.Initialize;
    }

    public void MainMenu_Run() 
    {
        canShow = true;
    }

    public void Initialize() 
    {
        if(!HasContentToShow())
            return;

        /*Se estiver buscando o conteudo, bloquear exibição pelo atraso de chegada, bloqueando pelo CanShow*/
        if (contentToShow == null)
        {
            var showContentBecameAvailable =
                this.ObserveEveryValueChanged(s => s.CanShowContent()).First(canShow => canShow);

            // This only waits for canShow; if the other download has not finished by then, Show
            // logs an error and shows nothing.
            if (isFetchingContent) //Other instance of this class downloading content
            {
                showContentBecameAvailable.Subscribe(_ => Show());
            }
            else
            {
                // Show runs only after the fetch has produced the image and canShow is true.
                FetchContent()
                   .ContinueWith(_ => showContentBecameAvailable)
                   .Subscribe(_ => Show())
                   .AddTo(this);
            }
        }
        else if (CanShowContent())
        {
            Show();
        }
        else
        {
            this.ObserveEveryValueChanged(s => s.CanShowContent())
                .First(canShow => canShow)
                .Subscribe(_ => Show())
                .AddTo(this);
        }
    }


    public bool HasContentToShow() 
    {
        return
            !SessionPlayerPrefs.HasKey(KEY_SHOWED_IN_THIS_SESSION) &&
            remoteSettings.hasImageAtMainMenu;
    }

    public bool CanShowContent()
    {
        return canShow;
    }

    public IObservable<Unit> FetchContent()
    {
        return Observable.Create<Unit>(observer =>
        {
            // Set when subscribed and cleared when the fetch ends, fails or is dropped, so a later
            // instance fetches again if no image came.
            isFetchingContent = true;

            // Do stores the sprite before the unit reaches the observer, so subscribers see
            // contentToShow already set.
            return fileCache.Fetch(remoteSettings.imageAtMainMenuUrl)
                .Do(content => contentToShow = content)
                .Finally(() => isFetchingContent = false)
                .AsUnitObservable()
                .Subscribe(observer);
        });
    }

    public void Show()
    {
        if (contentToShow == null)
        {
            Debug.LogError("O conteudo a ser exibido não foi carregado", this);
            return;
        }

        SessionPlayerPrefs.SetKey(KEY_SHOWED_IN_THIS_SESSION);
        ShowImageMenu.Show(contentToShow);

        ShowImageMenu.instance.OnClosedAsObservable()
            .Subscribe(_ => Dispose()); //Destruir referencia do asset na cache
    }

    public void Dispose()
    {
        contentToShow = null;
    }
}
