/*
 * Contract for a runnable command: it processes the arguments, supplies its help text and can be
 * disposed.
 */
using System;

namespace Utilities.CommandLine.Command;

public interface ICommand : ICommandInfo, IDisposable
{
    void Process(string[] args);
}
