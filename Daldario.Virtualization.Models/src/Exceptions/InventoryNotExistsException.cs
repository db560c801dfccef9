using System;
using System.Net;

namespace Daldario.Virtualization.Models.Exceptions
{
    /// <summary>
    /// Represents exception, when inventory for specified infrastructure not exists
    /// </summary>
    public class InventoryNotExistsException : VirtualizationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryNotExistsException" /> class for specified
        /// infrastructure identifier
        /// </summary>
        /// <param name="infrastructureId">Target infrastructure identifier</param>
        public InventoryNotExistsException(Guid infrastructureId)
            : base(HttpStatusCode.ServiceUnavailable, $"Inventory not exist in infrastructure '{infrastructureId}'")
        { }
    }
}
