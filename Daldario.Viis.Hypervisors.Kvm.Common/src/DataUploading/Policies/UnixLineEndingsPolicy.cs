using System;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies.Bases;

namespace Daldario.Viis.Hypervisors.Kvm.Common.DataUploading.Policies;

/// <summary>
/// Data stream policy replacing Windows (<c>\r\n</c>) line endings with Unix-style (<c>\n</c>) ones.
/// Use this policy to modify a data stream that will be read by Unix-based applications which are not
/// compatible with line endings used in Windows by default.
/// </summary>
public class UnixLineEndingsPolicy: DocumentDataStreamPolicyBase
{
    private static readonly Lazy<UnixLineEndingsPolicy> UnixLineEndingsPolicyLazy =
        new(() => new UnixLineEndingsPolicy());

    public static UnixLineEndingsPolicy Get() => UnixLineEndingsPolicyLazy.Value;

    private UnixLineEndingsPolicy()
    {
    }

    /// <summary>
    /// Windows (<c>\r\n</c>) line endings are replaced with <c>\n</c> regardless of the local
    /// platform's newline.
    /// </summary>
    protected override string ModifyContent(string originalString) =>
        originalString.Replace("\r\n", "\n");
}
