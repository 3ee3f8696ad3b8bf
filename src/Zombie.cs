using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Entities.Human.Zombie;
using Extensions;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// A zombie. Each turn it runs the next of its patrol loops (walk, turn, sleep) and kills the
/// player or a human that stands next to it in front or at a side, then stays eating; the player
/// arriving there in his own turn is killed at once. It never sees behind it. It dies by the
/// player's knife, a pistol shot or gas; a brick stuns it for its next two turns. The turn is
/// planned when it begins, so skipping it lands the zombie where the turn would have left it.
/// </summary>
public class Zombie : Enemy, IEnemy, IEntity
{
    private static readonly int isWalkingKey = Animator.StringToHash("is_walking");

    public ZombieType zombieType;

    [SerializeField] private ZombieLoop[] loops = new ZombieLoop[0];
    [SerializeField] private float walkSpeed = 2f;
    [SerializeField] private float turnDuration = 0.3f;

    [Inject] private EntityMoveSignal entityMoveSignal;

    private ZombieAnimation zombieAnimation;
    private int loopIndex;
    private TurnPlan currentPlan;
    private readonly Subject<ZombieDeathType> died = new Subject<ZombieDeathType>();

    public event Action OnEndTurn;

    public bool isEating => zombieAnimation.isEating;

    /// <summary>
    /// Where a turn leaves the zombie, and whom it kills at the end.
    /// </summary>
    private class TurnPlan
    {
        public readonly List<Func<IObservable<Unit>>> steps = new List<Func<IObservable<Unit>>>();
        public Vector3 position;
        public Vector3 euler;
        public IZombieEnemy victim;
    }

    protected override void Awake()
    {
        base.Awake();
        zombieAnimation = GetComponent<ZombieAnimation>();
    }

    protected override void Start()
    {
        base.Start();
        entityMoveSignal.AsObservable
            .Where(entity => entity is Player)
            .Subscribe(entity => WatchPlayer((Player)entity))
            .AddTo(this);
    }

    /// <summary>
    /// A living, unstunned zombie that sees the player arrive in front or at a side attacks him there.
    /// </summary>
    private void WatchPlayer(Player player)
    {
        if (!isDead && !isStunned && !isEating && !player.isDead && Victims(position, transform.eulerAngles).Contains(player))
            Attack(player);
    }

    public IObservable<Unit> ProcessTurn()
    {
        if (isDead || isEating)
            return EndTurnObservable();

        if (isStunned)
        {
            WearOffStun();
            return EndTurnObservable();
        }

        if (loops.Length == 0)
            return DoTheFuckingTurn(new ZombieLoop { actions = new ZombieAction[0] });

        var loop = loops[loopIndex];
        loopIndex = (loopIndex + 1) % loops.Length;
        return DoTheFuckingTurn(loop);
    }

    /// <summary>
    /// Runs one patrol loop now, whatever turn it is.
    /// </summary>
    public IObservable<Unit> DoTheFuckingTurn(ZombieLoop loop)
    {
        return Observable.Create<Unit>(observer =>
        {
            var plan = currentPlan = Plan(loop);
            return plan.steps
                .Select(step => Observable.Defer(step))
                .Concat()
                .AsSingleUnitObservable()
                .ContinueWith(_ => EndTurnObservable())
                .Subscribe(observer);
        });
    }

    /// <summary>
    /// Puts the zombie where the turn under way would leave it. A turn whose kill has begun cannot
    /// be skipped.
    /// </summary>
    public bool SkipTurnAnimation()
    {
        if (currentPlan == null)
            return true;
        if (isEating)
            return false;

        var plan = currentPlan;
        currentPlan = null;
        DOTween.Kill(transform);
        anim.SetBool(isWalkingKey, false);
        transform.position = plan.position;
        transform.eulerAngles = plan.euler;
        if (plan.victim != null)
            Attack(plan.victim);
        OnEndTurn?.Invoke();
        return true;
    }

    private IObservable<Unit> EndTurnObservable()
    {
        return Observable.Create<Unit>(observer =>
        {
            currentPlan = null;
            OnEndTurn?.Invoke();
            observer.OnNext(Unit.Default);
            observer.OnCompleted();
            return Disposable.Empty;
        });
    }

