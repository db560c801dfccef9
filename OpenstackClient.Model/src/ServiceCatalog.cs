/*
 * Groups the endpoints offered for one service type.
 */
namespace OpenstackClient.Model
{
    public class ServiceCatalog
    {
        public Endpoint[] Endpoints { get; set; }
        public ServiceType ServiceType { get; set; }
    }
}
