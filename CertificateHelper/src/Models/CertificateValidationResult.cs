/*
 * Mutable result. The parser always fills both arrays, and leaves them empty rather than null when
 * nothing applies.
 */
using CertificateHelper.Enums;

#nullable enable
namespace CertificateHelper.Models;

public class CertificateValidationResult
{
	public bool IsAccepted { get; set; }
	public CertificateValidationStatus[]? ValidationWarnings { get; set; }
	public CertificateValidationStatus[]? ValidationErrors { get; set; }
}
