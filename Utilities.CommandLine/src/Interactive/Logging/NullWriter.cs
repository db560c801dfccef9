namespace Utilities.CommandLine.Interactive.Logging;

/// <summary>
/// NUll implementation class of <see cref="IInteractiveWriter"/>
/// </summary>
public class NullWriter : IInteractiveWriter
{
    /// <summary>
    /// Discards all output, for runs without console messages.
    /// </summary>
    public void Write ( string text )
    {
    }
}
