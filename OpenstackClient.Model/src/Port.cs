/*
 * Describes a network port: its network, security groups, fixed IPs, MAC address and status text,
 * printed on one line.
 */
using System;
using System.Linq;

namespace OpenstackClient.Model
{
    public class Port: ICloneable
    {
        public string Id { get; set; }
        public string NetworkId { get; set; }
        public bool? PortSecurityEnabled { get; set; }
        public string[] SecurityGroupIds { get; set; }
        public IpInfo[] FixedIps { get; set; }
        public string MacAddress { get; set; }
		public string Status { get; set; }

		/// <summary>
		/// The copy is shallow because SecurityGroupIds and FixedIps keep the same array objects,
		/// so changing an element through either port shows in both. Assign new arrays to keep the
		/// two ports apart.
		/// </summary>
		public object Clone()
		{
			return new Port
			{
				Id = this.Id,
				NetworkId = this.NetworkId,
				PortSecurityEnabled = this.PortSecurityEnabled,
				SecurityGroupIds = this.SecurityGroupIds,
				FixedIps = this.FixedIps,
				MacAddress = this.MacAddress,
				Status = this.Status,
			};
		}

		public override string ToString()
		{
			return $"Id={Id}, " +
				   $"NetworkId={NetworkId}, " +
				   $"PortSecurityEnabled={PortSecurityEnabled}, " +
				   $"SecurityGroups=[{string.Join(", ", SecurityGroupIds ?? Array.Empty<string>())}], " +
				   $"FixedIps=[{string.Join(", ", FixedIps?.Select(s => $"{{{s}}}") ?? Array.Empty<string>())}], " +
				   $"MacAddress={MacAddress}, " +
				   $"Status={Status}";
		}
	}
}
