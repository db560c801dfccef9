/*
 * Prints help for every command. On Process it scans command types, creates an instance of each
 * one other than itself, and appends each instance's help text after its own header and entry. It
 * then writes the whole text to the console.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utilities.CommandLine.Command.Attributes;
using Utilities.CommandLine.Resources.Strings;

namespace Utilities.CommandLine.Command.Help;

[CommandName( "help" )]
public class HelpCommand : ICommand
{
    private readonly List<ICommandInfo> _commandInfos;
        
    public HelpCommand()
    {
        _commandInfos = new List<ICommandInfo> ();
    }

    public void Process( string[] args )
    {
        // HelpCommand is left out here because GetHelpText writes its entry as part of the header.
        IEnumerable<Type> allCommandTypes = CommandTypes.GetAll ().Where ( t => t != typeof( HelpCommand ) );
        foreach ( Type type in allCommandTypes )
        {
            try
            {
                // Instances are built with their parameterless constructor, outside the service
                // container. Any type whose creation throws, such as an abstract class, is skipped
                // silently.
                ICommandInfo commandInfo = Activator.CreateInstance ( type: type , nonPublic: true ) as ICommandInfo;
                _commandInfos.Add ( item: commandInfo );
            }
            catch
            {
                // ignored
            }
        }

        StringBuilder helpText = new StringBuilder ();
        helpText.Append ( GetHelpText() );
        ICommandInfo last = _commandInfos.LastOrDefault();
        foreach ( ICommandInfo commandInfo in _commandInfos )
        {
            helpText.Append ( commandInfo.GetHelpText () );
            // Every entry except the last is followed by a blank line, and the last gets a single
            // line break.
            if ( last != commandInfo )
            {
                helpText.AppendLine ( $"{Environment.NewLine}" );
            }
            else
            {
                helpText.AppendLine ( $"" );
            }
        }
        Console.WriteLine ( value: helpText );
    }

    /// <summary>
    /// Returns the localized available-commands title, a blank line, and the help command's own
    /// entry, ending with a line break.
    /// </summary>
    public string GetHelpText()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine ( LocalizationStrings.GetString_AvailableCommands () );
        sb.AppendLine ( "" );
        string text = CommandHelpTextFormatter.CreateFormattedHelpText ( commandName: "help" , commandDescription: LocalizationStrings.GetString_HelpDescription () );
        sb.Append( value: text );
        sb.AppendLine ( "" );
        return sb.ToString();
    }

    public void Dispose ()
    {

    }
}
