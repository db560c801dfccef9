namespace Daldario.Virtualization.Common
{
    /// <summary>
    /// Provides utilities for working with network.
    /// </summary>
    public static class NetUtils
    {
        /// <summary>
        /// Returns the domain of the specified Fully Qualified Domain Name (FQDN).
        /// </summary>
        /// <param name="fqdn">Fully Qualified Domain Name (FQDN).</param>
        /// <returns>Domain of the specified FQDN.</returns>
        public static string GetDomain(string fqdn)
        {
            // A null fqdn throws here.
            var dotIndex = fqdn.IndexOf('.');
            if (dotIndex == -1)
            {
                // A name with no dot has no domain part.
                return null;
            }

            // Everything after the first dot; "vm1.corp.local" gives "corp.local". A trailing dot
            // gives an empty string.
            return fqdn.Substring(dotIndex + 1);
        }
    }
}
