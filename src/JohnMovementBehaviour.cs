using System;
using UniRx;
using UnityEngine;

/// <summary>
/// The player's walk state: walks him along the path, one waypoint after another, with the
/// movement of EntityMovementStateMachine, reporting each waypoint reached and the end of the
/// path, where the walk animation is turned off.
/// </summary>
public class JohnMovementBehaviour : EntityMovementStateMachine
{
    public static new EntityMoveSignal entityMoveSignal;

    private static readonly Subject<Unit> waypointChanged = new Subject<Unit>();
    private static readonly Subject<Unit> pathCompleted = new Subject<Unit>();

    private static Vector3[] m_path;
    private static int waypointIndex;

    /// <summary>
    /// The path to walk; its first point is where the player stands.
    /// </summary>
    public static Vector3[] path
    {
        set
        {
            m_path = value;
            waypointIndex = 0;
        }
    }

    /// <summary>
    /// Aborts the walk; the path is not reported completed.
    /// </summary>
    public static void Stop()
    {
        m_path = null;
    }

    public static IObservable<Unit> OnWaypointChangedAsObservable() => waypointChanged;

    public static IObservable<Unit> OnPathCompletedAsObservable() => pathCompleted;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        NextWaypoint(animator, stateInfo, layerIndex);
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_path == null)
            return;

        var lookAt = targetPosition - animator.transform.position;
        lookAt.y = 0f;
        if (lookAt != Vector3.zero)
            animator.transform.rotation = Quaternion.LookRotation(lookAt);

        base.OnStateUpdate(animator, stateInfo, layerIndex);
        if (!completed)
            return;

        waypointChanged.OnNext(Unit.Default);
        // A death on the way (a move signal above) has stopped the walk.
        if (m_path == null)
            return;
        if (waypointIndex + 1 < m_path.Length)
        {
            NextWaypoint(animator, stateInfo, layerIndex);
            return;
        }

        m_path = null;
        animator.SetBool(Player.Keys.isWalking, false);
        pathCompleted.OnNext(Unit.Default);
    }

    private void NextWaypoint(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (m_path == null)
            return;

        base.entityMoveSignal = entityMoveSignal;
        base.OnStateEnter(animator, stateInfo, layerIndex);
        waypointIndex++;
        targetPosition = m_path[waypointIndex];
    }
}
