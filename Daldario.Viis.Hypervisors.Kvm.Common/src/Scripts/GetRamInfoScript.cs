/*
 * Reads total RAM from a tab-separated line of script output. The regex is checked first, so
 * output of the wrong shape throws ArgumentException. It is then matched again to pull out the
 * total group, which is parsed as an invariant-culture long and passed through
 * GetPositiveValueOrDefault into RamInfo.
 */
namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using System.Globalization;
using System.Text.RegularExpressions;

using Extensions;

using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Scripts;

/// <summary>
/// The script to retrieve RAM information for the KVM Cluster.
/// </summary>
public class GetRamInfoScript : ScriptDeclarationBase, IConnectionSessionScriptDeclaration<RamInfo>
{
    private const string TotalMemoryBytesGroupName = "totalMemory";
    private const string FreeMemoryBytesGroupName = "freeMemory";
    private const string CachedMemoryBytesGroupName = "cachedMemory";

    /// <summary>
    /// The pattern has no start anchor and "." stops at newlines, so in multi-line output the match
    /// lies in the last line. For "16384\t1024\t512" the total group is "16384".
    /// </summary>
    private static readonly string ScriptOutputPattern = $@"(?<{TotalMemoryBytesGroupName}>.+)\t(?<{FreeMemoryBytesGroupName}>.+)\t(?<{CachedMemoryBytesGroupName}>.+)[\t]?$";
    private static readonly Regex ScriptOutputRegex = new(ScriptOutputPattern, RegexOptions.CultureInvariant);

    /// <summary>
    /// Instantiates the <see cref="GetRamInfoScript"/>.
    /// </summary>
    public GetRamInfoScript()
        : base(KvmScriptsContainer.GetInstance().GetScript_GetRamInfo_Sh())
    {
    }

    /// <inheritdoc cref="IScriptDeclaration.Dependencies"/>
    public override IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>().ToReadOnlyCollection();

    /// <inheritdoc cref="IScriptDeclaration{TResult}.ParseScriptOutput"/>
    public RamInfo ParseScriptOutput(string rawScriptOutput)
    {
        // A null argument makes this Regex call throw ArgumentNullException.
        if (!ScriptOutputRegex.IsMatch(rawScriptOutput))
        {
            throw new ArgumentException("Unsupported format of script output has been provided");
        }

        // The TryParse result is ignored: on failure, for example a value beyond long's range,
        // totalMemoryBytes stays 0.
        long.TryParse(
            ScriptOutputRegex.Match(rawScriptOutput).GetValueOfGroup(TotalMemoryBytesGroupName),
            NumberStyles.Integer,
            CultureInfo.InvariantCulture,
            out var totalMemoryBytes);

        return new RamInfo(global::Common.Utils.GetPositiveValueOrDefault(totalMemoryBytes));
    }
}
