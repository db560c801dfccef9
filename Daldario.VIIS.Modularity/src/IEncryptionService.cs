/*
 * Declares a service that encrypts and decrypts data passed as strings.
 */
namespace Daldario.VIIS.Modularity;

public interface IEncryptionService
{
    string Encrypt(string data);

    string Decrypt(string data);
}
