/*
 * Makes the internal database-bound encryptor available to callers that hold an open stateless
 * session. It can then read the key row inside that session's uncommitted transaction, and every
 * call is delegated to it.
 */
using Daldario.VIIS.Modularity;
using NHibernate;

namespace Persistence.NHibernateDatabase.Manager
{
    public class SessionDistributedEncryptor : IEncryptionService
    {
        private readonly IEncryptionService _service;

        public SessionDistributedEncryptor(IStatelessSession session)
        {
            _service = new DistributedEncryptor(session);
        }

        public string Encrypt(string data)
        {
            return _service.Encrypt(data);
        }

        public string Decrypt(string data)
        {
            return _service.Decrypt(data);
        }
    }

}
