namespace Daldario.Virtualization.Common
{
    /// <summary>
    /// Virtualization service info.
    /// </summary>
    public class VirtualizationServiceInfo
    {
        /// <summary>
        /// Gets or sets service name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets operation system edition.
        /// </summary>
        public string OsEdition { get; set; }
    }
}
