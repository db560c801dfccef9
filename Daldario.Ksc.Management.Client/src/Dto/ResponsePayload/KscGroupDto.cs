namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

using System;
using Common;
using System.Text.Json.Serialization;

/// <summary>
/// Wire form of a group; the creation date is wrapped in ParamsDto and unwrapped when mapping to
/// KscGroup.
/// </summary>
public class KscGroupDto : KscErrorDto
{
    /// <summary>
    /// Group id
    /// </summary>
    [JsonPropertyName("id")]
    public int Id { get; set; }

    /// <summary>
    /// Group name
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; }

    /// <summary>
    /// Child groups
    /// </summary>
    [JsonPropertyName("groups")]
    public KscGroupDto[] Groups { get; set; }

    /// <summary>
    /// Parent group id
    /// </summary>
    [JsonPropertyName("parentId")]
    public int? ParentId { get; set; }
   
    /// <summary>
    /// Group creation date
    /// </summary>
    [JsonPropertyName("creationDate")]
    public ParamsDto<DateTime>? Created { get; set; }

    /// <summary>
    /// Number of hosts in group
    /// </summary>
    [JsonPropertyName("hostsNum")]
    public int? HostsNumber { get; set; }

    /// <summary>
    /// Number of child groups in group
    /// </summary>
    [JsonPropertyName("childGroupsNum")]
    public int? ChildGroupsNumber { get; set; }

    /// <summary>
    /// Full group name
    /// </summary>
    [JsonPropertyName("grp_full_name")]
    public string FullName { get; set; }

    /// <summary>
    /// Group level
    /// </summary>
    [JsonPropertyName("level")]
    public int? Level { get; set; }

    /// <summary>
    /// Secondary server display name
    /// </summary>
    [JsonPropertyName("KLSRVH_SRV_DN")]
    public string? SecondaryServerDisplayName { get; set; }

    /// <summary>
    /// Virtual server id
    /// </summary>
    [JsonPropertyName("KLVSRV_ID")]
    public int? VirtualServerId { get; set; }

    /// <summary>
    /// Virtual server display name
    /// </summary>
    [JsonPropertyName("KLVSRV_DN")]
    public string? VirtualServerDisplayName { get; set; }
}
