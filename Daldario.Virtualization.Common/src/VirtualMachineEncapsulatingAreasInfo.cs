using System;
using Daldario.Viis.Infrastructures.Model;

namespace Daldario.Virtualization.Common
{
    /// <summary>
    /// This enum determines the level of virtual area.
    /// </summary>
    public enum AreaLevel
    {
        /// <summary>
        /// None.
        /// </summary>
        None = 0,

        /// <summary>
        /// The level used when none is configured: none.
        /// </summary>
        Default = None,

        /// <summary>
        /// Host.
        /// </summary>
        Host,

        /// <summary>
        /// Cluster.
        /// </summary>
        Cluster,

        /// <summary>
        /// Datacenter.
        /// </summary>
        Datacenter
    }

    /// <summary>
    /// Virtual machine encapsulating areas info.
    /// </summary>
    public class VirtualMachineEncapsulatingAreasInfo
    {
        /// <summary>
        /// Gets or sets virtual machine UUID.
        /// </summary>
        public Guid Uuid { get; set; }

        /// <summary>
        /// Gets or sets infrastructure Id.
        /// </summary>
        public Guid InfrastructureId { get; set; }

        /// <summary>
        /// Gets or sets infrastructure type.
        /// </summary>
        public InfrastructureType InfrastructureType { get; set; }

        /// <summary>
        /// Gets or sets host.
        /// </summary>
        public string Host { get; set; }

        /// <summary>
        /// Gets or sets cluster.
        /// </summary>
        public string Cluster { get; set; }

        /// <summary>
        /// Gets or sets datacenter.
        /// </summary>
        public string Datacenter { get; set; }
    }
}
