/*
 * Shared character constants for separators, path delimiters and whitespace, so callers use named
 * values instead of character literals.
 */
namespace Daldario.Viis.Hypervisors.Common;

public static class Characters
{
    public const char Space = ' ';
    public const char Slash = '/';
    public const char Backslash = '\\';
    public const char At = '@';
    public const char Dot = '.';
    public const char Underline = '_';
    public const char Tab = '\t';
    public const char NewLine = '\n';
    public const char Comma = ',';
    public const char Semicolon = ';';
}
