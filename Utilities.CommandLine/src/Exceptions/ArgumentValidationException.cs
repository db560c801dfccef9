/*
 * Validation error thrown from argument readers. ArgumentsParser.Read records it for that argument
 * instead of failing.
 */
namespace Utilities.CommandLine.Exceptions;

public class ArgumentValidationException : InteractiveException
{
    public ArgumentValidationException ( string localizedMessage ) : base ( localizedMessage )
    {
    }
}
