namespace Daldario.Virtualization.Common
{
    /// <summary>
    /// This enum determines the kind of the VM filter.
    /// </summary>
    public enum VmInventoryFilter
    {
        /// <summary>
        /// Filtered by IpAddress.
        /// </summary>
        IpAddress
    }
}
