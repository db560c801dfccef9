/*
 * Wraps a dedicated MemoryCache, logs each add-or-get call at trace level, and builds a fresh
 * policy per item that carries the caller's priority and sliding expiration.
 */
using Daldario.VIIS.Logging;
using System;
using System.Runtime.Caching;

namespace Persistence.Core
{
    public class ItemsCache : IItemsCache
    {
        private readonly ObjectCache _cache;
        private readonly IComponentLogger _logger;

        public ItemsCache(string cacheName, IComponentLogger parentLogger)
        {
            _logger = parentLogger.CreateChildLogger(GetType());
            _cache = new MemoryCache(cacheName);
        }

        public object AddWithSlidingExpirationOrGetExisting(string key, object value, TimeSpan expiration, CacheItemPriority cacheItemPolicy)
        {
            _logger.Trace("Adding or getting existing object to cache " + $"with name '{key}' and sliding expiration '{expiration.TotalMinutes}' minutes");

            // AddOrGetExisting returns null when the key was newly stored, and the earlier value
            // when it already existed, leaving that entry and its policy unchanged.
            return _cache.AddOrGetExisting(
                key,
                value,
                new CacheItemPolicy
                {
                    Priority = cacheItemPolicy,
                    SlidingExpiration = expiration
                });
        }

        public object GetCachedItem(string cacheKeyName)
        {
            // Returns null for a key that is missing or has expired.
            return _cache[cacheKeyName];
        }
    }
}
