namespace Common.RegularExpressions
{
    /// <summary>
    ///     Provides pre-defined regular expressions that match zero-width characters.
    /// </summary>
    /// <remarks>
    ///     This reference describes the .NET regular expression language used by instances of the
    ///     <see cref="System.Text.RegularExpressions.Regex" /> class. For more information on using regular expressions with the
    ///     <see cref="System.Text.RegularExpressions.Regex" /> class, see
    ///     <see href="http://msdn.microsoft.com/en-us/library/hs600312(v=VS.100).aspx">Regular Expressions</see>.
    /// </remarks>
    /// <see href="http://msdn.microsoft.com/en-us/library/21627536.aspx">Anchors</see>
    public static class RegexAnchor
    {
        /// <summary>
        ///     Matches the position at the start of the string.
        /// </summary>
        public static RegexPattern LineStart => (RegexPattern)"^";

        /// <summary>
        ///     Matches the position following the last character in the string.
        /// </summary>
        public static RegexPattern LineEnd => (RegexPattern)"$";
    }
}
