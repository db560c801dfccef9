namespace Daldario.Ksc.Management.Model.HstAccessControl;

/// <summary>
/// Hst access control roles constants typed as string representation.
/// </summary>
public static class RoleConstants
{
    /// <summary>
    /// Main administrator role. Full access to KSC server.
    /// </summary>
    public static string MainAdministrator => "18ba84ff-034a-4bb6-98f8-fbbbb8b517e2";
}
