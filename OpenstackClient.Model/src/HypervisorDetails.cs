/*
 * Holds a hypervisor's numeric id, its name, and optional socket and cores-per-socket counts; null
 * counts print as empty text.
 */
namespace OpenstackClient.Model
{
	public class HypervisorDetails
	{
		public int Id { get; set; }
		public string Name { get; set; }
		public int? NumberOfSockets { get; set; }
		public int? NumberOfCoresPerSocket { get; set; }

		public override string ToString()
		{
			return $"Id={Id}, Name={Name}, NumberOfSockets={NumberOfSockets}, NumberOfCoresPerSocket={NumberOfCoresPerSocket}";
		}
	}
}
