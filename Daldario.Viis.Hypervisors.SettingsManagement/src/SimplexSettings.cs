/*
 * Leaf settings with no inner settings. Type queries always answer false and extraction always
 * throws, so nested lookups never descend into them.
 */
namespace Daldario.Viis.Hypervisors.SettingsManagement;

public abstract class SimplexSettings: ISettings
{
    public bool HasSettingsOfType<TSettings>() where TSettings : ISettings 
        => false;

    public TSettings ExtractSettingsOfType<TSettings>() where TSettings : ISettings
    {
        throw new InvalidOperationException("There are no inferior settings of requested type");
    }
}
