/*
 * Seeds and migrates the main database through stateless sessions.
 * PopulateDatabaseWithDefaultValues runs once on a newly created schema and writes metadata rows
 * and default users. FinishMigration runs on every start. It acts only when the stored flat
 * version differs from the running product's: it then rewrites both version rows and adds any
 * default users not yet present. Both methods use AddMissingDefaultUsers, whose encryptor needs
 * the RequestTracePrefix metadata row, so that row must exist before users are added.
 */
using System.Globalization;
using System.Linq;
using Daldario.VIIS.Logging;
using NHibernate;
using NHibernate.Linq;
using Persistence.NHibernateDatabase.Scheme.Models.TreeStorage;
using Persistence.NHibernateDatabase.Scheme.Models.Users;
using SecurityParams;

namespace Persistence.NHibernateDatabase.Manager
{
    public class DatabaseFactoryUtils
    {
        /// <summary>
        /// Supplies the flag that decides whether default user passwords are randomized.
        /// </summary>
        private readonly ISecurityParametersProvider _securityParametersProvider;
        private readonly IComponentLogger _logger;

        public DatabaseFactoryUtils(ISecurityParametersProvider securityParametersProvider, IComponentLogger parentLogger)
        {
            _securityParametersProvider = securityParametersProvider;

            _logger = parentLogger.CreateChildLogger(GetType());
        }

        /// <summary>
        /// All writes go through one transaction, so the version rows and the new users are
        /// committed together or not at all.
        /// </summary>
        public void FinishMigration(ISessionFactory factory)
        {
            _logger.Info("FinishMigration started");
            var humanReadableVersion = Common.Utils.GetProductVersion().ToString();
            var flatVersion = Common.Utils.GetServiceFlatVersion(humanReadableVersion);
            using (var session = factory.OpenStatelessSession())
            {
                using (var transaction = session.BeginTransaction())
                {
                    // A missing flat-version row yields 0, so a database without version metadata
                    // counts as outdated unless the current flat version is also 0.
                    GetServiceVersionFromSimpleStorage(session, "ViisLaFlatVersion", "ViisLaVersion", out var version, out var humanVersion, out var versionFlat);

                    if (versionFlat == flatVersion)
                    {
                        _logger.Debug("No migration is needed");
                        // Returning here disposes the transaction without committing; nothing has
                        // been written by then, so nothing is lost.
                        return;
                    }

                    CreateOrUpdateServiceVersion(session, version, "ViisLaFlatVersion", flatVersion.ToString());
                    CreateOrUpdateServiceVersion(session, humanVersion, "ViisLaVersion", humanReadableVersion);

                    // Runs only on a version change, so an existing database receives each default
                    // user whose name it lacks.
                    AddMissingDefaultUsers(session);

                    transaction.Commit();
                }
            }
        }

        public void PopulateDatabaseWithDefaultValues(ISessionFactory sessionFactory)
        {
            _logger.Trace($"Starting {nameof(PopulateDatabaseWithDefaultValues)}");

            using (var session = sessionFactory.OpenStatelessSession())
            using (var transaction = session.BeginTransaction())
            {
                // Must come before the users. The encryptor inside AddMissingDefaultUsers reads
                // the RequestTracePrefix row with Single(), which throws if the row is absent.
                // Stateless inserts execute immediately, so the uncommitted row is visible to that
                // query in the same session.
                AddDatabaseMetainfo(session);

                AddMissingDefaultUsers(session);

                transaction.Commit();
            }

            _logger.Trace($"Ending {nameof(PopulateDatabaseWithDefaultValues)}");
        }

        /// <summary>
        /// Reads both version rows by key and takes the first match if a key repeats. The flat
        /// value is parsed with the invariant culture: a stored "42" gives 42, a missing row gives
        /// 0, and a non-numeric value throws FormatException.
        /// </summary>
        private void GetServiceVersionFromSimpleStorage(IStatelessSession session, string versionKey, string humanReadableVersionKey, out SimpleStorageItem version, out SimpleStorageItem humanReadableVersion, out ulong versionFlat)
        {
            version = session.QueryOver<SimpleStorageItem>()
                .Where(x => x.Key == versionKey)
                .List().FirstOrDefault();

            humanReadableVersion = session.QueryOver<SimpleStorageItem>()
                .Where(x => x.Key == humanReadableVersionKey)
                .List().FirstOrDefault();

            versionFlat = version != null ? ulong.Parse(version.Value, CultureInfo.InvariantCulture) : 0;
            _logger.Info($"Detected VIIS version from simple storage item {versionKey}: {version?.Value ?? "<empty>"}; flat: {versionFlat}");
        }

        /// <summary>
        /// Updates the loaded row in place when one exists; otherwise it inserts a new row, and key
        /// is used only in that case.
        /// </summary>
        private void CreateOrUpdateServiceVersion(IStatelessSession session, SimpleStorageItem storageItem, string key, string newVersion)
        {
            if (storageItem != null)
            {
                storageItem.Value = newVersion;
                session.Update(storageItem);
                return;
            }
            storageItem = new SimpleStorageItem
            {
                Key = key,
                Value = newVersion
            };
            session.Insert(storageItem);
        }

        /// <summary>
        /// Writes the random per-database RequestTracePrefix, which is later mixed into the
        /// encryption key, together with the human-readable and flat versions. A FinishMigration
        /// run on the same product version then finds them matching.
        /// </summary>
        private static void AddDatabaseMetainfo(IStatelessSession session)
        {
            var humanReadableVersion = Common.Utils.GetProductVersion().ToString();
            var metainfoEntries = new[]
            {
                new SimpleStorageItem
                {
                    Key = "RequestTracePrefix",
                    Value = Common.Utils.MakeCryptoGuid().ToString(),
                },

                new SimpleStorageItem
                {
                    Key = "ViisLaVersion",
                    Value = humanReadableVersion,
                },

                new SimpleStorageItem
                {
                    Key = "ViisLaFlatVersion",
                    Value = Common.Utils.GetServiceFlatVersion(humanReadableVersion).ToString(),
                }
            };

            foreach (var metainfoEntry in metainfoEntries)
            {
                session.Insert(metainfoEntry);
            }
        }

        /// <summary>
        /// Compares names exactly: with defaults A and B and only A stored, only B is inserted.
        /// Passwords go through the database-bound encryptor, so the stored values depend on this
        /// database's RequestTracePrefix.
        /// </summary>
        private void AddMissingDefaultUsers(IStatelessSession session)
        {
            var encryptor = new SessionDistributedEncryptor(session);
            var existingUserNames = session.Query<User>().Select(x => x.Name).ToArray();
            var missingDefaultUsers = Users.Core.DefaultUsers.Get(encryptor.Encrypt, _securityParametersProvider.RandomizeDefaultUserPasswords)
                .Where(x => !existingUserNames.Contains(x.Name))
                .ToArray();
            foreach (var missingDefaultUserEntries in missingDefaultUsers)
            {
                session.Insert(missingDefaultUserEntries);
            }
        }
    }
}
