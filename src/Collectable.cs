using System;
using System.Collections;
using Menus;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// The stage's clue: walking onto it picks it up, shows a copy of it in the clue viewer, marks the
/// clue found for this stage and records its key in the collectable progress.
/// </summary>
public class Collectable : Interactable
{
    [SerializeField] private string key;
    [SerializeField] private GameObject graphics;
    [SerializeField] private GameObject interactionIcon;

    [Inject] private TemporaryInventory temporaryInventory;
    [Inject] private ICollectableProgress collectableProgress;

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
                ManipulableClueMenu.Show(Instantiate(graphics).transform);
                graphics.SetActive(false);
                interactionIcon.SetActive(false);
                temporaryInventory.clueFound = true;
                collectableProgress.StoreKey(key);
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
        hashtable["collectable.graphics"] = graphics.activeSelf;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        base.OnRewindTurn(hashtable);
        graphics.SetActive((bool)hashtable["collectable.graphics"]);
    }
}
