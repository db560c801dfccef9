using System;

namespace Utilities.CommandLine.Interactive.Logging;

/// <summary>
/// Implements <see cref="IInteractiveWriter"/> to print result messages in console output.
/// </summary>
public class ConsoleWriter : IInteractiveWriter
{
    /// <summary>
    /// Writes each message on its own line.
    /// </summary>
    public void Write ( string text )
    {
        Console.WriteLine ( value: text );
    }
}
