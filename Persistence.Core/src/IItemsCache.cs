/*
 * Contract for an object cache keyed by name, with lookup and add-if-absent under sliding
 * expiration.
 */
using System;
using System.Runtime.Caching;

namespace Persistence.Core
{
    public interface IItemsCache
    {
        object GetCachedItem(string cacheKeyName);
        object AddWithSlidingExpirationOrGetExisting(string key, object value, TimeSpan expiration, CacheItemPriority cacheItemPolicy);
    }
}
