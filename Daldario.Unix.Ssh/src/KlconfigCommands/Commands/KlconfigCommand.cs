/*
 * Base of the klconfig commands: each subclass passes only its arguments. Process runs the
 * resulting command line on a connected client, logs the outcome and judges success by a marker in
 * standard output.
 */
using System;
using Daldario.Unix.Ssh.Common;
using Daldario.Unix.Ssh.Exceptions;
using Daldario.VIIS.Logging;

namespace Daldario.Unix.Ssh.KlconfigCommands.Commands;

/// <summary>
/// Runs "klconfig &lt;arguments&gt;" interactively; output without "KLCONFIG OK" is a failure.
/// </summary>
public abstract class KlconfigCommand : ISshCommand
{
    private const string CommandSucceededFlag = "KLCONFIG OK";

    private readonly IComponentLogger _logger;

    protected KlconfigCommand(string arguments, IComponentLogger logger)
    {
        ShellCommand = $"klconfig {arguments}";
        // GetType() is the runtime type, so the child logger is named after the concrete subclass.
        _logger = logger.CreateChildLogger(GetType());
    }

    public string ShellCommand { get; }

    /// <summary>
    /// Subclasses that must answer a prompt override this.
    /// </summary>
    public virtual Func<string, string> InteractiveResponse => null;

    public bool ThrowOnFail => true;

    public void Process(ISshClient sshClient)
    {
        _logger.Debug(KlConfigLogMessageFormatter.GetKlConfigLogMessage(this));
        var result = sshClient.RunCommandInteractive(ShellCommand, InteractiveResponse);
        // An ordinal, case-sensitive search anywhere in standard output; the error stream is not
        // consulted for success.
        if (result.StandardStreamOutput.Contains(CommandSucceededFlag))
        {
            _logger.Debug($"klconfig command result: {result.StandardStreamOutput}");
            return;
        }

        _logger.Warn($"klconfig command '{ShellCommand}' failed: '{result.StandardStreamOutput}', error output: '{result.ErrorStreamOutput}'");
        // ThrowOnFail is not virtual and returns true, so every failure ends in
        // SshCommandException, with the error output carried in the inner exception.
        if (ThrowOnFail)
        {
            throw new SshCommandException(ShellCommand, result.StandardStreamOutput,
                new Exception($"ErrorOutput: '{result.ErrorStreamOutput}'"));
        }
    }
}
