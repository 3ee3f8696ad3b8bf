/*
 * Picks a random element from a sequence, or finds the index of the first match.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Extensions
{
    public static class CollectionExtensions
    {
        public static T Random<T>(this IEnumerable<T> col)
        {
            var arr = col as T[] ?? col.ToArray();
            // The int Range excludes its maximum, so index is in 0..Length-1; an empty collection
            // gives index 0, and arr[0] then throws.
            var index = UnityEngine.Random.Range(0, arr.Length);
            return arr[index];
        }

        public static int FindIndex<T>(this IEnumerable<T> col, System.Predicate<T> match)
        {
            var arr = col as T[] ?? col.ToArray();
            return System.Array.FindIndex(arr, match);
        }
    }
}
