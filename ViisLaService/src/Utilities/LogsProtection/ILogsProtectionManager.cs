/*
 * Protect receives a list of log directories and an ACL object, each described by one of the two
 * smaller interfaces.
 */
namespace ViisLaService.Utilities.LogsProtection
{
    public interface ILogAcl
    {
        object Acl { get; }
    }

    public interface ILogsConfigInfo
    {
        string[] LogDirs { get; }
    }

    public interface ILogsProtectionManager
    {
        void Protect(ILogsConfigInfo logConfigInfo, ILogAcl adminRights);
    }
}
