/*
 * Pairs a fixed IP address with the id of its subnet.
 */
namespace OpenstackClient.Model
{
    public class IpInfo
    {
        public string Ip { get; set; }
        public string SubnetUuid { get; set; }

		public override string ToString()
		{
			return $"Ip={Ip}, SubnetUuid={SubnetUuid}";
		}
	}
}
