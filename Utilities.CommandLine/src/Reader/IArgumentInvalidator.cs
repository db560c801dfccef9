using System;

namespace Utilities.CommandLine.Reader;

/// <summary>
/// Defines method signatures to invalidate <see cref="ArgumentReader"/>
/// </summary>
public interface IArgumentInvalidator
{
    void MarkAsUnknown ( string argumentName );
    
    void AddParameterError ( string argumentName , Exception exception );
}
