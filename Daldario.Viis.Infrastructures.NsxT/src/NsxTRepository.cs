/*
 * Stores NSX-T connection settings for each infrastructure in tree storage, under Virtualization,
 * then the infrastructure id, then NsxT. The address is stored as given. Username and password go
 * through the encryption service on save and are decrypted on read. Every public method first
 * requires the infrastructure's node and throws InfrastructureNotFoundException if it is missing.
 * The NsxT node beneath it may be absent: the reads report that with false, and delete throws
 * NsxConnectionNotFoundException.
 */
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.Model.Nsx;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Modularity;
using TreeStorage.Interfaces;

namespace Daldario.Viis.Infrastructures.NsxT;

public class NsxTRepository : INsxTRepository
{
    internal const string VirtualizationStorageName = "Virtualization";

    internal const string NsxTStorageName = "NsxT";

    private readonly ITreeStorage _storage;

    private readonly IEncryptionService _encryptionService;
    
    private readonly IComponentLogger _logger;

    public NsxTRepository(
        ITreeStorage storage,
        IEncryptionService encryptionService,
        IComponentLogger parentLogger)
    {
        // The Virtualization substorage is created on first use, and infrastructure nodes are
        // looked up beneath it by the id's string form.
        _storage = storage.GetOrCreateSubStorage(VirtualizationStorageName);
        _encryptionService = encryptionService;
        _logger = parentLogger.CreateChildLogger(GetType());
    }

    public bool TryGetConnectionInfo(InfrastructureId infrastructureId, out NsxConnectionSettings nsxTConnectionInfo)
    {
        // Reads the three stored values; Type is set to NsxT and is not stored.
        if (GetInfrastructureStorageOrThrow(infrastructureId).TryGetSubStorage(NsxTStorageName, out ITreeStorage nsxConnectionInfoStorage))
        {
            IKeyValueStorage storageValues = nsxConnectionInfoStorage.Root.Values;
            nsxTConnectionInfo = new NsxConnectionSettings
            {
                Type = NsxType.NsxT,
                Address = storageValues["address"],
                Username = _encryptionService.Decrypt(storageValues["username"]),
                Password = _encryptionService.Decrypt(storageValues["password"])
            };
            return true;
        }

        nsxTConnectionInfo = null;
        return false;
    }

    public bool IsConnectionInfoPresent(InfrastructureId infrastructureId)
    {
        return GetInfrastructureStorageOrThrow(infrastructureId).TryGetSubStorage(NsxTStorageName, out _);
    }

    public void SaveConnectionInfo(InfrastructureId infrastructureId, NsxConnectionSettings nsxConnectionSettings)
    {
        // Creates the NsxT node if it is missing and writes all three values in one transaction,
        // committed before the using block disposes it.
        using (ITreeStorageTransaction tx = GetInfrastructureStorageOrThrow(infrastructureId).GetOrCreateSubStorage(NsxTStorageName).BeginUpdate())
        {
            tx.Root.Values["address"] = nsxConnectionSettings.Address;
            tx.Root.Values["username"] = _encryptionService.Encrypt(nsxConnectionSettings.Username);
            tx.Root.Values["password"] = _encryptionService.Encrypt(nsxConnectionSettings.Password);
            tx.Commit();
        }

        _logger.Trace($"The Nsx-T connection info for infrastructure '{infrastructureId}' was saved.");
    }

    public void DeleteConnectionInfo(InfrastructureId infrastructureId)
    {
        ITreeStorage storage = GetInfrastructureStorageOrThrow(infrastructureId);
        // Deleting settings that are not there is an error here, whereas TryGetConnectionInfo just
        // returns false.
        if (!storage.TryGetSubStorage(NsxTStorageName, out _))
        {
            throw new NsxConnectionNotFoundException(infrastructureId);
        }

        storage.RemoveSubstorage(NsxTStorageName);
    }

    private ITreeStorage GetInfrastructureStorageOrThrow(InfrastructureId id)
    {
        // The infrastructure id's ToString result is the substorage key, so SaveConnectionInfo and
        // every read must use ids that print the same.
        if (!_storage.TryGetSubStorage(id.ToString(), out ITreeStorage virtInfrastructureStorage))
        {
            throw new InfrastructureNotFoundException(id.ToString());
        }

        return virtInfrastructureStorage;
    }
}
