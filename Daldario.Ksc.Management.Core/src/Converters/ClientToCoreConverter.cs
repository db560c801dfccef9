using System.Linq;
using Daldario.Ksc.Management.Client.Model.KscGroups;
using Daldario.Ksc.Management.Model.HstAccessControl;
using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Ksc.Management.Model.User;
using Daldario.Ksc.Management.Model.VServer;
using KscHstAccessControl = Daldario.Ksc.Management.Client.Model.HstAccessControl;
using KscUser = Daldario.Ksc.Management.Client.Model.User;

namespace Daldario.Ksc.Management.Core.Converters
{
    /// <summary>
    /// The converter from Client to Core models
    /// </summary>
    public static class ClientToCoreConverter
    {
        /// <summary>
        /// Convert ksc virtual server to core virtual server
        /// </summary>
        /// <param name="virtualServer">ksc virtual server</param>
        /// <returns>core virtual server</returns>
        public static VirtualServer ToVirtualServer(this Client.Model.VServer.VirtualServer virtualServer)
           => new(virtualServer.Id, virtualServer.Uid, virtualServer.Name, virtualServer.ParentGroupId);


        /// <summary>
        ///  Convert ksc virtual servers to core virtual servers
        /// </summary>
        /// <param name="virtualServerList">ksc virtual server list</param>
        /// <returns>core virtual server list</returns>
        public static VirtualServer[] ToVirtualServerList(this Client.Model.VServer.VirtualServer[] virtualServerList)
            => (from x in virtualServerList select x.ToVirtualServer()).ToArray();

        /// <summary>
        /// Convert ksc users to core users
        /// </summary>
        /// <param name="users">array of ksc users</param>
        /// <returns>array of core users</returns>
        public static User[] ToUsers(this KscUser.User[] users) => users.Select(u => u.ToUser()).ToArray();

        /// <summary>
        /// Convert one ksc user to core user
        /// </summary>
        /// <param name="user">ksc user</param>
        /// <returns>core user</returns>
        public static User ToUser(this KscUser.User user) => new()
        {
            Id = user.Id,
            Name = user.Name,
            Enabled = user.Enabled,
            FullName = user.FullName,
            Description = user.Description,
            Email = user.Email,
            Phone = user.Phone,
            Uis = user.Uis,
        };

        /// <summary>
        /// Convert client <see cref="KscGroup"/> to ksc <see cref="Model.KscGroups.KscGroup"/>
        /// </summary>
        /// <param name="groups">client <see cref="KscGroup"/> </param>
        /// <returns>ksc <see cref="Model.KscGroups.KscGroup"/></returns>
        public static Model.KscGroups.KscGroup[] ToKscGroups(this Client.Model.KscGroups.KscGroup[] groups)
            => groups.Select(g => g.ToKscGroup()).ToArray();

        /// <summary>
        /// Convert client <see cref="KscGroup"/> to ksc <see cref="Model.KscGroups.KscGroup"/>
        /// </summary>
        /// <param name="group">client <see cref="KscGroup"/> </param>
        /// <returns>ksc <see cref="Model.KscGroups.KscGroup"/></returns>
        public static Model.KscGroups.KscGroup ToKscGroup(this Client.Model.KscGroups.KscGroup group) => new()
        {
            Id = group.Id,
            Name = group.Name,
            VirtualServerDisplayName = group.VirtualServerDisplayName,
            ParentId = group.ParentId,
            ChildGroupsNumber = group.ChildGroupsNumber,
            Level = group.Level,
            HostsNumber = group.HostsNumber,
            SecondaryServerDisplayName = group.SecondaryServerDisplayName,
            Created = group.Created,
            VirtualServerId = group.VirtualServerId,
            Groups = group.Groups?.ToKscGroups(),
            FullName = group.FullName,
        };

        /// <summary>
        /// Create core <see cref="AclParameters"/> from <see cref="KscHstAccessControl.AclParameters"/>
        /// </summary>
        /// <param name="aclParameters">client <see cref="KscHstAccessControl.AclParameters"/> </param>
        /// <returns>core <see cref="AclParameters"/> </returns>
        public static AclParameters ToAclParameters(this KscHstAccessControl.AclParameters aclParameters) => new()
        {
            Allowed = aclParameters.Allowed?.Select(model => model.ToAclPermissions()).ToList(),
            Denied = aclParameters.Denied?.Select(model => model.ToAclPermissions()).ToList(),
            Roles = aclParameters.Roles?.Select(model => model.ToAclRoles()).ToList(),
        };

        /// <summary>
        /// Maps one client role entry to core. Unlike the Allowed, Denied and Roles lists in
        /// ToAclParameters, Account and Roles are not null-guarded here, so both must be set or the
        /// call throws. Each role is passed through its string form, so any role string the client
        /// returns becomes a core AclRole by name, with no shared type between the layers.
        /// </summary>
        private static AclRoles ToAclRoles(this KscHstAccessControl.AclRoles aclRoles) => new()
        {
            Account = aclRoles.Account.ToAclAccount(),
            Inerasable = aclRoles.Inerasable,
            ReadOnly = aclRoles.ReadOnly,
            Roles = aclRoles.Roles.Select(model => AclRole.FromString(model.AsString())).ToArray(),
        };

        /// <summary>
        /// Maps one allowed or denied entry to core. Account and Permissions must be non-null; an
        /// empty Permissions array gives an empty array, not null. The ToAclParameters caller sends
        /// both the Allowed and Denied lists through this same mapping, so a change here affects
        /// both.
        /// </summary>
        private static AclPermissions ToAclPermissions(this KscHstAccessControl.AclPermissions aclPermissions) => new()
        {
            Account = aclPermissions.Account.ToAclAccount(),
            ReadOnly = aclPermissions.ReadOnly,
            Inerasable = aclPermissions.Inerasable,
            Permissions = aclPermissions.Permissions.Select(model => model.ToAclPermission()).ToArray(),
        };

        /// <summary>
        /// Copies every field one for one, with no checks and no defaults. A field added to the
        /// client permission is dropped unless it is also added here and in the reverse mapping in
        /// CoreToClientConverter, which must stay in step for a read-modify-write round trip to
        /// keep its values.
        /// </summary>
        private static AclPermission ToAclPermission(this KscHstAccessControl.AclPermission aclPermission) => new()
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
        /// Copies the account identity fields as they are, so null values stay null. Like the
        /// permission mapping, it must list the same fields as ToClientAclAccount, or a field read
        /// from the server will be lost when the ACL is written back.
        /// </summary>
        private static AclAccount ToAclAccount(this KscHstAccessControl.AclAccount aclAccount) => new()
        {
            Id = aclAccount.Id,
            DisplayName = aclAccount.DisplayName,
            KscInternalUserId = aclAccount.KscInternalUserId,
            KscUnixGid = aclAccount.KscUnixGid,
            KscUnixUid = aclAccount.KscUnixUid,
            UserPrincipalName = aclAccount.UserPrincipalName,
            ObjectGuid = aclAccount.ObjectGuid,
        };
    }
}
