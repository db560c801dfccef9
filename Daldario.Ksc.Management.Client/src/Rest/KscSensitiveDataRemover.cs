/*
 * Removes session tokens, user passwords and PxgRetVal values from logged HTTP traffic. A shared
 * SensitiveDataRemover does the work, built with the header and body patterns defined here and
 * null for its first argument. Every public method passes its input straight to that instance.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Common;

namespace Daldario.Ksc.Management.Client.Rest
{
    public class KscSensitiveDataRemover: ISensitiveDataRemover
    {
        /// <summary>
        /// Matches the X-KSC-Session header written with ":" or "=", followed by one character from
        /// the set whitespace or "*", and takes the rest of the line as the value; the named groups
        /// before and after bracket that value.
        /// </summary>
        private static readonly IEnumerable<Regex> SpecificKscHttpHeadersFilters = new[]
        {
            new Regex(
                @"(?<before>X-KSC-Session[:=][\s*]).*(?<after>;?)",
                RegexOptions.Compiled | RegexOptions.CultureInvariant)
        };

        /// <summary>
        /// The first pattern finds a quoted KLSPL_USER_PWD key in either quote style and its quoted
        /// value up to a closing quote followed by a delimiter or end of text; the second finds the
        /// string value of a "PxgRetVal" key; both ignore case.
        /// </summary>
        private static readonly IEnumerable<Regex> SpecificKscHttpBodyFilters = new[]
        {
            new Regex(@"(?i)(?<before>(?:'|"")KLSPL_USER_PWD(?:'|"")[\s\t]*:[\s\t]*(?:'|"")).+?(?<after>['|""](?:([\s|\n|\r|\t|\r\n|}|,])|$))",
                RegexOptions.Compiled | RegexOptions.CultureInvariant),

            new Regex("(?i)(?<before>\"PxgRetVal\"\\s*:\\s*\").+?(?<after>\")",
                RegexOptions.Compiled | RegexOptions.CultureInvariant)
        };

        /// <summary>
        /// A single wrapped instance serves all five filter methods.
        /// </summary>
        private readonly ISensitiveDataRemover _sensitiveDataRemover;

        public KscSensitiveDataRemover()
        {
            _sensitiveDataRemover = new SensitiveDataRemover(null, SpecificKscHttpHeadersFilters, SpecificKscHttpBodyFilters);
        }
        
        public string FilterUrl(string url)
        {
            return _sensitiveDataRemover.FilterUrl(url);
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
