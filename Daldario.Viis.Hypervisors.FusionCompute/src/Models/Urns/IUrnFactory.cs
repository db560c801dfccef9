/*
 * Contract that builds a specific Urn subtype from a URN string; it is covariant in T.
 */
namespace Daldario.Viis.Hypervisors.FusionCompute.Models.Urns
{
    public interface IUrnFactory<out T> where T : Urn
    {
        T CreateNew(string urn);
    }
}
