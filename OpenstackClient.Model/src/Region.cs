/*
 * Maps each service type to its endpoints for one region id.
 */
using System.Collections.Generic;
namespace OpenstackClient.Model
{
    public class Region
    {
        public string Id { get; set; }
        public IReadOnlyDictionary<ServiceType, Endpoint[]> Endpoints { get; set; }
    }
}
