/*
 * Gives argument readers access to the parsed arguments and collects their errors. FromArgs looks
 * a name up in the parsed list, and FromInput asks the user through a replaceable query delegate.
 * Both add an ArgumentError rather than throwing when a required value is missing. MarkAsUnknown
 * and AddParameterError let the parser add errors to the same list, which ArgumentsParser returns
 * in its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.CommandLine.Interactive.Logging;
using Utilities.CommandLine.Model;
using Utilities.CommandLine.Resources.Strings;

namespace Utilities.CommandLine.Reader;

public class ArgumentReader : IArgumentReader , IArgumentInvalidator
{
    private readonly List<Argument> _arguments;
    /// <summary>
    /// Internal and static, so all readers share it. By default it ignores the first parameter, the
    /// argument name, prints the query text and reads the answer.
    /// </summary>
    internal static Func<string , string , bool, string> QueryInputFunc = ( _ , queryText , isSecureInput ) => CommandLineInput.Query ( queryText , isSecureInput );
    private readonly List<ArgumentError> _argumentsErrors;

    public List<ArgumentError> ArgumentsErrors => _argumentsErrors;

    public ArgumentReader ( List<Argument> arguments )
    {
        _arguments = arguments;
        _argumentsErrors = new List<ArgumentError> ();
    }
    
    public string FromArgs ( string argumentName , Required required )
    {
        IEnumerable<Argument> foundArguments = _arguments.Where ( a => a.Name == argumentName );
        // A name given more than once is an error whatever required says, and no value is returned
        // for it.
        if ( foundArguments.Count () > 1 )
        {
            _argumentsErrors.Add ( item: new ArgumentError { ArgumentName = argumentName , Exception = new ArgumentException ( LocalizationStrings.GetString_ArgumentDefinedMoreThenOneTime ())} );
            return null;
        }

        Argument argument = foundArguments.FirstOrDefault ();
        // An absent argument gives null, with an error only when it is required.
        if ( string.IsNullOrWhiteSpace ( argument?.Name ) )
        {
            if ( required == Required.Yes )
            {
                _argumentsErrors.Add ( item: new ArgumentError { ArgumentName = argumentName , Exception = new ArgumentException ( LocalizationStrings.GetString_ArgumentMissingOrIncorrect ())} );
            }
            return null;
        }
 
        string argumentValue = argument.Value;
        // A name without a value, such as "--a" at the end or just before another setter, gives
        // null, with an error only when required.
        if (string.IsNullOrWhiteSpace ( argumentValue ) )
        {
            if ( required == Required.Yes )
            {
                _argumentsErrors.Add ( item: new ArgumentError { ArgumentName = argumentName , Exception = new ArgumentException ( LocalizationStrings.GetString_ArgumentWithoutValue ())} );
            }
            return null;
        }

        // A value that itself looks like a setter is treated as missing.
        if ( Utils.IsArgumentSetter ( argumentValue ) )
        {
            if ( required == Required.Yes )
            {
                _argumentsErrors.Add ( item: new ArgumentError { ArgumentName = argumentName , Exception = new ArgumentException ( LocalizationStrings.GetString_ArgumentWithoutValue ())} );
            }
            return null;
        }
        
        return argumentValue;
    }

    public string FromInput ( string argumentName , string queryText , bool isSecureInput , Required required )
    {
        // The delegate is read once into a local, and a null delegate throws
        // InvalidOperationException.
        Func<string , string , bool, string> inputFunction = QueryInputFunc;
        if ( inputFunction == null )
        {
            throw new InvalidOperationException ( $"Query input is not configured" );
        }
        
        string value = inputFunction ( argumentName , queryText , isSecureInput );
        // Optional input is returned exactly as the query gave it. With the default query, secure
        // input with nothing typed gives null.
        if ( required == Required.No )
        {
            return value;
        }

        if ( string.IsNullOrWhiteSpace ( value) )
        {
            _argumentsErrors.Add ( item: new ArgumentError { ArgumentName = argumentName , Exception = new ArgumentException ( LocalizationStrings.GetString_ArgumentWithoutValue ())} );
            return null;
        }

        return value;
    }

    public bool IsDefinedInArgs ( string argumentName )
    {
        // Only presence is checked, so a name with no value, or one given twice, still counts as
        // defined.
        return !string.IsNullOrWhiteSpace (_arguments.FirstOrDefault ( a => a.Name == argumentName )?.Name);
    }

    public void MarkAsUnknown ( string argumentName )
    {
        // Records the localized unknown-argument message. Errors are not merged, so two calls for
        // the same name add two entries.
        _argumentsErrors.Add ( item: new ArgumentError { ArgumentName = argumentName , Exception = new Exceptions.UnknownArgumentException ( argumentName) } );
    }

    public void AddParameterError ( string argumentName , Exception exception )
    {
        _argumentsErrors.Add ( item: new ArgumentError { ArgumentName = argumentName , Exception = exception } );
    }
    
    
}
