/*
 * Typed NIC URN that passes the "nics" segment name to the base Urn; JSON conversion creates
 * instances through NicUrnFactory, which wraps the string.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns
{
    [JsonConverter(typeof(UrnConverter<NicUrn, NicUrnFactory>))]
    public class NicUrn : Urn
    {
        public NicUrn(string urn) : base(urn, "nics")
        {
        }
    }

    public class NicUrnFactory : IUrnFactory<NicUrn>
    {
        public NicUrn CreateNew(string urn) => new NicUrn(urn);
    }
}
