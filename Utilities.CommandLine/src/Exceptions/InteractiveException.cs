/*
 * Base for exceptions whose message is already localized; CustomRootCommand shows that message to
 * the user unchanged.
 */
using System;

namespace Utilities.CommandLine.Exceptions;

public class InteractiveException : Exception
{
    public InteractiveException ( string localizedMessage ) : base ( localizedMessage )
    {
    }
    
    public InteractiveException ( string localizedMessage , Exception innerException ) : base ( localizedMessage, innerException )
    {
    }
}
