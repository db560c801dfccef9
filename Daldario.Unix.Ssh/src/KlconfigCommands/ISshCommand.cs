using System;
using Daldario.Unix.Ssh.Common;

namespace Daldario.Unix.Ssh.KlconfigCommands;

/// <summary>
/// A klconfig command run on an SVM through the klconfig account.
/// </summary>
public interface ISshCommand
{
    /// <summary>
    /// The command line as the SVM's shell runs it.
    /// </summary>
    string ShellCommand { get; }

    /// <summary>
    /// Answers the command's question (the command's input); null when it asks none.
    /// </summary>
    Func<string, string> InteractiveResponse { get; }

    bool ThrowOnFail { get; }

    /// <summary>
    /// Runs the command through the connected client; it succeeded when its output holds "KLCONFIG OK".
    /// </summary>
    void Process(ISshClient sshClient);
}
