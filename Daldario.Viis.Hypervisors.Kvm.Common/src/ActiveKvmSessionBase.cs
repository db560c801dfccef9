using Daldario.Unix.Ssh.Common;
using Daldario.Viis.Hypervisors.Common;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Kvm.Common;

/// <summary>
/// A working directory on a KVM host and the SSH connection that reaches it. A root session owns
/// the connection; a child session works in a subdirectory of its parent's and goes through the
/// parent's connection. Closing removes the session's directory.
/// </summary>
public abstract class ActiveKvmSessionBase : IKvmSession
{
    private bool _isClosed;
    private bool _abruptionDetected;

    protected ActiveKvmSessionBase(UnixPath sessionRootDirectory, IComponentLogger parentComponentLogger)
    {
        SessionRootDirectory = sessionRootDirectory;
        Logger = parentComponentLogger.CreateChildLogger(GetType());
    }

    protected ActiveKvmSessionBase(string sessionRootDirectoryName, ActiveKvmSessionBase parentSession)
    {
        ParentSession = parentSession;
        SessionRootDirectory = UnixPath.Combine(parentSession.SessionRootDirectory, sessionRootDirectoryName);
        Logger = parentSession.Logger.CreateChildLogger(GetType());
    }

    public UnixPath SessionRootDirectory { get; }

    public bool IsActive => !_isClosed && VerifySessionIsActive();

    protected ActiveKvmSessionBase? ParentSession { get; }

    protected bool IsRootSession => ParentSession is null;

    protected IComponentLogger Logger { get; }

    public TResult ExecuteViaSsh<TResult>(Func<ISshClient, TResult> functionToPerform)
    {
        if (!IsActive)
        {
            throw new InvalidOperationException($"Session at '{SessionRootDirectory}' is not active");
        }

        try
        {
            return ExecuteViaSshCore(functionToPerform);
        }
        catch (Exception) when (!VerifySessionIsActive())
        {
            // The connection went away while the command ran.
            _abruptionDetected = true;
            throw;
        }
    }

    public void ExecuteViaSsh(Action<ISshClient> actionToPerform) =>
        ExecuteViaSsh(sshClient =>
        {
            actionToPerform(sshClient);
            return true;
        });

    /// <summary>
    /// Removes the session's directory while the connection still works, then runs the session's
    /// own closing action. A second call does nothing.
    /// </summary>
    public void Close()
    {
        if (_isClosed)
        {
            return;
        }

        if (IsActive && CheckForAbsenseOfAbruptions())
        {
            try
            {
                RemoteFileSystemManager.RemoveDirectory(SessionRootDirectory, this, executeThroughSudo: true);
            }
            catch (Exception exception)
            {
                Logger.Warn(exception, $"Failed to remove session directory '{SessionRootDirectory}'");
            }
        }

        PostCloseAction();
        _isClosed = true;
    }

    public void Dispose()
    {
        Close();
        PostDisposeAction();
    }

    /// <summary>
    /// A child session runs its commands through its parent.
    /// </summary>
    protected virtual TResult ExecuteViaSshCore<TResult>(Func<ISshClient, TResult> functionToPerform) =>
        ParentSession!.ExecuteViaSsh(functionToPerform);

    protected virtual bool VerifySessionIsActive() => ParentSession!.IsActive;

    protected virtual Action PostCloseAction => Actions.DoNothing;

    protected virtual Action PostDisposeAction => Actions.DoNothing;

    /// <summary>
    /// False once the connection was found lost while a command ran.
    /// </summary>
    protected bool CheckForAbsenseOfAbruptions() => !_abruptionDetected && (ParentSession?.CheckForAbsenseOfAbruptions() ?? true);
}
