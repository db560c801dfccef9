/*
 * Describes an image by id, name, container and disk formats, status text and visibility. Public
 * is member zero of ImageVisibilityType, so an unset Visibility defaults to Public, not Undefined.
 */
namespace OpenstackClient.Model
{
	public enum ImageVisibilityType
	{
		Public,
		Private,
		Shared,
		Community,
		Undefined
	}
	public class Image
	{
		public string Id { get; set; }
		public string ContainerFormat { get; set; }
		public string DiskFormat { get; set; }
		public string Name { get; set; }
		public string Status { get; set; }
		public ImageVisibilityType Visibility { get; set; }

		public override string ToString()
		{
			return $"Id={Id}, Name={Name}, ContainerFormat={ContainerFormat}, DiskFormat={DiskFormat}, Status={Status}, Visibility={Visibility}";
		}
	}
}
