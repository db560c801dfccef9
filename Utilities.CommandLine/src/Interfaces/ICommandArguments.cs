/*
 * Contract for a type that reads its own arguments and reports any problems in an
 * ArgumentsReadResult.
 */
using Utilities.CommandLine.Model;

namespace Utilities.CommandLine.Interfaces;

public interface ICommandArguments
{
    ArgumentsReadResult ReadArguments ();
}
