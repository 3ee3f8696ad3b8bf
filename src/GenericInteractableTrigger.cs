/*
 * A one-use interactable: the first subscription marks it used, turns the player to it, plays the
 * chosen animation, fires both events and completes after interactionDuration seconds.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using UnityEngine.Events;
using Zenject;

/// <summary>
/// A lever or a computer: the player stops next to it and works it; OnInteract is then invoked,
/// once.
/// </summary>
public class GenericInteractableTrigger : Interactable
{
    public UnityEvent OnInteract;

    [SerializeField] private Player.Keys.InteractionType interactionType = Player.Keys.InteractionType.Lever;
    [SerializeField] private float interactionDuration = 1f;

    [Inject] private Player player;

    public override IObservable<Unit> InteractObservable()
    {
        // Checked when the observable is built, so a used trigger completes at once; a turn rewind
        // restores alreadyInteracted and can make it usable again.
        if (alreadyInteracted)
            return Observable.ReturnUnit();

        // Deferred, so these effects run on subscription rather than when InteractObservable is
        // called.
        return Observable.Defer(() =>
        {
            alreadyInteracted = true;
            ShowInteractIcon(false);
            player.LookAt(position);
            player.anim.SetInteger(Player.Keys.interactionType, (int)interactionType);
            player.anim.SetTrigger(Player.Keys.onInteract);
            EmitInteractionEvent();
            OnInteract.Invoke();
            return Observable.Timer(TimeSpan.FromSeconds(interactionDuration)).AsUnitObservable();
        });
    }
}
