using System;
using System.Collections.Generic;

namespace Common.RegularExpressions
{
    /// <summary>
    /// A piece of .NET regular expression text, composed from smaller pieces; ToString gives the
    /// text.
    /// </summary>
    public sealed class RegexPattern
    {
        private readonly string _pattern;

        private RegexPattern(string pattern)
        {
            _pattern = pattern;
        }

        public static explicit operator RegexPattern(string pattern) => new RegexPattern(pattern);

        /// <summary>
        /// The pieces that the builder function returns, one after another.
        /// </summary>
        public static RegexPattern Create(Func<RegexPatternBuilder, RegexPattern[]> build)
        {
            return Concat(build(RegexPatternBuilder.Instance));
        }

        internal static RegexPattern Concat(IEnumerable<RegexPattern> patterns)
        {
            return new RegexPattern(string.Concat(patterns));
        }

        public override string ToString() => _pattern;
    }
}
