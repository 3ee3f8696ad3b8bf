/*
 * Gathers small Unity helpers: getting or adding a component, listing Animation states, a
 * Unity-aware null check, an inclusive range test, wrapping delegates as UniRx observables, and
 * turning a Direction into a vector relative to a transform.
 */
using System;
using UniRx;
using UnityEngine;
using System.Linq;
using Stores.Widgets;
using Action = System.Action;

namespace Extensions
{
    public static class MiscExtensions
    {
        public static T GetOrAddComponent<T>(this GameObject gameObject) where T : Component
        {
            var component = gameObject.GetComponent<T>();
            // Unity's overloaded equality treats a destroyed component as null, so one that has
            // been destroyed is not returned here.
            if (component != null)
                return component;

            return gameObject.AddComponent<T>();
        }

        public static AnimationState[] GetClips(this Animation animation)
        {
            return animation.Cast<AnimationState>().ToArray();
        }

        /// <summary>
        /// Uses UnityEngine.Object's overloaded ==, so this is true both for a real null and for a
        /// destroyed object.
        /// </summary>
        public static bool TrueNull(this UnityEngine.Object obj)
        {
            return obj == null;
        }

        /// <summary>
        /// The bounds may come in either order and both ends count: 5.IsBetween(7, 3) checks 3
        /// &lt;= 5 &lt;= 7 and returns true.
        /// </summary>
        public static bool IsBetween(this int value, int a, int b)
        {
            int min = Mathf.Min(a, b);
            int max = Mathf.Max(a, b);
            return value >= min && value <= max;
        }

        public static IObservable<Unit> ToObservable(this Action action)
        {
            return Observable.FromEvent(e => action += e, e => action -= e);
        }
        
        public static IObservable<T> ToObservable<T>(this Action<T> action)
        {
            return Observable.FromEvent<T>(e => action += e, e => action -= e);
        }

        /// <summary>
        /// Maps a Direction onto the transform's own axes; Backward and Left are the negated
        /// forward and right vectors.
        /// </summary>
        public static Vector3 DirectionToRelativeVector3(this Direction direction, Transform transform)
        {
            switch (direction)
            {
                case Direction.Forward:
                    return transform.forward;
                case Direction.Backward:
                    return -transform.forward;
                case Direction.Left:
                    return -transform.right;
                case Direction.Right:
                    return transform.right;
                // An unhandled Direction logs an exception instead of throwing and returns
                // Vector3.zero.
                default:
                    Debug.LogException(new ArgumentOutOfRangeException(nameof(direction), direction, null));
                    return Vector3.zero;
            }
        }
    }
}
