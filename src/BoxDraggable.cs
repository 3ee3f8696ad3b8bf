using System;
using System.Collections;
using AudioSystem;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// A box the player pushes or pulls along a row of free tiles; the player moves it, the box
/// sounds while it is dragged. Its place is part of the turn snapshot.
/// </summary>
public class BoxDraggable : Interactable
{
    [Inject] private AudioManager audioManager;

    /// <summary>
    /// The player drives the push itself, so nothing more happens here.
    /// </summary>
    public override IObservable<Unit> InteractObservable() => Observable.ReturnUnit();

    public void BeginDrag()
    {
        audioManager.Play(AudioSystemKeys.moveBox);
    }

    /// <summary>
    /// The drag's sound stops with the box.
    /// </summary>
    public void EndDrag()
    {
        audioManager.GetAudio(AudioSystemKeys.moveBox)?.audioSource.Stop();
    }

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        base.OnStoreTurnData(hashtable);
        hashtable["box.position"] = transform.position;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        base.OnRewindTurn(hashtable);
        transform.position = (Vector3)hashtable["box.position"];
    }
}
