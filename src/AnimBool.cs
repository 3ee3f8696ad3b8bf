using System;
using UnityEngine;

/// <summary>
/// A bool parameter of an animator, set by name.
/// </summary>
[Serializable]
public class AnimBool
{
    public Animator animator;
    public string parameter;

    public void Set(bool value)
    {
        animator.SetBool(parameter, value);
    }
}
