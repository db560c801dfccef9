namespace Daldario.Ksc.Management.Model.HstAccessControl;

/// <summary>
/// User permissions.
/// </summary>
public class AclPermissions
{
    /// <summary>
    /// User account.
    /// </summary>
    public AclAccount? Account { get; set; }

    /// <summary>
    /// The rule cannot be removed or changed.
    /// </summary>
    public bool Inerasable { get; set; }

    /// <summary>
    /// Read only rule.
    /// </summary>
    public bool ReadOnly { get; set; }

    /// <summary>
    /// Permissions.
    /// </summary>
    public AclPermission[]? Permissions { get; set; }
}
