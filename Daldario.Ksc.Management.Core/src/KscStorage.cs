/*
 * Persists a single KSC connection configuration in a tree storage sub-storage named KSC. The
 * address, login and password are written encrypted as three values of a ConnectionSettings node
 * inside one committed transaction, and are read back decrypted. GetKscConfig returns null when
 * that node is absent. A missing or null value comes back as null, since null values are neither
 * encrypted nor decrypted. DeleteKsc removes the node, so a later read returns null.
 */
using Daldario.Ksc.Management.Interfaces;
using Daldario.Ksc.Management.Model;
using Daldario.VIIS.Logging;
using TreeStorage.Interfaces;
using Daldario.VIIS.Modularity;

namespace Daldario.Ksc.Management.Core
{
    public class KscStorage : IKscStorage
    {
        private const string KscNodeName = "KSC";
        private const string ConnectionSettingsNodeName = "ConnectionSettings";

        private const string AddressParamKey = "address";
        private const string UsernameParamKey = "login";
        private const string PasswordParamKey = "password";

        private readonly IEncryptionService _cryptEngine;
        private readonly ITreeStorage _storage;
        private readonly IComponentLogger _logger;

        public KscStorage(ITreeStorage storage, IEncryptionService cryptEngine, IComponentLogger parentLogger)
        {
            // All reads and writes go through this sub-storage, which is created on first use.
            _storage = storage.GetOrCreateSubStorage(KscNodeName);
            _cryptEngine = cryptEngine;
            _logger = parentLogger.CreateChildLogger(GetType());
            _logger.Trace("KscStorage: created");
        }

        public KscConfig GetKscConfig()
        {
            KscConfig config = null;
            // A missing node means no config has been saved, or it has been deleted.
            if (_storage.Root.TryGetSubnode(ConnectionSettingsNodeName, out ITreeStorageNode connectionSettingsNode))
            {
                config = new KscConfig
                {
                    ConnectionSettings = ReadConnectionSettings(connectionSettingsNode)
                };
            }
            return config;
        }

        public void SaveKsc(KscConfig config)
        {
            // config itself must not be null; only its ConnectionSettings may be, and in that case
            // all three values are stored as null.
            _logger.Trace($"KscStorage: Save new config: address: {config.ConnectionSettings?.Address}");
            using ITreeStorageTransaction transaction = _storage.BeginUpdate();
            IWritableTreeStorageNode connectionSettingsNode = transaction.Root.GetOrCreateSubnode(ConnectionSettingsNodeName);
            // Each key is assigned through the indexer, so a repeated save overwrites the earlier
            // values.
            connectionSettingsNode.Values[AddressParamKey] = CryptValue(config.ConnectionSettings?.Address);
            connectionSettingsNode.Values[UsernameParamKey] = CryptValue(config.ConnectionSettings?.Username);
            connectionSettingsNode.Values[PasswordParamKey] = CryptValue(config.ConnectionSettings?.Password);

            transaction.Commit();
        }

        public void DeleteKsc()
        {
            _logger.Trace("KscStorage: Deleting...");
            using ITreeStorageTransaction transaction = _storage.BeginUpdate();
            transaction.Root.RemoveSubnode(ConnectionSettingsNodeName);
            transaction.Commit();

        }

        private ConnectionSettings ReadConnectionSettings(ITreeStorageNode node)
        {
            return new ConnectionSettings
            {
                Address = DecryptValue(GetValueOrNull(node.Values, AddressParamKey)),
                Username = DecryptValue(GetValueOrNull(node.Values, UsernameParamKey)),
                Password = DecryptValue(GetValueOrNull(node.Values, PasswordParamKey))
            };
        }

        private string CryptValue(string? value)
        {
            return value == null ? null : _cryptEngine.Encrypt(value);
        }

        private string DecryptValue(string? value)
        {
            return value == null ? null : _cryptEngine.Decrypt(value);
        }

        /// <summary>
        /// An absent key becomes null, which DecryptValue then passes through unchanged.
        /// </summary>
        private static string GetValueOrNull(IKeyValueStorage storage, string key)
        {
            return storage.TryGetValue(key, out string value) ? value : null;
        }
    }
}
