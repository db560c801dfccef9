/*
 * Masks secrets in log text for URLs, HTTP headers, HTTP bodies and SSH commands. Each target has
 * its own list of regular expressions. A match keeps its named before and after groups and
 * replaces everything between them with three asterisks. Static lists hold the built-in patterns,
 * and an instance may place extra patterns in front of them. One shared helper runs a list in
 * order and returns a fixed failure message instead of the text if any expression throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Common
{
    public class SensitiveDataRemover : ISensitiveDataRemover
    {
        private static bool _isFilteringEnabled = true;
        /// <summary>
        /// This list is empty, so URLs come back unchanged unless extra URL filters are passed to
        /// the constructor.
        /// </summary>
        private static readonly IEnumerable<Regex> HttpUriFilters = Array.Empty<Regex>();
        
        /// <summary>
        /// Example: "Authorization: Bearer abc123" becomes "Authorization: Bearer ***", because the
        /// scheme word stays in the before group and the rest of the line is replaced.
        /// </summary>
        private static readonly IEnumerable<Regex> HttpHeadersFilters = new[]
        {
            new Regex(@"(?<before>Authorization[\s\t]*[=|:][\s\t]*\w+[\s\t]*)(.*)(?<after>)",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),
            new Regex(@"(?<before>RefreshToken:[\s\t]*)(.*)(?<after>)",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),
            new Regex(@"(?i)(?<before>pass[\s\t]*=[\s\t]*(?:'|"")).+?(?<after>['|""][\s|\n|\r|\r\n|\t|/>|>])",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),
            new Regex(@"(?<before>SESSION_ID=)(\w|-)+(?<after>;?)",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),
            new Regex(@"(?<before>X-Auth-Token[\s\t]*[:=][\s\t]*)(.*)(?<after>;?)",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),
            new Regex(@"(?<before>X-Auth-Key[\s\t]*[:=][\s\t]*)(.*)(?<after>;?)",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),
            new Regex(@"(?<before>WWW-Authenticate[\s\t]*[=|:][\s\t]*\w+\s+)(.*)(?<after>)",
                RegexOptions.Compiled | RegexOptions.CultureInvariant)
        };

        /// <summary>
        /// Example: password="secret" becomes password="***". The lazy match stops at the first
        /// closing quote that is followed by whitespace, '&gt;' or the end of the text.
        /// </summary>
        private static readonly IEnumerable<Regex> HttpBodyFilters = new[]
        {
            new Regex(@"(?i)(?<before>\w*password\w*=[\s\t]*(?:'|"")).+?(?<after>['|""](?:([\s|\n|\r|\t|\r\n|>|/>])|$))",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),
            new Regex(@"(?i)(?<before><[\s\t]*[\w]*password[\w]*[\s\t]*>)([^(?:<)]+).*?(?<after>(</))",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),
            new Regex(@"(?i)(?<before><[\s\t]*[\w]*password[\w]*[\s\t]*>)([^<]+|(\s*<!\[CDATA\s*\[(?>[^]]+|](?!]>))*]]>)+)(?<after><?)",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),
            new Regex(@"(?i)(?<before>(?:'|"")accessToken(?:'|"")(\s+)?:(\s+)?{(\s+)?(?:'|"")value(?:'|"")(\s+)?:(\s+)?(?:'|""))([^(?:'|"")]+).*?(?<after>['|""](?:([\s*|\n|\r|\t|\r\n|}|,])|$))",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),
            new Regex(@"(?i)(?<before>(?:'|"")refreshToken(?:'|"")(\s+)?:(\s+)?{(\s+)?(?:'|"")value(?:'|"")(\s+)?:(\s+)?(?:'|""))([^(?:'|"")]+).*?(?<after>['|""](?:([\s*|\n|\r|\t|\r\n|}|,])|$))",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),
            new Regex(@"(?i)(?<before>(?:'|"")[\w]*password[\w]*(?:'|"")(\s+)?:(\s+)?(?:'|""))([^(?:'|"")]+).*?(?<after>['|""](?:([\s*|\n|\r|\t|\r\n|}|,])|$))",
                RegexOptions.Compiled | RegexOptions.CultureInvariant)
        };

        /// <summary>
        /// Example: "echo pw123 | sudo -S ls" becomes "echo *** | sudo -S ls". Only the word echoed
        /// into sudo with an option containing S is masked.
        /// </summary>
        private static readonly IEnumerable<Regex> SshCommandFilters = new[]
        {
            new Regex(@"(?<before>.*echo\s+)([\S]+)(?<after>\s*\|\s*sudo(\s+-\w+)*\s+-\w*S\w*.*)",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),
        };

        private readonly IEnumerable<Regex> _httpUriFilters;
        private readonly IEnumerable<Regex> _httpHeadersFilters;
        private readonly IEnumerable<Regex> _httpBodyFilters;
        private readonly IEnumerable<Regex> _sshCommadFilters;

        public SensitiveDataRemover(
            IEnumerable<Regex> additionalHttpUriFilters = null,
            IEnumerable<Regex> additionalHttpHeadersFilters = null,
            IEnumerable<Regex> additionalHttpBodyFilters = null)
        {
            // Extra filters run before the built-in ones. Concat is deferred, so the caller's
            // sequence is enumerated again on every filter call rather than copied.
            _httpUriFilters = additionalHttpUriFilters?.Concat(HttpUriFilters) ?? HttpUriFilters;
            _httpHeadersFilters = additionalHttpHeadersFilters?.Concat(HttpHeadersFilters) ?? HttpHeadersFilters;
            _httpBodyFilters = additionalHttpBodyFilters?.Concat(HttpBodyFilters) ?? HttpBodyFilters;
            _sshCommadFilters = SshCommandFilters;
        }

        /// <summary>
        /// Writes a static field, so the value is shared by every instance.
        /// </summary>
        public static void SetIsFilteringEnabled(bool value)
        {
            _isFilteringEnabled = value;
        }

        public string FilterUrl(string url)
        {
            // A null URL is filtered as an empty string, so it yields an empty result rather than
            // the failure message.
            return ApplyFilters(_httpUriFilters, url ?? string.Empty, "Url");
        }

        public string FilterUrl(Uri url)
        {
            return FilterUrl(url?.ToString());
        }
        
        public string FilterHttpHeaders(string text)
        {
            return ApplyFilters(_httpHeadersFilters, text, "HttpHeaders");
        }

        public string FilterHttpBody(string text)
        {
            return ApplyFilters(_httpBodyFilters, text, "HttpBody");
        }

        public string FilterSshCommand(string text)
        {
            return ApplyFilters(_sshCommadFilters, text, "SshCommand");
        }

        /// <summary>
        /// Each replacement works on the previous result, so later expressions see earlier masks.
        /// regexIndex counts completed replacements and so names the expression that threw. Null
        /// text makes the first Replace throw, so null header, body or SSH text returns the failure
        /// message.
        /// </summary>
        private static string ApplyFilters(IEnumerable<Regex> regexes, string text, string filteringTarget)
        {
            var resultText = text;
            var regexIndex = 0;

            try
            {
                foreach (var regex in regexes)
                {
                    resultText = regex.Replace(resultText, "${before}***${after}");
                    regexIndex++;
                }
            }
            catch
            {
                // The message carries only the index and target, never the input, so text that
                // could not be masked is not passed on.
                return $"Failed to filtering log string: regexIndex {regexIndex}, target {filteringTarget}";
            }

            return resultText;
        }
    }
}
