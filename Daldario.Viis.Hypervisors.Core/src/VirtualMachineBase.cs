/*
 * Base for virtual machine wrappers. Identity, state, addresses and adapters are left to
 * subclasses, and SVM detection is added lazily. The first read of SvmVersion or IsSvm calls the
 * detection delegate and caches the Maybe it returns; IsSvm is true when that Maybe has a value.
 */
using System;
using System.Collections.Generic;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Core.Jobs;

namespace Daldario.Viis.Hypervisors.Core;

public abstract class VirtualMachineBase<TVirtualMachine> : IVirtualMachine
    where TVirtualMachine : class, IVirtualMachine
{
    protected VirtualMachineBase(Func<TVirtualMachine, Maybe<Version>> getVersionIfSvm)
    {
        _getVersionIfSvm = getVersionIfSvm;
    }

    public bool IsSvm => SvmVersion.HasValue;

    /// <summary>
    /// The as-cast gives null unless this instance is a TVirtualMachine, and in that case the
    /// delegate receives null.
    /// </summary>
    public Maybe<Version> SvmVersion => CachedValueContext.GetValue(ref _cachedSvmVersion, () => _getVersionIfSvm(this as TVirtualMachine));

    public abstract string Id { get; }
    public abstract string Name { get; }
    public abstract VirtualMachineState State { get; }
    public abstract IJob ChangeState(VirtualMachineRequest requestType);
    public abstract IEnumerable<string> IPs { get; }
    public abstract IEnumerable<INetworkAdapter> NetworkAdapters { get; }
    public abstract INetworkAdaptersManager NetworkAdaptersManager { get; }

    private readonly Func<TVirtualMachine, Maybe<Version>> _getVersionIfSvm;
    private Maybe<Version> _cachedSvmVersion;
}
