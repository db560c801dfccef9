/*
 * Builds the text of one help entry: a line made of three spaces, the command name and its
 * description, then one line per parameter indented by four spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Utilities.CommandLine.Command.Help;

public class CommandHelpTextFormatter
{
    public static string CreateFormattedHelpText( 
	    string commandName ,
        string commandDescription ,
        Dictionary<string, string> commandParametersWithDescription = null )
    {
        StringBuilder sb = new StringBuilder ();
        
        string commandTextLine = "   " + commandName + ": " + commandDescription;
        sb.Append ( value: commandTextLine );
        sb.Append ( Environment.NewLine );
        if ( commandParametersWithDescription != null && commandParametersWithDescription.Any () )
        {
            foreach ( KeyValuePair<string , string> parameterPair in commandParametersWithDescription )
            {
                string parameterName = parameterPair.Key;
                string parameterDescription = parameterPair.Value;
                sb.Append ( $"    {parameterName}: {parameterDescription}" );
                // No line break follows the parameter whose key equals the last key. For example,
                // parameters a and b give "    a: x", a break, then "    b: y" with nothing after
                // it. With no parameters, the text still ends with the break after the command
                // line.
                if ( parameterPair.Key != commandParametersWithDescription.Last().Key )
                {
                    sb.Append ( Environment.NewLine );
                }
            }
        }

        return sb.ToString ();
    }
}
