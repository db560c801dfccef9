/*
 * Holds a port interface's MAC address, network id, port id and state text, printed as key=value
 * pairs.
 */
namespace OpenstackClient.Model
{
	public class PortInterface
	{
		public string MacAddress { get; set; }
		public string NetworkId { get; set; }
		public string PortId { get; set; }
		public string PortState { get; set; }

		public override string ToString()
		{
			return $"MacAddress={MacAddress}, NetworkId={NetworkId}, PortId={PortId}, PortState={PortState}";
		}
	}
}
