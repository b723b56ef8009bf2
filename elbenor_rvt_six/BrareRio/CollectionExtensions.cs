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
        /// The items with distinct keys, the first of each key, in their order.
        /// </summary>
        public static IEnumerable<T> DistinctBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key)
        {
            var seen = new HashSet<TKey>();
            return source.Where(item => seen.Add(key(item)));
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

        /// <summary>
        /// Applies func to each item, its successor and the successor's index (1 to n - 1).
        /// </summary>
        public static IEnumerable<TResult> Incremental<T, TResult>(this IEnumerable<T> source, Func<T, T, int, TResult> func)
        {
            var items = source.ToList();
            for (int i = 1; i < items.Count; ++i)
            {
                yield return func(items[i - 1], items[i], i);
            }
        }

        public static void Swap<T>(this List<T> list, int index1, int index2) =>
            Revit.ExtensionMethods.ExtensionMethods.Swap(list, index1, index2);

        /// <summary>
        /// The first item with the largest key; an empty source throws.
        /// </summary>
        public static T MaxBy<T, TKey>(this IEnumerable<T> source, Func<T, TKey> key)
        {
            return source.OrderByDescending(key).First();
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action) =>
            Revit.ExtensionMethods.ExtensionMethods.ForEach(source, action);

        /// <summary>
        /// The items up to and including the first that meets the predicate; all of them when none
        /// does.
        /// </summary>
        public static IEnumerable<T> TakeUntil<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            foreach (var item in source)
            {
                yield return item;
                if (predicate(item))
                {
                    yield break;
                }
            }
        }

        public static bool IsNullOrEmpty<T>(this IEnumerable<T> source)
        {
            return source == null || !source.Any();
        }

        /// <summary>
        /// Rows become columns: item j of row i goes to row j, as far as the shortest row reaches.
        /// </summary>
        public static List<List<T>> Transpose<T>(this List<List<T>> rows)
        {
            var res = new List<List<T>>();
            if (!rows.Any())
            {
                return res;
            }
            int n = rows.Min(r => r.Count);
            for (int j = 0; j < n; ++j)
            {
                res.Add(rows.Select(r => r[j]).ToList());
            }
            return res;
        }
    }
}
