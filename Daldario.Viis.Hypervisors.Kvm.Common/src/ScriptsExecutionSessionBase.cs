using System.Collections.ObjectModel;
using Daldario.Unix.Ssh.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Kvm.Common;

/// <summary>
/// A session whose directory holds uploaded scripts; it runs them through sudo with quoted
/// arguments and parses their output. Only the scripts it declares can be run.
/// </summary>
public abstract class ScriptsExecutionSessionBase : ActiveKvmSessionBase
{
    private readonly ReadOnlyCollection<IScriptDeclaration> _supportedScripts;

    protected ScriptsExecutionSessionBase(UnixPath sessionRootDirectory,
        ReadOnlyCollection<IScriptDeclaration> supportedScripts,
        IComponentLogger parentComponentLogger)
        : base(sessionRootDirectory, parentComponentLogger)
    {
        _supportedScripts = supportedScripts;
        TempFilesFactory = new TempFilesFactory(this);
    }

    protected ScriptsExecutionSessionBase(string sessionRootDirectoryName,
        ActiveKvmSessionBase parentSession,
        ReadOnlyCollection<IScriptDeclaration> supportedScripts)
        : base(sessionRootDirectoryName, parentSession)
    {
        _supportedScripts = supportedScripts;
        TempFilesFactory = new TempFilesFactory(this);
    }

    /// <summary>
    /// Makes files in the session's directory that are removed when disposed.
    /// </summary>
    public TempFilesFactory TempFilesFactory { get; }

    public void RunScript<TScript>(params string[] arguments) where TScript : IScriptDeclaration =>
        RunScriptCore(Activator.CreateInstance<TScript>(), arguments);

    public TResult RunScript<TScript, TResult>(params string[] arguments) where TScript : IScriptDeclaration<TResult> =>
        RunScript(Activator.CreateInstance<TScript>(), arguments);

    public TResult RunScript<TResult>(IScriptDeclaration<TResult> script, params string[] arguments) =>
        script.ParseScriptOutput(RunScriptCore(script, arguments));

    /// <summary>
    /// Any error output of the script fails the run with an SshCommandException.
    /// </summary>
    private string RunScriptCore(IScriptDeclaration script, string[] arguments)
    {
        if (!_supportedScripts.Contains(script, new ScriptDeclarationsComparer()))
        {
            throw new InvalidOperationException($"Script '{script.ScriptFileName}' is not declared in session '{SessionRootDirectory}'");
        }

        var command = string.Join(" ", arguments.Prepend(UnixPath.Combine(SessionRootDirectory, script.ScriptFileName).AsString)
            .Select(ShellArgument.Quote));
        return ExecuteViaSsh(sshClient => sshClient.GetCommandResultOrThrow(command, executeThroughSudo: true));
    }
}
