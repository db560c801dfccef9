using Daldario.Viis.Hypervisors.Core;
using OpenstackClient.Model;
using System.Collections.Generic;

namespace Daldario.Viis.Hypervisors.OpenStack
{
    /// <summary>
    /// A hypervisor scoped to one OpenStack project, exposing the resource lists a deployment can
    /// choose from.
    /// </summary>
    public interface IOpenStackProject : IHypervisor
    {
        /// <summary>
        /// Gets name used in UI.
        /// </summary>
        string DisplayName { get; }

        /// <summary>
        /// Gets project available volume types.
        /// </summary>
        IList<VolumeTypeDetails> VolumeTypes { get; }

        /// <summary>
        /// Gets or sets project available security groups.
        /// </summary>
        IList<SecurityGroupDetails> SecurityGroups { get; set; }

        /// <summary>
        /// Gets or sets project available flavors.
        /// </summary>
        IList<FlavorDetails> Flavors { get; set; }

        /// <summary>
        /// Gets or sets project available server groups.
        /// </summary>
        IList<ServerGroupDetails> ServerGroups { get; set; }

        /// <summary>
        /// Gets or sets project available availability zones. 
        /// </summary>
        IList<AvailabilityZoneDetails> AvailabilityZones { get; set; }
    }
}
