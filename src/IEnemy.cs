using System;
using Interactables;
using UniRx;
using UnityEngine;

/// <summary>
/// An enemy the player can kill; it takes its own turn after the player's.
/// </summary>
public interface IEnemy : IInteractable
{
    bool isDead { get; }
    Transform transform { get; }
    Vector3 position { get; }
    BodyParts bodyParts { get; }

    /// <summary>
    /// The enemy's turn; completes when the enemy has finished acting.
    /// </summary>
    IObservable<Unit> ProcessTurn();

    /// <summary>
    /// Fast-forwards the current turn; false while it cannot be skipped yet.
    /// </summary>
    bool SkipTurnAnimation();

    void GetShot();
    void Stun();
}
