/*
 * Typed site URN that passes the "sites" segment name to the base Urn; JSON conversion creates
 * instances through SiteUrnFactory, which wraps the string.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns
{
    [JsonConverter(typeof(UrnConverter<SiteUrn, SiteUrnFactory>))]
    public class SiteUrn : Urn
    {
        public SiteUrn(string urn) : base(urn, "sites")
        {
        }
    }

    public class SiteUrnFactory : IUrnFactory<SiteUrn>
    {
        public SiteUrn CreateNew(string urn) => new SiteUrn(urn);
    }
}
