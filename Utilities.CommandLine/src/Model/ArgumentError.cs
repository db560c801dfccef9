/*
 * Pairs an argument name with the exception that describes what is wrong with it.
 */
using System;

namespace Utilities.CommandLine.Model;

public class ArgumentError
{
    public string ArgumentName { get; set; }
    public Exception Exception { get; set; }
}
