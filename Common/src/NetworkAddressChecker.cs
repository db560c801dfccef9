/*
 * Classifies network address strings as canonical IPv4 addresses, host names, fully qualified
 * domain names or NetBIOS names. The regular expressions are composed once with a pattern builder
 * into static strings and are run with culture-invariant matching. The host name and FQDN checks
 * share one helper. It rejects null or empty input and anything IsIPv4 accepts, then applies the
 * pattern. The NetBIOS check adds a second pattern that refuses names made only of digits.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;

namespace Common
{
    using Common.RegularExpressions;
    using Common.Extensions;
    
    public static class NetworkAddressChecker
    {
        /// <summary>
        /// Its builder calls ask for a total length of 4 to 253 characters and dot-separated labels
        /// of 1 to 63 letters, digits, hyphens or underscores. Those labels may not start or end
        /// with a hyphen or underscore. The last label must be 2 to 63 characters and may not start
        /// with a digit, and an optional root dot may follow it.
        /// </summary>
        private static readonly string FqdnPattern = RegexPattern.Create(rx => new[]
        {
            rx.EnsureIsFollowedBy(rx.LineStart, rx.AnyCharacter.Repeated(4, 253), rx.LineEnd),
            rx.LineStart,
            rx.Group("main", new[]
            {
                rx.RepetitiveGroup("token",
                    rx.AsciiLetterOrDigit.Or(rx.Literal('-')).Or(rx.Literal('_')).Repeated(1, 63)
                        .EnsureNotStartsWith(rx.Literal('-').Or(rx.Literal('_')))
                        .EnsureNotEndsWith(rx.Literal('-').Or(rx.Literal('_'))),
                    rx.Literal('.')
                )
            }),
            rx.Group("top", new[]
            {
                rx.AsciiLetterOrDigit.Or(rx.Literal('-')).Or(rx.Literal('_')).Repeated(2, 63)
                    .EnsureNotStartsWith(rx.Digit.Or(rx.Literal('-')).Or(rx.Literal('_')))
                    .EnsureNotEndsWith(rx.Literal('-').Or(rx.Literal('_')))
            }),
            rx.OptionalGroup("root", rx.Literal('.')),
            rx.LineEnd
        }).ToString();
        
        /// <summary>
        /// Uses LetterOrDigit where the host name patterns use AsciiLetterOrDigit, and it allows
        /// hyphens but not underscores.
        /// </summary>
        private static readonly string NetBiosPattern = RegexPattern.Create(rx => new[]
        {
            rx.LineStart,
            rx.LetterOrDigit.Or(rx.Literal('-')).Repeated(0, 15).EnsureStartsWith(rx.LetterOrDigit),
            rx.LineEnd
        }).ToString();

        private static readonly string AllDigitsPattern = RegexPattern.Create(rx => new[]
        {
            rx.LineStart,
            rx.Digit.RepeatedOneOrMoreTimes(),
            rx.LineEnd
        }).ToString();
        
        /// <summary>
        /// Unlike the FQDN pattern, this accepts a single label with no dot, because the dot and
        /// domain groups are optional. Domain labels here may start or end with an underscore but
        /// not with a hyphen.
        /// </summary>
        private static readonly string HostNamePattern = RegexPattern.Create(rx => new[]
        {
            rx.EnsureIsFollowedBy(rx.LineStart, rx.AnyCharacter.Repeated(4, 253), rx.LineEnd),
            rx.Group(new[]
            {
                rx.LineStart,
                rx.Group("hostname", new[] { rx.AsciiLetterOrDigit.Or(rx.Literal('-')).Or(rx.Literal('_')).Repeated(1, 63) }),
                rx.OptionalGroup("dot", rx.Literal('.').EnsureNotFollowedBy(rx.LineEnd)),
                rx.OptionalGroup(
                    "domain",
                    new[]
                    {
                        rx.EnsureIsPrecededWith(rx.Literal('.')),
                        rx.OptionalGroup("subdomains", new[]
                        {
                            rx.RepetitiveGroup("subdomainToken",
                                rx.AsciiLetterOrDigit.Or(rx.Literal('-')).Or(rx.Literal('_')).Repeated(1, 63)
                                    .EnsureNotStartsWith(rx.Literal('-'))
                                    .EnsureNotEndsWith(rx.Literal('-')),
                                rx.Literal('.'))
                        }),
                        rx.Group("topdomain", new[]
                        {
                            rx.AsciiLetterOrDigit.Or(rx.Literal('-')).Or(rx.Literal('_')).Repeated(2, 63)
                                .EnsureNotStartsWith(rx.Digit.Or(rx.Literal('-')))
                                .EnsureNotEndsWith(rx.Literal('-'))
                        }),
                        rx.OptionalGroup("root", rx.Literal('.'))
                    }),
                rx.LineEnd
            })
        }).ToString();

        public static bool IsHostName(string proposedHostName)
        {
            return ValidateHostNamePattern(proposedHostName, HostNamePattern);
        }

        public static bool IsCanonicalAddress(string hostName)
        {
            return IsFqdn(hostName) || IsIPv4(hostName);
        }

        public static bool IsFqdn(string proposedFqdn)
        {
            return ValidateHostNamePattern(proposedFqdn, FqdnPattern);
        }
        
        public static bool IsIPv4(string proposedIp)
        {
            if (string.IsNullOrEmpty(proposedIp))
            {
                return false;
            }

            return IPAddress.TryParse(proposedIp, out var ipAddr)
                && string.Equals(ipAddr.ToString(), proposedIp, StringComparison.OrdinalIgnoreCase) 
                && ipAddr.AddressFamily == AddressFamily.InterNetwork;
        }

        public static bool IsNetBios(string proposedNetBios)
        {
            if (string.IsNullOrEmpty(proposedNetBios))
            {
                return false;
            }

            // For example, "1234" matches the NetBIOS pattern but is refused by the all-digits
            // check.
            return Regex.IsMatch(proposedNetBios, NetBiosPattern, RegexOptions.CultureInvariant)
                && !Regex.IsMatch(proposedNetBios, AllDigitsPattern, RegexOptions.CultureInvariant); 
        }

        private static bool ValidateHostNamePattern(string hostName, string hostNamePattern)
        {
            if (string.IsNullOrEmpty(hostName))
            {
                return false;
            }

            // Rejecting IPv4 here means a dotted-quad string is never reported as a host name or
            // FQDN, whatever the pattern would accept.
            if (IsIPv4(hostName))
            {
                return false;
            }

            return Regex.IsMatch(hostName, hostNamePattern, RegexOptions.CultureInvariant);
        }
    }
    
}
