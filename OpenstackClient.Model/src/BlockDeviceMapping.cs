/*
 * Describes one block device of a server: its source kind, destination kind, optional boot index,
 * size and volume type, and a delete-on-termination flag. Unknown is the last member of both
 * enums, so an unset SourceType defaults to Blank and an unset DestinationType to Local.
 */
namespace OpenstackClient.Model
{
	public enum BlockDeviceSourceType
	{
		Blank,
		Image,
		Snapshot,
		Volume,
		Unknown
	}
	public enum BlockDeviceDestinationType
	{
		Local,
		Volume,
		Unknown
	}
	public class BlockDeviceMapping
	{
		/// <summary>
		/// A null BootIndex or VolumeSize prints as empty text in ToString.
		/// </summary>
		public int? BootIndex { get; set; }
		public string Uuid { get; set; }
		public BlockDeviceSourceType SourceType { get; set; }
		public int? VolumeSize { get; set; }
		public string VolumeType { get; set; }
		public BlockDeviceDestinationType DestinationType { get; set; }
		public bool DeleteOnTermination { get; set; }

		public override string ToString()
		{
			return $"Uuid={Uuid}, BootIndex={BootIndex}, SourceType={SourceType}, VolumeSize={VolumeSize}, VolumeType={VolumeType}, DestinationType={DestinationType}, DeleteOnTermination={DeleteOnTermination}";
		}
	}
}
