/*
 * The two NSX Manager variants that an infrastructure can be integrated with.
 */
namespace Daldario.Viis.Infrastructures.Model.Nsx
{
    public enum NsxType
    {
        NsxV,
        NsxT
    }
}
