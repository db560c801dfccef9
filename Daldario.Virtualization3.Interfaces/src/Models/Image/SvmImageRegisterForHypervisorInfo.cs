/*
 * Names one hypervisor infrastructure type for image registration.
 */
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Virtualization3.Interfaces.Models.Image;

public class SvmImageRegisterForHypervisorInfo
{
    public InfrastructureType Type { get; set; }
}
