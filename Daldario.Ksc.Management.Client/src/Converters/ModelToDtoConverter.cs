/*
 * Converts access-control models into the DTO shapes the client serialises. ToAclParametersDto is
 * the one internal entry point, and it fans out to private extension methods for role entries,
 * permission entries, single permissions and accounts. Every nested object is wrapped in a
 * ParamsDto whose Type is "params", so the output has one wrapper per level. No state is kept, and
 * each call builds new objects.
 */
using Daldario.Ksc.Management.Client.Dto.Common;
using Daldario.Ksc.Management.Client.Dto.Common.HstAccessControl;
using Daldario.Ksc.Management.Client.Model.HstAccessControl;
using System.Collections.Generic;
using System.Linq;

namespace Daldario.Ksc.Management.Client.Converters
{
    public static class ModelToDtoConverter
    {
        /// <summary>
        /// Null Allowed, Denied or Roles collections stay null in the result because of the
        /// null-conditional operator. An empty collection becomes an empty array, and entry order
        /// is kept.
        /// </summary>
        internal static AclParametersDto ToAclParametersDto(this AclParameters aclParameters)
        {
            return new AclParametersDto
            {
                Allowed = aclParameters.Allowed?.Select(model => new ParamsDto <AclPermissionsDto>
                    {
                        Type = "params",
                        Value = model.ToAclPermissionsDto()
                    }).ToArray(),

                Denied = aclParameters.Denied?.Select(model => new ParamsDto<AclPermissionsDto>
                {
                    Type = "params",
                    Value = model.ToAclPermissionsDto()
                }).ToArray(),

                Roles = aclParameters.Roles?.Select(model => new ParamsDto<AclRolesDto>
                {
                    Type = "params",
                    Value = model.ToAclRolesDto()
                }).ToArray()
            };
        }

        /// <summary>
        /// Inerasable and ReadOnly are copied from the model, as for permission entries.
        /// </summary>
        private static AclRolesDto ToAclRolesDto(this AclRoles aclRoles)
        {
            // Account and Roles are read without null checks. A null Account throws inside
            // ToAclAccountDto, and a null Roles throws from Select. Each role is turned into a
            // string with AsString, not wrapped in ParamsDto.
            return new AclRolesDto
            {
                Account = new ParamsDto<AclAccountDto>
                {
                    Type = "params",
                    Value = aclRoles.Account.ToAclAccountDto()
                },

                Inerasable = aclRoles.Inerasable,

                ReadOnly = aclRoles.ReadOnly,

                Roles = aclRoles.Roles.Select(model => model.AsString()).ToArray()
            };
        }

        /// <summary>
        /// Account and Permissions are not null-checked here either. Each permission gets its own
        /// "params" wrapper around the ToAclPermissionDto result.
        /// </summary>
        private static AclPermissionsDto ToAclPermissionsDto(this AclPermissions aclPermissions)
        {
            return new AclPermissionsDto
            {
                Account = new ParamsDto<AclAccountDto>
                {
                    Type = "params",
                    Value = aclPermissions.Account.ToAclAccountDto()
                },

                Inerasable = aclPermissions.Inerasable,

                ReadOnly = aclPermissions.ReadOnly,

                Permissions = aclPermissions.Permissions.Select(model => new ParamsDto<AclPermissionDto>
                {
                    Type = "params",
                    Value = model.ToAclPermissionDto()
                }).ToArray()
            };
        }

        /// <summary>
        /// Each permission becomes a one-entry dictionary keyed by its Name. For example, Name "x"
        /// gives {"x": {Type "params", Value {Product, OperationMask, Version}}}. A null Name
        /// throws from the dictionary indexer.
        /// </summary>
        private static AclPermissionDto ToAclPermissionDto(this AclPermission aclPermission)
        {
            return new AclPermissionDto
            {
                Type = aclPermission.Type,

                DisplayName = aclPermission.DisplayName,

                Description = aclPermission.Description,

                AclPermissionData = new ParamsDto<Dictionary<string, ParamsDto<AclPermissionDataDto>>>
                {
                    Type = "params",
                    Value = new Dictionary<string, ParamsDto<AclPermissionDataDto>>
                    {
                        [aclPermission.Name] = new ParamsDto<AclPermissionDataDto>
                        {
                            Type = "params",
                            Value = new AclPermissionDataDto
                            {
                                Product = aclPermission.Product,

                                OperationMask = aclPermission.OperationMask,

                                Version = aclPermission.Version
                            }
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Copies the account identity fields one to one. Both role and permission entries use this
        /// mapper, so any change shows up in both.
        /// </summary>
        private static AclAccountDto ToAclAccountDto(this AclAccount aclAccount)
        {
            return new AclAccountDto
            {
                DisplayName = aclAccount.DisplayName,

                KscInternalUserId = aclAccount.KscInternalUserId,

                KscUnixGid = aclAccount.KscUnixGid,

                KscUnixUid = aclAccount.KscUnixUid,

                UserPrincipalName = aclAccount.UserPrincipalName,

                Id = aclAccount.Id,

                ObjectGuid = aclAccount.ObjectGuid
            };
        }
    }
}
