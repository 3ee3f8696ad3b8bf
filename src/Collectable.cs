using System;
using Menus;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// The stage's clue: walking onto it picks it up, shows a copy of it in the clue viewer, marks the
/// clue found for this stage and records its key in the collectable progress.
/// </summary>
public class Collectable : Pickup
{
    [SerializeField] private string key;

    [Inject] private TemporaryInventory temporaryInventory;
    [Inject] private ICollectableProgress collectableProgress;

    protected override IObservable<Unit> PickUp()
    {
        ManipulableClueMenu.Show(Instantiate(graphics).transform);
        temporaryInventory.clueFound = true;
        collectableProgress.StoreKey(key);
        return Observable.ReturnUnit();
    }
}
