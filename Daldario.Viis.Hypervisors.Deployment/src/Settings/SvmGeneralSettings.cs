using Daldario.Viis.Hypervisors.Core;
using Daldario.Viis.Hypervisors.ImageValidation;
using Daldario.Viis.Hypervisors.SettingsManagement;

namespace Daldario.Viis.Hypervisors.Deployment.Settings;

/// <summary>
/// What the new security virtual machine is: its name, the product it carries, its RAM, and the
/// disk and networks of the host it goes to.
/// </summary>
public class SvmGeneralSettings : SimplexSettings
{
    public SvmGeneralSettings(string name, ProductInfo productInfo, IEnumerable<IVirtualNetwork>? virtualNetwors,
        IVirtualDisk? virtualDisk, long ramSize)
    {
        Name = name;
        Description = productInfo.Description;
        Version = productInfo.Version;
        RandomAccessMemorySize = ramSize;
        SvmDisk = virtualDisk;
        SvmNetworks = (virtualNetwors ?? Enumerable.Empty<IVirtualNetwork>()).ToList();
    }

    public string Name { get; }

    public string Description { get; }

    public Version Version { get; }

    /// <summary>
    /// In bytes.
    /// </summary>
    public long RandomAccessMemorySize { get; }

    public IVirtualDisk? SvmDisk { get; }

    public IReadOnlyList<IVirtualNetwork> SvmNetworks { get; }
}
