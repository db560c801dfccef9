namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

using System.Linq;

using Daldario.Viis.Hypervisors.Kvm.Scripts;

/// <summary>
/// The script defining actions to be executed on the KVM guest.
/// </summary>
public class KvmGuestActionsScript : IScriptDeclaration
{
    private readonly Func<Stream> _openContentStream;

    /// <summary>
    /// Instantiates the <see cref="KvmGuestActionsScript"/>.
    /// </summary>
    /// <param name="openContentStream">
    /// The function defining how to open the contents of the script.
    /// </param>
    public KvmGuestActionsScript(Func<Stream> openContentStream)
    {
        _openContentStream = openContentStream;
    }

    /// <summary>
    /// The name is fixed, so the uploader treats all instances of this class as one script and
    /// keeps only the first.
    /// </summary>
    public string ScriptFileName => "kvm_guest_actions.sh";

    /// <summary>
    /// The delegate is called on every upload, and each call must return a new readable stream.
    /// </summary>
    public Stream OpenContentStream() => _openContentStream();

    /// <inheritdoc cref="IScriptDeclaration.Dependencies"/>
    public IEnumerable<IScriptDeclaration> Dependencies => Enumerable.Empty<IScriptDeclaration>();
}
