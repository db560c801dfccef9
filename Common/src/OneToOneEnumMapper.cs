/*
 * Maps strings to enum values one to one in both directions. The constructor fills three
 * dictionaries from the given map: exact string to enum, lowercased string to enum for
 * case-insensitive lookups, and enum back to string. Every lookup then reads one of these three.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Common
{
    public class OneToOneEnumMapper<T>
        where T : Enum
    {
        public OneToOneEnumMapper(Dictionary<string, T> map)
        {
            foreach (var pair in map)
            {
                _stringToEnumMap.Add(pair.Key, pair.Value);
                // This Add throws ArgumentException when two keys differ only in case, such as
                // "On" and "ON". The next line throws when two keys share an enum value. Together
                // they make the constructor enforce the one-to-one rule.
                _stringToEnumMapIgnoreCase.Add(pair.Key.ToLowerInvariant(), pair.Value);
                _enumToStringMap.Add(pair.Value, pair.Key);
            }
        }

        public bool TryGetEnumValue(string value, out T fromValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                fromValue = default;
                return false;
            }

            return _stringToEnumMap.TryGetValue(value, out fromValue);
        }

        public bool TryGetEnumValueIgnoreCase(string value, out T fromValue)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                fromValue = default;
                return false;
            }

            // The input is lowercased with the same invariant rules as the stored keys, so "ON"
            // finds the entry stored as "on".
            return _stringToEnumMapIgnoreCase.TryGetValue(value.ToLowerInvariant(), out fromValue);
        }

        public bool TryGetStringValue(T value, out string fromValue)
        {
            return _enumToStringMap.TryGetValue(value, out fromValue);
        }

        public T From(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new InvalidOperationException("Cannot get mapped value for empty key");
            }

            return _stringToEnumMap[value];
        }

        public string From(T value)
        {
            return _enumToStringMap[value];
        }

        public string[] GetAllStringValues()
        {
            return _stringToEnumMap.Select(x => x.Key).ToArray();
        }

        private readonly Dictionary<string, T> _stringToEnumMap = new Dictionary<string, T>();
        private readonly Dictionary<string, T> _stringToEnumMapIgnoreCase = new Dictionary<string, T>();
        private readonly Dictionary<T, string> _enumToStringMap = new Dictionary<T, string>();
    }
}
