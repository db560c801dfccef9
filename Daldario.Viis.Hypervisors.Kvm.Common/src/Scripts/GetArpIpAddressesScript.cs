namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using System.Net;

using Extensions;

using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Kvm.Scripts;

/// <summary>
/// The script used to list all ARP entry IP addresses on KVM Cluster.
/// </summary>
public class GetArpIpAddressesScript : ScriptDeclarationBase, IConnectionSessionScriptDeclaration<IEnumerable<IPAddress>>
{
    /// <summary>
    /// Instantiates the <see cref="GetArpIpAddressesScript"/>.
    /// </summary>
    public GetArpIpAddressesScript()
        : base(KvmScriptsContainer.GetInstance().GetScript_GetArpIpAddresses_Sh())
    {
    }

    /// <inheritdoc cref="IScriptDeclaration{TResult}.ParseScriptOutput"/>
    public IEnumerable<IPAddress> ParseScriptOutput(string rawScriptOutput) => rawScriptOutput.Split(UnixEnvironment.NewLine, StringSplitOptions.RemoveEmptyEntries).Select(IPAddressEx.Parse);

    /// <inheritdoc cref="IScriptDeclaration.Dependencies"/>
    public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
}
