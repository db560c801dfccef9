/*
 * Marks a class with the command name used to look it up by the first argument. The constructor
 * passes the name to Invariant.IsValidString before storing it.
 */
using System;
using Common.ErrorHandling;

namespace Utilities.CommandLine.Command.Attributes;

[AttributeUsage( AttributeTargets.Class )]
public class CommandNameAttribute : Attribute
{
    private readonly string _name;
    public string Name => _name;

    public CommandNameAttribute( string name)
    {
        Invariant.IsValidString ( value: name, paramName: nameof(name) );
        _name = name;
    }
}
