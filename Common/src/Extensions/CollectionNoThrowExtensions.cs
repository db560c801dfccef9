using System;
using System.Collections.Generic;

namespace Common.Extensions
{
    /// <summary>
    /// Adds an item made by a factory; a factory that throws is reported to onError and nothing is
    /// added.
    /// </summary>
    public static class CollectionNoThrowExtensions
    {
        public static void AddNoThrow<T>(this ICollection<T> items, Func<T> factory, Action<Exception> onError)
        {
            try
            {
                items.Add(factory());
            }
            catch (Exception exception)
            {
                onError(exception);
            }
        }
    }
}
