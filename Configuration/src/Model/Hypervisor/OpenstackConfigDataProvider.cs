/*
 * Holds OpenStack connection settings read under HypervisorSpecificSettings:Openstack, along with
 * entity mappings.
 */
using System;
using Daldario.Virtualization.Common;
using OpenstackClient.Model;

namespace Configuration.Model.Hypervisor
{
    public class OpenstackConfigDataProvider : IOpenstackConfigDataProvider
    {
        public uint MaxSvmCountToReturn { get; set; }

        public string KeystoneApiVersion { get; set; }

        public EndpointInterfaceType EndpointInterfaceType { get; set; }

        public TimeSpan ConnectionStatusPeriod { get; set; }

        public TimeSpan CreateVolumeTimeout { get; set; }

        /// <summary>
        /// These three mappings are set in ConfigDataProvider and not read from configuration;
        /// StandardAlgorithmSvmLocality is the configurable one.
        /// </summary>
        public OpenStackEntity DatacenterMapping { get; set; }

        public OpenStackEntity ClusterMapping { get; set; }

        public OpenStackEntity HostMapping { get; set; }

        public OpenStackEntity StandardAlgorithmSvmLocality { get; set; }
    }
}
