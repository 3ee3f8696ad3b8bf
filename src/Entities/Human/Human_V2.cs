using System;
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
    public class Human_V2 : Enemy, IEnemy, IZombieEnemy
    {
        private static readonly int onShootKey = Animator.StringToHash("on_shoot");
        private static readonly int onHitKey = Animator.StringToHash("on_hit");

        /// <summary>
        /// Death animation of a knife, after the values of HumanDeathType.
        /// </summary>
        private const int knifeDieType = 4;

        [SerializeField] private int sightRange = 5;

        [Inject] private EntityMoveSignal entityMoveSignal;
        [Inject] private Player player;

        protected override void Start()
        {
            base.Start();
            entityMoveSignal.AsObservable
                .Where(entity => entity is Player)
                .Subscribe(_ => WatchPlayer())
                .AddTo(this);
        }

        /// <summary>
        /// It keeps watch; a stun wears off one turn at a time.
        /// </summary>
        public IObservable<Unit> ProcessTurn()
        {
            return Observable.Defer(() =>
            {
                if (isStunned)
                    WearOffStun();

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

        public void DieBySuffocated() => Die((int)HumanDeathType.Suffocated);

        public void DieByKnife() => Die(knifeDieType);

        public void DieByZombie(global::Zombie zombie) => Die((int)HumanDeathType.Zombie);

        private void Die(int dieType)
        {
            if (MarkDead(dieType))
                stunnedTurns = 0;
        }
    }
}
