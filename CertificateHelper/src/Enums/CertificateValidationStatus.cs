/*
 * Names each certificate problem the parser can report. The XmlEnum names set the text
 * XmlSerializer writes and reads, whatever the member names are.
 */
using System.Xml.Serialization;

#nullable enable
namespace CertificateHelper.Enums;

public enum CertificateValidationStatus
{
	[XmlEnum(Name = "EXPIRED")]
	Expired,

	[XmlEnum(Name = "REVOKED")]
	Revoked,

	[XmlEnum(Name = "UNTRUSTED_ROOT")]
	UntrustedRoot,

	[XmlEnum(Name = "EXPLICITLY_UNTRUSTED")]
	ExplicitlyUntrusted,

	[XmlEnum(Name = "INVALID_CERTIFICATE")]
	InvalidCertificate,

	[XmlEnum(Name = "CERTIFICATE_NAME_MISMATCH")]
	CertificateNameMismatch,

	[XmlEnum(Name = "REMOTE_CERTIFICATE_NOT_AVAILABLE")]
	RemoteCertificateNotAvailable,

	[XmlEnum(Name = "PARTIAL_CHAIN")]
	PartialChain
}
