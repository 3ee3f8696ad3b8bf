/*
 * Animator state behaviour that calls named methods on the animated GameObject once the state's
 * normalized time passes each track's threshold, at most once for each entry into the state.
 */
using UnityEngine;

public class InvokeOnHostStateMachine : StateMachineBehaviour
{

    [System.Serializable]
    private class InvokeTrack
    {
        [Range(0, 1)]
        public float normalizedTime;
        public string method;
        public string stringParam; // param as string
    }
    [SerializeField] InvokeTrack[] invokeTracks;

    System.Collections.Generic.List<InvokeTrack> activatedTracks = new System.Collections.Generic.List<InvokeTrack>();

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Clearing on entry lets every track fire again on the next visit; a looping state that
        // runs past 1.0 does not fire a track again within one visit.
        activatedTracks.Clear();
    }


    override public void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        foreach (var track in invokeTracks)
        {
            // A track at 0.5 fires on the first update where normalizedTime reaches 0.5, and
            // several tracks can fire in the same update.
            if (stateInfo.normalizedTime >= track.normalizedTime && !activatedTracks.Contains(track))
            {
                activatedTracks.Add(track);
                // SendMessage calls the method of this name on every component of that GameObject,
                // passing the string parameter.
                animator.gameObject.SendMessage(track.method, track.stringParam);
            }
        }
    }
}
