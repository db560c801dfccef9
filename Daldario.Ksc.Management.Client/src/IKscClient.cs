using System;
using System.Threading.Tasks;
using Daldario.Ksc.Management.Client.Model;
using Daldario.Ksc.Management.Client.Model.HstAccessControl;
using Daldario.Ksc.Management.Client.Model.KscGroups;
using Daldario.Ksc.Management.Client.Model.User;
using Daldario.Ksc.Management.Client.Model.VServer;

namespace Daldario.Ksc.Management.Client;

/// <summary>
/// Facade over the server's remote API, covering the session, virtual servers, users, groups and
/// access rights.
/// </summary>
public interface IKscClient : IDisposable
{
    #region ClientApi

    /// <summary>
    /// Authenticate the user with the given credentials and connect to KSC after that
    /// </summary>
    /// <param name="username">Username</param>
    /// <param name="password">Password</param>
    /// <param name="isInternal">Flag that indicates whether the user is an internal KSC user</param>
    /// <param name="vKscName">Virtual KSC name</param>
    Task Connect(string username, string password, bool isInternal, string? vKscName = null);

    /// <summary>
    /// Disconnect client
    /// </summary>
    Task Disconnect();

    /// <summary>
    /// Make a ping request to check is server is reachable
    /// </summary>
    Task Ping();

    /// <summary>
    /// Get action state by action id
    /// </summary>
    Task<ActionState> CheckActionState(ActionId actionId);

    /// <summary>
    /// Asynchronously wait action with given id to be finalized
    /// Check if the operation is finalized after each delay provided in ActionState.NextCheckDelay property. Until the operation is finalized, no exception is thrown
    /// In case of a closed ClientConnection and other communication problems, an exception is thrown.
    /// The exception ActionTimeoutException is thrown when the operation has not completed within the specified timeout.
    /// </summary>
    /// <param name="actionId">Action ID of the operation</param>
    /// <param name="timeout">Timeout; if not specified then default timeout would be applied (end of method)</param>
    /// <returns>An asynchronous task that returns a result of the operation upon successful completion</returns>
    Task<ActionState> WaitActionFinalized(ActionId actionId, TimeSpan? timeout = null);

    #endregion

    #region VServerApi

    /// <summary>
    /// Add a new virtual server in KSC with specified parameters
    /// </summary>
    /// <param name="displayName">Display name of Daldario Security Center's virtual administration server</param>
    /// <param name="parentGroupId">ID of server parent group</param>
    /// <returns>The added virtual server</returns>
    Task<VirtualServer> AddVServer(string displayName, KscGroupId parentGroupId);

    /// <summary>
    /// Remove a virtual server in KSC by id 
    /// This method launches virtual administration server uninstallation (asynchronous http API method). 
    /// To wait until virtual administration server is removed, use method WaitActionFinalized
    /// </summary>
    /// <param name="vServerId">Id of virtual server in KSC</param>
    /// <returns>Action id of launched virtual server uninstallation, to watch process via WaitActionFinalized method</returns>
    Task<ActionId> RemoveVServer(VirtualServerId vServerId);

    /// <summary>
    /// Get list of virtual servers existed in KSC
    /// </summary>
    /// <param name="parenGroupId">ID of server parent group</param>
    /// <returns>List of virtual servers</returns>
    Task<VirtualServer[]> GetVServers(KscGroupId parenGroupId);

    #endregion

    #region UserApi

    /// <summary>
    ///  Creates a new user, or returns an error if such a user already exists
    /// </summary>
    /// <param name="userInfo">New user information</param>
    Task<UserId> CreateUser(CreateUserInfo userInfo);

    /// <summary>
    /// Delete user
    /// </summary>
    /// <param name="userId">userId</param>
    Task DeleteUser(UserId userId);

    /// <summary>
    /// Get users
    /// </summary>
    /// <param name="userId">Null to get all users</param>
    /// <param name="vServerId">Virtual server id</param>
    /// <returns>Users</returns>
    Task<User[]> GetUsers(UserId? userId, VirtualServerId vServerId);

    #endregion
    
    #region Groups

    /// <summary>
    /// Add group with specified name into parent group, or if such a group already exists, return the ID of this group
    /// </summary>
    /// <param name="name">Name of the group</param>
    /// <param name="parentId">Parent group id</param>
    /// <returns>Id of group given name and parent group</returns>
    Task<KscGroupId> AddGroupOrGetId(string name, KscGroupId parentId);

    /// <summary>
    /// Get id of group with given name and parent group id
    /// </summary>
    /// <param name="name">Name of the group</param>
    /// <param name="parentId">Parend id</param>
    /// <returns>Id of group given name and parent group id</returns>
    Task<KscGroupId> GetGroupId(string name, KscGroupId parentId);

    /// <summary>
    /// Get group info ex
    /// </summary>
    /// <returns>Group information</returns>
    Task<KscGroup> GetGroupInfoEx(KscGroupId groupId);

    /// <summary>
    /// Get predefined root group id
    /// </summary>
    Task<KscGroupId> GetPredifinedRootGroupId();

    /// <summary>
    /// Remove the specified group on server
    /// </summary>
    /// <param name="groupId">Id of removing group</param>
    /// <param name="option">Specifies options for removal process. Default - delete group only if it is empty (delete subgroups and objects option are off)</param>
    /// <returns>ActionId</returns>
    Task<ActionId> RemoveGroup(KscGroupId groupId, RemoveGroupOptions option = RemoveGroupOptions.EmptyOnly);

    #endregion

    #region AccessControl

    /// <summary>
    /// Get Virtual Administration Server access parameters
    /// </summary>
    /// <param name="vServerId">Virtual Administration Server id</param>
    /// <returns>Access parameters</returns>
    Task<AclParameters> GetVServerAcl(VirtualServerId vServerId);

    /// <summary>
    /// Set Virtual Administration Server access parameters
    /// </summary>
    /// <param name="vServerId">Virtual Administration Server id</param>
    /// <param name="aclParameters">Access parameters</param>
    /// <param name="checkCurrentUserAce">If the operation would be checked whether session user get negative result due to the operation</param>
    /// <returns>Task</returns>
    Task SetVServerAcl(VirtualServerId vServerId, AclParameters aclParameters, bool checkCurrentUserAce);

    #endregion
}
