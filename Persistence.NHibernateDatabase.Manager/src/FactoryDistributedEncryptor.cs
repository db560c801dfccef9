/*
 * Makes the internal database-bound encryptor available to callers that hold a session factory.
 * The key is derived once, through a separate short-lived session, and every call is delegated to
 * it.
 */
using Daldario.VIIS.Modularity;
using NHibernate;

namespace Persistence.NHibernateDatabase.Manager
{
    public class FactoryDistributedEncryptor : IEncryptionService
    {
        private readonly IEncryptionService _service;

        public FactoryDistributedEncryptor(ISessionFactory factory)
        {
            _service = new DistributedEncryptor(factory);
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
