/*
 * Keeps one stored auth configuration record that holds three JWT secret keys, and hands those
 * keys out decrypted. Initialize takes the exclusive side of a reader-writer lock. It inserts the
 * record if the table is empty, then writes freshly generated, encrypted keys into it. Stop only
 * clears the initialized flag. The getters take the shared side of the lock and refuse to run
 * until Initialize has completed. Each getter queries the record again through a stateless session
 * and decrypts the requested key on every call.
 */
using AuthConfiguration.Interfaces;
using Common;
using Common.Exceptions;
using Daldario.Synchronization;
using Daldario.VIIS.Logging;
using Daldario.VIIS.Modularity;
using NHibernate;
using Persistence.NHibernateDatabase.Scheme.Models.Authentication;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace Persistence.NHibernateDatabase.Auth
{
    public class AuthConfigDataProvider : IAuthConfigDataReader, IInitializableService
    {
        public bool IsInitialized { get; private set; } = false;

        /// <summary>
        /// Readers share this lock, while Initialize and Stop take it exclusively, so no getter
        /// reads the record while its keys are being rewritten.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim();
        private readonly ISessionFactory _factory;
        private readonly IEncryptionService _encryptionService;
        protected readonly IComponentLogger _logger;

        public AuthConfigDataProvider(ISessionFactory factory, IEncryptionService encryptionService, IComponentLogger logger)
        {
            _factory = factory;
            _encryptionService = encryptionService;
            _logger = logger;
            _logger.Debug("An instance of AuthConfigDataProvider has been created");
        }

        public void Initialize()
        {
            using (var writeLocker = new WriteLocker(_lock))
            {
                // A repeated Initialize does nothing, but Stop sets the flag back to false, so the
                // next Initialize replaces all three stored keys with new random ones.
                if (IsInitialized)
                {
                    return;
                }

                // A new record is inserted only when none exists yet.
                if (GetAuthConfiguration_NoLock() == null)
                {
                    CreateAuthConfiguration_NeedsWriteLock();
                }
                // The key steps rely on the record found or inserted just above. Each step reads and writes
                // the record in its own transaction, so a failure part way leaves a record with
                // only some keys set, and IsInitialized stays false.
                CreateEncryptedAccessTokenSigningSecretKey_NeedsWriteLock();
                CreateEncryptedAccessTokenEncryptingSecretKey_NeedsWriteLock();
                CreateEncryptedRefreshTokenSigningSecretKey_NeedsWriteLock();
                
                // The flag is set last, so the getters keep throwing unless every key step above
                // returned without an exception.
                IsInitialized = true;
            }
        }

        public Persistence.NHibernateDatabase.Scheme.Models.Authentication.AuthConfiguration GetAuthConfiguration()
        {
            using (var readLocker = new ReadLocker(_lock))
            {
                ThrowIfNotInitialized();

                return GetAuthConfiguration_NoLock();
            }
        }

        public string GetAccessTokenSigningSecretKey()
        {
            using (var readLocker = new ReadLocker(_lock))
            {
                ThrowIfNotInitialized();

                var authConfig = GetAuthConfiguration_NoLock();
                // Nothing is cached: each call queries the record and decrypts again, so a key
                // rewritten by a later Initialize is picked up at once.
                return _encryptionService.Decrypt(authConfig.Jwt.AccessTokenSigningSecretKeyEncrypted);
            }
        }

        public string GetAccessTokenEncryptingSecretKey()
        {
            using (var readLocker = new ReadLocker(_lock))
            {
                ThrowIfNotInitialized();

                var authConfig = GetAuthConfiguration_NoLock();
                return _encryptionService.Decrypt(authConfig.Jwt.AccessTokenEncryptingSecretKeyEncrypted);
            }
        }

        public string GetRefreshTokenSigningSecretKey()
        {
            using (var readLocker = new ReadLocker(_lock))
            {
                ThrowIfNotInitialized();

                var authConfig = GetAuthConfiguration_NoLock();
                return _encryptionService.Decrypt(authConfig.Jwt.RefreshTokenSigningSecretKeyEncrypted);
            }
        }

        public void Stop()
        {
            using (var writeLocker = new WriteLocker(_lock))
            {
                if (!IsInitialized)
                {
                    return;
                }

                // Only the flag changes; the stored record and its keys stay in place, and from
                // here on every getter throws ServiceNotStartedYetException.
                IsInitialized = false;
            }
        }

        private void CreateAuthConfiguration_NeedsWriteLock()
        {
            // The Jwt part starts with no keys set; Initialize fills the key fields afterwards in
            // separate update steps.
            var authConfig = new Persistence.NHibernateDatabase.Scheme.Models.Authentication.AuthConfiguration()
            {
                Jwt = new JwtConfiguration()
            };

            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                session.Insert(authConfig);

                transaction.Commit();
            }
        }

        private void CreateEncryptedAccessTokenSigningSecretKey_NeedsWriteLock()
        {
            UpdateJwtConfiguration_NeedsWriteLock(jwtConfig =>
            {
                jwtConfig.AccessTokenSigningSecretKeyEncrypted = _encryptionService.Encrypt(GenerateKeyString(32));
            });
        }

        private void CreateEncryptedAccessTokenEncryptingSecretKey_NeedsWriteLock()
        {
            UpdateJwtConfiguration_NeedsWriteLock(jwtConfig =>
            {
                jwtConfig.AccessTokenEncryptingSecretKeyEncrypted = _encryptionService.Encrypt(GenerateKeyString(32));
            });
        }

        private void CreateEncryptedRefreshTokenSigningSecretKey_NeedsWriteLock()
        {
            UpdateJwtConfiguration_NeedsWriteLock(jwtConfig =>
            {
                jwtConfig.RefreshTokenSigningSecretKeyEncrypted = _encryptionService.Encrypt(GenerateKeyString(32));
            });
        }

        private void UpdateJwtConfiguration_NeedsWriteLock(Action<JwtConfiguration> updateAction)
        {
            // The record is loaded in one session and written back in another. A stateless session
            // does no change tracking, so the explicit Update call is what writes the whole record
            // with the changed key.
            var authConfig = GetAuthConfiguration_NoLock();

            using (var session = _factory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                updateAction(authConfig.Jwt);
                session.Update(authConfig);
                transaction.Commit();
            }
        }

        /// <summary>
        /// Returns null when the table has no row. With several rows the query gives no ordering,
        /// so the database decides which row comes first. Callers must already hold the lock in the
        /// mode they need.
        /// </summary>
        private Persistence.NHibernateDatabase.Scheme.Models.Authentication.AuthConfiguration GetAuthConfiguration_NoLock()
        {
            using (var session = _factory.OpenStatelessSession())
            {
                return session.Query<Persistence.NHibernateDatabase.Scheme.Models.Authentication.AuthConfiguration>().FirstOrDefault();
            }
        }

        private string GenerateKeyString(int size)
        {
            using var rngCryptoServiceProvider = RandomNumberGenerator.Create();
            var randomBytes = new byte[size];
            rngCryptoServiceProvider.GetBytes(randomBytes);
            // Hex encoding doubles the length: 32 random bytes give 32 pairs such as "3F-A0-...",
            // and dropping the hyphens leaves a 64-character uppercase hex string.
            return BitConverter.ToString(randomBytes).Replace("-", string.Empty);
        }

        private void ThrowIfNotInitialized()
        {
            if (!IsInitialized)
            {
                // GetType returns the runtime type, so a subclass is named in the exception
                // instead of this class.
                throw new ServiceNotStartedYetException(GetType().Name);
            }
        }
    }
}
