/*
 * Escapes text for literal use inside a regex pattern.
 */
using System.Text.RegularExpressions;

namespace Daldario.Viis.Hypervisors.Common
{
    public static class RegexEscaper
    {
        private const char ClosingCurlyBracket = '}';
        
        private const char ClosingSquareBracket = ']';

        public static string Escape(string item)
        {
            var escapedItem = Regex.Escape(item);
            
            // Regex.Escape leaves closing } and ] unescaped, so backslashes are added here: "a]b"
            // becomes "a\]b".
            return escapedItem
                .EscapeCharacter(ClosingCurlyBracket)
                .EscapeCharacter(ClosingSquareBracket);
        }

        private static string EscapeCharacter(this string item, char characterToEscape) =>
            item.Replace(characterToEscape.ToString(), $"\\{characterToEscape}");
    }
}
