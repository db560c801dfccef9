/*
 * Declares the GZ decompression script, with the core and LVM decompression scripts as its
 * dependencies. ScriptsUploader walks Dependencies recursively and keeps one copy per
 * ScriptFileName, so uploading this script uploads all three. Its output parsing is the identity:
 * the raw text is returned unchanged.
 */
namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using System.Collections.ObjectModel;

using Extensions;

using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Scripts;

/// <summary>
/// The script used to decompress GZ-compressed files.
/// </summary>
public class DecompressGzScript : ScriptDeclarationBase, IDeploymentSessionScriptDeclaration<string>
{
    /// <summary>
    /// Built once per instance; both entries land in the same target directory as this script.
    /// </summary>
    private readonly ReadOnlyCollection<IScriptDeclaration> _dependencies = new IScriptDeclaration[]
        {
            new DecompressGzCoreScript(),
            new DecompressGzLvmScript()
        }
        .ToReadOnlyCollection();

    /// <summary>
    /// Instantiates the <see cref="DecompressGzScript"/>.
    /// </summary>
    public DecompressGzScript()
        : base(KvmScriptsContainer.GetInstance().GetScript_DecompressGz_Sh())
    {
    }

    /// <inheritdoc cref="IScriptDeclaration{TResult}.ParseScriptOutput"/>
    public string ParseScriptOutput(string rawScriptOutput) => rawScriptOutput;

    /// <inheritdoc cref="IScriptDeclaration.Dependencies"/>
    public override IEnumerable<IScriptDeclaration> Dependencies => _dependencies;
}
