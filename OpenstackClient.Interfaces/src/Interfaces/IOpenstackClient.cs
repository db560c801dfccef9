namespace OpenstackClient.Interfaces
{
    using System;
    using System.Threading.Tasks;

    using OpenstackClient.Model;

    /// <summary>
    /// Openstack client interface
    /// </summary>
    public interface IOpenstackClient : IDisposable
    {
        /// <summary>
        /// Connection status info.
        /// </summary>
        ConnectionStatusInfo ConnectionStatus { get; }

        /// <summary>
        /// Connects effective user with provided credentials to Openstack
        /// </summary>
        /// <param name="address">Address of Openstack to connect to</param>
        /// <param name="regionId">Identifier of region which contains Openstack</param>
        /// <param name="domain">User domain</param>
        /// <param name="login">User login</param>
        /// <param name="password">User password</param>
        void Connect(string address, string regionId, string domain, string login, string password);

        /// <summary>
        /// Disconnect openstack client.
        /// </summary>
        /// <returns>Task.</returns>
        Task Disconnect();

        /// <summary>
        /// Gets projects
        /// </summary>
        /// <returns>Projects</returns>
        ProjectDetails[] GetProjects();

        /// <summary>
        /// Gets project clients.
        /// </summary>
        /// <returns>Project clients.</returns>
        IProjectClient[] GetProjectClients();

        /// <summary>
        /// Gets project client by project identifier.
        /// </summary>
        /// <param name="projectId">Project identifier</param>
        /// <returns>Project client</returns>
        IProjectClient GetProjectClient(string projectId);

        /// <summary>
        /// Gets keystone api version.
        /// </summary>
        /// <returns>Open stack keystone api.</returns>
        string GetKeystoneApiVersion();
    }
}
