/*
 * One OpenStack region: the service types it lacks, and the endpoints of each service type.
 */
using OpenstackClient.Model;

namespace Daldario.Virtualization3.Interfaces.Models.Infrastructure;

public class OpenStackRegion
{
    public string Id { get; set; }

    public ServiceType[] MissingServices { get; set; }

    public System.Collections.Generic.Dictionary<ServiceType, InfrastructureService[]> Endpoints { get; set; }
}
