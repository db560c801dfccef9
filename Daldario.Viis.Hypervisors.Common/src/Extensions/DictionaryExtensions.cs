/*
 * Dictionary helpers: a lookup that wraps a missing key in Maybe, and key-value inversion.
 */
using System.Collections.Generic;
using System.Linq;

namespace Daldario.Viis.Hypervisors.Common.Extensions;

public static class DictionaryExtensions
{
    /// <summary>
    /// A missing key passes default(TValue) to the Maybe constructor, so a missing key and a stored
    /// default are built the same way.
    /// </summary>
    public static Maybe<TValue> MaybeValue<TKey, TValue>(
        this IDictionary<TKey, TValue> dictionary,
        TKey ofKey) =>
        new(dictionary.ContainsKey(ofKey) ? dictionary[ofKey] : default);

    /// <summary>
    /// ToDictionary throws when two keys share a value, because those values become duplicate keys.
    /// </summary>
    public static Dictionary<TValue, TKey> Invert<TKey, TValue>(
        this Dictionary<TKey, TValue> originalDictionary) =>
        originalDictionary.ToDictionary(pair => pair.Value, pair => pair.Key);
}
