using System;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Sends the device's back key (Escape) to the menus of the current scene.
/// </summary>
public class InputService : IInitializable, IDisposable
{
    private IDisposable backKey;

    public void Initialize()
    {
        backKey = Observable.EveryUpdate()
            .Where(_ => Input.GetKeyDown(KeyCode.Escape) && MenuManager.instance != null)
            .Subscribe(_ => MenuManager.instance.OnBackPressed());
    }

    public void Dispose()
    {
        backKey?.Dispose();
    }
}
