using VimApi;

namespace VmWareConnector.Model;

/// <summary>
/// A container view made on the server; its "view" property lists the objects it holds. The owner
/// destroys it.
/// </summary>
public class ContainerView
{
    public ContainerView(ManagedObjectReference reference)
    {
        Reference = reference;
    }

    public ManagedObjectReference Reference { get; }
}
