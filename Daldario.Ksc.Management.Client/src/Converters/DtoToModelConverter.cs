/*
 * Extension methods turn deserialized KSC response DTOs into the client's model types. The
 * collection converters for virtual servers, users and groups treat a null input as an empty array
 * and drop entries that come out null, while the single-item converters copy fields one by one.
 * Group conversion recurses into child groups, and ACL conversion descends from parameters to
 * permission or role entries, then to accounts and individual permissions.
 */
using System.Collections.Generic;
using System.Linq;
using Daldario.Ksc.Management.Client.Dto.Common;
using Daldario.Ksc.Management.Client.Dto.Common.HstAccessControl;
using Daldario.Ksc.Management.Client.Dto.ResponsePayload;
using Daldario.Ksc.Management.Client.Model;
using Daldario.Ksc.Management.Client.Model.HstAccessControl;
using Daldario.Ksc.Management.Client.Model.KscGroups;
using Daldario.Ksc.Management.Client.Model.User;
using Daldario.Ksc.Management.Client.Model.VServer;
using AclAccount = Daldario.Ksc.Management.Client.Model.HstAccessControl.AclAccount;
using AclParameters = Daldario.Ksc.Management.Client.Model.HstAccessControl.AclParameters;
using AclPermission = Daldario.Ksc.Management.Client.Model.HstAccessControl.AclPermission;
using AclPermissions = Daldario.Ksc.Management.Client.Model.HstAccessControl.AclPermissions;
using AclRole = Daldario.Ksc.Management.Client.Model.HstAccessControl.AclRole;
using AclRoles = Daldario.Ksc.Management.Client.Model.HstAccessControl.AclRoles;
using KscGroup = Daldario.Ksc.Management.Client.Model.KscGroups.KscGroup;

namespace Daldario.Ksc.Management.Client.Converters;

static class DtoToModelConverter
{
    /// <summary>
    /// A null DTO yields an empty array; each entry's Value is unwrapped, and entries without one
    /// are skipped rather than kept as null elements.
    /// </summary>
    internal static VirtualServer[] ToVirtualServers(this VServersDto? vservers)
    {
        return vservers?.ReturnValue
            .Select(vServer => vServer.Value?.ToVirtualServer())
            .Where(vServer => vServer != null)
            .ToArray() ?? new VirtualServer[0];
    }

    internal static VirtualServer ToVirtualServer(this VServerDto vserver)
    {
        return new VirtualServer
        {
            Id = vserver.Id,
            Uid = vserver.Uid,
            Name = vserver.Name,
            Enabled = vserver.Enabled,
            HostUid = vserver.HostUid,
            LicensingEnabled = vserver.LicensingEnabled,
            ParentGroupId = vserver.ParentGroupId,
            SuperServerGroupId = vserver.SuperServerGroupId,
            ManagedDevicesGroupId = vserver.ManagedDevicesGroupId,
            UnnassignedComputersGroupId = vserver.UnnassignedComputersGroupId,
        };
    }

    /// <summary>
    /// Same pattern as virtual servers: a null input gives an empty array, and parameter entries
    /// whose Value is null are dropped.
    /// </summary>
    internal static User[] ToUsers(this ReturnValueDto<IList<ParamsDto<UserAttributesDto>>>? users)
    {
        return users?.ReturnValue
            .Select(user => user.Value?.ToUser())
            .Where(user => user != null)
            .ToArray() ?? new User[0];
    }

    static User? ToUser(this UserAttributesDto userDto)
    {
        return new User
        {
            Id = userDto.Id,
            Name = userDto.Name,
            Password = userDto.Password,
            Enabled = userDto.Enabled,
            FullName = userDto.FullName,
            Description = userDto.Description,
            Email = userDto.Email,
            Phone = userDto.Phone,
            Uis = userDto.IsUis
        };
    }

    /// <summary>
    /// Null elements map to null and are then filtered out, so the result holds no nulls; a null
    /// sequence gives an empty array.
    /// </summary>
    internal static KscGroup[] ToKscGroups(this IEnumerable<KscGroupDto>? groupsDto)
    {
        return groupsDto?.Select(dto =>
        {
            if (dto == null)
            {
                return null;
            }

            return dto.ToKscGroup();
        })
            .Where(group => group != null)
            .ToArray() ?? new KscGroup[0];
    }

