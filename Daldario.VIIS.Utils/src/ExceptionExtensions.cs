/*
 * Recursively flattens an AggregateException's inner exceptions into one list, dropping those
 * whose exact type equals excludeType.
 */
using System;
using System.Collections.Generic;

namespace Daldario.VIIS.Utils
{
    public static class ExceptionExtensions
    {
        public static IEnumerable<Exception> Exclude(this AggregateException ex, Type excludeType)
        {
            var result = new List<Exception>();

            foreach (var exception in ex.InnerExceptions)
            {
                // Exact type comparison, so subclasses are kept; an excluded aggregate drops its
                // whole nested subtree.
                if (exception.GetType() == excludeType) continue;

                if (exception is AggregateException aggregateException)
                {
                    result.AddRange(aggregateException.Exclude(excludeType));
                }
                else
                {
                    result.Add(exception);
                }
            }

            return result;
        }
    }
}
