using System;

namespace Configuration.Model
{
    /// <summary>
    /// Interface for database configuration.
    /// </summary>
    public interface IDbConfigDataProvider
    {
        /// <summary>
        /// Gets or sets path to main database.
        /// </summary>
        string MainDatabasePath { get; set; }
        
        /// <summary>
        /// Gets or sets path to protection periods database.
        /// </summary>
        string ProtectionPeriodsDatabasePath { get; set; }

        /// <summary>
        /// Gets or sets data refresh interval.
        /// </summary>
        TimeSpan DatabaseRefreshInterval { get; set; }

        /// <summary>
        /// Gets or sets database cache configuration.
        /// </summary>
        IDbCacheConfigDataProvider Cache { get; set; }
    }
}
