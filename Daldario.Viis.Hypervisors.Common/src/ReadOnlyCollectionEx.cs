/*
 * Makes read-only collections that hold no item or exactly one item.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Daldario.Viis.Hypervisors.Common.Extensions;

namespace Daldario.Viis.Hypervisors.Common
{
    public static class ReadOnlyCollectionEx
    {
        /// <summary>
        /// Each call builds a new empty collection rather than returning a shared one.
        /// </summary>
        public static ReadOnlyCollection<T> Empty<T>() => Enumerable.Empty<T>().ToReadOnlyCollection();
        public static ReadOnlyCollection<T> FromSingle<T>(T item) => new T[] { item }.ToReadOnlyCollection();
    }
}
