/*
 * Maps command names to command classes and resolves the chosen command through dependency
 * injection. RegisterCommands scans command classes, keeps those with a CommandNameAttribute in a
 * name map, and registers each as a singleton in the shared service collection. GetCommand must
 * run after that: it reads the first argument as the name and resolves the matching type, or falls
 * back to the caller's not-found handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Common.ErrorHandling;
using Microsoft.Extensions.DependencyInjection;
using Utilities.CommandLine.Command.Attributes;
using Utilities.CommandLine.Logging;

namespace Utilities.CommandLine.Command;

public class CommandManager
{
    private readonly Dictionary<string , Type> _nameCommandMap;
    private readonly IServiceCollection _serviceCollection;
    private readonly ProgramLogger _logger;

    public CommandManager (IServiceCollection serviceCollection, ProgramLogger logger)
    {
        _nameCommandMap = new Dictionary<string , Type>();
        _serviceCollection = serviceCollection;
        _logger = logger;
    }

    public void RegisterCommands ( params Type[] specificCommandTypes )
    {
        Type[] commandTypes = CommandTypes.GetAll ();
        if ( specificCommandTypes != null && specificCommandTypes.Any () )
        {
            // Extra types join the scanned ones, and Distinct drops a type that appears in both so
            // it is not added twice.
            commandTypes = commandTypes.Concat ( specificCommandTypes ).Distinct ().ToArray ();
        }
        
        foreach ( Type commandType in commandTypes )
        {
            CommandNameAttribute nameAttribute = commandType.GetCustomAttribute<CommandNameAttribute> ();
            if ( nameAttribute != null )
            {
                // Dictionary.Add throws ArgumentException if two classes carry the same name.
                // Classes without the attribute are skipped and cannot be resolved by name.
                _nameCommandMap.Add ( key: nameAttribute.Name, value: commandType );
                _serviceCollection.AddSingleton ( serviceType: commandType );
            }
        }
    }

    public ICommand GetCommand ( string[] args, Func<IServiceProvider, ICommand> commandNotFoundHandler)
    {
        string commandName = args?.FirstOrDefault ();

        // A new provider is built on every call from whatever the collection holds at that moment,
        // so each call gets its own singleton instances.
        ServiceProvider serviceProvider = _serviceCollection.BuildServiceProvider ();

        if ( string.IsNullOrWhiteSpace ( value: commandName ) )
        {
            _logger.Warn ( Resources.Strings.LocalizationStrings.GetString_CommandNameMissing () , interactive: true );
            return HandleCommandNotFound (serviceProvider , commandNotFoundHandler);
        }

        // The map uses the default string comparer, so lookup is case-sensitive; for example
        // "Help" does not find "help".
        if ( !_nameCommandMap.ContainsKey ( key: commandName ) )
        {
            _logger.Warn ( Resources.Strings.LocalizationStrings.GetString_CommandNameNotFound ( commandName) , interactive: true );
            return HandleCommandNotFound ( serviceProvider, commandNotFoundHandler );
        }
        
        Type type = _nameCommandMap[key: commandName];
        return (ICommand)serviceProvider.GetRequiredService ( serviceType: type );
    }

    private ICommand HandleCommandNotFound ( IServiceProvider serviceProvider, Func<IServiceProvider , ICommand> commandNotFoundHandler )
    {
        // Without a handler, a missing or unknown name ends in an ArgumentException.
        if ( commandNotFoundHandler == null )
        {
            throw new ArgumentException($"Command not found");
        }
        return commandNotFoundHandler.Invoke ( serviceProvider);
    }
}
