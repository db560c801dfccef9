using System;
using Daldario.Virtualization.Models;

namespace Daldario.Virtualization.Common
{
    /// <summary>
    /// Exception for virtualization service facade.
    /// </summary>
    public class VirtualizationServiceFacadeException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VirtualizationServiceFacadeException"/> class.
        /// </summary>
        /// <param name="error">Connection error.</param>
        /// <param name="innerException">Inner exception.</param>
        public VirtualizationServiceFacadeException(ConnectionError error, Exception innerException = null)
            : base(error.ToString(), innerException)
        {
            Error = error;
        }

        /// <summary>
        /// Gets connection error.
        /// </summary>
        public ConnectionError Error { get; }
    }
}
