/*
 * Reads the product version and an edition string from the XenAPI host that the session is
 * connected to; any failure is logged as a warning and returns false instead of throwing.
 */
using System;
using Daldario.VIIS.Logging;
using XenAPI;

namespace Daldario.Viis.Infrastructures.Model.Extensions
{
    public static class XenSessionExtensions
    {
        public static bool TryGetXenVersionAndEdition(
            this Session session, IComponentLogger logger, out string productVersion, out string edition)
        {
            productVersion = null;
            edition = null;
            try
            {
                var hostId = session.this_host;
                var softwareVersion = Host.get_software_version(session, hostId);

                // A missing product_version key throws, and the catch turns that into false with
                // both outputs still null.
                productVersion = softwareVersion["product_version"];
                edition = ExtractOsEdition(softwareVersion);
                return true;
            }
            catch (Exception e)
            {
                logger.Warn(e, "Failed to get Xen version and edition");
                return false;
            }
        }

        /// <summary>
        /// A "linux" entry of 4.19 gives "linux: 4.19"; a null dictionary, a missing key or a blank
        /// value gives null, and the caller still returns true.
        /// </summary>
        private static string ExtractOsEdition(System.Collections.Generic.Dictionary<string, string> version)
        {
            if (version?.ContainsKey("linux") != true)
            {
                return null;
            }

            var linuxEdition = version["linux"];
            if (string.IsNullOrWhiteSpace(linuxEdition))
            {
                return null;
            }

            return $"linux: {linuxEdition}";
        }
    }
}
