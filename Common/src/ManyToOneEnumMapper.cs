/*
 * Maps enum values to strings where several enum values may share one string. The constructor
 * copies the given pairs into a private dictionary. Lookups from enum to string read a key
 * directly. Lookups from string to enum scan every pair and collect all keys whose string matches,
 * either exactly or ignoring case.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    public class ManyToOneEnumMapper<T>
        where T : Enum
    {
        public ManyToOneEnumMapper(Dictionary<T, string> map)
        {
            foreach (var pair in map)
            {
                _enumToStringMap.Add(pair.Key, pair.Value);
            }
        }

        public bool TryGetStringValue(T value, out string fromValue)
        {
            return _enumToStringMap.TryGetValue(value, out fromValue);
        }

        public bool TryGetEnumValues(string value ,out T[] fromValues)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                fromValues = default;
                return false;
            }

            // A string that matches nothing yields an empty array, not null, and the method
            // returns false.
            fromValues = From(value);
            return fromValues.Any();
        }

        public bool TryGetEnumValuesIgnoreCase(string value, out T[] fromValues)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                fromValues = default;
                return false;
            }

            fromValues = FromIgnoreCase(value);
            return fromValues.Any();
        }

        public string From(T value)
        {
            // Throws KeyNotFoundException for an enum value that was not in the constructor's map.
            return _enumToStringMap[value];
        }

        public T[] From(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new InvalidOperationException("Cannot get mapped values for empty key");
            }

            // Example: with A and B both mapped to "on", From("on") returns both A and B, while
            // From("On") returns an empty array.
            return _enumToStringMap.Where(m => m.Value == value).Select(m => m.Key).ToArray();
        }

        public T[] FromIgnoreCase(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new InvalidOperationException("Cannot get mapped values for empty key");
            }

            return _enumToStringMap.Where(m =>
                string.Equals(m.Value, value, StringComparison.OrdinalIgnoreCase))
                .Select(m => m.Key).ToArray();
        }

        public string[] GetAllStringValues()
        {
            // A string shared by several enum values appears once per value, so the result can
            // hold duplicates.
            return _enumToStringMap.Select(x => x.Value).ToArray();
        }

        private readonly Dictionary<T, string> _enumToStringMap = new Dictionary<T, string>();
    }
}
