using System;

/// <summary>
/// Marks a method that an animation event calls by name.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public class CalledByAnimationAttribute : Attribute
{
}
