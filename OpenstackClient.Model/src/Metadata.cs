/*
 * Holds the SvmTitle and NodeId strings kept on a server, printed as key=value text.
 */
namespace OpenstackClient.Model
{
	public class Metadata
	{
		public string SvmTitle { get; set; }
        public string NodeId { get; set; }
		public override string ToString()
        {
			return $"SvmTitle={SvmTitle}, NodeId={NodeId}";
		}
	}
}
