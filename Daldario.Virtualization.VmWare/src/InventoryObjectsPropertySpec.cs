using System.Collections.Immutable;
using VimApi;

namespace Daldario.Virtualization.VmWare;

/**
 * <summary>
 * Holds array of PropertySpec, that can be used to retrieve all the
 * inventory objects and peek their predefined properties.
 * </summary>
 */
public class InventoryObjectsPropertySpec
{
    /// <summary>
    /// Each entry's type also decides which objects the container view gathers, so adding a type
    /// here widens both the initial listing and the watched updates; pathSet lists the only
    /// properties fetched for objects of that type.
    /// </summary>
    public static readonly ImmutableArray<PropertySpec> Value = ImmutableArray.Create(
        new PropertySpec
        {
            type = "HostSystem",
            pathSet = new[] {"name", "hardware.cpuInfo", "parent"}
        },
        new PropertySpec
        {
            type = "VirtualMachine",
            pathSet = new[] {"name", "config.uuid", "runtime.host"}
        },
        new PropertySpec
        {
            type = "ComputeResource",
            pathSet = new[] {"name", "parent"}
        },
        new PropertySpec
        {
            type = "Folder",
            pathSet = new[] {"name", "parent"}
        },
        new PropertySpec
        {
            type = "Datacenter",
            pathSet = new[] {"name", "parent"}
        });
}
