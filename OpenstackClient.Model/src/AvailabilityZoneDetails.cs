/*
 * Carries a zone name and a nullable state flag, which prints as empty text when null.
 */
namespace OpenstackClient.Model
{
	public class AvailabilityZoneDetails
	{
		public string ZoneName { get; set; }
		public bool? AvailabilityZoneState { get; set; }

		public override string ToString()
		{
			return $"ZoneName={ZoneName}, AvailabilityZoneState={AvailabilityZoneState}";
		}
	}
}
