/*
 * Holds an auth token, its issue and expiry times, and the service catalogs that come with it.
 * ToString masks the token, printing *** when it is set and null when it is empty or whitespace.
 */
using System;
using System.Linq;

namespace OpenstackClient.Model
{
	public class SessionToken
	{
		public string AuthToken { get; set; }
		public DateTime? IssuedAt { get; set; }
		public DateTime? ExpiredAt { get; set; }
		public ServiceCatalog[] ServiceCatalogs { get; set; }

		public override string ToString()
		{
			return $"IssuedAt={IssuedAt}, ExpiredAt={ExpiredAt}, AuthToken={(string.IsNullOrWhiteSpace(AuthToken) ? "null" : "***")}, ServiceCatalogs=[{string.Join(", ", ServiceCatalogs?.Select(s => $"{{{s}}}") ?? Enumerable.Empty<string>())}]";
		}
	}
}
