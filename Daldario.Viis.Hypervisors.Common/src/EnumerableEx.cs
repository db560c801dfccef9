/*
 * Builds lazy sequences from a single element or from several sequences joined in argument order.
 */
using System.Collections.Generic;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Common
{
    public static class EnumerableEx
    {
        public static IEnumerable<T> FromSingle<T>(T element)
        {
            yield return element;
        }

        /// <summary>
        /// No source is enumerated here; the chained Concat calls read each collection only when
        /// the result is enumerated.
        /// </summary>
        public static IEnumerable<T> Concat<T>(params IEnumerable<T>[] collections)
            => collections.Aggregate(Enumerable.Empty<T>(),
                (currentResult, collection) => currentResult.Concat(collection));
    }
}
