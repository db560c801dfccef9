/*
 * Builds a VirtualNicUrn from a string when UrnConverter deserializes one.
 */
namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns;

public class VirtualNicUrnFactory : IUrnFactory<VirtualNicUrn>
{
    public VirtualNicUrn CreateNew(string urn)
    {
        return new VirtualNicUrn(urn);
    }
}
