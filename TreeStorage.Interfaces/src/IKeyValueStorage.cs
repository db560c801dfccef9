/*
 * Read-only string values of one tree node, looked up by key.
 */
namespace TreeStorage.Interfaces
{
    public interface IKeyValueStorage
    {
        string this[string key] { get; }

        string[] GetKeys();

        bool TryGetValue(string key, out string value);
    }
}