    private TurnPlan Plan(ZombieLoop loop)
    {
        var plan = new TurnPlan { position = position, euler = transform.eulerAngles };
        plan.victim = FindVictim(plan.position, plan.euler);

        foreach (var action in plan.victim == null ? loop.actions : new ZombieAction[0])
        {
            switch (action.actionType)
            {
                case ZombieAction.ActionType.Move:
                    var start = plan.position;
                    var forward = Quaternion.Euler(plan.euler) * Vector3.forward;
                    for (int i = 0; i < action.tilesToMove && plan.victim == null; i++)
                    {
                        var next = plan.position + forward;
                        if (!CanWalk(plan.position, next))
                            break;
                        plan.position = next;
                        plan.victim = FindVictim(plan.position, plan.euler);
                    }
                    var end = plan.position;
                    if (end != start)
                        plan.steps.Add(() => WalkObservable(end));
                    break;

                case ZombieAction.ActionType.Turn:
                    // Whole degrees, so that a zombie turned to face north reads a yaw of 0.
                    var turned = RotationUtil.RotateMyEuler(plan.euler, Vector3.up, action.AngleToEuler().y);
                    var euler = plan.euler = new Vector3(0f, Mathf.RoundToInt(turned.y) % 360, 0f);
                    plan.steps.Add(() => TurnObservable(euler));
                    break;

                case ZombieAction.ActionType.Sleep:
                    var seconds = action.sleepSeconds;
                    plan.steps.Add(() => Observable.Timer(TimeSpan.FromSeconds(seconds)).AsUnitObservable());
                    break;
            }

            if (plan.victim != null)
                break;
        }

        if (plan.victim == null)
            plan.victim = FindVictim(plan.position, plan.euler);
        var victim = plan.victim;
        if (victim != null)
            plan.steps.Add(() => AttackObservable(victim));
        return plan;
    }

    /// <summary>
    /// The first player or human next to the given place, in front or at a side, with no wall between.
    /// </summary>
    private IZombieEnemy FindVictim(Vector3 from, Vector3 euler) => Victims(from, euler).FirstOrDefault();

    private IEnumerable<IZombieEnemy> Victims(Vector3 from, Vector3 euler)
    {
        var rotation = Quaternion.Euler(euler);
        foreach (var direction in new[] { Vector3.forward, Vector3.right, Vector3.left })
        {
            var place = from + rotation * direction;
            var tile = Tile.FromWorldPosition(place);
            if (tile == null || HasWall(from, tile.position))
                continue;

            var victim = tile.GetObject<IZombieEnemy>();
            if (victim != null && !IsDead(victim))
                yield return victim;
        }
    }

    private static bool IsDead(IZombieEnemy victim)
    {
        return victim is Player player ? player.isDead : victim is IEnemy enemy && enemy.isDead;
    }

    /// <summary>
    /// A zombie walks onto a tile with no wall before it, no broken glass, no box and no other
    /// living enemy.
    /// </summary>
    private bool CanWalk(Vector3 from, Vector3 to)
    {
        var tile = Tile.FromWorldPosition(to);
        return tile != null &&
               !HasWall(from, tile.position) &&
               !(tile is BreakableTile glass && glass.isFullyBreaked) &&
               tile.GetObject<BoxDraggable>() == null &&
               tile.GetObject<IEnemy>() == null;
    }

    private IObservable<Unit> WalkObservable(Vector3 target)
    {
        var movement = anim.GetBehaviours<EntityMovementStateMachine>().First();
        movement.entityMoveSignal = entityMoveSignal;
        movement.targetPosition = target;
        movement.speed = walkSpeed;
        anim.SetBool(isWalkingKey, true);
        return movement.OnCompletedAsObservable()
            .Do(_ => anim.SetBool(isWalkingKey, false));
    }

    private IObservable<Unit> TurnObservable(Vector3 euler)
    {
        transform.DORotate(euler, turnDuration);
        return Observable.Timer(TimeSpan.FromSeconds(turnDuration)).AsUnitObservable();
    }

    private IObservable<Unit> AttackObservable(IZombieEnemy victim)
    {
        Attack(victim);
        return Observable.Timer(TimeSpan.FromSeconds(1)).AsUnitObservable();
    }

    private void Attack(IZombieEnemy victim)
    {
        transform.eulerAngles = GetEuler(position, victim.transform.position);
        zombieAnimation.Attack();
        victim.DieByZombie(this);
    }

    public void GetShot() => Die(null, ZombieDeathType.Pistol);

    public void DieByStab() => Die(null, ZombieDeathType.Stab);

    /// <summary>
    /// comboDirection is 0 to fall forward, 1 to fall backwards.
    /// </summary>
    public void DieWithCombo(GameObject killer, int comboDirection)
    {
        Die(killer, comboDirection == 0 ? ZombieDeathType.ComboA : ZombieDeathType.ComboB);
    }

    public void Die(GameObject killer, ZombieDeathType deathType)
    {
        // The stun is kept: the player's stab, which kills first, still picks the stunned blow.
        if (MarkDead((int)deathType))
            died.OnNext(deathType);
    }

    /// <summary>
    /// Whether the tile on that side is free for the body to fall on.
    /// </summary>
    public bool CanFallToDirection(Direction direction)
    {
        var offset = direction.DirectionToRelativeVector3(transform);
        return CanWalk(position, position + offset);
    }

    public IObservable<ZombieDeathType> OnDieAsObservable() => died;

    protected override void OnStoreTurnData(Hashtable hashtable)
    {
        base.OnStoreTurnData(hashtable);
        hashtable["zombie.loopIndex"] = loopIndex;
    }

    protected override void OnRewindTurn(Hashtable hashtable)
    {
        currentPlan = null;
        DOTween.Kill(transform);
        base.OnRewindTurn(hashtable);
        loopIndex = (int)hashtable["zombie.loopIndex"];
    }
}
