using System;
using UnityEngine;

/// <summary>
/// Points of an entity's body that aiming uses.
/// </summary>
[Serializable]
public class BodyParts
{
    public Transform head;
}
