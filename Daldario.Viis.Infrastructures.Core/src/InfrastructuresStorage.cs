/*
 * Persists infrastructure connection records in a tree storage and reads them back. Each record is
 * a sub-storage of the "Virtualization" node named by its InfrastructureId. It holds flat values
 * for type, address and admin account, plus OpenStack-only values and an optional
 * accounts/readonly subnode. SaveInfrastructure encrypts account names and passwords through
 * IEncryptionService before writing, and GetInfrastructure decrypts them after reading, so both
 * must use the same encryption service. Type, address, domain, protocol and region are stored as
 * plain text.
 */
using System;
using System.Collections.Generic;
using Daldario.Viis.Infrastructures.Interfaces;
using Daldario.Viis.Infrastructures.Model;
using Daldario.Viis.Infrastructures.Model.Exceptions;
using Daldario.Viis.Infrastructures.Model.OpenStack;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Modularity;
using TreeStorage.Interfaces;

namespace Daldario.Viis.Infrastructures.Core
{
    public class InfrastructuresStorage : IInfrastructuresStorage
    {
        public const string VirtualizationStorage = "Virtualization";
        private readonly ITreeStorage _storage;
        private readonly IComponentLogger _logger;
        private readonly IEncryptionService _encryptionService;

        public InfrastructuresStorage(ITreeStorage storage, IEncryptionService encryptionService, IComponentLogger parentLogger)
        {
            _logger = parentLogger.CreateChildLogger(GetType());
            _encryptionService = encryptionService;

            // All reads and writes below go through this sub-storage, so infrastructure ids are
            // its direct child names, and any other child here is also enumerated by
            // GetInfrastructures.
            _storage = storage.GetOrCreateSubStorage(VirtualizationStorage);
        }

        public bool InfrastructureExists(InfrastructureId id)
        {
            // Only the presence of the id's sub-storage is checked and no values are read, so an
            // entry that GetInfrastructure cannot parse still counts as existing.
            return _storage.TryGetSubStorage(id.ToString(), out _);
        }

        public IReadOnlyCollection<CreateInfrastructureInfo> GetInfrastructures()
        {
            _logger.Trace($"[{nameof(GetInfrastructures)}] Start");

            var result = new List<CreateInfrastructureInfo>();

            var subnodes = _storage.Root.GetSubnodeNames();

            foreach (var subnodeName in subnodes)
            {
                try
                {
                    // Child names are expected to be Guid strings written by SaveInfrastructure. A
                    // name that Guid.Parse rejects, or a record that fails to load or decrypt, is
                    // logged and skipped so the rest of the list is still returned.
                    result.Add(GetInfrastructure(new InfrastructureId(Guid.Parse(subnodeName))));
                }
                catch (Exception e)
                {
                    _logger.Error(e, $"Failed to get infrastructure '{subnodeName}' from repository");
                }
            }

            _logger.Trace($"[{nameof(GetInfrastructures)}] End");

            return result;
        }

        public CreateInfrastructureInfo GetInfrastructure(InfrastructureId id)
        {
            _logger.Trace($"[{nameof(GetInfrastructure)}] Start");

            // Throws InfrastructureNotFoundException before any value is read when the id has no
            // sub-storage.
            var storage = GetInfrastructureStorageOrThrow(id);

            var addressString = storage.Root.Values["address"];
            // A stored address that does not parse ends the load with an exception carrying the
            // failure status, which GetInfrastructures turns into a skipped entry.
            var addressCreationStatus = ServiceAddress.TryCreate(addressString, out var address);
            if (addressCreationStatus != ServiceAddressCreationStatus.NoError)
            {
                throw new Exception($"Failed to parse infrastructure address {addressString} with following reason: {addressCreationStatus}");
            }

            // Type is parsed case-insensitively from the enum name that SaveInfrastructure wrote
            // with ToString. An unknown name throws inside the initializer, so no partly built
            // object is returned.
            var infrastructure = new CreateInfrastructureInfo
            {
                Id = id,
                Type = Enum.TryParse<InfrastructureType>(storage.Root.Values["type"], true, out var parsedInfrastructureType)
                    ? parsedInfrastructureType
                    : throw new Exception("Unknown InfrastructureType"),
                Address = address,
                AdminAccount = new InfrastructureAccount
                {
                    Name = storage.Root.Values["username"],
                    Password = storage.Root.Values["password"]
                }
            };

            if (infrastructure.Type.IsOpenStackPlatform())
            {
                var openStackSpecificSettings = new OpenStackSpecificSettings
                {
                    Protocol = storage.Root.Values["protocol"]
                };
                // regionId is optional because SaveInfrastructure writes it only when it is
                // non-blank; when it is absent, RegionId keeps its default.
                if (storage.Root.Values.TryGetValue("regionId", out var openStackRegionId))
                {
                    openStackSpecificSettings.RegionId = openStackRegionId;
                }
                infrastructure.SpecificSettings = openStackSpecificSettings;
                
                infrastructure.AdminAccount.Domain = storage.Root.Values["domain"];
            }

            // The read-only account is loaded only when both the accounts and readonly nodes
            // exist. Its domain is read only for OpenStack types, matching what SaveInfrastructure
            // writes.
            if (storage.TryGetSubStorage("accounts", out var accounts) &&
                accounts.TryGetSubStorage("readonly", out var readonlyAccount))
            {
                infrastructure.ReadonlyAccount = new InfrastructureAccount
                {
                    Name = readonlyAccount.Root.Values["username"],
                    Password = readonlyAccount.Root.Values["password"]
                };
                if (infrastructure.Type.IsOpenStackPlatform())
                {
                    infrastructure.ReadonlyAccount.Domain = readonlyAccount.Root.Values["domain"];
                }
            }

            // Names and passwords were read still encrypted, so decryption is the last step before
            // returning.
            infrastructure = DecryptInfrastructure(infrastructure);

            _logger.Trace($"[{nameof(GetInfrastructure)}] End");

            return infrastructure;
        }

