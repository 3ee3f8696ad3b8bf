/*
 * SaveAnimationData writes layer 0's state, its normalized time and every bool, int and float
 * parameter into the snapshot, and RestoreAnimationState reads the same keys back. The snapshot
 * should therefore come from an animator with the same parameters. Each parameter key joins the
 * prefix with the parameter's name hash, so a parameter hashing to 42 is stored under
 * "animator.parameter.42".
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Saves an animator's current state and parameters into a turn snapshot and restores them.
/// </summary>
public static class SaveTurnUtility
{
    const string STATE_KEY = "animator.state";
    const string TIME_KEY = "animator.normalizedTime";
    const string PARAMETER_KEY = "animator.parameter.";

    public static void SaveAnimationData(Hashtable hashtable, Animator animator)
    {
        // Only the base layer's state is saved, so any other layer keeps whatever it is playing
        // when a rewind happens.
        var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        hashtable[STATE_KEY] = stateInfo.fullPathHash;
        hashtable[TIME_KEY] = stateInfo.normalizedTime;

        foreach (var parameter in animator.parameters)
        {
            // Triggers fall through this switch, so they get no entry.
            switch (parameter.type)
            {
                case AnimatorControllerParameterType.Bool:
                    hashtable[PARAMETER_KEY + parameter.nameHash] = animator.GetBool(parameter.nameHash);
                    break;
                case AnimatorControllerParameterType.Int:
                    hashtable[PARAMETER_KEY + parameter.nameHash] = animator.GetInteger(parameter.nameHash);
                    break;
                case AnimatorControllerParameterType.Float:
                    hashtable[PARAMETER_KEY + parameter.nameHash] = animator.GetFloat(parameter.nameHash);
                    break;
            }
        }
    }

    /// <summary>
    /// Triggers are not restored: a rewind starts with none pending. A parameter the snapshot
    /// does not hold keeps its value.
    /// </summary>
    public static void RestoreAnimationState(Hashtable hashtable, Animator animator)
    {
        foreach (var parameter in animator.parameters)
        {
            var value = hashtable[PARAMETER_KEY + parameter.nameHash];
            // The null check lets triggers through to be reset while skipping any other type that
            // has no entry.
            if (value == null && parameter.type != AnimatorControllerParameterType.Trigger)
                continue;
            switch (parameter.type)
            {
                case AnimatorControllerParameterType.Bool:
                    // The unboxing casts match the types written by SaveAnimationData; a value of
                    // another type would throw here.
                    animator.SetBool(parameter.nameHash, (bool)value);
                    break;
                case AnimatorControllerParameterType.Int:
                    animator.SetInteger(parameter.nameHash, (int)value);
                    break;
                case AnimatorControllerParameterType.Float:
                    animator.SetFloat(parameter.nameHash, (float)value);
                    break;
                case AnimatorControllerParameterType.Trigger:
                    animator.ResetTrigger(parameter.nameHash);
                    break;
            }
        }

        // Play jumps straight to the saved state and time without a transition; the snapshot must
        // hold both keys for the casts to succeed.
        animator.Play((int)hashtable[STATE_KEY], 0, (float)hashtable[TIME_KEY]);
    }
}
