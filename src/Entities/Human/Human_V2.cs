using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

namespace Entities.Human
{
    /// <summary>
    /// An armed human standing guard. It sees along the tiles in front of it, up to a wall or
    /// something standing in the way; the player stepping into its sight is hit when next to it and
    /// shot otherwise. It dies when attacked from behind, knifed while stunned, shot, or caught by a
    /// zombie; a brick stuns it for its next two turns.
    /// </summary>
    public class Human_V2 : Interactable, IEnemy, IZombieEnemy
    {
        private static readonly int onShootKey = Animator.StringToHash("on_shoot");
        private static readonly int onHitKey = Animator.StringToHash("on_hit");
        private static readonly int onDieKey = Animator.StringToHash("on_die");
        private static readonly int dieTypeKey = Animator.StringToHash("die_type");
        private static readonly int isStunnedKey = Animator.StringToHash("is_stunned");

        /// <summary>
        /// Death animation of a knife, after the values of HumanDeathType.
        /// </summary>
        private const int knifeDieType = 4;

        [SerializeField] private BodyParts m_bodyParts;
        [SerializeField] private int sightRange = 5;

        [Inject] private EntityMoveSignal entityMoveSignal;
        [Inject] private Player player;

        private Animator anim;
        private int stunnedTurns;

        public bool isDead { get; private set; }
        public bool isStunned => stunnedTurns > 0;
        public BodyParts bodyParts => m_bodyParts;

        private void Awake()
        {
            anim = GetComponent<Animator>();
        }

        protected override void Start()
        {
            base.Start();
            entityMoveSignal.AsObservable
                .Where(entity => entity is Player)
                .Subscribe(_ => WatchPlayer())
                .AddTo(this);
        }

        public override IObservable<Unit> InteractObservable() => Observable.ReturnUnit();

        /// <summary>
        /// It keeps watch; a stun wears off one turn at a time.
        /// </summary>
        public IObservable<Unit> ProcessTurn()
        {
            return Observable.Defer(() =>
            {
                if (isStunned)
                {
                    stunnedTurns--;
                    anim.SetBool(isStunnedKey, isStunned);
                }

                WatchPlayer();
                return Observable.ReturnUnit();
            });
        }

        public bool SkipTurnAnimation() => true;

        public IEnumerable<Tile> GetVisibleTiles()
        {
            var current = GetTile();
            if (current == null)
                yield break;

            for (int i = 0; i < sightRange; i++)
            {
                var next = Tile.FromWorldPosition(current.position + transform.forward);
                if (next == null || HasWall(current.position, next.position))
                    yield break;

                yield return next;
                if (next.GetObject<BoxDraggable>() != null || next.GetObject<IEnemy>() != null)
                    yield break;
                current = next;
            }
        }

        private void WatchPlayer()
        {
            if (isDead || isStunned || player.isDead)
                return;

            var playerTile = player.GetTile();
            if (playerTile == null || !GetVisibleTiles().Contains(playerTile))
                return;

            transform.eulerAngles = GetEuler(position, player.position);
            if (playerTile.HasNeighbor(GetTile()))
            {
                anim.SetTrigger(onHitKey);
                player.DieByHumanHit();
            }
            else
            {
                anim.SetTrigger(onShootKey);
                player.DieByShot();
            }
        }

        public void GetShot() => Die((int)HumanDeathType.Shot);

        public void Stun()
        {
            stunnedTurns = 2;
            anim.SetBool(isStunnedKey, true);
        }

        public void DieBySuffocated() => Die((int)HumanDeathType.Suffocated);

        public void DieByKnife() => Die(knifeDieType);

        public void DieByZombie(global::Zombie zombie) => Die((int)HumanDeathType.Zombie);

        private void Die(int dieType)
        {
            if (isDead)
                return;

            isDead = true;
            alreadyInteracted = true;
            stunnedTurns = 0;
            ShowInteractIcon(false);
            anim.SetInteger(dieTypeKey, dieType);
            anim.SetTrigger(onDieKey);
        }

        protected override void OnStoreTurnData(Hashtable hashtable)
        {
            base.OnStoreTurnData(hashtable);
            hashtable["human.position"] = transform.position;
            hashtable["human.euler"] = transform.eulerAngles;
            hashtable["human.isDead"] = isDead;
            hashtable["human.stunnedTurns"] = stunnedTurns;
            SaveTurnUtility.SaveAnimationData(hashtable, anim);
        }

        protected override void OnRewindTurn(Hashtable hashtable)
        {
            base.OnRewindTurn(hashtable);
            transform.position = (Vector3)hashtable["human.position"];
            transform.eulerAngles = (Vector3)hashtable["human.euler"];
            isDead = (bool)hashtable["human.isDead"];
            stunnedTurns = (int)hashtable["human.stunnedTurns"];
            SaveTurnUtility.RestoreAnimationState(hashtable, anim);
        }
    }
}
