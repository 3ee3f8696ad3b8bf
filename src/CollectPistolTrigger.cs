/*
 * Interactable pickup that grants the pistol once. The first interaction hides the pickup, marks
 * the pistol as collected and adds three bullets to the temporary inventory. It then plays an item
 * show-off that flies toward the pistol button, followed by a dialog. The pickup's visibility and
 * interacted flag are saved with each turn and restored on rewind.
 */
using System;
using System.Collections;
using UniRx;
using UnityEngine;
using Zenject;

public class CollectPistolTrigger : Interactable {
    [SerializeField] private DialogData dialog;

    [Space]
    [SerializeField] private GameObject pistolGraphics;

    [SerializeField] private GameObject interactionIcon;
    [SerializeField] private GameObject dummyPistolPrefab;
    [Inject] private TemporaryInventory temporaryInventory;

    [Inject] private IInventory inventory;
    public override bool canJoinTile => true;

    protected override void Start() {
        base.Start();
        // A pistol already owned in the inventory counts as interacted, so the pickup starts
        // hidden.
        alreadyInteracted = inventory.gotPistol;
        interactionIcon.SetActive(false);
        if (alreadyInteracted) {
            pistolGraphics.SetActive(false);
        }
    }

    public override IObservable<Unit> InteractObservable() {
        // Repeat interactions complete at once with a single unit and change nothing.
        if (alreadyInteracted) {
            return Observable.ReturnUnit();
        }
        // The state changes run when the observable is subscribed, not when it is created; the
        // observer receives the dialog's events, since the show-off is chained into the dialog
        // with ContinueWith.
        return Observable.Create<Unit>(observer => {
                                           alreadyInteracted = true;

                                           interactionIcon.SetActive(false);
                                           pistolGraphics.SetActive(false);
                                           temporaryInventory.gotPistol = true;
                                           // Bullets add to whatever the temporary inventory
                                           // already holds.
                                           temporaryInventory.bullets += 3;

                                           return ItemShowOffMenu.Show()
                                               .SetPrefab(dummyPistolPrefab)
                                               .SetFinalUIPos(() => InGameUI.instance.usePistolButton
                                                                                                  .transform.position)
                                               .RunAsObservable()
                                               .ContinueWith(_ => DialogMenu.ShowAsObservable(dialog))
                                               .Subscribe(observer);
                                       });
    }

    public override void ShowInteractIcon(bool state) {
        interactionIcon.SetActive(!alreadyInteracted && state);
    }

    protected override void OnStoreTurnData(Hashtable hashtable) {
        base.OnStoreTurnData(hashtable);
        // These keys must match the ones OnRewindTurn reads, which unboxes both values as bool.
        hashtable["pistolGraphics"] = pistolGraphics.activeSelf;
        hashtable["alreadyInteracted"] = alreadyInteracted;
    }

    protected override void OnRewindTurn(Hashtable hashtable) {
        base.OnRewindTurn(hashtable);
        pistolGraphics.SetActive((bool) hashtable["pistolGraphics"]);
        alreadyInteracted = (bool) hashtable["alreadyInteracted"];
    }
}
