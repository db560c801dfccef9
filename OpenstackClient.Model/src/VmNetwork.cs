/*
 * Refers to one network attachment of a server by its port id.
 */
namespace OpenstackClient.Model
{
    public class VmNetwork
    {
        public string PortId { get; set; }

        public override string ToString()
		{
            return $"PortId={PortId}";
		}
	}
}
