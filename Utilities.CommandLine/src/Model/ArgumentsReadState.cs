/*
 * Outcome of reading arguments, which ArgumentsReadResult derives from whether any error was
 * recorded.
 */
namespace Utilities.CommandLine.Model;

public enum ArgumentsReadState
{
    NoError,
    Error,
}
