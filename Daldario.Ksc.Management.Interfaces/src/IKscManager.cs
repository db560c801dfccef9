using Common;
using Daldario.Ksc.Management.Model;
using Daldario.Ksc.Management.Model.ConnectionStatus;
using Daldario.Ksc.Management.Model.HstAccessControl;
using Daldario.Ksc.Management.Model.KscGroups;
using Daldario.Ksc.Management.Model.User;
using Daldario.Ksc.Management.Model.VServer;
using System.Threading.Tasks;

namespace Daldario.Ksc.Management.Interfaces;

/// <summary>
/// Represents the interface for managing Daldario Security Center (KSC) instances and their entities, such as
/// servers, users, and groups. Provides methods for retrieving connection status and KSC configuration
/// details.
/// </summary>
/// <remarks>Implementations of this interface are responsible for connecting to KSC API, creating, updating, and removing
/// various KSC resources, and maintaining up-to-date status information. The interface supports client code in managing
/// complex security infrastructure by exposing high-level operations on KSC objects and their lifecycle.
/// Thread safety and asynchronous behavior depend on the specific implementation.</remarks>
public interface IKscManager : IInitializableService
{
    /// <summary>
    /// Retrieves the current configuration settings for the KSC.
    /// </summary>
    /// <returns>A KSC configuration object containing the active settings and parameters for the KSC instance.</returns>
    KscConfig GetKscConfig();

    /// <summary>
    /// Retrieves informative about the current connection to the KSC.
    /// </summary>
    /// <returns>KSC Version and a status object representing the current connection status to the KSC server.</returns>
    ConnectionStatusInfo GetConnectionStatus();

    /// <summary>
    /// Configures the current session with the specified KSC settings.
    /// </summary>
    /// <param name="config">The KSC configuration to apply. Cannot be null.</param>
    void SetKsc(KscConfig config);

    /// <summary>
    /// Deletes the configuration.
    /// </summary>
    void DeleteKsc();

    /// <summary>
    /// Validates the specified KSC configuration settings.
    /// </summary>
    /// <param name="config">The KSC configuration object containing the settings to be tested. Cannot be null.</param>
    void TestConnection(KscConfig config);

    /// <summary>
    /// Adds a new virtual server with the specified name to the group.
    /// </summary>
    /// <param name="name">The name of the virtual server to add. Cannot be null or empty.</param>
    /// <param name="groupId">The identifier of the group to which the virtual server will be added. Must be a valid group ID.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the created <see
    /// cref="VirtualServer"/> instance.</returns>
    Task<VirtualServer> AddVirtualServer(string name, KscGroupId groupId);

    /// <summary>
    /// Asynchronously retrieves all virtual servers under the specified parent group.
    /// </summary>
    /// <param name="parentGroupId">The unique identifier of the parent group whose child virtual servers are to be retrieved. Must not be <see
    /// langword="null"/>.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains an array of <see
    /// cref="VirtualServer"/> objects representing the child virtual servers of the specified parent group. The array is
    /// empty if the parent group has no children.</returns>
    Task<VirtualServer[]> GetVirtualServers(KscGroupId parentGroupId);

    /// <summary>
    /// Removes the specified virtual server asynchronously.
    /// </summary>
    /// <param name="vServerId">The identifier of the virtual server to remove. Must refer to an existing virtual server.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task RemoveVirtualServer(VirtualServerId vServerId);

    /// <summary>
    /// Asynchronously creates a new user with the specified user information.
    /// </summary>
    /// <param name="userInfo">The user information used to create the new user. Cannot be null.</param>
    /// <param name="vKscName">The name of the virtual KSC instance to associate with the user. If null, a default value is used.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the unique identifier of the created
    /// user.</returns>
    Task<UserId> CreateUser(CreateUserInfo userInfo, string vKscName = null);

    /// <summary>
    /// Deletes the user with the specified identifier asynchronously.
    /// </summary>
    /// <param name="userId">The unique identifier of the user to delete. Must not be null.</param>
    /// <returns>A task that represents the asynchronous delete operation.</returns>
    Task DeleteUser(UserId userId);

    /// <summary>
    /// Retrieves information about users matching the specified user and virtual server identifiers asynchronously.
    /// </summary>
    /// <param name="userId">The unique identifier of the user to retrieve. Cannot be null.</param>
    /// <param name="vServerId">The unique identifier of the virtual server context in which to search for the user. Cannot be null.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains an array of User objects matching the
    /// specified identifiers. The array is empty if no users are found.</returns>
    Task<User[]> GetUsers(UserId userId, VirtualServerId vServerId);

    /// <summary>
    /// Asynchronously adds a new group with the specified name under the given parent group.
    /// </summary>
    /// <param name="name">The name of the group to add. Cannot be null or empty.</param>
    /// <param name="parentId">The identifier of the parent group under which the new group will be created. If null, the group will be added
    /// at the root level.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the unique identifier of the created
    /// group.</returns>
    Task<KscGroupId> AddGroup(string name, KscGroupId parentId = null);

    /// <summary>
    /// Asynchronously retrieves group identifier.
    /// </summary>
    /// <param name="name">The name of the group to look.</param>
    /// <param name="parentId">The parent group identifier for looking in specific parent, or null for looking in the whole KSC.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the unique identifier of the found group.</returns>
    Task<KscGroupId> GetGroupId(string name, KscGroupId parentId = null);

    /// <summary>
    /// Asynchronously retrieves detailed information about the specified group.
    /// </summary>
    /// <param name="groupId">The unique identifier of the group whose information is to be retrieved. Cannot be null or empty.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a <see cref="KscGroup"/> object with
    /// detailed information about the specified group.</returns>
    Task<KscGroup> GetGroupInfoEx(KscGroupId groupId);

    /// <summary>
    /// Removes the specified group asynchronously with an option for handling inner group directory.
    /// </summary>
    /// <param name="groupId">The unique identifier of the group to remove.</param>
    /// <param name="option">Option for managing inner group directory.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    Task RemoveGroup(KscGroupId groupId, RemoveGroupOptions option = RemoveGroupOptions.RemoveEmptyGroupDirOnly);

    /// <summary>
    /// Asynchronously retrieves the current access control list (ACL) parameters for the specified virtual server.
    /// </summary>
    /// <param name="vServerId">The unique identifier of the virtual server for which to retrieve ACL parameters. Must not be <see
    /// langword="null"/>.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains an <see cref="AclParameters"/>
    /// object with the ACL configuration for the specified virtual server.</returns>
    Task<AclParameters> GetVServerAcl(VirtualServerId vServerId);

    /// <summary>
    /// Asynchronously applies the specified access control list (ACL) parameters to the specified virtual server.
    /// </summary>
    /// <param name="vServerId">The unique identifier of the virtual server to which the ACL parameters will be applied. Must not be <see
    /// langword="null"/>.</param>
    /// <param name="aclParameters">The ACL parameters to set for the specified virtual server. Must not be <see langword="null"/>.</param>
    /// <param name="checkCurrentUserAce">Determines is needed to check the existence and validity of the ACE related to the current KAA user. Default is true.</param>
    /// <returns>A task that represents the asynchronous SetVServerAcl operation.</returns>
    Task SetVServerAcl(VirtualServerId vServerId, AclParameters aclParameters, bool checkCurrentUserAce = true);
}
