/*
 * Tags a parsed argument as Known or Unknown; parsing and then reading set this value.
 */
namespace Utilities.CommandLine.Model;

public enum  ArgumentType
{
    Unknown,
    Known
}
