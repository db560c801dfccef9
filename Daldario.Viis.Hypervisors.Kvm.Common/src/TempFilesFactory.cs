using Daldario.Viis.Hypervisors.Core.Extensions;
using Daldario.Viis.Hypervisors.Kvm.Common.DataUploading;
using Daldario.Viis.Hypervisors.Kvm.Common.RemoteManagers;
using Daldario.VIIS.Logging;

namespace Daldario.Viis.Hypervisors.Kvm.Common;

/// <summary>
/// Uploads content into randomly named files of a session's directory.
/// </summary>
public class TempFilesFactory
{
    private readonly ActiveKvmSessionBase _session;

    public TempFilesFactory(ActiveKvmSessionBase session)
    {
        _session = session;
    }

    public TempFile CreateFile(Stream content)
    {
        var path = UnixPath.Combine(_session.SessionRootDirectory, UnixPath.GetRandomFileName());
        DataUploader.Upload(() => content, path, _session)
            .WaitCompletion()
            .LogAndThrowIfFailed(ComponentLogger.CreateEmptyLogger());
        return new TempFile(path, _session);
    }
}

/// <summary>
/// A file on the host that is removed when disposed.
/// </summary>
public sealed class TempFile : IDisposable
{
    private readonly ActiveKvmSessionBase _session;

    public TempFile(UnixPath path, ActiveKvmSessionBase session)
    {
        Path = path;
        _session = session;
    }

    public UnixPath Path { get; }

    public void Dispose() => RemoteFileSystemManager.RemoveFile(Path, _session, executeThroughSudo: true);
}
