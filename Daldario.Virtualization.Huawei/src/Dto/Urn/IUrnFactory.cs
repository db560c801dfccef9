/*
 * Builds one specific URN type from its string, for generic JSON converters.
 */
namespace Daldario.Virtualization.Huawei.Dto.Urn
{
    public interface IUrnFactory<out T>
        where T : Urn
    {
        T CreateNew(string urn);
    }
}
