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
        AvailabilityZone
    }
}
