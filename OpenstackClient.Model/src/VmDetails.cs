/*
 * Describes one server: its identity, placement, flavor, status, addresses, network ports,
 * metadata, block devices and scheduling hints. ToString writes one field per line between lines
 * holding [ and ], wraps nested objects in braces and prints null collections as []. UserData is
 * printed in full.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace OpenstackClient.Model
{
	/// <summary>
	/// Unknown is not member zero, so an unset Status defaults to Active, not Unknown.
	/// </summary>
	public enum VmStatus
	{
		Active,
		Build,
		Deleted,
		Error,
		HandReboot,
		Migrating,
		Password,
		Paused,
		Reboot,
		Rebuild,
		Rescue,
		Resize,
		RevertResize,
		Shelved,
		ShelvedOffloaded,
		Shutoff,
		SoftDeleted,
		Suspended,
		Unknown,
		VerifyResize
	}
	public class VmDetails
	{
		public string Uuid { get; set; }
		public string Name { get; set; }
		public string HypervisorHostname { get; set; }
		public string AvailabilityZone { get; set; }
		public string TenantId { get; set; }
		public string[] ServerGroupIds { get; set; }
		public string Host { get; set; }
		public string FlavorRef { get; set; }
		public string UserData { get; set; }
		public VmStatus Status { get; set; }
		/// <summary>
		/// Each key maps to an array of addresses; a null array under a key prints as [] in
		/// ToString.
		/// </summary>
		public Dictionary<string, Address[]> Addresses { get; set; }
		public VmNetwork[] Networks { get; set; }
		public Metadata Metadata { get; set; }
		public BlockDeviceMapping[] BlockDeviceMappings { get; set; }
		public SchedulerHints SchedulerHints { get; set; }

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.AppendLine("[");
			sb.AppendLine($"Uuid={Uuid}");
			sb.AppendLine($"Name={Name}");
			sb.AppendLine($"HypervisorHostname={HypervisorHostname}");
			sb.AppendLine($"TenantId={TenantId}");
			sb.AppendLine($"Status={Status}");
			sb.AppendLine($"FlavorRef={FlavorRef}");
			sb.AppendLine($"AvailabilityZone={AvailabilityZone}");
			sb.AppendLine($"Host={Host}");
			sb.AppendLine($"Metadata={{{Metadata}}}");
			sb.AppendLine($"SchedulerHints={{{SchedulerHints}}}");
			sb.AppendLine($"UserData={{{UserData}}}");
			sb.AppendLine($"Addresses=[{string.Join(", ", Addresses?.Select(s => $"{{{s.Key}: [{string.Join(", ", s.Value?.Select(__ => $"{{{__}}}") ?? Enumerable.Empty<string>())}]}}") ?? Enumerable.Empty<string>())}]");
			sb.AppendLine($"Networks=[{string.Join(", ", Networks?.Select(s => $"{{{s}}}") ?? Enumerable.Empty<string>())}]");
			sb.AppendLine($"ServerGroupIds=[{string.Join(", ", ServerGroupIds?.Select(s => $"{{{s}}}") ?? Enumerable.Empty<string>())}]");
			sb.AppendLine($"BlockDeviceMappings=[{string.Join(", ", BlockDeviceMappings?.Select(s => $"{{{s}}}") ?? Enumerable.Empty<string>())}]");
			sb.AppendLine("]");

			// AppendLine ends every line with Environment.NewLine, so the text ends with a line
			// break after the closing ].
			return sb.ToString();
		}
	}
}
