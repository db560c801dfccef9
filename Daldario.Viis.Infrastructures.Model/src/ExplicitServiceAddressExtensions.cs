using System;
using System.Net.Sockets;
using JetBrains.Annotations;

namespace Daldario.Viis.Infrastructures.Model
{
    public static class ExplicitServiceAddressExtensions
    {
        /// <summary>
        /// True only if a TCP connection opens. Any failure, whether DNS, refusal or timeout, is
        /// reported as false rather than thrown.
        /// </summary>
        [Pure]
        public static bool CheckRemotePortOpened(this ExplicitServiceAddress serviceAddress)
        {
            try
            {
                using var remote = new TcpClient(serviceAddress.HostAddress.AsString, serviceAddress.Port.AsInt);
                // We're just checking for the possibility of opening a tcp-connection, so we can forcefully close all 
                // resources after the check is complete.
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
