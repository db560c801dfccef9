/*
 * Supplies the rule objects the parser keys its maps by. The parser uses the expired and
 * name-mismatch rules as warnings and the other six named rules as errors.
 */
#nullable enable
namespace CertificateHelper.Interfaces;

public interface ICertificateValidationRulesProvider
{
	CertificateValidationRule[] ErrorRules { get; }
	CertificateValidationRule RemoteCertificateIsNotAvailable { get; }
	CertificateValidationRule CertificateIsInvalid { get; }
	CertificateValidationRule CertificateHasUntrustedRootCertificate { get; }
	CertificateValidationRule CertificateIsRevoked { get; }
	CertificateValidationRule CertificateIsExplicitelyUntrusted { get; }
	CertificateValidationRule CertificateHasPartialChain { get; }
	CertificateValidationRule CertificateHasExpired { get; }
	CertificateValidationRule CertificateNameIsMismatched { get; }
}
