/*
 * Nutanix variant of the sensitive-data remover, with one extra header filter.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Common.Nutanix
{
    /// <summary>
    /// The common filters plus the Prism session cookie.
    /// </summary>
    public class NutanixSensitiveDataRemover : SensitiveDataRemover
    {
        /// <summary>
        /// The named groups keep the cookie name and any trailing semicolon; the value up to a
        /// semicolon or whitespace is the unnamed part between them.
        /// </summary>
        private static readonly IEnumerable<Regex> SpecificNutanixHttpHeadersFilters = new[]
        {
            new Regex(@"(?<before>NTNX_IGW_SESSION=)[^;\s]+(?<after>;?)", RegexOptions.CultureInvariant | RegexOptions.Compiled)
        };

        public NutanixSensitiveDataRemover()
            : base(null, SpecificNutanixHttpHeadersFilters)
        {
        }
    }
}
