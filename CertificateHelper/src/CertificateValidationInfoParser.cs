/*
 * Turns the outcome of certificate checks into a result that lists which named problems apply,
 * split into warnings and errors. The constructor takes rule objects from the injected provider
 * and keys two dictionaries by them: two rules map to warnings and six to errors, each to a
 * CertificateValidationStatus. GetValidationResult runs every rule in both maps against the host
 * address and validation info, and keeps the status of each rule whose Validate returns true. The
 * accept flag is passed through unchanged, so acceptance comes from the caller, not from these
 * rules.
 */
using CertificateHelper.Enums;
using CertificateHelper.Interfaces;
using CertificateHelper.Models;

using System;
using System.Collections.Generic;
using System.Linq;

namespace CertificateHelper;

public class CertificateValidationInfoParser : ICertificateValidationInfoParser
{
	public CertificateValidationInfoParser(ICertificateValidationRulesProvider certificateValidationRulesProvider)
	{
		_certificateValidationRulesProvider = certificateValidationRulesProvider;

		// The keys are rule objects. If two provider properties return keys that compare equal,
		// Add in this initializer throws ArgumentException and construction fails.
		_validationWarningMappers = new()
		{
			{ _certificateValidationRulesProvider.CertificateHasExpired, CertificateValidationStatus.Expired },
			{ _certificateValidationRulesProvider.CertificateNameIsMismatched, CertificateValidationStatus.CertificateNameMismatch }
		};

		_validationErrorMappers = new()
		{
			{ _certificateValidationRulesProvider.RemoteCertificateIsNotAvailable, CertificateValidationStatus.RemoteCertificateNotAvailable },
			{ _certificateValidationRulesProvider.CertificateIsInvalid, CertificateValidationStatus.InvalidCertificate },
			{ _certificateValidationRulesProvider.CertificateIsRevoked, CertificateValidationStatus.Revoked },
			{ _certificateValidationRulesProvider.CertificateHasUntrustedRootCertificate, CertificateValidationStatus.UntrustedRoot },
			{ _certificateValidationRulesProvider.CertificateIsExplicitelyUntrusted, CertificateValidationStatus.ExplicitlyUntrusted },
			{ _certificateValidationRulesProvider.CertificateHasPartialChain, CertificateValidationStatus.PartialChain }
		};
	}

	public CertificateValidationResult GetValidationResult(bool certificateIsAccepted, Uri hostAddress, CertificateValidationInfo certificateValidationInfo)
	{
		// Both lists are rebuilt on every call, warnings first and then errors, so every rule's
		// Validate runs once per call.
		return new CertificateValidationResult()
		{
			IsAccepted = certificateIsAccepted,
			ValidationWarnings = GetValidationWarnings(hostAddress, certificateValidationInfo),
			ValidationErrors = GetValidationErrors(hostAddress, certificateValidationInfo)
		};
	}

	public CertificateValidationStatus[] GetValidationWarnings(Uri hostAddress, CertificateValidationInfo certificateValidationInfo)
	{
		// When no rule matches, this returns an empty array, not null. The same holds for
		// GetValidationErrors below.
		return _validationWarningMappers
			.Where((keyValue) => keyValue.Key.Validate(hostAddress, certificateValidationInfo))
			.Select((keyValue) => keyValue.Value)
			.ToArray();
	}

	public CertificateValidationStatus[] GetValidationErrors(Uri hostAddress, CertificateValidationInfo certificateValidationInfo)
	{
		return _validationErrorMappers
			.Where((keyValue) => keyValue.Key.Validate(hostAddress, certificateValidationInfo))
			.Select((keyValue) => keyValue.Value)
			.ToArray();
	}

	private readonly ICertificateValidationRulesProvider _certificateValidationRulesProvider;
	private readonly Dictionary<CertificateValidationRule, CertificateValidationStatus> _validationWarningMappers;
	private readonly Dictionary<CertificateValidationRule, CertificateValidationStatus> _validationErrorMappers;
}
