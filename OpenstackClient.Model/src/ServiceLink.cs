/*
 * Holds one link address of a service version and its relation kind; Unknown is member zero, so it
 * is the default relation.
 */
namespace OpenstackClient.Model
{
	public enum ServiceRelationType
	{
		Unknown,
		Self,
		Bookmark,
		Alternative,
		Describedby,
		Previous,
		Next
	}
	public class ServiceLink
	{
		public string Address { get; set; }
		public ServiceRelationType RelationType { get; set; }

		public override string ToString()
		{
			return $"Address={Address}, RelationType={RelationType}";
		}
	}
}
