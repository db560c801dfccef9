/*
 * Gathers every configuration section behind one interface, each exposed read-only as its own
 * provider. Per its summary, one shared instance is expected.
 */
using Configuration.Model;

namespace Configuration
{
    /// <summary>
    /// Provides configuration data.
    /// The implementation of this interface is expected to be a singleton.
    /// </summary>
    public interface IConfigDataProvider
    {
        IServerConfigDataProvider Server { get; }
        IBehavioursConfigDataProvider Behaviours { get; }
        ISvmConfigDataProvider Svm { get; }
        IKscConfigDataProvider Ksc { get; }
        IDbConfigDataProvider Db { get; }
        IMultitenancyConfigDataProvider Multitenancy { get; }
        ITasksConfigDataProvider Tasks { get; }
        /// <summary>
        /// Fully qualified because Configuration.Model.Hypervisor is not among the imports.
        /// </summary>
        Configuration.Model.Hypervisor.IHypervisorSpecificSettings HypervisorSpecificSettings { get; }
        ISecurityConfigDataProvider Security { get; }
        IDeploymentConfigDataProvider Deployment { get; }
        IProxyConfigDataProvider Proxy { get; }
        IAuthConfigDataProvider Auth { get; }
        /// <summary>
        /// Resolves to the Configuration.Model logging provider, with service and SVM management
        /// paths, not the certificate manager's single-path interface.
        /// </summary>
        ILoggingSettingsProvider Logging { get; }
    }
}
