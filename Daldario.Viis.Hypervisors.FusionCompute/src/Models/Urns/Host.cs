/*
 * Typed host URN that passes the "hosts" segment name to the base Urn; JSON conversion creates
 * instances through HostUrnFactory, which wraps the string.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns
{
    [JsonConverter(typeof(UrnConverter<HostUrn, HostUrnFactory>))]
    public class HostUrn : Urn
    {
        public HostUrn(string urn) : base(urn, "hosts")
        {
        }
    }

    public class HostUrnFactory : IUrnFactory<HostUrn>
    {
        public HostUrn CreateNew(string urn) => new HostUrn(urn);
    }
}
