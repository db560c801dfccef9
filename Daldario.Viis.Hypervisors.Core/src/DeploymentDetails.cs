/*
 * Snapshots a virtual machine's id and IP list at construction; a null machine or a null IP list
 * leaves the matching property null.
 */
using System.Linq;

namespace Daldario.Viis.Hypervisors.Core;

public class DeploymentDetails
{
    public DeploymentDetails(IVirtualMachine? virtualMachine)
    {
        SvmIpAddresses = virtualMachine?.IPs?.ToArray();
        SvmId = virtualMachine?.Id;
    }

    public string? SvmId { get; }

    public string[]? SvmIpAddresses { get; }
}
