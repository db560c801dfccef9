namespace Daldario.Ksc.Management.Model.HstAccessControl;

/// <summary>
/// User roles.
/// </summary>
public class AclRoles
{
    /// <summary>
    /// User account.
    /// </summary>
    public AclAccount? Account { get; set; }

    /// <summary>
    /// The role cannot be deleted.
    /// </summary>
    public bool Inerasable { get; set; }

    /// <summary>
    /// Read only role.
    /// </summary>
    public bool ReadOnly { get; set; }

    /// <summary>
    /// Roles array.
    /// </summary>
    public AclRole[]? Roles { get; set; }
}
