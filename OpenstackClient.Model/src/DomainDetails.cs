/*
 * Holds a domain's id, name and nullable enabled flag, printed as key=value text.
 */
namespace OpenstackClient.Model
{
	public class DomainDetails
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public bool? Enabled { get; set; }

		public override string ToString()
		{
			return $"Id={Id}, Name={Name}, Enabled={Enabled}";
		}
	}
}
