/*
 * Decides whether a thumbprint is trusted for an address, which may be null.
 */
#nullable enable
using System;

namespace CertificateHelper.Interfaces;

public interface ICertificateInfoProvider
{
	public bool IsTrustedThumbprint(Uri? requestAddress, string thumbprint);
}
