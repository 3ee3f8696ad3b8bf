using System;
using System.Collections;
using Entities;
using Interactables;
using UniRx;
using UnityEngine;

/// <summary>
/// Base of what the player can act on at the end of a path: the interaction runs when its
/// observable is subscribed; whether it has been used is part of the turn snapshot.
/// </summary>
public abstract class Interactable : Entity, IInteractable
{
    [SerializeField] private GameObject interactIcon;

    public virtual bool canJoinTile => false;

    public bool alreadyInteracted { get; protected set; }

    public event Action OnInteracted;

    public abstract IObservable<Unit> InteractObservable();

    protected override void Start()
    {
        base.Start();
        interactIcon.SetActive(false);
    }

    /// <summary>
    /// The icon shows while the player's path ends on it, unless it has been used already.
    /// </summary>
    public virtual void ShowInteractIcon(bool state)
    {
        interactIcon.SetActive(!alreadyInteracted && state);
    }

    public void EmitInteractionEvent()
    {
        OnInteracted?.Invoke();
    }

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        hashtable["interactable.alreadyInteracted"] = alreadyInteracted;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        alreadyInteracted = (bool)hashtable["interactable.alreadyInteracted"];
    }
}
