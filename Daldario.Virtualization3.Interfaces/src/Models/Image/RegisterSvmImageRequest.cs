/*
 * Request to register an SVM image from a manifest URL for a set of hypervisor types.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Image;

public class RegisterSvmImageRequest
{
    public string ManifestUrl { get; set; }

    public SvmImageRegisterForHypervisorInfo[] RegisterForHypervisors { get; set; }
}
