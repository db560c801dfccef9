/*
 * Writable string values of a node, reached inside a transaction.
 */
namespace TreeStorage.Interfaces
{
    public interface IWritableKeyValueStorage
    {
        string this[string key] { get; set; }

        void Remove(string key);
    }
}
