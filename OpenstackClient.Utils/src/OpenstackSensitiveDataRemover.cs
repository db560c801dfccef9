/*
 * Sensitive values are removed from OpenStack URLs, HTTP headers, HTTP bodies and SSH commands by
 * forwarding every call to a shared SensitiveDataRemover. That remover is built with the
 * OpenStack-specific header and body regexes below. Those static regexes already exist when the
 * constructor reads them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using Common;

namespace OpenstackClient.Utils;

[SuppressMessage("ReSharper", "MemberCanBePrivate.Global",
    Justification = "Maybe data is GB, when class is not public")]
[System.Diagnostics.CodeAnalysis.SuppressMessage("Major Code Smell",
    "S3218:Inner class members should not shadow outer class \"static\" or type members",
    Justification = "It is done deliberately")]
public class OpenstackSensitiveDataRemover : ISensitiveDataRemover
{
    public OpenstackSensitiveDataRemover()
    {
        _sensitiveDataRemover = new SensitiveDataRemover(null,
            SpecificOpenstackHttpHeadersFilters,
            SpecificOpenstackHttpBodyFilters);
    }

    public string FilterUrl(string uri)
    {
        return _sensitiveDataRemover.FilterUrl(uri);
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

    private readonly ISensitiveDataRemover _sensitiveDataRemover;

    #region Http headers

    /// <summary>
    /// Matches "X-Subject-Token" followed by ':' or '=' and optional whitespace, kept in group
    /// "before". The token characters (word characters and '-') come next, then an optional ';' in
    /// group "after". For example, in "X-Subject-Token: ab-12;" the value "ab-12" falls between the
    /// two named groups.
    /// </summary>
    private static readonly IEnumerable<Regex> SpecificOpenstackHttpHeadersFilters = new[]
    {
        new Regex("(?<before>X-Subject-Token[:=][\\s\\t]*)[\\w-_]+(?<after>;?)",
            RegexOptions.Compiled | RegexOptions.CultureInvariant)
    };

    #endregion

    #region Response body

    /// <summary>
    /// The first regex ignores case and matches any quoted key that contains "password". Given
    /// "'adminPassword': 'x'", group "before" is "'adminPassword': '" and the unnamed group is "x".
    /// The second regex needs a newline right after the '{' of a "token" object, so it only matches
    /// a multi-line body whose first key is "id".
    /// </summary>
    private static readonly IEnumerable<Regex> SpecificOpenstackHttpBodyFilters = new[]
    {
        new Regex(
            "(?i)(?<before>(?:'|\")[\\s\\t]*[\\w]*password[\\w]*[\\s\\t]*(?:'|\")[\\s\\t]*:[\\s\\t]*(?:'|\"))([^'\"]*)(?<after><?)",
            RegexOptions.Compiled | RegexOptions.CultureInvariant),
        new Regex(
            "(?i)(?<before>(?:'|\")token(?:'|\")[\\s\\t]*:[\\s\\t]*{[\\s\\t]*\\n[\\s\\t]*(?:'|\")id(?:'|\")[\\s\\t]*:[\\s\\t]*(?:'|\"))([^(?:'|\")]*)(?<after><?)",
            RegexOptions.Compiled | RegexOptions.CultureInvariant)
    };

    #endregion
}
