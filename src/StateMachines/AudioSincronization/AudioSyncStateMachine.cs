/*
 * Animator state behaviour that plays each track's audio group once the state's normalised time
 * reaches that track's mark. activatedTracks records what has played since the last state entry,
 * so each track fires at most once per entry. OnStateEnter clears that record for the next pass.
 */
using System;
using AudioSystem;
using JetBrains.Annotations;
using UnityEngine;

namespace StateMachines.AudioSincronization
{
    public class AudioSyncStateMachine : StateMachineBehaviour
    {
        public SyncTrack[] tracks;

        private System.Collections.Generic.List<SyncTrack> activatedTracks = new System.Collections.Generic.List<SyncTrack>();

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            // Reset do controle de execução
            activatedTracks.Clear();
        }

        public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            foreach (var track in tracks)
            {
                // normalizedTime counts loops, so on a looping state it stays above each mark
                // after the first pass, and only the list keeps the tracks from replaying.
                if (stateInfo.normalizedTime >= track.normalizedTime)
                {
                    //Forçar que o audio seja executado apenas uma unica vez
                    TryActivate(track);
                }
            }
        }

		public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
		{
			foreach (var track in activatedTracks)
			{
				TryActivate(track);
			}
		}

		private void TryActivate(SyncTrack t)
		{
			if(!activatedTracks.Contains(t))
			{
				t.Activate();
				activatedTracks.Add(t);
			}
		}

		public override void OnStateMachineExit(Animator animator, int stateMachinePathHash)
		{
			foreach (var track in activatedTracks)
			{
				TryActivate(track);
			}
		}
	}

	[Serializable]
	public class SyncTrack
	{

		[Range(0f, 1f)]
		public float normalizedTime;

		public string audioGroupName;

		public void Activate()
		{
			AudioManager.instance.PlayGroup(audioGroupName);
		}

	}
}
