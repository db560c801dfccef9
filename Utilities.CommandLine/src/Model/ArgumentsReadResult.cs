/*
 * Wraps the errors collected while reading arguments. State is Error when the list has any entry,
 * and NoError when it is null or empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Utilities.CommandLine.Model;

public class ArgumentsReadResult
{
    private readonly List<ArgumentError> _argumentsErrors;

    public ArgumentsReadResult ( List<ArgumentError> argumentsErrors ) 
        => _argumentsErrors = argumentsErrors;

    public ArgumentsReadState State => _argumentsErrors?.Any() == true 
                                           ? ArgumentsReadState.Error 
                                           : ArgumentsReadState.NoError;
    
    /// <summary>
    /// Returns the same list the reader filled, not a copy.
    /// </summary>
    public List<ArgumentError> ArgumentsErrors => _argumentsErrors;
}
