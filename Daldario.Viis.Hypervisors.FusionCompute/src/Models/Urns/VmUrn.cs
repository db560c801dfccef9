/*
 * A URN whose type segment must be "vms", read and written as a JSON string.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

[JsonConverter(typeof(UrnConverter<VmUrn, VmUrnFactory>))]
public class VmUrn : Urn
{
    public VmUrn(string urn) : base(urn, "vms"){}
}
