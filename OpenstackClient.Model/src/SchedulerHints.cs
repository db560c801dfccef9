/*
 * Carries a server group hint string, printed as ServerGroup=value.
 */
namespace OpenstackClient.Model
{
	public class SchedulerHints
	{
		public string ServerGroup { get; set; }

		public override string ToString()
		{
			return $"ServerGroup={ServerGroup}";
		}
	}
}
