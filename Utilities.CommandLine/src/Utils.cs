/*
 * Decides whether a token names an argument: it must start with "--" and have more after it, so
 * "--" alone, "-a" and null are not argument names.
 */
using System;

namespace Utilities.CommandLine;

public static class Utils
{
    public static bool IsArgumentSetter ( string argumentName )
    {
        return argumentName?.StartsWith ( Constants.ArgumentPrefix , StringComparison.Ordinal ) == true && argumentName.Length > Constants.ArgumentPrefix.Length;
    }
}
