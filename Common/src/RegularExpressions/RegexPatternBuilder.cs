using System.Text.RegularExpressions;

namespace Common.RegularExpressions
{
    /// <summary>
    /// The vocabulary that <see cref="RegexPattern.Create"/> hands to its builder function.
    /// </summary>
    public sealed class RegexPatternBuilder
    {
        internal static readonly RegexPatternBuilder Instance = new RegexPatternBuilder();

        private RegexPatternBuilder()
        {
        }

        public RegexPattern LineStart => RegexAnchor.LineStart;

        public RegexPattern LineEnd => RegexAnchor.LineEnd;

        public RegexPattern AnyCharacter => (RegexPattern)".";

        public RegexPattern AsciiLetterOrDigit => (RegexPattern)"[a-zA-Z0-9]";

        public RegexPattern LetterOrDigit => (RegexPattern)@"[\p{L}\p{Nd}]";

        public RegexPattern Digit => (RegexPattern)"[0-9]";

        public RegexPattern Literal(char character) => (RegexPattern)Regex.Escape(character.ToString());

        /// <summary>
        /// The pieces in sequence, as a group that captures nothing.
        /// </summary>
        public RegexPattern Group(RegexPattern[] patterns) => (RegexPattern)$"(?:{RegexPattern.Concat(patterns)})";

        public RegexPattern Group(string name, RegexPattern[] patterns) =>
            (RegexPattern)$"(?<{name}>{RegexPattern.Concat(patterns)})";

        public RegexPattern OptionalGroup(string name, RegexPattern pattern) => OptionalGroup(name, new[] { pattern });

        public RegexPattern OptionalGroup(string name, RegexPattern[] patterns) => (RegexPattern)$"{Group(name, patterns)}?";

        /// <summary>
        /// One or more times the named pattern followed by the separator, e.g. "a." or "a.b.".
        /// </summary>
        public RegexPattern RepetitiveGroup(string name, RegexPattern pattern, RegexPattern separator) =>
            (RegexPattern)$"(?:(?<{name}>{pattern}){separator})+";

        /// <summary>
        /// Zero-width: the pieces, in sequence, follow the current position.
        /// </summary>
        public RegexPattern EnsureIsFollowedBy(params RegexPattern[] patterns) =>
            RegexAssertion.PositiveLookAhead(RegexPattern.Concat(patterns));

        /// <summary>
        /// Zero-width: the pattern ends at the current position.
        /// </summary>
        public RegexPattern EnsureIsPrecededWith(RegexPattern pattern) => RegexAssertion.PositiveLookBehind(pattern);
    }
}
