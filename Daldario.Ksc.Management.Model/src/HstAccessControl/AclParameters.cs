using System.Collections.Generic;

namespace Daldario.Ksc.Management.Model.HstAccessControl;

/// <summary>
/// Access control list parameters.
/// </summary>
public class AclParameters
{
    /// <summary>
    /// Allowed permissions.
    /// </summary>
    public List<AclPermissions>? Allowed { get; set; }

    /// <summary>
    /// Denied permissions.
    /// </summary>
    public List<AclPermissions>? Denied { get; set; }

    /// <summary>
    /// The roles of users.
    /// </summary>
    public List<AclRoles>? Roles { get; set; }
}
