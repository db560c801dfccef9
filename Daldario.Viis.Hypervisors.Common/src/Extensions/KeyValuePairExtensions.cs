using System;
using System.Collections.Generic;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Common.Extensions
{
    /// <summary>
    /// Pair-wise versions of common LINQ operators, so the predicates, selectors and actions take
    /// key and value as two separate arguments instead of a KeyValuePair.
    /// </summary>
    public static class KeyValuePairExtensions
    {
        /// <summary>
        /// Lazy, like Where: the predicate runs only when the result is enumerated.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, TValue>> WherePairs<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> keyValuePairs, Func<TKey, TValue, bool> predicate) =>
            keyValuePairs.Where(pair => predicate(pair.Key, pair.Value)); 

        public static IEnumerable<TResult> SelectFromPairs<T1, T2, TResult>(this IEnumerable<KeyValuePair<T1, T2>> keyValuePairs, Func<T1, T2, TResult> selector) =>
            keyValuePairs.Select(keyValuePair => selector(keyValuePair.Key, keyValuePair.Value));

        /// <summary>
        /// Uses the list-buffering ForEach, so all pairs are read before the first action runs.
        /// </summary>
        public static void ForEachPair<T1, T2>(this IEnumerable<KeyValuePair<T1, T2>> keyValuePairs, Action<T1, T2> action) =>
            keyValuePairs.ForEach(keyValuePair => action(keyValuePair.Key, keyValuePair.Value));

        /// <summary>
        /// Stops at the first pair that matches.
        /// </summary>
        public static bool AnyPair<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> pairs, Func<TKey, TValue, bool> predicate) =>
            pairs.Any(pair => predicate(pair.Key, pair.Value));

        /// <summary>
        /// Throws InvalidOperationException when no pair matches or when more than one pair
        /// matches.
        /// </summary>
        public static KeyValuePair<TKey, TValue> SinglePair<TKey, TValue>(this IEnumerable<KeyValuePair<TKey, TValue>> keyValuePairs, Func<TKey, TValue, bool> predicate) =>
            keyValuePairs.Single(pair => predicate(pair.Key, pair.Value));

        /// <summary>
        /// OrderBy is a stable sort, so pairs with equal sorting keys keep their input order.
        /// </summary>
        public static IEnumerable<KeyValuePair<TKey, TValue>> OrderByPairs<TKey, TValue, TSortingKey>(this IEnumerable<KeyValuePair<TKey, TValue>> keyValuePairs, Func<TKey, TValue, TSortingKey> sortingKeySelector) =>
            keyValuePairs.OrderBy(pair => sortingKeySelector(pair.Key, pair.Value));

    }
}
