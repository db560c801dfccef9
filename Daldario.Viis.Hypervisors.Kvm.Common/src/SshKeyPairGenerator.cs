/*
 * Creates a fresh 4096-bit RSA key and renders it two ways. The private key becomes PKCS#1 bytes
 * in a PEM "RSA PRIVATE KEY" block. The public key becomes one OpenSSH "ssh-rsa <base64>" line
 * built from the modulus and exponent alone.
 */
namespace Daldario.Viis.Hypervisors.Kvm.Common;

using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

using Common;

/// <summary>
/// Represents a generator of SSH keys.
/// </summary>
public class SshKeyPairGenerator
{
    /// <summary>
    /// Creates a new pair of SSH keys
    /// </summary>
    /// <returns>New key pair</returns>
    public static SshKeyPair GenerateNew()
    {
        using RSA rsa = RSA.Create(4096);
        // false exports only the modulus and exponent.
        RSAParameters publicKey = rsa.ExportParameters(false);

        string openSshEncodedPublicKey = WriteKeyOpenSshEncoded(publicKey);
        string pemPrivateKey = WriteKeyPemEncoded(rsa.ExportRSAPrivateKey());

        return new SshKeyPair(openSshEncodedPublicKey, pemPrivateKey);
    }

    private static string WriteKeyPemEncoded(byte[] privateKey) => new(PemEncoding.Write("RSA PRIVATE KEY", privateKey));

    private static string WriteKeyOpenSshEncoded(RSAParameters publicKey)
    {
        using var stream = new MemoryStream();

        static byte[] ToBigEndianBytes(int i)
        {
            var bytes = BitConverter.GetBytes(i);

            if (BitConverter.IsLittleEndian)
            {
                Array.Reverse(bytes);
            }

            return bytes;
        }

        // Each OpenSSH field is a 4-byte big-endian length followed by its bytes. On a
        // little-endian host, 513 comes from GetBytes as 01 02 00 00 and is reversed to 00 00 02
        // 01.
        static void WriteOpenSshValue(Stream stream, byte[] valueBytes)
        {
            var prefix = ToBigEndianBytes(valueBytes.Length);
            stream.Write(prefix, 0, prefix.Length);
            stream.Write(valueBytes, 0, valueBytes.Length);
        }

        // Leading zero to ensure a positive integer
        var modulusWithLeadingZero = new List<byte> { 0 };
        // A 4096-bit modulus exports as 512 bytes with its top bit set, so this field carries 513
        // bytes.
        modulusWithLeadingZero.AddRange(publicKey.Modulus!);

        // The ssh-rsa format fixes the field order: key type, exponent, modulus.
        WriteOpenSshValue(stream, Encoding.ASCII.GetBytes("ssh-rsa"));
        WriteOpenSshValue(stream, publicKey.Exponent!);
        WriteOpenSshValue(stream, modulusWithLeadingZero.ToArray());

        return "ssh-rsa " + Convert.ToBase64String(stream.ToArray());
    }
}
