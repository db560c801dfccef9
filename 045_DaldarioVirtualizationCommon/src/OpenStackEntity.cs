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
        /// Tenant, i.e. the project a VM belongs to.
        /// </summary>
        Tenant,

        /// <summary>
        /// Conductor, i.e. the domain a VM belongs to.
        /// </summary>
        Conductor,

        /// <summary>
        /// Node, i.e. the user a VM belongs to.
        /// </summary>
        Node
    }
}
