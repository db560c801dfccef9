namespace Daldario.Virtualization.Common
{
    /// <summary>
    /// Inventory caller info.
    /// </summary>
    public class InventoryCallerInfo
    {
        /// <summary>
        /// Gets or sets VM inventory filter.
        /// </summary>
        public VmInventoryFilter VmInventoryFilter { get; set; }

        /// <summary>
        /// Gets or sets VM inventory filter value.
        /// </summary>
        public string VmInventoryFilterValue { get; set; }
    }
}
