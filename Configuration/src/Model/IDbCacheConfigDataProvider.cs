using System;

namespace Configuration.Model
{
    /// <summary>
    /// Interface for configuration of db cache.
    /// </summary>
    public interface IDbCacheConfigDataProvider
    {
        /// <summary>
        /// Gets or sets validity interval for items (SVM requests) in cache.
        /// If interval for request in cache is experied it will be sent to kce server.
        /// </summary>
        /// <remarks>
        /// Max TimeSpan value equals infinity.
        /// </remarks>
        TimeSpan ItemsValidityInterval { get; set; }

        /// <summary>
        /// Gets or sets interval of cache for checking experied items and its eviction.
        /// </summary>
        /// <remarks>
        /// Max TimeSpan value equals infinity.
        /// </remarks>
        TimeSpan EvictInterval { get; set; }
    }
}
