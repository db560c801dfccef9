/*
 * Turns the tab-separated MAC/IP rows printed by the mapping script into IP addresses. Output is
 * split on Unix newlines, each row is matched by one static regex, only the IP group is parsed,
 * and the results are materialized with ToArray. The awk column-values script is a dependency, so
 * it is uploaded alongside.
 */
namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;

using Common;
using Daldario.Viis.Hypervisors.Common.Extensions;

using Extensions;

using Daldario.Viis.Hypervisors.Kvm.Scripts;

/// <summary>
/// The script used to list mapping of MAC to IP addresses on KVM Cluster.
/// </summary>
public class GetMacToIpMappingScript : ScriptDeclarationBase, IConnectionSessionScriptDeclaration<IEnumerable<IPAddress>>
{
    /// <summary>
    /// Both names are spliced into the pattern below; the MAC group only marks where a row splits
    /// and is never read.
    /// </summary>
    private const string MacAddressGroupName = "macAddress";
    private const string IpAddressGroupName = "ipAddress";

    private static readonly string ScriptOutputFormatPattern =
        $@"^(?<{MacAddressGroupName}>.+)\t(?<{IpAddressGroupName}>.+?)[\t]?$"; // For a row of format "08:00:27:f4:a8:d5	192.168.7.14"

    private static readonly Regex ScriptOutputRegex = new(ScriptOutputFormatPattern, RegexOptions.CultureInvariant);

    /// <inheritdoc cref="IScriptDeclaration.Dependencies"/>
    public override IEnumerable<IScriptDeclaration> Dependencies { get; } = new IScriptDeclaration[] { new GetColumnValuesScript() };

    /// <summary>
    /// Instantiates the <see cref="GetMacToIpMappingScript"/>.
    /// </summary>
    public GetMacToIpMappingScript()
        : base(KvmScriptsContainer.GetInstance().GetScript_GetMacToIpMapping_Sh())
    {
    }

    /// <inheritdoc cref="IScriptDeclaration{TResult}.ParseScriptOutput"/>
    public IEnumerable<IPAddress> ParseScriptOutput(string rawScriptOutput)
    {
        // Null or empty output returns an empty sequence without running the regex.
        if (string.IsNullOrEmpty(rawScriptOutput))
        {
            return Enumerable.Empty<IPAddress>();
        }

        return rawScriptOutput
            .Split(UnixEnvironment.NewLine, StringSplitOptions.RemoveEmptyEntries)
            .SelectNonDefault(macToIpAddressMappingString =>
            {
                var ipAddressValue = ScriptOutputRegex
                    .Match(macToIpAddressMappingString)
                    .GetValueOfGroup(IpAddressGroupName);

                // IP text that fails to parse yields null rather than an exception.
                return IPAddress.TryParse(ipAddressValue, out var ipAddress)
                    ? ipAddress
                    : default;
            })
            .ToArray();
    }
}
