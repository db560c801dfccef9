using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Common.Proxmox
{
    /// <summary>
    /// The common filters plus the Proxmox ticket cookie, the CSRF token, the ticket in a login
    /// answer and the password of a form-encoded login.
    /// </summary>
    public class ProxmoxSensitiveDataRemover : SensitiveDataRemover
    {
        private static readonly IEnumerable<Regex> SpecificProxmoxHttpHeadersFilters = new[]
        {
            new Regex(@"(?<before>PVEAuthCookie=)[^;\s]+(?<after>;?)", RegexOptions.CultureInvariant | RegexOptions.Compiled),
            new Regex(@"(?<before>CSRFPreventionToken[\s\t]*[:=][\s\t]*)(.*)(?<after>)", RegexOptions.CultureInvariant | RegexOptions.Compiled)
        };

        private static readonly IEnumerable<Regex> SpecificProxmoxHttpBodyFilters = new[]
        {
            new Regex(@"(?i)(?<before>(?:'|"")(?:ticket|CSRFPreventionToken)(?:'|"")(\s+)?:(\s+)?(?:'|""))([^'""]+)(?<after>['""])",
                RegexOptions.CultureInvariant | RegexOptions.Compiled),
            new Regex(@"(?<before>(?:^|&)password=)[^&]*(?<after>)", RegexOptions.CultureInvariant | RegexOptions.Compiled)
        };

        public ProxmoxSensitiveDataRemover()
            : base(null, SpecificProxmoxHttpHeadersFilters, SpecificProxmoxHttpBodyFilters)
        {
        }
    }
}
