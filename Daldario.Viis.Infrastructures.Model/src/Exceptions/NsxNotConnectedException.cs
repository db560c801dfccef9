/*
 * Thrown when an NSX Manager operation needs a connection that is absent; fixed message only.
 */
using System;

namespace Daldario.Viis.Infrastructures.Model.Exceptions
{
    public sealed class NsxNotConnectedException : Exception
    {
        public NsxNotConnectedException() : base($"The VMware NSX Manager is not connected.")
        { }
    }
}
