/*
 * Holds a volume type's id, name and description, printed as key=value text.
 */
namespace OpenstackClient.Model
{
	public class VolumeTypeDetails
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public string Description { get; set; }

		public override string ToString()
		{
			return $"Id={Id}, Name={Name}, Description={Description}";
		}
	}
}
