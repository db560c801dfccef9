/*
 * Builds a VmUrn from a string when UrnConverter deserializes one.
 */
namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

public class VmUrnFactory : IUrnFactory<VmUrn>
{
    public VmUrn CreateNew(string urn)
    {
        return new VmUrn(urn);
    }
}
