/*
 * Runs one command per Invoke call. The constructor sets the localization culture first, then
 * creates a CommandManager and registers the scanned commands plus HelpCommand. Invoke resolves
 * the command from the arguments, falling back to help, and runs it with start, end and timing
 * messages. It reports errors through the program logger, and in every case disposes the command
 * and raises OnExecutionCompleted.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using Common.ErrorHandling;
using Daldario.VIIS.Logging;
using Microsoft.Extensions.DependencyInjection;
using Utilities.CommandLine.Command;
using Utilities.CommandLine.Command.Attributes;
using Utilities.CommandLine.Command.Help;
using Utilities.CommandLine.Exceptions;
using Utilities.CommandLine.Logging;
using Utilities.CommandLine.Resources.Strings;

namespace Utilities.CommandLine.Execution;

public class CustomRootCommand : IRootCommand
{
    private readonly IComponentLogger _logger;
    private readonly ProgramLogger _programLogger;
    private readonly CommandManager _commandManager;

    /// <summary>
    /// Public, replaceable callback run at the end of every Invoke, after the command is disposed;
    /// a null value is tolerated.
    /// </summary>
    public Action OnExecutionCompleted = () => { };

    public CustomRootCommand ( IServiceCollection serviceCollection , string locale , IComponentLogger logger, ProgramLogger programLogger )
    {
        _logger = logger;
        _programLogger = programLogger;
        SetLocale ( locale );
        _commandManager = new CommandManager ( serviceCollection , logger: _programLogger );
        // HelpCommand is added by type so it is registered even if the scan, which looks only at
        // assemblies referencing this one, misses it. If the scan does find it, Distinct keeps it
        // from being registered twice.
        _commandManager.RegisterCommands ( typeof(HelpCommand) );
    }

    public void Invoke ( string[] args )
    {
        ICommand command = null;
        string name = null;
        Stopwatch stopwatch = Stopwatch.StartNew ();
        try
        {
            // A missing or unknown command name resolves HelpCommand instead, so help is shown in
            // place of an error.
            command = _commandManager.GetCommand ( args , serviceProvider => serviceProvider.GetRequiredService <HelpCommand>());
            // The name is null if the command class has no CommandNameAttribute; the start, end
            // and timing texts then get null for it.
            name = command.GetType ().GetCustomAttribute<CommandNameAttribute> ()?.Name;
            bool isHelpCommand = command is HelpCommand;
            if ( !isHelpCommand )
            {
                _programLogger.Info ( LocalizationStrings.GetString_CommandExecutionStarted ().Replace ( "{Name}" , name ) , interactive: true );
            }
            command.Process ( args );
            if ( !isHelpCommand )
            {
                _programLogger.Info ( LocalizationStrings.GetString_CommandExecutionCompleted ().Replace ( "{Name}" , name ) , interactive: true );
            }

            // Elapsed seconds fill placeholder 0 and the name fills placeholder 1 of the localized
            // text; help runs log this line as well.
            _programLogger.Info ( string.Format ( LocalizationStrings.GetString_CommandFinishedText () , stopwatch.Elapsed.TotalSeconds , name ) , interactive: true );
        }

        catch ( InteractiveException ce)
        {
            // Interactive exceptions show only their localized message, while the exception itself
            // still goes to the log.
            _programLogger.Error ( log: ce.Message , e: ce , interactive: true );
        }
        catch ( Exception ue )
        {
            // Any other exception shows a localized message with the command's name and the
            // exception, and the log keeps the exception too.
            _programLogger.Error ( log: string.Format ( LocalizationStrings.GetString_CommandUnexpectedExceptionText () , name , ue ) , e: ue , interactive: true );
        }
        finally
        {
            // The command is null when resolution threw, so only a resolved command is disposed.
            // The completion callback runs even after errors.
            command?.Dispose ();
            OnExecutionCompleted?.Invoke ();
        }
    }

    private void SetLocale ( string locale )
    {
        try
        {
            // An empty or whitespace locale becomes "en". If initializing the given culture
            // throws, the warning is logged and "en" is initialized instead.
            locale = string.IsNullOrWhiteSpace ( value: locale ) ? $"en" : locale;
            LocalizationStrings.Initialize ( culture: locale );
        }
        catch ( Exception e )
        {
            _logger.Warn ( e , "Failed to set locale. Used default 'en'" );
            LocalizationStrings.Initialize ( culture: $"en" );
        }
    }
}
