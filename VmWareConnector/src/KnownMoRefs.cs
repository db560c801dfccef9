using VimApi;

namespace VmWareConnector;

/// <summary>
/// Managed object references that every vim25 server has under fixed ids.
/// </summary>
public static class KnownMoRefs
{
    public static ManagedObjectReference ServiceInstanceReference => new() { type = "ServiceInstance", Value = "ServiceInstance" };
}
