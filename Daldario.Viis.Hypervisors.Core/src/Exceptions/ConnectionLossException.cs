/*
 * Message-less exception signalling that an existing connection was lost.
 */
namespace Daldario.Viis.Hypervisors.Core.Exceptions
{
    using System;

    [Serializable]
    public class ConnectionLossException : Exception
    {
        public ConnectionLossException()
            : base()
        {
        }
    }
}
