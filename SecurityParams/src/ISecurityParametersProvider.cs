/*
 * Exposes read-only boolean switches for security behaviours: deny ACLs on database and logs,
 * password randomizing and validation, debug mode, metrics, and sensitive-data filtering.
 */
namespace SecurityParams
{
    public interface ISecurityParametersProvider
    {
        bool AddDenyAclForUsersGroupToViisDatabase { get; }
        bool AddDenyAclForUserGroupToViisLogs { get; }
        bool CheckSecuredFoldersIndependence { get; }
        bool IsExplicitDebugMode { get; }
        bool RandomizeDefaultUserPasswords { get; }
        bool IsPasswordValidationEnabled { get; }
        bool IsMetricsEnabled { get; }
        bool IsSensitiveDataFilteringDisabled { get; }
    }
}
