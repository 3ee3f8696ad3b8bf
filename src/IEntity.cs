using UnityEngine;

/// <summary>
/// Anything on the grid that moves or can be killed: the player, zombies, humans.
/// </summary>
public interface IEntity
{
    Transform transform { get; }
}
