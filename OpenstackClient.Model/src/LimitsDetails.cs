/*
 * Wraps the absolute memory limits, total and used in megabytes; ToString puts them in brackets,
 * and a null Absolute prints as Absolute=[].
 */
namespace OpenstackClient.Model
{
	public class LimitsDetails
	{
		public Absolute Absolute { get; set; }

		public override string ToString()
		{
			return $"Absolute=[{Absolute}]";
		}
	}

	public class Absolute
    {
		public long? TotalMemoryMb { get; set; }
		public long? UsedMemoryMb { get; set; }

		public override string ToString()
		{
			return $"TotalMemoryMb={TotalMemoryMb}, UsedMemoryMb={UsedMemoryMb}";
		}
	}
}
