using System;
using System.Collections;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// A key lying on a tile; walking onto it gives the player a key, which flies to the key button
/// of the UI.
/// </summary>
public class KeyCollectable : Interactable
{
    [SerializeField] private GameObject graphics;
    [SerializeField] private GameObject interactionIcon;

    [Inject] private Player player;
    [Inject(Id = "keyPrefab")] private GameObject keyPrefab;
    [Inject(Id = "ui.keyButton")] private GameObject keyButton;

    public override bool canJoinTile => true;

    protected override void Start()
    {
        base.Start();
        interactionIcon.SetActive(false);
    }

    public override IObservable<Unit> InteractObservable()
    {
        if (alreadyInteracted)
            return Observable.ReturnUnit();

        return Observable.Create<Unit>(observer =>
        {
            alreadyInteracted = true;
            graphics.SetActive(false);
            interactionIcon.SetActive(false);
            player.keyCount++;
            EmitInteractionEvent();

            return ItemShowOffMenu.Show()
                .SetPrefab(keyPrefab)
                .SetFinalUIPos(() => keyButton.transform.position)
                .RunAsObservable()
                .Subscribe(observer);
        });
    }

    public override void ShowInteractIcon(bool state)
    {
        interactionIcon.SetActive(!alreadyInteracted && state);
    }

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        base.OnStoreTurnData(hashtable);
        hashtable["key.graphics"] = graphics.activeSelf;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        base.OnRewindTurn(hashtable);
        graphics.SetActive((bool)hashtable["key.graphics"]);
    }
}
