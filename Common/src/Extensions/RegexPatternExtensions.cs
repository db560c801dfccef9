/*
 * Combinators that wrap RegexPattern text into larger patterns. Each operand is put in a
 * non-capturing group before a quantifier or assertion is added. A multi-part pattern such as "ab"
 * is therefore repeated or asserted as a whole, not just by its last character.
 */
using Common.RegularExpressions;

namespace Common.Extensions
{
    public static class RegexPatternExtensions
    {
        /// <summary>
        /// Either of the two patterns.
        /// </summary>
        public static RegexPattern Or(this RegexPattern pattern, RegexPattern alternative) =>
            (RegexPattern)$"(?:{pattern}|{alternative})";

        /// <summary>
        /// The braces are doubled so they print literally: min 1 and max 3 on "ab" give
        /// (?:ab){1,3}.
        /// </summary>
        public static RegexPattern Repeated(this RegexPattern pattern, int minTimes, int maxTimes) =>
            (RegexPattern)$"(?:{pattern}){{{minTimes},{maxTimes}}}";

        public static RegexPattern RepeatedOneOrMoreTimes(this RegexPattern pattern) => (RegexPattern)$"(?:{pattern})+";

        /// <summary>
        /// The prefix, then the pattern: "one letter, then up to 15 more" reads
        /// <c>x.Repeated(0, 15).EnsureStartsWith(letter)</c>.
        /// </summary>
        public static RegexPattern EnsureStartsWith(this RegexPattern pattern, RegexPattern prefix) =>
            (RegexPattern)$"{prefix}(?:{pattern})";

        /// <summary>
        /// The lookahead sits before the pattern, so a match may not begin with the prefix, and the
        /// prefix itself is not consumed.
        /// </summary>
        public static RegexPattern EnsureNotStartsWith(this RegexPattern pattern, RegexPattern prefix) =>
            (RegexPattern)$"{RegexAssertion.NegativeLookAhead(prefix)}(?:{pattern})";

        /// <summary>
        /// The lookbehind comes after the pattern, so the match must not end in the suffix.
        /// </summary>
        public static RegexPattern EnsureNotEndsWith(this RegexPattern pattern, RegexPattern suffix) =>
            (RegexPattern)$"(?:{pattern}){RegexAssertion.NegativeLookBehind(suffix)}";

        public static RegexPattern EnsureNotFollowedBy(this RegexPattern pattern, RegexPattern next) =>
            (RegexPattern)$"(?:{pattern}){RegexAssertion.NegativeLookAhead(next)}";
    }
}
