using CertificateHelper.Extensions;
using CertificateHelper.Interfaces;
using CertificateHelper.Models;

using Daldario.VIIS.Logging;

using System;
using System.Collections.Concurrent;
using System.Linq;

using TreeStorage.Interfaces;

#nullable enable
namespace CertificateHelper;

/// <summary>
/// Trusted thumbprints (of certificates or SSH host keys), one per address; a rule without an
/// address trusts its thumbprint for every host. Rules are kept as the values of the given
/// storage's root, keyed by address (an empty key for the rule without one).
/// </summary>
public class SslRulesManager : ISslRulesManager, ICertificateInfoProvider
{
	private readonly ITreeStorage _storage;
	private readonly IComponentLogger _logger;
	private readonly ConcurrentDictionary<string, SslRule> _rules;

	public SslRulesManager(ITreeStorage storage, IComponentLogger logger)
	{
		_storage = storage;
		_logger = logger.CreateChildLogger(GetType());
		var values = storage.Root.Values;
		_rules = new ConcurrentDictionary<string, SslRule>(values.GetKeys()
			.ToDictionary(key => key, key => new SslRule(key.Length == 0 ? null : key, values[key]), StringComparer.OrdinalIgnoreCase),
			StringComparer.OrdinalIgnoreCase);
	}

	public SslRule[] Rules => _rules.Values.ToArray();

	public void SetRule(SslRule rule)
	{
		var key = rule.Address ?? string.Empty;
		using (var transaction = _storage.BeginUpdate())
		{
			transaction.Root.Values[key] = rule.Thumbprint;
			transaction.Commit();
		}

		_rules[key] = rule;
		_logger.Info($"Thumbprint {rule.Thumbprint} is trusted for '{rule.Address ?? "any address"}'");
	}

	public void RemoveRule(string? address)
	{
		var key = address ?? string.Empty;
		using (var transaction = _storage.BeginUpdate())
		{
			transaction.Root.Values.Remove(key);
			transaction.Commit();
		}

		_rules.Remove(key);
		_logger.Info($"Trust rule for '{address ?? "any address"}' is removed");
	}

	public bool IsTrustedThumbprint(Uri? requestAddress, string thumbprint)
	{
		return _rules.Values.Any(rule =>
			string.Equals(rule.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase) &&
			(rule.Address == null || string.Equals(GetHost(rule.Address), requestAddress?.Host, StringComparison.OrdinalIgnoreCase)));
	}

	/// <summary>
	/// "https://host:8443/x", "host:8443" and "host" all name the host "host".
	/// </summary>
	private static string GetHost(string address) =>
		Uri.TryCreate(address.Contains("://") ? address : "https://" + address, UriKind.Absolute, out var uri) ? uri.Host : address;
}
