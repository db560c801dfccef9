/*
 * Encrypts and decrypts strings with a pass key derived once, at construction. The key is built
 * from a seed, the real or substitute computer SID and this database's RequestTracePrefix value,
 * then salted. As a result, the ciphertext is bound to both the machine and the database.
 */
using System.Linq;
using Common;
using Daldario.VIIS.Modularity;
using NHibernate;
using NHibernate.Linq;
using Persistence.NHibernateDatabase.Scheme.Models.TreeStorage;

namespace Persistence.NHibernateDatabase.Manager
{
    internal class DistributedEncryptor : IEncryptionService
    {
        private readonly string _passKey;

        public DistributedEncryptor(ISessionFactory factory) : this(ExtractDatabasePart(factory))
        {
        }

        public DistributedEncryptor(IStatelessSession session) : this(ExtractDatabasePart(session))
        {
        }

        private DistributedEncryptor(string databasePart)
        {
            _passKey = Utils.GenerateAPassKeyEx(Utils.GetDistributedEncryptorSeed() + Utils.GetRealOrFakeComputerSid() + databasePart,
                Utils.GetDistributedEncryptorSalt());
        }

        /// <summary>
        /// Opens and disposes its own session, so it sees only committed rows and needs the prefix
        /// row to have been committed.
        /// </summary>
        private static string ExtractDatabasePart(ISessionFactory factory)
        {
            using (var session = factory.OpenStatelessSession())
            {
                return ExtractDatabasePart(session);
            }
        }

        private static string ExtractDatabasePart(IStatelessSession session)
        {
            // Single() throws if the row is missing or duplicated, so the database must already be
            // populated when an encryptor is created.
            return session.Query<SimpleStorageItem>().Where(x => x.Key == "RequestTracePrefix").Select(x => x.Value).Single();
        }

        public string Encrypt(string data)
        {
            return Utils.EncryptFips(data, _passKey);
        }

        public string Decrypt(string data)
        {
            return Utils.DecryptFips(data, _passKey);
        }
    }
}
