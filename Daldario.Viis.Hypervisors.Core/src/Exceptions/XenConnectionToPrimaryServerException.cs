/*
 * Exception that wraps a failure to reach a primary server and records that server's address.
 */
namespace Daldario.Viis.Hypervisors.Core.Exceptions
{
    using System;

    [Serializable]
    public class XenConnectionToPrimaryServerException : Exception
    {
        /// <summary>
        /// A null message is passed, so Message falls back to the base class default text.
        /// </summary>
        public XenConnectionToPrimaryServerException(
            string primaryServerAddress,
            Exception innerException)
            : base(null, innerException)
        {
            this.PrimaryServerAddress = primaryServerAddress;
        }

        public string PrimaryServerAddress { get; }
    }
}
