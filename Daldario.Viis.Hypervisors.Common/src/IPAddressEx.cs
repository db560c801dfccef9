/*
 * Parses an IP address and puts the rejected input into the error message.
 */
using System;
using System.Net;

namespace Daldario.Viis.Hypervisors.Common
{
    public static class IPAddressEx
    {
        public static IPAddress Parse(string ipString)
        {
            try
            {
                return IPAddress.Parse(ipString);
            }
            catch (FormatException e)
            {
                // The original exception is kept as InnerException; a null input raises
                // ArgumentNullException, which is not caught here.
                throw new FormatException(
                    $"Error has been occurred during IP address parsing. The input string '{ipString}' has invalid format",
                    e);
            }
        }
    }
}
