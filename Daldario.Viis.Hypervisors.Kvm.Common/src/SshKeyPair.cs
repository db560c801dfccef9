namespace Daldario.Viis.Hypervisors.Kvm.Common;

/// <summary>
/// Represents an SSH (PEM-formatted) key pair.
/// </summary>
public class SshKeyPair
{
    /// <summary>
    /// Instantiates the <see cref="SshKeyPair"/>.
    /// </summary>
    /// <param name="publicKey">
    /// The public key to set.
    /// </param>
    /// <param name="privateKey">
    /// The private key to set.
    /// </param>
    internal SshKeyPair(string publicKey, string privateKey)
    {
        // Both keys are kept exactly as given, with no format check. The generator passes an
        // OpenSSH public key line and a PEM private key.
        PublicKey = publicKey;
        PrivateKey = privateKey;
    }

    /// <summary>
    /// The public key.
    /// </summary>
    public string PublicKey { get; }

    /// <summary>
    /// The private key.
    /// </summary>
    public string PrivateKey { get; }
}
