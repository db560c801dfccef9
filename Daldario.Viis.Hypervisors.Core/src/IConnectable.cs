/*
 * Disposable contract to connect, disconnect and report the connection state.
 */
using System;

namespace Daldario.Viis.Hypervisors.Core
{
    public interface IConnectable : IDisposable
    {
        void Connect();

        void Disconnect();

        bool IsConnected { get; }
    }
}
