using System;
using System.Security.Cryptography;

#nullable enable
namespace CertificateHelper;

public static class CertificateUtils
{
	/// <summary>
	/// PEM text of a DER certificate given in base64.
	/// </summary>
	public static string CreateBodyPem(string certificateBodyInBase64) => CreatePem("CERTIFICATE", certificateBodyInBase64);

	/// <summary>
	/// PEM text of a PKCS#8 private key given in base64.
	/// </summary>
	public static string CreatePrivateKeyPem(string privateKeyInBase64) => CreatePem("PRIVATE KEY", privateKeyInBase64);

	private static string CreatePem(string label, string base64) => new(PemEncoding.Write(label, Convert.FromBase64String(base64)));
}
