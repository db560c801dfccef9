namespace Daldario.Ksc.Management.Model.HstAccessControl;

/// <summary>
/// An account can be identified in several ways (SID, Unix ids, internal id, directory name or
/// GUID). Fields that don't apply stay null.
/// </summary>
public class AclAccount
{
    /// <summary>
    /// Display name.
    /// </summary>
    public string? DisplayName { get; set; }

    /// <summary>
    /// Windows security identifier.
    /// </summary>
    public string? Id { get; set; }

    /// <summary>
    /// Gid under UNIX OS (String formatted numeric encoding).
    /// </summary>
    public int? KscUnixGid { get; set; }

    /// <summary>
    /// Uid under UNIX OS (String formatted numeric encoding).
    /// </summary>
    public int? KscUnixUid { get; set; }

    /// <summary>
    /// KSC Server user account.
    /// </summary>
    public int? KscInternalUserId { get; set; }

    /// <summary>
    /// Active directory user name.
    /// </summary>
    public string? UserPrincipalName { get; set; }

    /// <summary>
    /// Active directory object identifier.
    /// </summary>
    public string? ObjectGuid { get; set; }
}
