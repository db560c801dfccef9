/*
 * Holds the two cache intervals read under Db:Cache, both configured in seconds.
 */
using System;

namespace Configuration.Model
{
    public class DbCacheConfigDataProvider : IDbCacheConfigDataProvider
    {
        public TimeSpan ItemsValidityInterval { get; set; }

        public TimeSpan EvictInterval { get; set; }
    }
}
