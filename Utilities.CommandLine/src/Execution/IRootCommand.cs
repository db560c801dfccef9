/*
 * Contract for running the program from its raw command-line arguments.
 */
namespace Utilities.CommandLine.Execution;

public interface IRootCommand
{
    void Invoke ( string[] args );
}
