/*
 * Typed distributed switch URN that passes the "dvswitchs" segment name to the base Urn; JSON
 * conversion builds instances through DvSwitchUrnFactory, whose CreateNew wraps the string.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns
{
    [JsonConverter(typeof(UrnConverter<DvSwitchUrn, DvSwitchUrnFactory>))]
    public class DvSwitchUrn : Urn
    {
        public DvSwitchUrn(string urn) : base(urn, "dvswitchs")
        {
        }
    }

    public class DvSwitchUrnFactory : IUrnFactory<DvSwitchUrn>
    {
        public DvSwitchUrn CreateNew(string urn) => new DvSwitchUrn(urn);
    }
}
