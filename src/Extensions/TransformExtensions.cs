/*
 * Lists a transform's direct children, or destroys either all of them or only those that carry a
 * given component.
 */
using UnityEngine;

namespace Extensions
{
    public static class TransformExtensions
    {
        public static Transform[] GetChildren(this Transform transform)
        {
            var children = new Transform[transform.childCount];
            for (var i = 0; i < transform.childCount; i++)
                children[i] = transform.GetChild(i);

            return children;
        }

        public static void RemoveChildren(this Transform transform)
        {
            // The loop runs from the last child to the first so that each index stays valid if the
            // child list shrinks. Object.Destroy is deferred until the end of the frame, so
            // childCount does not change during the loop.
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                var go = transform.GetChild(i).gameObject;
                Object.Destroy(go);
            }
        }

        public static void RemoveChildren<T>(this Transform transform) where T : Component
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                var go = transform.GetChild(i).gameObject;

                // Children without a T component are skipped and kept.
                if (!go.GetComponent<T>())
                    continue;

                Object.Destroy(go);
            }
        }
    }
}
