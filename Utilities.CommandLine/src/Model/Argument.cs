namespace Utilities.CommandLine.Model;

/// <summary>
/// One token read from the command line, with its value if it has one.
/// </summary>
public class Argument
{
    /// <summary>
    /// Argument key
    /// </summary>
    public string Name { get; set; }
    
    /// <summary>
    /// Argument value
    /// </summary>
    public string? Value { get; set; }
    
    public ArgumentType ArgumentType { get; set; }
}
