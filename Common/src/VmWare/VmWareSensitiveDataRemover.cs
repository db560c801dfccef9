/*
 * Adapts a general SensitiveDataRemover to VMware traffic. It builds one with two VMware body
 * patterns and one header pattern, then forwards every ISensitiveDataRemover call to it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Common.VmWare
{
    public class VmWareSensitiveDataRemover : ISensitiveDataRemover
    {
        private readonly ISensitiveDataRemover _sensitiveDataRemover;


        /// <summary>
        /// Both body patterns are case-insensitive. The first takes the text or CDATA sections
        /// after any opening tag whose name contains "eula". The second takes the content of a tag
        /// whose name contains "key" directly inside a LoginResponse returnval element. In each,
        /// the value lies between the named before and after groups.
        /// </summary>
        private static readonly IEnumerable<Regex> SpecificVmWareHttpBodyFilters = new[]
        {
            new Regex(
                @"(?i)(?<before><[\s\t]*[\w]*eula[\w]*[\s\t]*>)([^<]+|(\s*<!\[CDATA\s*\[(?>[^]]+|](?!]>))*]]>)+)(?<after><?)",
                RegexOptions.CultureInvariant | RegexOptions.Compiled),
            new Regex(
                @"(?i)(?<before><LoginResponse xmlns="".*"">[\s\t]*<returnval>[\s\t]*<[\s\t]*[\w]*key[\w]*[\s\t]*>)([^<]+|(\s*<!\[CDATA\s*\[(?>[^]]+|](?!]>))*]]>)+)(?<after><?)",
                RegexOptions.CultureInvariant | RegexOptions.Compiled)
        };

        /// <summary>
        /// Matches a session value of word characters and hyphens, optionally quoted, and the after
        /// group needs the closing ';'. For example, 'vmware_soap_session="ab-12";' gives before
        /// 'vmware_soap_session="', value 'ab-12' and after '";'.
        /// </summary>
        private static readonly IEnumerable<Regex> SpecificVmWareHttpHeadersFilters = new[]
        {
            new Regex(
                @"(?<before>vmware_soap_session=(?:|'|""))(\w|-)+(?<after>(?:|'|"");)",
                RegexOptions.CultureInvariant | RegexOptions.Compiled)
        };

        public VmWareSensitiveDataRemover()
        {
            var specificBodyFilters = SpecificVmWareHttpBodyFilters;

            _sensitiveDataRemover = new SensitiveDataRemover(
                null,
                SpecificVmWareHttpHeadersFilters,
                specificBodyFilters);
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
