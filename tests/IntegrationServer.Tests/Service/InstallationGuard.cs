namespace IntegrationServer.Tests.Service;

/// <summary>
/// Keeps an installed service as the tests found it at the paths (files or folders) that they write in the fixed
/// settings folder and the folders its settings name: MoveAside moves what stands at a path aside before the test
/// writes there; Dispose removes what the test left there, and the folders it created for it, and puts back what
/// was there before.
/// </summary>
public sealed class InstallationGuard : IDisposable
{
    private readonly Stack<(string Path, string Backup, string Created)> _paths = new();

    public void MoveAside(string path)
    {
        if (File.Exists(path) || Directory.Exists(path))
        {
            var backup = path + ".before-tests";
            Move(path, backup);
            _paths.Push((path, backup, null));
            return;
        }

        // The topmost folder of the path that is missing goes again afterwards, with all the test put in it.
        var created = path;
        for (var parent = Path.GetDirectoryName(path); parent != null && !Directory.Exists(parent); parent = Path.GetDirectoryName(parent))
        {
            created = parent;
        }

        _paths.Push((path, null, created));
    }

    public void Dispose()
    {
        while (_paths.TryPop(out var entry))
        {
            Delete(entry.Created ?? entry.Path);
            if (entry.Backup != null)
            {
                Move(entry.Backup, entry.Path);
            }
        }
    }

    private static void Move(string from, string to)
    {
        if (Directory.Exists(from))
        {
            Directory.Move(from, to);
        }
        else
        {
            File.Move(from, to);
        }
    }

    private static void Delete(string path)
    {
        if (Directory.Exists(path))
        {
            Directory.Delete(path, true);
        }
        else
        {
            File.Delete(path);
        }
    }
}
