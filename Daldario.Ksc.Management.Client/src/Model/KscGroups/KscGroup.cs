namespace Daldario.Ksc.Management.Client.Model.KscGroups;

using System;

/// <summary>
/// Client-side group model mapped from KscGroupDto; Groups holds child groups recursively, and the
/// nullable fields stay null when the server omits them.
/// </summary>
public class KscGroup
{
    /// <summary>
    /// Group id
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// Group name
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// Child groups
    /// </summary>
    public KscGroup[] Groups { get; set; }

    /// <summary>
    /// Parent group id
    /// </summary>
    public int? ParentId { get; set; }

    /// <summary>
    /// Group creation date
    /// </summary>
    public DateTime? Created { get; set; }

    /// <summary>
    /// Number of hosts in group
    /// </summary>
    public int? HostsNumber { get; set; }

    /// <summary>
    /// Number of child groups in group
    /// </summary>
    public int? ChildGroupsNumber { get; set; }

    /// <summary>
    /// Full group name
    /// </summary>
    public string FullName { get; set; }

    /// <summary>
    /// Group level
    /// </summary>
    public int? Level { get; set; }

    /// <summary>
    /// Secondary server display name
    /// </summary>
    public string SecondaryServerDisplayName { get; set; }

    /// <summary>
    /// Virtual server id
    /// </summary>
    public int? VirtualServerId { get; set; }

    /// <summary>
    /// Virtual server display name
    /// </summary>
    public string VirtualServerDisplayName { get; set; }
}
