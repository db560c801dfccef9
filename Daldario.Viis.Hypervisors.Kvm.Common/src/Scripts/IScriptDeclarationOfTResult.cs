using System.Collections.Generic;
using System.IO;

namespace Daldario.Viis.Hypervisors.Kvm.Common.Scripts;

/// <summary>
/// Formal script declaration interface that defines simplest method of script representation as native script file
/// that could be loaded, parsed and executed.
/// </summary>
/// <remarks>
/// Its members stand in IScriptDeclaration.cs; Dependencies are the other scripts this one relies
/// on, such as scripts it calls.
/// </remarks>
public partial interface IScriptDeclaration
{
}


/// <summary>
/// Representation of <see cref="IScriptDeclaration"/> type that parses its raw output into a result of type <typeparamref name="TResult"/>.
/// </summary>
public interface IScriptDeclaration<out TResult> : IScriptDeclaration
{
    /// <summary>
    /// Turns the script's raw standard output into a typed result; for decompression this is the
    /// remote task directory path.
    /// </summary>
    TResult ParseScriptOutput(string rawScriptOutput);
}
