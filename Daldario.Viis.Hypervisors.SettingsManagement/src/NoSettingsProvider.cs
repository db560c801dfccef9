/*
 * Provider holding nothing: presence checks answer false, enumeration is empty and every
 * GetSettings call throws. SettingsManager uses it when no spare supplier is registered.
 */
namespace Daldario.Viis.Hypervisors.SettingsManagement;

public class NoSettingsProvider : ISettingsProvider
{
    public T GetSettings<T>() where T : class, ISettings
    {
        throw new InvalidOperationException();
    }

    public bool AreSettingsPresent<T>() where T : class, ISettings => false;

    public IEnumerator<ISettings> GetEnumerator()
    {
        return Enumerable.Empty<ISettings>().GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
