/*
 * Holds SslRule entries: sets one, removes one by address (null allowed), and lists them all.
 */
using CertificateHelper.Models;
using System.Collections.Concurrent;

#nullable enable
namespace CertificateHelper.Interfaces;

public interface ISslRulesManager
{
	void RemoveRule(string? address);

	SslRule[] Rules { get; }

	void SetRule(SslRule rule);
}
