using System;

namespace Daldario.Ksc.Management.Model.KscGroups;

/// <summary>
/// Tree node. Groups holds the children and is null rather than empty when there are none. The
/// nullable members stay null when the source does not supply them. Level counts from the root
/// group.
/// </summary>
public class KscGroup
{
    /// <summary>
    /// Identifier of the administration group.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Administration group name.
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Child administration groups. NULL if there are no child administration groups.
    /// </summary>
    public KscGroup[]? Groups { get; set; }

    /// <summary>
    /// Group identifier of the parent Group.
    /// </summary>
    public int? ParentId { get; set; }

    /// <summary>
    /// Creation date.
    /// </summary>
    public DateTime? Created { get; set; }

    /// <summary>
    /// Number of the computers in the group including the subgroups.
    /// </summary>
    public int? HostsNumber { get; set; }

    /// <summary>
    /// Number of the child groups (subgroups).
    /// </summary>
    public int? ChildGroupsNumber { get; set; }

    /// <summary>
    /// Full path to the group in the KSC Server hierarchy.
    /// </summary>
    public string? FullName { get; set; }

    /// <summary>
    /// Distance from the root group (Managed devices).
    /// </summary>
    public int? Level { get; set; }

    /// <summary>
    /// Name of the secondary.
    /// </summary>
    public string? SecondaryServerDisplayName { get; set; }

    /// <summary>
    /// Virtual server GID of the group, which must be assigned to the remote desktop connection.
    /// </summary>
    public int? VirtualServerId { get; set; }

    /// <summary>
    /// Name of the virtual server.
    /// </summary>
    public string? VirtualServerDisplayName { get; set; }
}
