/*
 * List helpers that change the list in place and return the same list, so calls can be chained.
 */
using System;
using System.Collections.Generic;

namespace Daldario.Viis.Hypervisors.Common.Extensions
{
    public static class ListExtensions
    {
        public static IList<T> Replace<T>(this IList<T> list, T item, T withItem)
        {
            // Only the first occurrence found by IndexOf is replaced; a missing item leaves the
            // list as it was.
            var index = list.IndexOf(item);
            if (index >= 0)
            {
                list.RemoveAt(index);
                list.Insert(index, withItem);
            }

            return list;
        }

        public static IList<T> AddIf<T>(this IList<T> list, Func<bool> predicate, T itemToAdd)
        {
            // The predicate is run once, at the time of the call.
            if(predicate())
                list.Add(itemToAdd);

            return list;
        }
        public static IList<T> AddIfTypeCompliant<T>(this IList<T> list, object item)
        {
            // A null item fails the is test, so it is never added.
            if(item is T)
                list.Add((T)item);

            return list;
        }
    }
}
