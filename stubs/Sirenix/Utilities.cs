// Stands in for the two Sirenix.Utilities extension methods the game calls; they do their work for real.
// Sirenix.Serialization is imported but nothing of it is used: a namespace holding only a placeholder.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Sirenix.Utilities
{
    public static class LinqExtensions
    {
        /// <summary>Runs the action on each element at once and returns the source.</summary>
        public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
            return source;
        }

        /// <summary>The elements that are a T, as T.</summary>
        public static IEnumerable<T> FilterCast<T>(this IEnumerable source)
        {
            foreach (var item in source)
                if (item is T t)
                    yield return t;
        }
    }
}

namespace Sirenix.Serialization
{
    /// <summary>Only so the namespace exists in the assembly.</summary>
    internal static class Placeholder { }
}
