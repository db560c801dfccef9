/*
 * General LINQ-style helpers for sequences: position lookups, comparisons through a delegate,
 * conversion to read-only or observable collections, indexed iteration, filtering of nulls and
 * empty Maybes, and string joining.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Common.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The items are copied into a list and searched with default equality; the result is -1
        /// when the item is missing.
        /// </summary>
        public static int IndexOf<T>(this IEnumerable<T> items, T item) => items.ToList().IndexOf(item);
        public static bool IsEmpty<T>(this IEnumerable<T> items) => !items.Any();
        /// <summary>
        /// Count walks the whole sequence unless it is a collection that can report its size
        /// directly.
        /// </summary>
        public static bool AreMany<T>(this IEnumerable<T> items) => items.Count() > 1;
        /// <summary>
        /// Because T is a class, == compares references; First and Last throw on an empty sequence.
        /// </summary>
        public static bool IsFirst<T>(this IEnumerable<T> items, T item) where T : class => items.First() == item;
        public static bool IsLast<T>(this IEnumerable<T> items, T item) where T : class => items.Last() == item;

        /// <summary>
        /// A missed search gives default(T); for reference types that is null, so the Maybe is
        /// empty, but for value types a miss gives, for example, a Maybe&lt;int&gt; holding 0 with
        /// HasValue true.
        /// </summary>
        public static Maybe<T> MaybeFirst<T>(this IEnumerable<T> items, Func<T, bool> predicate) => 
            new(items.FirstOrDefault(predicate));

        /// <summary>
        /// Adapts a two-argument delegate to IEqualityComparer so Distinct and Contains can use
        /// custom equality.
        /// </summary>
        private class FunctionalEqualityComparer<T> : IEqualityComparer<T>
        {
            private readonly Func<T, T, bool> _comparer;
            public FunctionalEqualityComparer(Func<T, T, bool> comparer) => _comparer = comparer;

            public bool Equals(T x, T y) => _comparer(x, y);
            /// <summary>
            /// Every item hashes to 0 and lands in one bucket, so each comparison goes through the
            /// delegate, and Distinct compares each new item with every item kept so far.
            /// </summary>
            public int GetHashCode(T obj) => 0;

        }

        /// <summary>
        /// Keeps the first item of each group that the delegate reports as equal, in source order.
        /// </summary>
        public static IEnumerable<T> DistinctEx<T>(this IEnumerable<T> items, Func<T, T, bool> comparer)
            => items.Distinct(new FunctionalEqualityComparer<T>(comparer));

        public static bool ContainsEx<T>(this IEnumerable<T> items, T value, Func<T, T, bool> comparer)
            => items.Contains(value, new FunctionalEqualityComparer<T>(comparer));

        public static ReadOnlyCollection<T> ToReadOnlyCollection<T>(this IEnumerable<T> items) 
            => new(items.ToList());

        public static ReadOnlyCollection<T> CastToReadOnly<T>(this IEnumerable items) 
            => items.Cast<T>().ToReadOnlyCollection();

        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> items) 
            => new(items);

        public static ReadOnlyObservableCollection<T> ToReadOnlyObservableCollection<T>(this IEnumerable<T> items) 
            => new(items.ToObservableCollection());

        public static Dictionary<TKey, TValue> ToDictionaryEx<T, TKey, TValue>
        (
            this IEnumerable<T> items,
            Func<T, int, TKey> keySelector,
            Func<T, int, TValue> elementSelector
        ) 
            => items.Select((item, index) 
                    => new KeyValuePair<TKey,TValue>(keySelector(item,index), elementSelector(item, index)))
                .ToDictionary(pair => pair.Key, pair => pair.Value);

        /// <summary>
        /// The items are copied into a list before any action runs.
        /// </summary>
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)=> items.ToList().ForEach(action);

        public static void ForEach<T>(this IEnumerable<T> items, Action<T, int> action)
        {
            var currentItemIndex = 0;
            // The captured counter starts at 0 on each call and goes up by one per item, so the
            // action receives the item's position.
            items.ToList().ForEach(item => action(item, currentItemIndex++));
        }

        /// <summary>
        /// Each enumeration of the result passes zero-based positions, restarting at zero on every
        /// pass.
        /// </summary>
        public static IEnumerable<TOut> SelectEx<TIn, TOut>(this IEnumerable<TIn> items, Func<TIn, int, TOut> selector)
        {
            return items.Select((item, currentItemIndex) => selector(item, currentItemIndex));
        }

        /// <summary>
        /// Both sides become hash sets with default equality, so order and duplicates do not count:
        /// {1,1,2} is a superset of {2,1}.
        /// </summary>
        public static bool IsSupersetOf<T>(this IEnumerable<T> thisItems, IEnumerable<T> otherItems) => 
            thisItems.AsHashSet().IsSupersetOf(otherItems.AsHashSet());
        /// <summary>
        /// Compares the two sequences element by element with Equals; a null element in the first
        /// sequence makes Equals throw NullReferenceException.
        /// </summary>
        public static bool ProvidesSameElementsSequeceAs<T>(this IEnumerable<T> thisItems, IEnumerable<T> otherItems)
        {
            using var thisEnumerator = thisItems.GetEnumerator();
            using var otherEnumerator = otherItems.GetEnumerator();

            while (thisEnumerator.MoveNext())
            {
                // The other sequence ran out first, so it is shorter.
                if (!otherEnumerator.MoveNext())
                    return false;

                if (!thisEnumerator.Current.Equals(otherEnumerator.Current))
                    return false;
            }

            // Any element left in the other sequence means it is longer, so the sequences differ.
            return !otherEnumerator.MoveNext();
        }


        public static IEnumerable<T> WhereNonDefault<T>(this IEnumerable<T> thisItems) where T : class => thisItems
            .Where(selectedItem => selectedItem != default && !selectedItem.Equals(null));

        public static IEnumerable<TOut> SelectNonDefault<TIn, TOut>(this IEnumerable<TIn> thisItems, 
            Func<TIn, TOut> selector) where TOut : class => thisItems.Select(selector).WhereNonDefault();

        /// <summary>
        /// Runs the selector once per item and keeps only the Maybes that hold a value.
        /// </summary>
        public static IEnumerable<TOut> SelectNonDefault<TIn, TOut>(this IEnumerable<TIn> thisItems,
            Func<TIn, Maybe<TOut>> selector) => thisItems
                .Select(selector)
                .Where(processedItem => processedItem.HasValue)
                .Select(selectedItem => selectedItem.Value);

        public static string AsString(this IEnumerable<char> characters) => new(characters.ToArray());

        public static string JoinToString<T>(this IEnumerable<T> items, string separator) => String.Join(separator, items);
        /// <summary>
        /// Sequences of strings resolve to this overload rather than the generic one.
        /// </summary>
        public static string JoinToString(this IEnumerable<string> values, string separator) => string.Join(separator, values);

        public static string JoinToSemicolonSeparatedString(this IEnumerable<string> values) => string.Join("; ", values);
        public static HashSet<T> AsHashSet<T>(this IEnumerable<T> items) => new(items);
    }
}
