using System;
using System.Collections;
using UniRx;
using UnityEngine;

/// <summary>
/// An item lying on a tile that the player takes by walking onto it, once: it hides when taken and
/// shows again when the turn is rewound.
/// </summary>
public abstract class Pickup : Interactable
{
    [SerializeField] protected GameObject graphics;

    public override bool canJoinTile => true;

    public override IObservable<Unit> InteractObservable()
    {
        if (alreadyInteracted)
            return Observable.ReturnUnit();

        return Observable.Defer(() =>
        {
            alreadyInteracted = true;
            var pickedUp = PickUp();
            graphics.SetActive(false);
            ShowInteractIcon(false);
            EmitInteractionEvent();
            return pickedUp;
        });
    }

    /// <summary>
    /// What taking it gives; the returned stream ends when the pickup is over.
    /// </summary>
    protected abstract IObservable<Unit> PickUp();

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        base.OnStoreTurnData(hashtable);
        hashtable["pickup.graphics"] = graphics.activeSelf;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        base.OnRewindTurn(hashtable);
        graphics.SetActive((bool)hashtable["pickup.graphics"]);
    }
}
