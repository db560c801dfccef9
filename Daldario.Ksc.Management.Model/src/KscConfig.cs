/*
 * Holds optional connection settings; ToString braces them, leaving empty braces when null.
 */
namespace Daldario.Ksc.Management.Model;

public class KscConfig
{
    public ConnectionSettings? ConnectionSettings { get; set; }

    public override string ToString()
    {
        return $"ConnectionSettings = {{{ConnectionSettings}}}'";
    }
}
