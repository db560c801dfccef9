/*
 * Holds the update, reconnect and ping intervals, each as a TimeSpan.
 */
using System;

namespace Configuration.Model
{
    public interface IKscConfigDataProvider
    {
        TimeSpan VirtualServersUpdateInterval { get; set; }

        TimeSpan ReconnectInterval { get; set; }

        TimeSpan PingInterval { get; set; }
    }
}
