/*
 * Adapts a general SensitiveDataRemover to this service's traffic. It supplies its own header and
 * body patterns and forwards every ISensitiveDataRemover call unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Common.Vms
{
    public class VmsSensitiveDataRemover : ISensitiveDataRemover
    {
        private readonly ISensitiveDataRemover _sensitiveDataRemover;

        /// <summary>
        /// Matches an api_token value of word characters and hyphens with an optional trailing ';'.
        /// For example, "api_token=ab-12;" leaves "ab-12" between before and after.
        /// </summary>
        private static readonly IEnumerable<Regex> SpecificVmsHttpHeadersFilters = new[]
        {
            new Regex(@"(?<before>api_token=)(\w|-)+(?<after>;?)", RegexOptions.CultureInvariant | RegexOptions.Compiled)
        };

        /// <summary>
        /// The first two patterns are case-insensitive and take the quoted value after a quoted
        /// vnc_password or last_password_modified key. The third is case-sensitive and takes
        /// everything after any word containing "password" and '=' up to the end of the line, since
        /// '.' stops at a newline. Its after group is empty, so "db_password=x y" leaves "x y".
        /// </summary>
        private static readonly IEnumerable<Regex> SpecificVmsHttpBodyFilters = new[]
        {
            new Regex(@"(?i)(?<before>(?:'|"")vnc_password(?:'|"")(\s+)?:(\s+)?(?:'|""))([^(?:'|"")]+).*?(?<after>['|""](?:([\s|\n|\r|\t|\r\n|}|,])|$))",
                    RegexOptions.CultureInvariant | RegexOptions.Compiled),
            new Regex(@"(?i)(?<before>(?:'|"")last_password_modified(?:'|"")(\s+)?:(\s+)?(?:'|""))([^(?:'|"")]+).*?(?<after>['|""](?:([\s|\n|\r|\t|\r\n|}|,])|$))",
                    RegexOptions.CultureInvariant | RegexOptions.Compiled),
            new Regex(@"(?<before>\w*password\w*=)(.*)(?<after>)",
                    RegexOptions.CultureInvariant | RegexOptions.Compiled),
        };

        public VmsSensitiveDataRemover()
        {
            _sensitiveDataRemover = new SensitiveDataRemover(
                null,
                SpecificVmsHttpHeadersFilters,
                SpecificVmsHttpBodyFilters);
        }

        public string FilterUrl(string uri)
        {
            return _sensitiveDataRemover.FilterUrl(uri);
        }

        public string FilterUrl(Uri uri)
        {
            return _sensitiveDataRemover.FilterUrl(uri);
        }

        public string FilterHttpHeaders(string text)
        {
            return _sensitiveDataRemover.FilterHttpHeaders(text);
        }

        public string FilterHttpBody(string text)
        {
            return _sensitiveDataRemover.FilterHttpBody(text);
        }

        public string FilterSshCommand(string text)
        {
            return _sensitiveDataRemover.FilterSshCommand(text);
        }
    }
}
