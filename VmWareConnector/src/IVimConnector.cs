using VimApi;
using VmWareConnector.Model;

namespace VmWareConnector;

/// <summary>
/// One connection to a vCenter's vim25 service. ConnectAsync reads the service content, LoginAsync
/// opens the session that the other calls run in; the property collector calls use the session's
/// collector unless one is given.
/// </summary>
public interface IVimConnector
{
    ServiceContent ServiceContent { get; }

    VimPortTypeClient VimPortTypeClient { get; }

    Task ConnectAsync();

    Task LoginAsync();

    Task DisconnectAsync();

    Task<ObjectContent[]> RetrievePropertiesAsync(PropertyFilterSpec[] specSet);

    Task<RetrieveResult> RetrievePropertiesExAsync(PropertyFilterSpec[] specSet, RetrieveOptions options);

    Task<RetrieveResult> ContinueRetrievePropertiesExAsync(string token);

    Task<ManagedObjectReference> CreatePropertyCollectorAsync(ManagedObjectReference propertyCollector);

    Task<ManagedObjectReference> CreateFilterAsync(ManagedObjectReference propertyCollector, PropertyFilterSpec spec, bool partialUpdates);

    Task<UpdateSet> WaitForUpdatesExAsync(ManagedObjectReference propertyCollector, string version, WaitOptions options);

    Task<ContainerView> CreateContainerViewAsync(ManagedObjectReference container, string[] types, bool recursive);

    Task DestroyViewAsync(ManagedObjectReference view);
}
