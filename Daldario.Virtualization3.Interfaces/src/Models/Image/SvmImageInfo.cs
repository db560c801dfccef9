/*
 * A registered SVM image: its ID, manifest data and the hypervisor types it was registered for.
 */
namespace Daldario.Virtualization3.Interfaces.Models.Image;

public class SvmImageInfo
{
    public string Id { get; set; }

    public SvmImageManifestInfo ManifestInfo { get; set; }

    public SvmImageRegisterForHypervisorInfo[] RegisteredForHypervisors { get; set; }
}
