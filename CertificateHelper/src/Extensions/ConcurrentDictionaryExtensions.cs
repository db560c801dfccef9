/*
 * Adds a Remove that returns whether the key was present, going through the IDictionary interface
 * that ConcurrentDictionary implements.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace CertificateHelper.Extensions;

public static class ConcurrentDictionaryExtensions
{
	public static bool Remove<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> self, TKey key)
	{
		return ((IDictionary<TKey, TValue>)self).Remove(key);
	}
}
