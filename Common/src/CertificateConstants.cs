/*
 * Holds shared certificate settings as constants: the two permitted RSA key sizes, object
 * identifiers for the RSA key and SHA-2 signature algorithms, identifiers for standard X.509
 * extensions and for server and client authentication purposes, two certificate ids and an
 * absolute certificate folder path.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Common
{
	public static class CertificateConstants
	{
		public const int RsaCertificateKeySize4096 = 4096;
		public const int RsaCertificateKeySize2048 = 2048;
		/// <summary>
		/// Lists the permitted key sizes, smallest first. The read-only wrapper rejects changes, so
		/// callers can read the set but cannot add to it.
		/// </summary>
		public static readonly ReadOnlyCollection<int> AvailableCertificateKeySizes = (new List<int> { RsaCertificateKeySize2048, RsaCertificateKeySize4096 }).AsReadOnly();
		public const string RsaKeyAlgorithmId = "1.2.840.113549.1.1.1"; //OID_RSA_RSA
		public const string Sha256WithRSAEncryptionAlgorithmId = "1.2.840.113549.1.1.11"; //OID_RSA_SHA256RSA
		public const string Sha384WithRSAEncryptionAlgorithmId = "1.2.840.113549.1.1.12"; //OID_RSA_SHA384RSA
		public const string Sha512WithRSAEncryptionAlgorithmId = "1.2.840.113549.1.1.13"; //OID_RSA_SHA512RSA

		public const string BasicConstraintsId = "2.5.29.19"; //szOID_BASIC_CONSTRAINTS
		public const string KeyUsageId = "2.5.29.15"; // szOID_KEY_USAGE -- X509_KEY_USAGE
		public const string ExtendedKeyUsageId = "2.5.29.37"; // szOID_ENHANCED_KEY_USAGE
		public const string SubjectAlternativeNameId = "2.5.29.17"; // szOID_SUBJECT_ALT_NAME2 -- alternative name also as ip address
		public const string SubjectKeyIdentifierId = "2.5.29.14"; // szOID_SUBJECT_KEY_IDENTIFIER -- specify identifier of the public key
		public const string AuthorityKeyIdentifierId = "2.5.29.35"; // szOID_AUTHORITY_KEY_IDENTIFIER2  -- specify identifier of the certificate's issuer public key

		/// <summary>
		/// These two identify purposes listed inside the extended key usage extension; they are not
		/// extensions themselves.
		/// </summary>
		public const string ServerAuthenticationExtension = "1.3.6.1.5.5.7.3.1"; // szOID_PKIX_KP_SERVER_AUTH
		public const string ClientAuthenticationExtension = "1.3.6.1.5.5.7.3.2"; // szOID_PKIX_KP_CLIENT_AUTH

		public const string ViisCertificateId = "viis";
		public const string Svm2ViisCertificateId = "svm2viis";

		/// <summary>
		/// An absolute Unix-style path with no trailing slash.
		/// </summary>
		public const string CertificatesFolderPath = "/var/opt/daldario/viis/common/certs";
	}
}
