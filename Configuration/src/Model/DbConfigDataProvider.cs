/*
 * Holds the required database paths, which are stored as full paths, plus the refresh interval and
 * the cache settings.
 */
using System;

namespace Configuration.Model
{
    public class DbConfigDataProvider : IDbConfigDataProvider
    {
        public string MainDatabasePath { get; set; }

        public string ProtectionPeriodsDatabasePath { get; set; }

        public TimeSpan DatabaseRefreshInterval { get; set; }

        public IDbCacheConfigDataProvider Cache { get; set; }
    }
}
