/*
 * Animator state behaviour that slides the animator's object toward targetPosition while its state
 * runs. It fires entityMoveSignal each time the object has moved at least one unit since the last
 * fire, and fires it once more on arrival. OnCompleted is raised a single time per state entry.
 */
using System;
using Entities;
using UniRx;
using UnityEngine;
using Zenject;

public class EntityMovementStateMachine : StateMachineBehaviour
{
    public event Action OnCompleted;

    public EntityMoveSignal entityMoveSignal;

    public Vector3 targetPosition;

    public float speed;

    public bool completed { get; private set; }

    private Transform transform;
    private IEntity hostEntity;
    private Vector3 lastPos;
    private Vector3 initialPos;

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        completed = false;
        transform = animator.transform;
        hostEntity = transform.GetComponent<IEntity>();
        initialPos = lastPos = transform.position;

        if (entityMoveSignal == null)
        {
            Debug.LogError("entityMoveSignal não foi definido para esse EntityMovementStateMachine", transform);
        }
    }

    public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (completed)
            return;

        // MoveTowards never overshoots, so once the target is closer than Time.deltaTime * speed
        // the step lands exactly on it.
        transform.position = Vector3.MoveTowards(transform.position, targetPosition,
            Time.deltaTime * speed);

        // Distance is measured from the last fire, not from the start: at speed 4 and 60 fps each
        // step is about 0.067 units, so the signal fires about every 15 frames.
        if (Vector3.Distance(lastPos, transform.position) >= 1)
        {
            lastPos = transform.position;
            entityMoveSignal.Fire(hostEntity);
        }

        float distance = Vector3.Distance(transform.position, targetPosition);
        if (distance <= 0.01f)
        {
            completed = true;
            OnCompleted?.Invoke();
            entityMoveSignal.Fire(hostEntity);
            Debug.Log("Path Completed", transform);
        }

        DebugExtension.DebugPoint(targetPosition, 1, 0);
    }

    /// <summary>
    /// Take(1) makes the observable complete after the first OnCompleted raised after subscribing,
    /// and then it detaches from the event.
    /// </summary>
    public IObservable<Unit> OnCompletedAsObservable() =>
        Observable.FromEvent(e => OnCompleted += e, e => OnCompleted -= e).Take(1);
}
