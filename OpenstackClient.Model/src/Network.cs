/*
 * Lists the platform kinds and describes a network by id, name and an optional port-security flag,
 * printed as key=value text.
 */
namespace OpenstackClient.Model
{
	public enum OpenStackPlatformType
	{
		OpenStack,
		Tionix,
		VkCloudOpenStack
	}
	public class Network
	{
		public string Id { get; set; }
		public string Name { get; set; }
		public bool? PortSecurityEnabled { get; set; }


		public override string ToString()
		{
			return $"Id={Id}, Name={Name}, PortSecurityEnabled={PortSecurityEnabled}";
		}
	}
}
