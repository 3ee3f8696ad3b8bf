/*
 * Base component for control panel actions, each implementing Run.
 */
using UnityEngine;

public abstract class ControlPanelRunnerBase : MonoBehaviour {
    public abstract void Run();
}
