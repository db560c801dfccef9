using Utilities.CommandLine.Model;

namespace Utilities.CommandLine.Reader;

/// <summary>
/// Defines method signatures to get argument's value in different ways.
/// </summary>
public interface IArgumentReader
{
    /// <summary>
    /// Returns the argument's value, or null if argument is not found.
    /// </summary>
    string FromArgs ( string argumentName, Required required );
    
    /// <summary>
    /// Returns the argument's value from interactive input.
    /// </summary>
    /// <param name="isSecureInput">Hide typed characters.</param>
    string FromInput ( string argumentName , string queryText , bool isSecureInput , Required required );

    /// <summary>
    /// Checks if argument is defined in arguments.
    /// </summary>
    bool IsDefinedInArgs ( string argumentName );
}