    /// <summary>
    /// Child groups convert through ToKscGroups, so a nested tree is converted depth-first; a null
    /// child list stays null rather than becoming an empty array. Created is unwrapped from its DTO
    /// wrapper and stays null when absent.
    /// </summary>
    internal static KscGroup ToKscGroup(this KscGroupDto groupDto)
    {
        return new KscGroup
        {
            Id = groupDto.Id,
            Name = groupDto.Name,
            Groups = groupDto.Groups?.ToKscGroups(),
            ParentId = groupDto.ParentId,
            Created = groupDto.Created?.Value,
            HostsNumber = groupDto.HostsNumber,
            ChildGroupsNumber = groupDto.ChildGroupsNumber,
            FullName = groupDto.FullName,
            Level = groupDto.Level,
            SecondaryServerDisplayName = groupDto.SecondaryServerDisplayName,
            VirtualServerId =  groupDto.VirtualServerId,
            VirtualServerDisplayName = groupDto.VirtualServerDisplayName
        };
    }

    internal static ActionState ToActionState(this ActionStateDto actionStateDto)
    {
        return new ActionState
        {
            Finalized = actionStateDto.Finalized,
            NextCheckDelay = actionStateDto.NextCheckDelay,
            StateCode = actionStateDto.StateCode,
            Succeded = actionStateDto.Succeded
        };
    }

    /// <summary>
    /// Each of the three lists stays null when its DTO list is null and is empty when the DTO list
    /// is empty; entries are unwrapped through Value without any null filtering.
    /// </summary>
    internal static AclParameters ToAclParameters(this AclParametersDto aclParametersDto) =>
        new()
        {
            Allowed = aclParametersDto.Allowed?.Select(dto => dto.Value.ToAclPermissions())
                .ToList(),
            Denied = aclParametersDto.Denied?.Select(dto => dto.Value.ToAclPermissions())
                .ToList(),
            Roles = aclParametersDto.Roles?.Select(dto => dto.Value.ToAclRoles())
                .ToList()
        };

    /// <summary>
    /// Role names are parsed with AclRole.FromString, giving one model role per string in the same
    /// order.
    /// </summary>
    static AclRoles ToAclRoles(this AclRolesDto aclRolesDto) =>
        new()
        {
            Account = aclRolesDto.Account.Value.ToAclAccount(),
            Inerasable = aclRolesDto.Inerasable,
            ReadOnly = aclRolesDto.ReadOnly,
            Roles = aclRolesDto.Roles.Select(AclRole.FromString)
                .ToArray()
        };

    /// <summary>
    /// Each permission's Value is unwrapped; a missing Value becomes a null element in Permissions
    /// instead of being removed, unlike the collection converters above.
    /// </summary>
    static AclPermissions ToAclPermissions(this AclPermissionsDto aclPermissionsDto)
    {
        return new AclPermissions
        {
            Account = aclPermissionsDto.Account.Value.ToAclAccount(),
            Inerasable = aclPermissionsDto.Inerasable,
            ReadOnly = aclPermissionsDto.ReadOnly,
            Permissions = aclPermissionsDto.Permissions.Select(p => p.Value?.ToAclPermission()).ToArray()
        };
    }

    static AclPermission ToAclPermission(this AclPermissionDto aclPermissionDto)
    {
        // The permission data is expected to hold at most one entry: SingleOrDefault throws if
        // there are two or more. When the data is missing or empty, the fields read from it come
        // out null and OperationMask falls back to 0. Otherwise the entry's key becomes the
        // permission name, and the product, mask and version come from its wrapped value.
        var valuesDict =  aclPermissionDto.AclPermissionData?.Value?.SingleOrDefault();

        return new AclPermission
        {
            Name = valuesDict?.Key,
            Product = valuesDict?.Value?.Value?.Product,
            DisplayName = aclPermissionDto.DisplayName,
            OperationMask = valuesDict?.Value?.Value?.OperationMask ?? 0,
            Type = aclPermissionDto.Type,
            Version = valuesDict?.Value?.Value?.Version,
            Description = aclPermissionDto.Description
        };
    }

    static AclAccount ToAclAccount(this AclAccountDto aclAccountDto)
    {
        return new AclAccount
        {
            DisplayName = aclAccountDto.DisplayName,
            KscInternalUserId = aclAccountDto.KscInternalUserId,
            KscUnixGid = aclAccountDto.KscUnixGid,
            KscUnixUid = aclAccountDto.KscUnixUid,
            UserPrincipalName = aclAccountDto.UserPrincipalName,
            Id = aclAccountDto.Id,
            ObjectGuid = aclAccountDto.ObjectGuid
        };
    }
}
