namespace Daldario.Viis.Hypervisors.Kvm.Common;

using Common;

/// <summary>
/// Provides possibility to generate contents of shell scripts executed on the UNIX side.
/// </summary>
public static class ShellScriptContentGenerator
{
    private static readonly string Shebang = $"#!/bin/sh{UnixEnvironment.NewLine}";
    private static readonly string StopOnErrorCommand = $"set -e{UnixEnvironment.NewLine}";

    /// <summary>
    /// Generates provided shell script contents modified in the manner which required by our application logic.
    /// </summary>
    /// <param name="scriptBody">
    /// The initial body of the script to modify and return.
    /// </param>
    /// <param name="stopOnError">
    /// Indicates whether the resulting script must stop execution whenever an error occurs.
    /// </param>
    /// <returns>
    /// The generated script contents.
    /// </returns>
    public static string Generate(string scriptBody, bool stopOnError = true)
    {
        // Turns Windows line endings into Unix ones, whatever the host's newline is.
        var scriptBodyUnix = scriptBody.Replace("\r\n", UnixEnvironment.NewLine);
        
        // The shebang has to be the first line, so "set -e" comes after it. With stopOnError
        // false, only the shebang is put before the body.
        return (stopOnError ? Shebang + StopOnErrorCommand : Shebang) + scriptBodyUnix;
    }
}
