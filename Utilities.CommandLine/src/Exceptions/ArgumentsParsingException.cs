/*
 * Reports argument parsing failures with a localized message. One constructor wraps an unexpected
 * exception under the general parse-error text. The other builds its message from per-argument
 * errors and the available arguments through GetComplexErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utilities.CommandLine.Resources.Strings;

namespace Utilities.CommandLine.Exceptions;

public class ArgumentsParsingException : InteractiveException
{
    public ArgumentsParsingException ( Exception innerException ) : 
        base ( localizedMessage: LocalizationStrings.GetString_ArgumentsParseUnhandledException () , innerException ) 
    {
    }
    
    public ArgumentsParsingException ( Dictionary<string, Exception> argumentsErrors, Dictionary<string, string> availableArgumentsWithDescription ) : 
        base ( localizedMessage: GetComplexErrorMessage ( argumentsErrors, availableArgumentsWithDescription) )
    {
    }

    public static string GetComplexErrorMessage ( Dictionary<string , Exception> argumentsErrors ,
                                                  Dictionary<string , string> availableArgumentsWithDescription )
    {
        // When both dictionaries are null or empty, the message is just the general text, without
        // the leading line break.
        if ( argumentsErrors?.Any () != true && availableArgumentsWithDescription?.Any () != true )
            return LocalizationStrings.GetString_ArgumentsParseUnhandledException ();

        StringBuilder errorMessageBuilder = new StringBuilder ();
        errorMessageBuilder.AppendLine ();
        errorMessageBuilder.AppendLine ( LocalizationStrings.GetString_ArgumentsParseUnhandledException () );
        if ( argumentsErrors?.Any () == true )
        {
            // Each error becomes "name: message", one per line, after the general text; for
            // example "--path: value missing". Available arguments follow under their own heading
            // in the same "name: description" form.
            errorMessageBuilder.AppendLine ( string.Join (Environment.NewLine , argumentsErrors.Select ( a => $"{a.Key}: {a.Value.Message}" )) );
        }

        if ( availableArgumentsWithDescription?.Any () == true )
        {
            errorMessageBuilder.AppendLine ();
            errorMessageBuilder.AppendLine ( LocalizationStrings.GetString_AvailableParameters () );
            errorMessageBuilder.AppendLine ( string.Join (Environment.NewLine , availableArgumentsWithDescription.Select ( a => $"{a.Key}: {a.Value}" )) );
        }
        return errorMessageBuilder.ToString ();
    }
}
