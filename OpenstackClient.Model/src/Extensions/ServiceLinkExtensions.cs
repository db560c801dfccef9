using System;
using System.Linq;

namespace OpenstackClient.Model.Extensions
{
	/// <summary>
	/// Helpers for service links.
	/// </summary>
	public static class ServiceLinkExtensions
	{
		/// <summary>
		/// Gives the last path segment of the link, such as "v3" for a URL ending in "/v3/", or
		/// null for a blank address or a bare root. A relative address makes the Uri constructor
		/// throw.
		/// </summary>
		public static string TryExtractApiVersion(this ServiceLink serviceLink)
		{
			if (string.IsNullOrWhiteSpace(serviceLink.Address)) return null;
			var targetUrl = new Uri(serviceLink.Address);
			var tokens = targetUrl.Segments.Last();

			// A bare "/" segment means there's no version at the end of the url.
			if (tokens == "/") return null;

			return tokens.Trim('/');
		}
	}
}
