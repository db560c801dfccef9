/*
 * String helpers for emptiness, character checks, cutting text at a suffix or pivot character, and
 * turning a string into a readable stream.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace Daldario.Viis.Hypervisors.Common.Extensions;

public static class StringExtensions
{
    public static bool IsEmpty(this string thisString) =>
        thisString.Length == 0;

    public static bool DoesNotContainAnyOf(this string thisString, char[] characters) =>
        thisString.IndexOfAny(characters) == -1;

    /// <summary>
    /// With postfix "x", "abcxx" becomes "abcx", or "abc" when recursive is true, since each
    /// recursive pass strips one more copy.
    /// </summary>
    public static string TrimPostfix(this string initialString, string postfix, bool recursive = false)
    {
        if (!initialString.EndsWith(postfix, StringComparison.Ordinal))
        {
            return initialString;
        }

        var result = new string(
            initialString
                .Take(initialString.Length - postfix.Length)
                .ToArray());

        return recursive ? result.TrimPostfix(postfix, true) : result;
    }

    /// <summary>
    /// Keeps the text from the first pivot onwards, including the pivot: "a/b/c" with '/' gives
    /// "/b/c". Without a pivot the result is empty.
    /// </summary>
    public static string TrimSubstringBeforeFirst(this string initialString, char pivotCharacter)
    {
        var startIndex = initialString.IndexOf(pivotCharacter);
        return initialString.GetSubstringFromIndexOrEmptyIfNegative(startIndex);
    }

    /// <summary>
    /// Keeps the text from the last pivot onwards, including the pivot: "a/b/c" with '/' gives
    /// "/c". Without a pivot the result is empty.
    /// </summary>
    public static string TrimSubstringBeforeLast(this string initialString, char pivotCharacter)
    {
        var startIndex = initialString.LastIndexOf(pivotCharacter);
        return initialString.GetSubstringFromIndexOrEmptyIfNegative(startIndex);
    }

    /// <summary>
    /// Keeps the text up to and including the last pivot: "a/b/c" gives "a/b/". Unlike the two
    /// methods above, a missing pivot returns the whole string.
    /// </summary>
    public static string TrimSubstringAfterLast(this string initialString, char pivotCharacter)
    {
        var index = initialString.LastIndexOf(pivotCharacter);
        return index < 0
            ? initialString
            : initialString.Substring(0, index + 1);
    }

    /// <summary>
    /// GetBytes writes no byte-order mark, and the new stream starts at position 0.
    /// </summary>
    public static Stream ToStream(this string thisString, Encoding encoding) =>
        new MemoryStream(encoding.GetBytes(thisString));

    private static string GetSubstringFromIndexOrEmptyIfNegative(
        this string initialString,
        int startIndex) =>
        startIndex < 0
            ? string.Empty
            : initialString[startIndex..];
}
