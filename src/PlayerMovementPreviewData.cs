using UnityEngine;

/// <summary>
/// The path of a walk the player is about to make, from where he stands to where he stops.
/// </summary>
public class PlayerMovementPreviewData
{
    public PlayerMovementPreviewData(Vector3[] path)
    {
        fullMovementPath = path;
    }

    public Vector3[] fullMovementPath { get; }
}
