/*
 * Control panel action that plays a legacy Animation and hides a GameObject when one is assigned.
 */
using UnityEngine;

public class ControlPanelLegacyAnimation : ControlPanelRunnerBase {
    [SerializeField] private Animation anim;
    [SerializeField] private GameObject disableGameObject;

    public override void Run() {
        anim.Play();
        if (disableGameObject != null) {
            disableGameObject.SetActive(false);
        }
    }
}
