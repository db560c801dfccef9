namespace Common.RegularExpressions
{
    /// <summary>
    /// Each method inserts forPattern unescaped through its ToString in string interpolation, so it
    /// must already be valid regex text. The result is zero-width, meaning it tests a position and
    /// consumes no characters.
    /// </summary>
    public static class RegexAssertion
    {
        /// <summary>
        ///     Zero-width positive lookahead assertion.
        /// </summary>
        public static RegexPattern PositiveLookAhead(RegexPattern forPattern)
        {
            return (RegexPattern)$"(?={forPattern})";
        }

        /// <summary>
        ///     Zero-width negative lookahead assertion.
        /// </summary>
        public static RegexPattern NegativeLookAhead(RegexPattern forPattern)
        {
            return (RegexPattern)$"(?!{forPattern})";
        }

        /// <summary>
        ///     Zero-width positive lookbehind assertion.
        /// </summary>
        public static RegexPattern PositiveLookBehind(RegexPattern forPattern)
        {
            return (RegexPattern)$"(?<={forPattern})";
        }

        /// <summary>
        ///     Zero-width negative lookbehind assertion.
        /// </summary>
        public static RegexPattern NegativeLookBehind(RegexPattern forPattern)
        {
            return (RegexPattern)$"(?<!{forPattern})";
        }
    }
}
