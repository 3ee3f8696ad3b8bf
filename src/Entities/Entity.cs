using System.Collections;
using System.Collections.Generic;
using Entities.Human;
using UnityEngine;

namespace Entities
{
    /// <summary>
    /// Base of everything that stands on the grid and takes part in turns. SaveTurnData keeps a
    /// snapshot of the subclass's state; UndoLastTurn restores the latest one, and can do so again
    /// from the same snapshot.
    /// </summary>
    public abstract class Entity : MonoBehaviour, ITurnRewindable
    {
        public readonly List<Hashtable> turnData = new List<Hashtable>();

        public Vector3 position => transform.position;

        protected virtual void Start()
        {
        }

        protected virtual void OnStoreTurnData(Hashtable hashtable)
        {
        }

        protected virtual void OnRewindTurn(Hashtable hashtable)
        {
        }

        public void SaveTurnData()
        {
            var hashtable = new Hashtable();
            OnStoreTurnData(hashtable);
            turnData.Add(hashtable);
        }

        public void UndoLastTurn()
        {
            if (turnData.Count > 0)
                OnRewindTurn(turnData[turnData.Count - 1]);
        }

        /// <summary>
        /// The tile under the entity, or null.
        /// </summary>
        public Tile GetTile() => Tile.FromWorldPosition(position);

        /// <summary>
        /// Whether a wall stands between two points.
        /// </summary>
        public static bool HasWall(Vector3 from, Vector3 to)
        {
            return Physics.Raycast(from, (to - from).normalized, Vector3.Distance(from, to), 1 << Layers.wall);
        }

        /// <summary>
        /// The euler angles that make something at from face to.
        /// </summary>
        public static Vector3 GetEuler(Vector3 from, Vector3 to)
        {
            return new Vector3(0f, Mathf.Atan2(to.x - from.x, to.z - from.z) * Mathf.Rad2Deg, 0f);
        }

        /// <summary>
        /// Where the target faces seen from this entity: towards it, away from it, or sideways.
        /// </summary>
        public TargetRelativeDirection GetTargetRelativeDirection(Transform target)
        {
            var toMe = position - target.position;
            toMe.y = 0f;
            toMe = toMe.normalized;

            float front = Vector3.Dot(target.forward, toMe);
            if (front > 0.7f)
                return TargetRelativeDirection.FrontToYou;
            if (front < -0.7f)
                return TargetRelativeDirection.BackToYou;
            return Vector3.Dot(target.right, toMe) > 0f ? TargetRelativeDirection.Right : TargetRelativeDirection.Left;
        }
    }
}
