/*
 * Builds a CertificateValidationResult from an acceptance flag, a host address that may be null,
 * and validation info.
 */
using CertificateHelper.Models;

using System;

#nullable enable
namespace CertificateHelper.Interfaces;

public interface ICertificateValidationInfoParser
{
	CertificateValidationResult GetValidationResult(bool certificateIsAccepted, Uri? hostAddress, CertificateValidationInfo certificateValidationInfo);
}
