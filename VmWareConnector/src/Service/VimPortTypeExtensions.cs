using System.ServiceModel;
using VimApi;

namespace VmWareConnector.Service;

public static class VimPortTypeExtensions
{
    /// <summary>
    /// Reads one property of one object, e.g. "content.about.instanceUuid" of the service instance;
    /// null when the object does not have it set.
    /// </summary>
    public static object? GetProperty(this VimPortType vimService, ManagedObjectReference objectReference, string propertyPath)
    {
        var serviceContent = vimService.RetrieveServiceContentAsync(KnownMoRefs.ServiceInstanceReference).GetAwaiter().GetResult();
        var filter = new PropertyFilterSpec
        {
            objectSet = new[] { new ObjectSpec { obj = objectReference } },
            propSet = new[] { new PropertySpec { type = objectReference.type, pathSet = new[] { propertyPath } } }
        };

        return vimService.RetrievePropertiesAsync(new RetrievePropertiesRequest(serviceContent.propertyCollector, new[] { filter }))
            .GetAwaiter().GetResult()
            .returnval?
            .SelectMany(objectContent => objectContent.propSet ?? Array.Empty<DynamicProperty>())
            .FirstOrDefault(property => property.name == propertyPath)?
            .val;
    }

    /// <summary>
    /// A client of the lookup service of the vCenter that this vim service client talks to, after
    /// checking that the service instance has the given property (its instance uuid), which only
    /// a vCenter has.
    /// </summary>
    public static LookupServiceClient CreateLookupClient(this VimPortType vimService, ManagedObjectReference serviceInstanceReference, string instanceUuidPropertyPath)
    {
        if (vimService.GetProperty(serviceInstanceReference, instanceUuidPropertyPath) is null)
        {
            throw new InvalidOperationException($"The server has no '{instanceUuidPropertyPath}': it is not a vCenter");
        }

        var vimUrl = ((ClientBase<VimPortType>)vimService).Endpoint.Address.Uri;
        return new LookupServiceClient(new UriBuilder(vimUrl) { Path = "lookupservice/sdk" }.Uri);
    }
}
