/*
 * Gathers certificate validation info for an address and gives yes-or-no verdicts on a certificate
 * or an SSH key for a host.
 */
using CertificateHelper.Models;
using System;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

#nullable enable
namespace CertificateHelper.Interfaces;

public interface ICertificateValidator
{
	CertificateValidationInfo GetCertificateValidationInfo(Uri address);
	bool ValidateCertificate(Uri hostAddress, CertificateValidationInfo certificateValidationInfo);
	bool ValidateSshKey(Uri hostAddress, string sshKey);
}
