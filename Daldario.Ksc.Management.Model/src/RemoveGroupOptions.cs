namespace Daldario.Ksc.Management.Model;

/// <summary>
/// Numbering starts at 1, so default(RemoveGroupOptions), which is 0, matches no named member.
/// </summary>
public enum RemoveGroupOptions
{
    // Specified group has no subgroups and includes no hosts
    EmptyOnly = 1,

    // Group, including all its subgroups, has no hosts
    WithSubgroups = 2,

    // One or more hosts are included in the specified group.
    WithHosts = 3,

    // The callers' names for the same three removals.
    Normal = EmptyOnly,
    RemoveGroup = EmptyOnly,
    RemoveEmptyGroupDirOnly = EmptyOnly,
    KeepUserCreatedFolders = EmptyOnly,
    Recursive = WithSubgroups,
    Recursively = WithSubgroups,
    RemoveTree = WithSubgroups,
    EraseNetworkComponents = WithHosts,
    AbsoluteRemove = WithHosts,
}
