namespace Daldario.Ksc.Management.Client.Model.HstAccessControl;

using System.Collections.Generic;

/// <summary>
/// Access-control list for a virtual server; allow and deny entries are kept in separate lists,
/// each keyed by account.
/// </summary>
public class AclParameters
{
    /// <summary>
    /// List of allowed permissions for individual users, user groups and roles
    /// </summary>
    public List<AclPermissions> Allowed { get; set; }

    /// <summary>
    /// List of denied permissions for individual users, user groups and roles
    /// </summary>
    public List<AclPermissions> Denied { get; set; }

    /// <summary>
    /// List of roles
    /// </summary>
    public List<AclRoles> Roles { get; set; }
}

/// <summary>
/// One account's allowed or denied permission set together with its protection flags.
/// </summary>
public class AclPermissions
{
    /// <summary>
    /// User, user group or role identifier
    /// </summary>
    public AclAccount Account { get; set; }

    /// <summary>
    /// Permissions could be erased
    /// </summary>
    public bool Inerasable { get; set; }

    /// <summary>
    /// Permissions could not be changed by admins with rights less or equal than sender
    /// </summary>
    public bool ReadOnly { get; set; }

    /// <summary>
    /// List of permissions
    /// </summary>
    public AclPermission[] Permissions { get; set; }
}

/// <summary>
/// Opaque wrapper around the role string the server uses.
/// </summary>
public class AclRole
{
    private readonly string _role;

    private AclRole(string role)
    {
        _role = role;
    }

    public static AclRole FromString(string role)
    {
        return new AclRole(role);
    }

    public string AsString()
    {
        return _role;
    }
}

/// <summary>
/// Role assignments for a single account, carrying the same protection flags as AclPermissions.
/// </summary>
public class AclRoles
{
    /// <summary>
    /// User, user group or role identifier
    /// </summary>
    public AclAccount Account { get; set; }

    /// <summary>
    /// Roles could be erased
    /// </summary>
    public bool Inerasable { get; set; }

    /// <summary>
    /// Roles could not be changed by admins with rights less or equal than sender
    /// </summary>
    public bool ReadOnly { get; set; }

    /// <summary>
    /// List of roles
    /// </summary>
    public AclRole[] Roles { get; set; }
}

/// <summary>
/// Identifies an account in several ways; which fields are filled depends on the kind of account.
/// </summary>
public class AclAccount
{
    /// <summary>
    /// User, user group or role display name
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    /// User, user group or role id
    /// </summary>
    public string Id { get; set; }

    /// <summary>
    /// User, user group or role KSC internal user id
    /// </summary>
    public int? KscInternalUserId { get; set; }

    /// <summary>
    /// User, user group or role KSC unix group id
    /// </summary>
    public int? KscUnixGid { get; set; }

    /// <summary>
    /// User, user group or role KSC unix user id
    /// </summary>
    public int? KscUnixUid { get; set; }

    /// <summary>
    /// User, user group or role user principal name
    /// </summary>
    public string UserPrincipalName { get; set; }

    /// <summary>
    /// User, user group or role objectGUID
    /// </summary>
    public string ObjectGuid { get; set; }
}