        public void SaveInfrastructure(CreateInfrastructureInfo infrastructure)
        {
            _logger.Trace($"[{nameof(SaveInfrastructure)}] Start");

            // Encrypting before the transaction opens means only encrypted names and passwords
            // reach storage; the encrypted copy is also what gets logged below.
            infrastructure = EncryptInfrastructure(infrastructure);

            // GetOrCreateSubStorage makes saving an insert-or-overwrite keyed by the id, and
            // values already stored under the same keys are replaced.
            using (var transaction = _storage.GetOrCreateSubStorage(infrastructure.Id.ToString()).BeginUpdate())
            {
                transaction.Root.Values["type"] = infrastructure.Type.ToString();
                transaction.Root.Values["address"] = infrastructure.Address.ToString();
                transaction.Root.Values["username"] = infrastructure.AdminAccount.Name;
                transaction.Root.Values["password"] = infrastructure.AdminAccount.Password;

                if (infrastructure.Type.IsOpenStackPlatform())
                {
                    transaction.Root.Values["domain"] = infrastructure.AdminAccount.Domain;
                    // For OpenStack types SpecificSettings must be an OpenStackSpecificSettings;
                    // any other runtime type makes this cast throw InvalidCastException before
                    // Commit is reached.
                    var openStackSpecificSettings = (OpenStackSpecificSettings) infrastructure.SpecificSettings;
                    transaction.Root.Values["protocol"] = openStackSpecificSettings.Protocol;
                    if (!string.IsNullOrWhiteSpace(openStackSpecificSettings.RegionId))
                    {
                        transaction.Root.Values["regionId"] = openStackSpecificSettings.RegionId.ToString();
                    }
                }

                if (infrastructure.ReadonlyAccount != null)
                {
                    var readonlyAccount = transaction.Root.GetOrCreateSubnode("accounts").GetOrCreateSubnode("readonly");
                    readonlyAccount.Values["username"] = infrastructure.ReadonlyAccount.Name;
                    readonlyAccount.Values["password"] = infrastructure.ReadonlyAccount.Password;
                    if (infrastructure.Type.IsOpenStackPlatform())
                    {
                        readonlyAccount.Values["domain"] = infrastructure.ReadonlyAccount.Domain;
                    }
                }

                // Commit runs only after every value is set; an exception above leaves the using
                // block without reaching it.
                transaction.Commit();
            }
            _logger.Trace($"Infrastructure saved to repository {infrastructure}");

            _logger.Trace($"[{nameof(SaveInfrastructure)}] End");
        }

        public void DeleteInfrastructure(InfrastructureId id)
        {
            _logger.Trace($"[{nameof(DeleteInfrastructure)}] Start");

            // Checking existence first makes deleting an unknown id throw
            // InfrastructureNotFoundException.
            _ = GetInfrastructureStorageOrThrow(id);

            using (var transaction = _storage.BeginUpdate())
            {
                transaction.Root.RemoveSubnode(id.ToString());
                transaction.Commit();
            }

            _logger.Trace($"Infrastructure '{id}' deleted from repository");
            _logger.Trace($"[{nameof(DeleteInfrastructure)}] End");
        }

        private ITreeStorage GetInfrastructureStorageOrThrow(InfrastructureId id)
        {
            if (!_storage.TryGetSubStorage(id.ToString(), out var storage))
            {
                throw new InfrastructureNotFoundException(id.ToString());
            }

            return storage;
        }

        /// <summary>
        /// Returns a copy whose admin and read-only account names and passwords have been passed
        /// through Encrypt, leaving domain and all other fields as they are. DecryptInfrastructure
        /// is its inverse.
        /// </summary>
        private CreateInfrastructureInfo EncryptInfrastructure(CreateInfrastructureInfo source)
        {
            var clone = source.Clone();
            clone.AdminAccount.Name = _encryptionService.Encrypt(source.AdminAccount.Name);
            clone.AdminAccount.Password = _encryptionService.Encrypt(source.AdminAccount.Password);
            if (clone.ReadonlyAccount != null)
            {
                clone.ReadonlyAccount.Name = _encryptionService.Encrypt(clone.ReadonlyAccount.Name);
                clone.ReadonlyAccount.Password = _encryptionService.Encrypt(clone.ReadonlyAccount.Password);
            }

            return clone;
        }

        /// <summary>
        /// Applied by GetInfrastructure to freshly read values. A null ReadonlyAccount, meaning no
        /// readonly node was stored, is skipped.
        /// </summary>
        private CreateInfrastructureInfo DecryptInfrastructure(CreateInfrastructureInfo source)
        {
            var clone = source.Clone();
            clone.AdminAccount.Name = _encryptionService.Decrypt(source.AdminAccount.Name);
            clone.AdminAccount.Password = _encryptionService.Decrypt(source.AdminAccount.Password);
            if (clone.ReadonlyAccount != null)
            {
                clone.ReadonlyAccount.Name = _encryptionService.Decrypt(clone.ReadonlyAccount.Name);
                clone.ReadonlyAccount.Password = _encryptionService.Decrypt(clone.ReadonlyAccount.Password);
            }

            return clone;
        }
    }
}
