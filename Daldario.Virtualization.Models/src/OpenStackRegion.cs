/*
 * One OpenStack region's endpoints by service type, plus the requested service types absent from
 * it.
 */
using System.Collections.Generic;

using OpenstackClient.Model;

namespace Daldario.Virtualization.Models
{
    public class OpenStackRegion
    {
        public string Id { get; set; }

        public ServiceType[] MissingServices { get; set; }

        public Dictionary<ServiceType, InfrastructureService[]> Endpoints { get; set; }
    }
}
