/*
 * Runs a root command over two commands defined here: greet reads --name into a static field, and
 * fail always throws. The root is built with English, and its program log is written into a list.
 * The tests read that list to check the start and finish lines of a good run, the report of an
 * unexpected exception and the text for an unknown option.
 */
using System.Text.RegularExpressions;
using Daldario.VIIS.Logging;
using Microsoft.Extensions.DependencyInjection;
using Utilities.CommandLine.Command;
using Utilities.CommandLine.Command.Attributes;
using Utilities.CommandLine.Exceptions;
using Utilities.CommandLine.Execution;
using Utilities.CommandLine.Interactive.Logging;
using Utilities.CommandLine.Logging;
using Utilities.CommandLine.Model;
using Utilities.CommandLine.Parser;
using Utilities.CommandLine.Reader;
using Xunit;

namespace IntegrationServer.Tests.Foundation;

public class CommandLineTests
{
    [Fact]
    public void CommandWithAnOptionIsParsedAndRun()
    {
        var (root, writer) = CreateRootCommand();

        // The quotes around world are gone by the time the command stores the name.
        root.Invoke(new[] { "greet", "--name", "\"world\"" });

        Assert.Equal("world", GreetCommand.LastGreeted);
        Assert.DoesNotContain(writer.Lines, l => l.Contains("exception"));
        Assert.Contains("Command 'greet' execution started.", writer.Lines);
        // Either decimal separator is accepted, so the check holds under any culture, as in
        // "FINISHED (0.012s): greet".
        Assert.Contains(writer.Lines, l => Regex.IsMatch(l, @"^FINISHED \(\d+[.,]\d{3}s\): greet$"));
    }

    [Fact]
    public void UnexpectedExceptionIsReportedWithTheCommandName()
    {
        var (root, writer) = CreateRootCommand();

        root.Invoke(new[] { "fail" });

        Assert.Contains(writer.Lines, l => l.StartsWith("Command 'fail' has thrown unexpected exception: System.InvalidOperationException: broken"));
    }

    [Fact]
    public void UnknownOptionIsReportedWithTheEnglishText()
    {
        var (root, writer) = CreateRootCommand();

        root.Invoke(new[] { "greet", "--name", "x", "--colour", "red" });

        Assert.Contains(writer.Lines, l => l.Contains("--colour: Unknown argument: '--colour'"));
    }

    private static (CustomRootCommand, ListWriter) CreateRootCommand()
    {
        var writer = new ListWriter();
        var logger = ComponentLogger.CreateEmptyLogger();
        return (new CustomRootCommand(new ServiceCollection(), "en", logger, new ProgramLogger(logger, writer)), writer);
    }

    private class ListWriter : IInteractiveWriter
    {
        public List<string> Lines { get; } = new();

        public void Write(string text) => Lines.Add(text);
    }
}

[CommandName("greet")]
public class GreetCommand : ICommand
{
    /// <summary>
    /// The test never holds the command instance that the root runs, so the parsed name comes back
    /// through this static; tests run one at a time, so no other run changes it mid-check.
    /// </summary>
    public static string LastGreeted;

    public void Process(string[] args)
    {
        string name = null;
        var result = new ArgumentsParser(args).Read(new Dictionary<string, Action<string, IArgumentReader>>
        {
            ["--name"] = (key, reader) => name = reader.FromArgs(key, Required.Yes)
        });
        // An unknown or faulty argument leaves the parser in Error; its errors, keyed by argument
        // name, are thrown together with the help text for --name.
        if (result.State == ArgumentsReadState.Error)
        {
            throw new ArgumentsParsingException(result.ArgumentsErrors.ToDictionary(e => e.ArgumentName, e => e.Exception),
                new Dictionary<string, string> { ["--name"] = "who to greet" });
        }

        LastGreeted = name;
    }

    public string GetHelpText() => "greet --name <name>";

    public void Dispose()
    {
    }
}

[CommandName("fail")]
public class FailCommand : ICommand
{
    public void Process(string[] args) => throw new InvalidOperationException("broken");

    public string GetHelpText() => "fail";

    public void Dispose()
    {
    }
}
