/*
 * Decides whether the logged-in user holds a set of required privileges on the inventory root
 * folder. It reads the server's role list from the authorization manager and the user's effective
 * role ids on the root folder, each through a single-object property filter. It then collects the
 * privileges of every effective role into one set and logs a warning for each required privilege
 * that is not in that set.
 */
using Daldario.VIIS.Logging;
using VimApi;
using VmWareConnector;

namespace Daldario.Virtualization.VmWare.Extensions;

public static class AuthorizationExtensions
{
    public static bool HasEnoughPrivilegesOnEntity(
        this IVimConnector client, string[] privileges, IComponentLogger logger)
    {
        logger.Debug($"Checking privileges on '{client.ServiceContent.rootFolder}'...");

        // Single throws if the retrieval returns no object or more than one, so this filter has to
        // yield exactly one result.
        var roleList = client.RetrievePropertiesAsync(GetAuthorizationPropertyFilterSpec(client.ServiceContent))
            .GetAwaiter().GetResult()
            .Select(r => r.GetPropSetValue<AuthorizationRole[]>("roleList"))
            .Single();

        var effectiveRoles = client.RetrievePropertiesAsync(GetEffectiveRolesPropertyFilterSpec(client.ServiceContent))
            .GetAwaiter().GetResult()
            .Select(r => r.GetPropSetValue<int[]>("effectiveRole"))
            .Single();

        // A set, so a privilege granted by several roles is held only once.
        var privilegesHashSet = new HashSet<string>();

        foreach (var roleId in effectiveRoles)
        {
            var role = roleList.FirstOrDefault(x => x.roleId == roleId);

            // An effective role id with no match in the role list, or a role whose privilege array
            // is null, is logged and adds nothing.
            if (role?.privilege == null)
            {
                logger.Warn($"Role with id={roleId} cannot be found or has no privileges at all");
                continue;
            }

            foreach (var privilege in role.privilege)
            {
                privilegesHashSet.Add(privilege);
            }
        }

        // Except also drops repeated required names. For example, required {System.Read,
        // System.View} against granted {System.Read} leaves {System.View}, which is logged, and
        // the method returns false.
        var missingPrivileges = privileges.Except(privilegesHashSet).ToArray();

        foreach (var missingPrivilege in missingPrivileges)
        {
            logger.Warn($"The required privilege '{missingPrivilege}' is missing");
        }

        return missingPrivileges.Length == 0;
    }

    private static PropertyFilterSpec[] GetAuthorizationPropertyFilterSpec(ServiceContent serviceContent)
    {
        var propertyFilterSpec = new PropertyFilterSpec
        {
            objectSet = new[]
            {
                new ObjectSpec
                {
                    obj = serviceContent.authorizationManager, skip = true
                }
            },
            propSet = new[]
            {
                new PropertySpec
                {
                    // all = false limits the returned properties to the paths in pathSet.
                    type = "AuthorizationManager", all = false,
                    pathSet = new[] {"roleList"}
                }
            }
        };

        return new[] {propertyFilterSpec};
    }

    private static PropertyFilterSpec[] GetEffectiveRolesPropertyFilterSpec(ServiceContent serviceContent)
    {
        var propertyFilterSpec = new PropertyFilterSpec
        {
            objectSet = new[]
            {
                new ObjectSpec
                {
                    obj = serviceContent.rootFolder, skip = true
                }
            },
            propSet = new[]
            {
                new PropertySpec
                {
                    // effectiveRole is requested through the ManagedEntity type, which the root
                    // folder is.
                    type = "ManagedEntity", all = false,
                    pathSet = new[] {"effectiveRole"}
                }
            }
        };

        return new[] {propertyFilterSpec};
    }
}
