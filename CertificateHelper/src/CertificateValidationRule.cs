using CertificateHelper.Models;

using System;

#nullable enable
namespace CertificateHelper;

/// <summary>
/// One condition on a certificate validation: Validate is true when the condition holds for the
/// certificate presented by the host. Rules are compared by reference.
/// </summary>
public sealed class CertificateValidationRule
{
	private readonly Func<CertificateValidationInfo, bool> _condition;

	public CertificateValidationRule(Func<CertificateValidationInfo, bool> condition)
	{
		_condition = condition;
	}

	public bool Validate(Uri? hostAddress, CertificateValidationInfo certificateValidationInfo)
	{
		return _condition(certificateValidationInfo);
	}
}
