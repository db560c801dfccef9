/*
 * Typed port group URN that passes the "portgroups" segment name to the base Urn; JSON conversion
 * builds instances through PortGroupUrnFactory, whose CreateNew wraps the string.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns
{
    [JsonConverter(typeof(UrnConverter<PortGroupUrn, PortGroupUrnFactory>))]
    public class PortGroupUrn : Urn
    {
        public PortGroupUrn(string urn) : base(urn, "portgroups")
        {
        }
    }

    public class PortGroupUrnFactory : IUrnFactory<PortGroupUrn>
    {
        public PortGroupUrn CreateNew(string urn) => new PortGroupUrn(urn);
    }
}
