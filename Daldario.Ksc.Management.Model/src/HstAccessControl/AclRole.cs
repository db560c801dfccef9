namespace Daldario.Ksc.Management.Model.HstAccessControl;

/// <summary>
/// Predefined roles.
/// </summary>
public class AclRole
{
    private readonly string _role;
    /// <summary>
    /// Equals is not overridden, so two roles with the same string are different objects. Compare
    /// roles by AsString(), for example against RoleConstants.MainAdministrator.
    /// </summary>
    private AclRole(string role) => _role = role;

    /// <summary>
    /// Instantiate instance of <see cref="AclRole"/> from string.
    /// </summary>
    /// <param name="role">String</param>
    /// <returns><see cref="AclRole"/></returns>
    public static AclRole FromString(string role) => new AclRole(role);

    /// <summary>
    /// Cast role to string representation.
    /// </summary>
    /// <returns>String representation.</returns>
    public string AsString() => _role;
}
