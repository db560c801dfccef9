/*
 * Describes one API version of a service with its status and links. SelfServiceLink runs a fresh
 * lookup on each read and returns the first link whose relation is Self, or null when there are no
 * links or none match.
 */
using System.Linq;

namespace OpenstackClient.Model
{
	public enum VersionStatusType
	{
		Unknown,
		Current,
		Supported,
		Deprecated,
		Stable,
		Experimental
	}

	public class ServiceVersion
	{
		public string Id { get; set; }
		/// <summary>
		/// Status is a public field, not a property, and it defaults to Unknown.
		/// </summary>
		public VersionStatusType Status;
		public ServiceLink[] ServiceLinks { get; set; }

		public ServiceLink SelfServiceLink => GetSelfServiceLink();

		public override string ToString()
		{
			return $"Id={Id}, Status={Status}, ServerLinks=[{string.Join(", ", ServiceLinks?.Select(s => $"{{{s}}}") ?? Enumerable.Empty<string>())}]";
		}

		private ServiceLink GetSelfServiceLink()
		{
			var links = ServiceLinks;

			if (links is null) return null;
			return links.FirstOrDefault(s => s.RelationType == ServiceRelationType.Self);
		}
    }
}
