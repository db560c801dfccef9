/*
 * Contract for anything that can return its help text; HelpCommand collects these for its listing.
 */
namespace Utilities.CommandLine.Command;

public interface ICommandInfo
{
    string GetHelpText();
}
