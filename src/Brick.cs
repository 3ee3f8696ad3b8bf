using System;
using System.Collections;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// A brick lying on a tile; walking onto it picks it up, giving the player one to throw.
/// </summary>
public class Brick : Interactable
{
    [SerializeField] private GameObject graphics;
    [SerializeField] private GameObject interactionIcon;

    [Inject] private Player player;

    public override bool canJoinTile => true;

    protected override void Start()
    {
        base.Start();
        interactionIcon.SetActive(false);
    }

    public override IObservable<Unit> InteractObservable()
    {
        return Observable.Defer(() =>
        {
            if (!alreadyInteracted)
            {
                alreadyInteracted = true;
                graphics.SetActive(false);
                interactionIcon.SetActive(false);
                player.brickCount++;
                EmitInteractionEvent();
            }

            return Observable.ReturnUnit();
        });
    }

    public override void ShowInteractIcon(bool state)
    {
        interactionIcon.SetActive(!alreadyInteracted && state);
    }

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        base.OnStoreTurnData(hashtable);
        hashtable["brick.graphics"] = graphics.activeSelf;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        base.OnRewindTurn(hashtable);
        graphics.SetActive((bool)hashtable["brick.graphics"]);
    }
}
