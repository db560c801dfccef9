using System;
using System.Net.Sockets;

namespace Daldario.Viis.Infrastructures.Model
{
    public class RemotePortChecker : IRemotePortChecker
    {
        /// <summary>
        /// Any exception gives false, so callers cannot tell DNS errors from closed ports.
        /// </summary>
        public bool IsPortOpened(ExplicitServiceAddress address)
        {
            try
            {
                using var remote = new TcpClient(address.HostAddress.AsString, address.Port.AsInt);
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
