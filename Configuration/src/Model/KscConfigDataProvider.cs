/*
 * Holds the ping, reconnect and virtual server update intervals read under Ksc, each configured in
 * seconds.
 */
using System;

namespace Configuration.Model
{
    public class KscConfigDataProvider : IKscConfigDataProvider
    {
        public TimeSpan VirtualServersUpdateInterval { get; set; }

        public TimeSpan ReconnectInterval { get; set; }

        public TimeSpan PingInterval { get; set; }
    }
}
