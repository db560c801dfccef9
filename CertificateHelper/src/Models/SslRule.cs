/*
 * Pairs an address, possibly null, with a certificate thumbprint; both are fixed at construction.
 */
#nullable enable
namespace CertificateHelper.Models;

public class SslRule
{
	public readonly string? Address;
	public readonly string Thumbprint;

	public SslRule(string? address, string thumbprint)
	{
		Address = address;
		Thumbprint = thumbprint;
	}
}
