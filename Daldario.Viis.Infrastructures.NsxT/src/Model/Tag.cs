/*
 * Holds one tag as a scope and tag name pair.
 */
namespace Daldario.Viis.Infrastructures.NsxT.Model;

public class Tag
{
    public string Scope { get; set; }

    public string TagName { get; set; }
}
