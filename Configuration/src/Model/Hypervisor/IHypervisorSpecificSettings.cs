using System;
using Daldario.Virtualization.Common;
using OpenstackClient.Model;

namespace Configuration.Model.Hypervisor
{
    /// <summary>
    /// Interface for hypervisor specific configuration per SVM .
    /// </summary>
    public interface IHypervisorSpecificSettings
    {
        /// <summary>
        /// Gets or sets Openstack specific settings of hypervisor.
        /// </summary>
        IOpenstackConfigDataProvider OpenstackSettings { get; set; }
    }

    /// <summary>
    /// Interface for Openstack hypervisor settings.
    /// </summary>
    public interface IOpenstackConfigDataProvider
    {
        /// <summary>
        /// Gets or sets maximum number of SVMs to be returned on a single request using KSVA REST service.
        /// </summary>
        uint MaxSvmCountToReturn { get; set; }

        /// <summary>
        /// Gets or sets API version for keystone API.
        /// </summary>
        string KeystoneApiVersion { get; set; }

        /// <summary>
        /// Gets or sets openstack service endpoint interface type.
        /// </summary>
        EndpointInterfaceType EndpointInterfaceType { get; set; }

        /// <summary>
        /// Gets or sets flag whether check connection status periodically.
        /// </summary>
        TimeSpan ConnectionStatusPeriod { get; set; }
        
        /// <summary>
        /// Gets or sets timeout for waiting create volume status before cascading cleaning.
        /// </summary>
        TimeSpan CreateVolumeTimeout { get; set; }

        /// <summary>
        /// Gets or sets configuration for datacenter entity.
        /// </summary>
        OpenStackEntity DatacenterMapping { get; set; }

        /// <summary>
        /// Gets or sets configuration for cluster entity.
        /// </summary>
        OpenStackEntity ClusterMapping { get; set; }

        /// <summary>
        /// Gets or sets configuration for host entity.
        /// </summary>
        OpenStackEntity HostMapping { get; set; }

        /// <summary>
        /// Gets or sets configuration for SVM locality algoritm standard domains.
        /// </summary>
        OpenStackEntity StandardAlgorithmSvmLocality { get; set; }
    }
}
