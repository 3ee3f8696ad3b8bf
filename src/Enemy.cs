using System;
using System.Collections;
using UniRx;
using UnityEngine;

/// <summary>
/// What the zombie and the human share: dying once with a death animation, a brick's stun that
/// lasts their next two turns, and a turn snapshot of their place, state and animator.
/// </summary>
public abstract class Enemy : Interactable
{
    private static readonly int onDieKey = Animator.StringToHash("on_die");
    private static readonly int dieTypeKey = Animator.StringToHash("die_type");
    private static readonly int isStunnedKey = Animator.StringToHash("is_stunned");

    [SerializeField] private BodyParts m_bodyParts;

    protected Animator anim;
    protected int stunnedTurns;

    public bool isDead { get; private set; }
    public bool isStunned => stunnedTurns > 0;
    public BodyParts bodyParts => m_bodyParts;

    protected virtual void Awake()
    {
        anim = GetComponent<Animator>();
    }

    /// <summary>
    /// The player attacks enemies himself, so acting on one does nothing more.
    /// </summary>
    public override IObservable<Unit> InteractObservable() => Observable.ReturnUnit();

    public void Stun()
    {
        stunnedTurns = 2;
        anim.SetBool(isStunnedKey, true);
    }

    /// <summary>
    /// One turn of the stun passes.
    /// </summary>
    protected void WearOffStun()
    {
        stunnedTurns--;
        anim.SetBool(isStunnedKey, isStunned);
    }

    /// <summary>
    /// Plays the death of that type; false if it was dead already.
    /// </summary>
    protected bool MarkDead(int dieType)
    {
        if (isDead)
            return false;

        isDead = true;
        alreadyInteracted = true;
        ShowInteractIcon(false);
        anim.SetInteger(dieTypeKey, dieType);
        anim.SetTrigger(onDieKey);
        return true;
    }

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        base.OnStoreTurnData(hashtable);
        hashtable["enemy.position"] = transform.position;
        hashtable["enemy.euler"] = transform.eulerAngles;
        hashtable["enemy.isDead"] = isDead;
        hashtable["enemy.stunnedTurns"] = stunnedTurns;
        SaveTurnUtility.SaveAnimationData(hashtable, anim);
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        base.OnRewindTurn(hashtable);
        transform.position = (Vector3)hashtable["enemy.position"];
        transform.eulerAngles = (Vector3)hashtable["enemy.euler"];
        isDead = (bool)hashtable["enemy.isDead"];
        stunnedTurns = (int)hashtable["enemy.stunnedTurns"];
        SaveTurnUtility.RestoreAnimationState(hashtable, anim);
    }
}
