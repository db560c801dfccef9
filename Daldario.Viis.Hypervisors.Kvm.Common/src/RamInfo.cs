namespace Daldario.Viis.Hypervisors.Kvm.Common;

/// <summary>
/// Memory of a KVM host, in bytes.
/// </summary>
public class RamInfo
{
    public RamInfo(long availableMemory)
    {
        AvailableMemory = availableMemory;
    }

    public long AvailableMemory { get; }
}
