/*
 * Describes a project with its domain, parent and enabled flag. IsDomain is a plain bool, so it
 * prints False when unset, while a null Enabled prints as empty text.
 */
namespace OpenstackClient.Model
{
	public class ProjectDetails
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public bool IsDomain { get; set; }
		public string DomainId { get; set; }
		public string ParentId { get; set; }
		public bool? Enabled { get; set; }

		public override string ToString()
		{
			return $"Id={Id}, Name={Name}, Enabled={Enabled}, IsDomains={IsDomain}, ParentId={ParentId}";
		}
	}
}
