using System;
using System.Collections.Generic;
using System.Linq;

namespace Common.Extensions
{
    /// <summary>
    /// Sequence helpers that skip the items whose processing throws, after reporting them.
    /// </summary>
    public static class EnumerableNoThrowExtensions
    {
        /// <summary>
        /// Projects each item; an item whose selector throws is reported to onError and left out.
        /// The projection is lazy.
        /// </summary>
        public static IEnumerable<TOut> SelectNoThrow<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, TOut> selector,
            Action<TIn, Exception>? onError = null)
        {
            foreach (var item in items)
            {
                TOut result;
                try
                {
                    result = selector(item);
                }
                catch (Exception exception)
                {
                    onError?.Invoke(item, exception);
                    continue;
                }

                yield return result;
            }
        }

        /// <summary>
        /// Flattens the sequences of each item; an item whose sequence cannot be produced or read
        /// is reported to onError and left out.
        /// </summary>
        public static IEnumerable<TOut> SelectManyNoThrow<TIn, TOut>(this IEnumerable<TIn> items,
            Func<TIn, IEnumerable<TOut>> selector, Action<TIn, Exception>? onError = null) =>
            items.SelectNoThrow(item => selector(item).ToList(), onError).SelectMany(list => list);

        /// <summary>
        /// Runs the action on every item, at once.
        /// </summary>
        public static void Do<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
