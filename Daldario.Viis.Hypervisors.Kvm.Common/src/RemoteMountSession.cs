using System.Globalization;
using Daldario.Viis.Hypervisors.Common.Extensions;
using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common.Deployment;
using Daldario.Viis.Hypervisors.Kvm.Common.Scripts;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Kvm.Common;

/// <summary>
/// Keeps the boot partition of a raw SVM image mounted on the host until disposed; the mount and
/// unmount scripts live in a child session of the given one.
/// </summary>
public sealed class RemoteMountSession : IDisposable
{
    private static readonly IRemoteMountSessionScriptDeclaration[] DeclarationsOfSupportedScripts =
    {
        new MountRawSvmImageScript(),
        new UnmountScript()
    };

    private readonly MountScriptsSession _scriptsSession;

    private RemoteMountSession(MountScriptsSession scriptsSession, UnixPath mountPath)
    {
        _scriptsSession = scriptsSession;
        MountPath = mountPath;
    }

    public UnixPath MountPath { get; }

    public static UnixPath GenerateRandomSvmImageMountPath() =>
        UnixPath.Combine(KvmDeploymentConstants.SvmImageRemoteMountPathBase, UnixPath.GetRandomFileName());

    public static RemoteMountSession Initialize(UnixPath svmImagePath, UnixPath mountPath,
        ScriptsExecutionSessionBase parentSession, IComponentLogger logger)
    {
        var scriptsSession = new MountScriptsSession(
            $"{KvmDeploymentConstants.RemoteMountSessionDirectoryName}_{UnixPath.GetRandomFileName()}", parentSession);
        try
        {
            ScriptsUploader.UploadScripts(DeclarationsOfSupportedScripts, scriptsSession.SessionRootDirectory, parentSession)
                .WaitCompletion()
                .LogAndThrowIfFailed(logger);
            scriptsSession.RunScript<MountRawSvmImageScript>(svmImagePath.AsString, mountPath.AsString,
                KvmDeploymentConstants.SvmBootPartitionOffsetInBytes.ToString(CultureInfo.InvariantCulture));
            logger.Debug($"SVM image '{svmImagePath}' is mounted at '{mountPath}'");
            return new RemoteMountSession(scriptsSession, mountPath);
        }
        catch (Exception)
        {
            scriptsSession.Dispose();
            throw;
        }
    }

    public void Dispose()
    {
        try
        {
            _scriptsSession.RunScript<UnmountScript>(MountPath.AsString);
        }
        finally
        {
            _scriptsSession.Dispose();
        }
    }

    private sealed class MountScriptsSession : ScriptsExecutionSessionBase
    {
        public MountScriptsSession(string sessionRootDirectoryName, ActiveKvmSessionBase parentSession)
            : base(sessionRootDirectoryName, parentSession, DeclarationsOfSupportedScripts.Cast<IScriptDeclaration>().ToReadOnlyCollection())
        {
        }
    }
}
