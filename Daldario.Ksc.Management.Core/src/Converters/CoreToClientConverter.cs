using Daldario.Ksc.Management.Client.Model.KscGroups;
using Daldario.Ksc.Management.Client.Model.User;
using Daldario.Ksc.Management.Client.Model.VServer;
using Daldario.Ksc.Management.Model.HstAccessControl;
using System;
using System.Linq;

namespace Daldario.Ksc.Management.Core.Converters
{
    /// <summary>
    /// The converter from Core to Client models
    /// </summary>
    public static class CoreToClientConverter
    {
        /// <summary>
        /// Converts core user id into the client one
        /// </summary>
        /// <param name="userId">core user id</param>
        /// <returns>client user id</returns>
        public static UserId ToClientUserId(this Model.User.UserId userId) =>
            UserId.FromInt(userId.AsInt());

        /// <summary>
        /// Converts core create user info into the client one
        /// </summary>
        /// <param name="userInfo">core user info</param>
        /// <returns>client user info</returns>
        public static CreateUserInfo ToClientCreateUserInfo(this Model.User.CreateUserInfo userInfo) =>
            new(userInfo.UserName, userInfo.Password)
            {
                Enabled = userInfo.Enabled,
                FullName = userInfo.FullName,
                Description = userInfo.Description,
                Email = userInfo.Email,
                Phone = userInfo.Phone,
                Uis = userInfo.Uis,
            };

        /// <summary>
        /// Converts core VServer id into the client one
        /// </summary>
        /// <param name="vServerId">core VServer id</param>
        /// <returns>client VServer id</returns>
        public static VirtualServerId ToClientModel(this Model.VServer.VirtualServerId vServerId) =>
            VirtualServerId.FromInt(vServerId.AsInt());

        /// <summary>
        /// Converts core KSC group id into the client one
        /// </summary>
        /// <param name="kscGroupId">core KSC group id</param>
        /// <returns>client KSC group id</returns>
        public static KscGroupId ToClientKscGroupId(this Model.KscGroups.KscGroupId kscGroupId) =>
            KscGroupId.FromInt(kscGroupId.AsInt());

        /// <summary>
        /// Create client <see cref="AclParameters"/> from <see cref="AclParameters"/>
        /// </summary>
        /// <param name="aclParameters">core <see cref="AclParameters"/> </param>
        /// <returns>client <see cref="AclParameters"/> </returns>
        public static Client.Model.HstAccessControl.AclParameters ToClientAclParameters(this AclParameters aclParameters) => new()
        {
            Allowed = aclParameters.Allowed?.Select(model => model.ToClientAclPermissions()).ToList(),
            Denied = aclParameters.Denied?.Select(model => model.ToClientAclPermissions()).ToList(),
            Roles = aclParameters.Roles?.Select(model => model.ToClientAclRoles()).ToList(),
        };

        /// <summary>
        /// Reverse of ToAclRoles. Roles are rebuilt from their string form, so only a string that
        /// the client AclRole.FromString accepts survives the trip back. Account and Roles must be
        /// non-null here as well.
        /// </summary>
        private static Client.Model.HstAccessControl.AclRoles ToClientAclRoles(this AclRoles aclRoles) => new()
        {
            Account = aclRoles.Account.ToClientAclAccount(),
            Inerasable = aclRoles.Inerasable,
            ReadOnly = aclRoles.ReadOnly,
            Roles = aclRoles.Roles.Select(model => Client.Model.HstAccessControl.AclRole.FromString(model.AsString())).ToArray(),
        };

        /// <summary>
        /// Reverse of ToAclPermissions, used for both the Allowed and Denied lists. The fields must
        /// match the core-to-client field set so that an ACL can be read, edited and written back
        /// without loss.
        /// </summary>
        private static Client.Model.HstAccessControl.AclPermissions ToClientAclPermissions(this AclPermissions aclPermissions) => new()
        {
            Account = aclPermissions.Account.ToClientAclAccount(),
            Inerasable = aclPermissions.Inerasable,
            ReadOnly = aclPermissions.ReadOnly,
            Permissions = aclPermissions.Permissions.Select(model => model.ToClientAclPermission()).ToArray(),

        };

        /// <summary>
        /// Must copy the same fields as ToAclPermission in the other direction; OperationMask and
        /// Version are passed through unchanged, with no range check.
        /// </summary>
        private static Client.Model.HstAccessControl.AclPermission ToClientAclPermission(this AclPermission aclPermission) => new()
        {
            Name = aclPermission.Name,
            Type = aclPermission.Type,
            DisplayName = aclPermission.DisplayName,
            Description = aclPermission.Description,
            Product = aclPermission.Product,
            OperationMask = aclPermission.OperationMask,
            Version = aclPermission.Version,
        };

        /// <summary>
        /// Must mirror ToAclAccount field for field, or account identity is dropped when ACL
        /// parameters are sent back to the server.
        /// </summary>
        private static Client.Model.HstAccessControl.AclAccount ToClientAclAccount(this AclAccount aclAccount) => new()
        {
            Id = aclAccount.Id,
            DisplayName = aclAccount.DisplayName,
            KscInternalUserId = aclAccount.KscInternalUserId,
            KscUnixGid = aclAccount.KscUnixGid,
            KscUnixUid = aclAccount.KscUnixUid,
            UserPrincipalName = aclAccount.UserPrincipalName,
            ObjectGuid = aclAccount.ObjectGuid,
        };

        /// <summary>
        /// Convert core <see cref="Model.RemoveGroupOptions"/> to client <see cref="Client.RemoveGroupOptions"/>
        /// </summary>
        /// <param name="option">core <see cref="Model.RemoveGroupOptions"/></param>
        /// <returns>client <see cref="Client.RemoveGroupOptions"/></returns>
        public static Client.RemoveGroupOptions ToClientRemoveGroupOptions(this Model.RemoveGroupOptions option)
        {
            // The mapping is by name, not by numeric value, so the two enums may number their
            // members differently. A member added to the core enum without a matching arm here
            // falls to the default arm and throws at run time, not at compile time.
            return option switch
            {
                Model.RemoveGroupOptions.Normal => Client.RemoveGroupOptions.EmptyOnly,
                Model.RemoveGroupOptions.Recursive => Client.RemoveGroupOptions.WithSubgroups,
                Model.RemoveGroupOptions.EraseNetworkComponents => Client.RemoveGroupOptions.WithHosts,
                _ => throw new Exception("Unexpected enum value"),
            };
        }
    }
}
