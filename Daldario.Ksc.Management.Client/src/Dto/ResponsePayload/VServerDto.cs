namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

using System.Text.Json.Serialization;

/// <summary>
/// Wire form of a virtual server using the server's KLVSRV_ field names.
/// </summary>
public class VServerDto : KscErrorDto
{
    /// <summary>
    /// Virtual server id
    /// </summary>
    [JsonPropertyName("KLVSRV_ID")]
    public int Id { get; set; }

    /// <summary>
    /// Virtual server uid
    /// </summary>
    [JsonPropertyName("KLVSRV_UID")]
    public string Uid { get; set; }

    /// <summary>
    /// Virtual server name
    /// </summary>
    [JsonPropertyName("KLVSRV_DN")]
    public string Name { get; set; }

    /// <summary>
    /// Is virtual server enabled
    /// </summary>
    [JsonPropertyName("KLVSRV_ENABLED")]
    public bool Enabled { get; set; }

    /// <summary>
    /// Parent group id
    /// </summary>
    [JsonPropertyName("KLVSRV_GRP")]
    public int ParentGroupId { get; set; }

    /// <summary>
    /// Host uid
    /// </summary>
    [JsonPropertyName("KLVSRV_HST_UID")]
    public string HostUid { get; set; }

    /// <summary>
    /// Is license check enabled
    /// </summary>
    [JsonPropertyName("KLVSRV_LIC_ENABLED")]
    public bool LicensingEnabled { get; set; }

    /// <summary>
    /// Managed devices group id in admin server
    /// </summary>
    [JsonPropertyName("KLVSRV_GROUPS")]
    public int ManagedDevicesGroupId { get; set; }

    /// <summary>
    /// Super servers group id in admin server
    /// </summary>
    [JsonPropertyName("KLVSRV_SUPER")]
    public int SuperServerGroupId { get; set; }

    /// <summary>
    /// Unnassigned computers group id in admin server
    /// </summary>
    [JsonPropertyName("KLVSRV_UNASSIGNED")]
    public int UnnassignedComputersGroupId { get; set; }
}
