/*
 * Describes a volume with its size, source image reference, status, volume type and availability
 * zone; a null Size prints as empty text.
 */
namespace OpenstackClient.Model
{
	public class VolumeDetails
	{
		public string Id { get; set; }
		public int? Size { get; set; }
		public string Name { get; set; }
		public string ImageRef { get; set; }
		public string Status { get; set; }
		public string VolumeType { get; set; }
		public string AvailabilityZone { get; set; }

		public override string ToString()
		{
			return $"Id={Id}, Name={Name}, Size={Size}, ImageRef={ImageRef}, Status={Status}, VolumeType={VolumeType}, AvailabilityZone={AvailabilityZone}";
		}
	}
}
