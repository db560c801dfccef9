/*
 * Xen connection details holding a primary server address; Clone copies that string into a new
 * instance.
 */
namespace Daldario.Virtualization.Models
{
    /// <summary>
    /// Xen specific connection details
    /// </summary>
    public class XenConnectionDetails : ConnectionDetailsBase
    {
        /// <inheritdoc cref="ConnectionDetailsBase.Clone"/>
        public override XenConnectionDetails Clone()
        {
            // Strings are immutable, so sharing the reference gives a full copy.
            return new XenConnectionDetails
            {
                PrimaryServerAddress = PrimaryServerAddress,
            };
        }

        public string PrimaryServerAddress { get; set; }
    }
}
