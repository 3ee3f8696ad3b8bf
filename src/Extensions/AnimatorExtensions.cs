/*
 * Merges the state-enter or state-exit events of every ObservableStateMachineTrigger behaviour on
 * an Animator into one observable stream, so callers need not subscribe to each state machine
 * behaviour separately.
 */
using System;
using UniRx;
using UniRx.Triggers;
using System.Linq;
using UnityEngine;

namespace Extensions
{
    public static class AnimatorExtensions
    {
        public static IObservable<ObservableStateMachineTrigger.OnStateInfo> OnStateExitAsObservable(
            this Animator animator)
        {
            // Behaviours are gathered once, when the method is called, so any added to the
            // Animator later are not part of the merged stream.
            return Observable.Merge
            (
                animator.GetBehaviours<ObservableStateMachineTrigger>().Select(s => s.OnStateExitAsObservable())
            );
        }
        
        public static IObservable<ObservableStateMachineTrigger.OnStateInfo> OnStateEnterAsObservable(
            this Animator animator)
        {
            return Observable.Merge
            (
                animator.GetBehaviours<ObservableStateMachineTrigger>().Select(s => s.OnStateEnterAsObservable())
            );
        }
    }
}
