/*
 * Reads the text captured by a named regex group.
 */
using System.Text.RegularExpressions;

namespace Daldario.Viis.Hypervisors.Common.Extensions
{
    public static class MatchExtensions
    {
        /// <summary>
        /// A group name that is unknown or did not take part in the match gives an empty string,
        /// not an exception.
        /// </summary>
        public static string GetValueOfGroup(this Match match, string groupName) => match.Groups[groupName].Value;
    }
}
