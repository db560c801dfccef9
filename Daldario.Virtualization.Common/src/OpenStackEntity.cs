namespace Daldario.Virtualization.Common
{
    /// <summary>
    /// Determines the openstack entity.
    /// </summary>
    public enum OpenStackEntity
    {
        /// <summary>
        /// Server group.
        /// </summary>
        ServerGroup,

        /// <summary>
        /// Project.
        /// </summary>
        Project,

        /// <summary>
        /// Availability zone.
        /// </summary>
        AvailabilityZone,

        /// <summary>
        /// Tenant: the project a VM belongs to.
        /// </summary>
        Tenant = Project,

        /// <summary>
        /// Conductor: the server group a VM belongs to.
        /// </summary>
        Conductor = ServerGroup,

        /// <summary>
        /// Node: the availability zone of the compute node a VM runs on.
        /// </summary>
        Node = AvailabilityZone
    }
}
