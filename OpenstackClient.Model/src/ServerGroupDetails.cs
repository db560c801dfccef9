/*
 * Describes a server group and the ids of its members, and adds a small type that holds one
 * security group name of a VM.
 */
using System;
using System.Linq;

namespace OpenstackClient.Model
{
	public class ServerGroupDetails
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string[] Members { get; set; }

		public override string ToString()
		{
			// A null member prints as empty text and a null Members array prints as [].
			return $"Id={Id}, Name={Name}, Members=[{string.Join(", ", Members?.Select(s => $"{s ?? ""}") ?? Array.Empty<string>())}]";
		}
	}

	public class VmSecurityGroupDetails
	{
		public string Name { get; set; }
        public override string ToString()
        {
			return $"Name={Name}";
		}
    }
}
