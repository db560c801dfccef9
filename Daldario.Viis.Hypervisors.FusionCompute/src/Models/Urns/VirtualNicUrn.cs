/*
 * A URN whose type segment must be "virtualNics", serialized through UrnConverter as a plain
 * string.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

[JsonConverter(typeof(UrnConverter<VirtualNicUrn, VirtualNicUrnFactory>))]
public class VirtualNicUrn : Urn
{
    public VirtualNicUrn(string urn) : base(urn, "virtualNics")
    {
    }
}
