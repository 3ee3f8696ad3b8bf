using System;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// A key lying on a tile; walking onto it gives the player a key, which flies to the key button
/// of the UI.
/// </summary>
public class KeyCollectable : Pickup
{
    [Inject] private Player player;
    [Inject(Id = "keyPrefab")] private GameObject keyPrefab;
    [Inject(Id = "ui.keyButton")] private GameObject keyButton;

    protected override IObservable<Unit> PickUp()
    {
        player.keyCount++;
        return ItemShowOffMenu.Show()
            .SetPrefab(keyPrefab)
            .SetFinalUIPos(() => keyButton.transform.position)
            .RunAsObservable();
    }
}
