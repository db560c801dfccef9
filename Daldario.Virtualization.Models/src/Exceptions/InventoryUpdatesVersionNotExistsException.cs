using System;
using System.Net;

namespace Daldario.Virtualization.Models.Exceptions
{
    /// <summary>
    /// Represents exception, when inventory updates version not exists for specified infrastructure
    /// </summary>
    public class InventoryUpdatesVersionNotExistsException : VirtualizationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="InventoryUpdatesVersionNotExistsException" /> class for
        /// specified infrastructure identifier and not exist updates version
        /// </summary>
        /// <param name="infrastructureId">Target infrastructure identifier</param>
        /// <param name="version">Not exist updates version</param>
        public InventoryUpdatesVersionNotExistsException(Guid infrastructureId, int version)
                : base(
                    HttpStatusCode.NotFound,
                    $"Updates version '{version}' not exists in infrastructure '{infrastructureId}'")
        { }
    }
}
