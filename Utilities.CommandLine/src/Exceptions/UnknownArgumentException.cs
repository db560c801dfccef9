/*
 * Error for an argument that no reader asked for; its message is the localized unknown-argument
 * text built with that argument's name.
 */
using Utilities.CommandLine.Resources.Strings;

namespace Utilities.CommandLine.Exceptions;

public class UnknownArgumentException : InteractiveException
{
    public UnknownArgumentException ( string argument ) : 
        base ( localizedMessage:LocalizationStrings. GetString_UnknownArgument ( argument ) )
    {
    }
}
