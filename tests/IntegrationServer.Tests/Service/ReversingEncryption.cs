using Daldario.VIIS.Modularity;

namespace IntegrationServer.Tests.Service;

/// <summary>
/// The program's IEncryptionService (Persistence.NHibernateDatabase.Manager's FactoryDistributedEncryptor) cannot be built: its key material is
/// withheld (README, where the start stops). So the parts that encrypt get this reversible one in its place, and only there.
/// </summary>
internal sealed class ReversingEncryption : IEncryptionService
{
    public string Encrypt(string data) => new(data.Reverse().ToArray());

    public string Decrypt(string data) => new(data.Reverse().ToArray());
}
