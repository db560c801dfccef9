/*
 * Validates and normalizes local account names of the form 'name' or '.\name'. One regular
 * expression, built once per instance, drives every method. The private CheckNameSyntax runs it
 * and reports two things: whether the name matched, and whether the optional '.\' prefix was
 * present. Each public extractor calls that check first and throws ArgumentException on a
 * mismatch. The user name is the text after the prefix, the domain is always '.', and the fully
 * qualified form always carries the prefix.
 */
namespace Daldario.Viis.Hypervisors.Core.AccountNameParsers
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;

    using Daldario.Viis.Hypervisors.Common;
    using Daldario.Viis.Hypervisors.Common.Extensions;

    public class LocalAccountNameParser : IAccountNameParser
    {
        private static readonly char[] InvalidLocalAccountNameCharacters =
        {
            '"',
            '\\',
            '/',
            '[',
            ']',
            ':',
            ';',
            '|',
            '=',
            ',',
            '+',
            '*',
            '?',
            '<',
            '>',
            '@'
        };

        private const string UserNameGroupName = "userName";

        private const string StrongFormatPrefixGroupName = "strongFormatPrefix";

        private const string StrongFormatPrefix = ".\\";

        /// <summary>
        /// Anchored pattern: an optional escaped '.\' captured as the prefix group, then 1 to 104
        /// characters outside the invalid set running to the end, captured as userName. So
        /// '.\admin' matches with the prefix, while an empty string or a 105-character name does
        /// not match.
        /// </summary>
        private static readonly string LocalAccountNameFormatRegexp =
            $"^(?<{StrongFormatPrefixGroupName}>{RegexEscaper.Escape(StrongFormatPrefix)})" +
            "{0,1}" +
            $"(?<{UserNameGroupName}>[^{RegexEscaper.Escape(InvalidLocalAccountNameCharacters.AsString())}]" +
            "{1,104}$)";

        private readonly Regex _localAccountNameRegex;

        public LocalAccountNameParser()
        {
            this._localAccountNameRegex = new Regex(LocalAccountNameFormatRegexp, RegexOptions.CultureInvariant);
        }

        public bool CheckNameSyntax(string accountName)
        {
            bool _;

            return this.CheckNameSyntax(accountName, out _);
        }

        public string ExtractUserName(string accountName)
        {
            if ( ! this.CheckNameSyntax(accountName))
            {
                throw new ArgumentException("Provided account name is not of local account name format");
            }

            // Runs the regex again after the check; both 'admin' and '.\admin' yield 'admin'.
            return this._localAccountNameRegex.Match(accountName)
                       .Groups[UserNameGroupName].Value;
        }

        public string ExtractDomainName(string accountName)
        {
            if ( ! this.CheckNameSyntax(accountName))
            {
                throw new ArgumentException("Provided account name is not of local account name format");
            }

            return '.'.ToString(CultureInfo.InvariantCulture);
        }

        public string ExtractFullyQualifiedAccountName(string accountName)
        {
            bool hasStrongFormat;

            if ( ! this.CheckNameSyntax(accountName, out hasStrongFormat))
            {
                throw new ArgumentException("Provided account name is not of local account name format");
            }

            // Example: 'admin' becomes '.\admin', while '.\admin' is returned unchanged.
            return hasStrongFormat ? accountName : $"{StrongFormatPrefix}{accountName}";
        }

        private bool CheckNameSyntax(string accountName, out bool hasStrongFormat)
        {
            var match = this._localAccountNameRegex.Match(accountName);

            hasStrongFormat = match.Groups[StrongFormatPrefixGroupName].Success;

            return match.Success;
        }
    }
}
