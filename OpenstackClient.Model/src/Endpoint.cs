/*
 * Describes one service endpoint with its address, interface kind and region. ToString wraps the
 * address in braces and joins Region and RegionId with a slash, as in Region=r1/7.
 */
namespace OpenstackClient.Model
{
    public class Endpoint
    {
        public EndpointAddress Address { get; set; }
        public EndpointInterfaceType InterfaceType { get; set; }
        public string Region { get; set; }
        public string RegionId { get; set; }
        public string Id { get; set; }

        public override string ToString()
        {
            return $"Id={Id}, Region={Region}/{RegionId}, Address={{{Address}}}, InterfaceType={InterfaceType}";
        }
    }
}
