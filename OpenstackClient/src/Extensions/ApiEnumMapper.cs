/*
 * Maps API strings to values of T and back, matching strings case-insensitively and falling back
 * to a default for unknown or null input.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;

namespace OpenstackClient.Extensions
{
	internal class ApiEnumMapper<T>
	{
		private readonly Dictionary<string, T> _from = new();
		private readonly Dictionary<T, string> _to = new();
		private readonly T _defaultValue;

		public ApiEnumMapper((string, T)[] map, T unknown)
		{
			foreach (var (str, val) in map)
			{
				// Adding a duplicate string (case-insensitively) or a duplicate value throws
				// ArgumentException.
				this._from.Add(str.ToLowerInvariant(), val);
				this._to.Add(val, str);
			}

			this._defaultValue = unknown;
		}

		public T FromOrDefault([CanBeNull] string value)
			=> value != null && this._from.TryGetValue(value.ToLowerInvariant(), out var res) ? res : this._defaultValue;

		/// <summary>
		/// Throws KeyNotFoundException for any value missing from the map.
		/// </summary>
		public string To(T value) => this._to[value];
	}
}
