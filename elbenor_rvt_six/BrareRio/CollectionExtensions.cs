using System;
using System.Collections.Generic;
using System.Linq;

namespace BrareRio
{
    /// <summary>
    /// Sequence and list helpers.
    /// </summary>
    public static class CollectionExtensions
    {
        /// <summary>
        /// The first item with the smallest key; an empty source throws.
        /// </summary>
        public static T MinBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key)
        {
            return source.OrderBy(key).First();
        }

        /// <summary>
        /// Applies func to each item and its successor: n items give n - 1 results.
        /// </summary>
        public static IEnumerable<TResult> Incremental<T, TResult>(this IEnumerable<T> source, Func<T, T, TResult> func)
        {
            var items = source.ToList();
            for (int i = 1; i < items.Count; ++i)
            {
                yield return func(items[i - 1], items[i]);
            }
        }

        public static void Swap<T>(this List<T> list, int index1, int index2)
        {
            var temp = list[index1];
            list[index1] = list[index2];
            list[index2] = temp;
        }
    }
}
