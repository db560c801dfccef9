using System;
using System.Collections.Generic;

namespace Common.Extensions
{
    public static class SelectNoThrowExtensions
    {
        /// <summary>
        /// Maps each item lazily; an item whose mapping throws is handed with the exception to
        /// onError and left out, so one bad item does not end the sequence.
        /// </summary>
        public static IEnumerable<TResult> SelectNoThrow<TSource, TResult>(
            this IEnumerable<TSource> items,
            Func<TSource, TResult> selector,
            Action<TSource, Exception> onError)
        {
            foreach (var item in items)
            {
                TResult result;
                try
                {
                    result = selector(item);
                }
                catch (Exception exception)
                {
                    onError(item, exception);
                    continue;
                }

                yield return result;
            }
        }
    }
}
