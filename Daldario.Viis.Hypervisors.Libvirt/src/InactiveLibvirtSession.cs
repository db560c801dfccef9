/*
 * Represents a KVM session with no connection: it reports inactive, has an empty root directory
 * path and does nothing on close or dispose.
 */
using System;
using Daldario.Viis.Hypervisors.Kvm.Common;

namespace Daldario.Viis.Hypervisors.Libvirt
{
    public class InactiveLibvirtSession : IKvmSession, IDisposable
    {
        public void Close()
        {
        }

        bool IKvmSession.IsActive => false;

        public UnixPath SessionRootDirectory => new UnixPath(string.Empty);

        public void Dispose()
        {
        }
    }
}
