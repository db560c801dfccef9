using System.Net;
using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.Core.Interfaces;
using Daldario.Viis.Hypervisors.Core.Jobs;
using Daldario.Viis.Hypervisors.Deployment;
using Daldario.Viis.Hypervisors.Deployment.Settings.VirtualInfrastructure;
using Daldario.Viis.Infrastructures.Model;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Kvm.Common;

/// <summary>
/// A KVM host reached over SSH through a connected scripts session; it is connected as long as that
/// session is active and cannot be connected again once the session is closed.
/// </summary>
public abstract class KvmHypervisorBase : HypervisorBase, IHypervisor
{
    private readonly VirtualInfrastructureConnectionSettings _connectionSettings;

    protected KvmHypervisorBase(
        VirtualInfrastructureConnectionSettings connectionSettings,
        ScriptsExecutionSessionBase scriptsExecutionSession,
        ISshClientFactory sshClientFactory,
        IComponentLogger parentComponentLogger)
    {
        _connectionSettings = connectionSettings;
        ScriptsExecutionSession = scriptsExecutionSession;
        SshClientFactory = sshClientFactory;
        Logger = parentComponentLogger.CreateChildLogger(GetType(), connectionSettings.Address.Host.AsString);
    }

    public override string Name => _connectionSettings.Address.Host.AsString;

    public HypervisorState HypervisorState => IsConnected ? HypervisorState.Started : HypervisorState.Stopped;

    /// <summary>
    /// The addresses the host name resolves to.
    /// </summary>
    public IEnumerable<IPAddress> HostIpAddresses => _connectionSettings.Address.Host.ResolveToIpAddresses().ToList();

    public abstract IList<IVirtualDisk> Disks { get; }

    public abstract IList<IVirtualNetwork> Networks { get; }

    public abstract IList<IVirtualMachine> Machines { get; }

    public abstract long AvailablePhysicalMemory { get; }

    public abstract IJob DeleteVirtualMachine(IVirtualMachine virtualMachine);

    public abstract IDeploymentToken CreateDeploymentToken();

    public override bool IsConnected => ScriptsExecutionSession.IsActive;

    public override void Connect()
    {
        if (!IsConnected)
        {
            throw new InvalidOperationException($"Connection to '{Name}' is closed; a new one has to be created");
        }
    }

    public override void Disconnect() => ScriptsExecutionSession.Close();

    public override void Dispose() => ScriptsExecutionSession.Dispose();

    protected ScriptsExecutionSessionBase ScriptsExecutionSession { get; }

    protected ISshClientFactory SshClientFactory { get; }

    protected IComponentLogger Logger { get; }
}
