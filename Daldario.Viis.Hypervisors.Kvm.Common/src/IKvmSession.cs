/*
 * Disposable KVM session contract: close, activity check, root directory.
 */
using System;

namespace Daldario.Viis.Hypervisors.Kvm.Common;

public interface IKvmSession : IDisposable
{
    void Close();

    bool IsActive { get; }

    UnixPath SessionRootDirectory { get; }
}
