namespace Utilities.CommandLine.Resources.Strings;

using Localizations.Core;

/// <summary>
/// Provides access to localized strings specific to this library.
/// </summary>
public static class LocalizationStrings
{
    /// <summary>
    /// Holds the translations for the single culture chosen in Initialize, shared by every caller
    /// in the process. Until Initialize runs it is null and every GetString_ method throws
    /// NullReferenceException.
    /// </summary>
    private static ResourceProvider _resourceProvider;

    /// <summary>
    /// Initialize the <see cref="LocalizationStrings"/> class with the values specific to this library.
    /// </summary>
    /// <param name="culture">Provide the culture name for the language to load.</param>
    public static void Initialize(string culture)
    {
        // Calling Initialize again swaps the culture for all later lookups. The resource base name
        // is built from this class's namespace, so moving the class to another namespace changes
        // where resources are looked for unless the embedded resources move with it.
        _resourceProvider = new ResourceProvider(
            culture,
            typeof(LocalizationStrings).Assembly,
            $"{typeof(LocalizationStrings).Namespace}.Strings.Resources");
    }

    /// <summary>
    /// Provides the pre-translated version of interpolated string $"FINISHED ({time:0.000}s): {name}".
    /// </summary>
    /// <returns>Returns the formatted string value as it is (without interpolating parameters).</returns>
    /// <remarks>There are no parameters required. Apply string.Format(...) using the returned value.</remarks>
    public static string GetString_CommandFinishedText()
    {
        // The returned text keeps its composite-format placeholders, so the caller supplies the
        // time and name through string.Format; translations must keep the same placeholder indexes
        // and any format such as the three-decimal seconds.
        return _resourceProvider.GetString("CommandFinishedText");
    }

    /// <summary>
    /// Provides the pre-translated version of interpolated string $"Command '{name}' has thrown unexpected exception: {ex}".
    /// </summary>
    /// <returns>Returns the formatted string value as it is (without interpolating parameters).</returns>
    /// <remarks>There are no parameters required. Apply string.Format(...) using the returned value.</remarks>
    public static string GetString_CommandUnexpectedExceptionText()
    {
        // Also a composite-format template for the caller, unlike the messages filled in here with
        // Replace. A translation with a stray brace makes string.Format throw.
        return _resourceProvider.GetString("CommandUnexpectedExceptionText");
    }

    /// <summary>
    /// Provides the pre-translated version of "Command '{Name}' execution started.".
    /// </summary>
    /// <returns>Returns the string value as it is.</returns>
    public static string GetString_CommandExecutionStarted()
    {
        return _resourceProvider.GetString("CommandExecutionStarted");
    }

    /// <summary>
    /// Provides the pre-translated version of "Command '{Name}' execution completed.".
    /// </summary>
    /// <returns>Returns the string value as it is.</returns>
    public static string GetString_CommandExecutionCompleted()
    {
        return _resourceProvider.GetString("CommandExecutionCompleted");
    }

    /// <summary>
    /// Provides the pre-translated version of "Unknown command. Use 'help' as a first argument to get a list of available commands.".
    /// </summary>
    /// <returns>Returns the string value as it is.</returns>
    public static string GetString_CommandNameMissing()
    {
        return _resourceProvider.GetString("CommandNameMissing");
    }

    /// <summary>
    /// Provides the pre-translated version of "Command '{name}' not found. Use 'help' to get a list of available commands.".
    /// </summary>
    /// <returns>Returns the string value with the command name filled in.</returns>
    public static string GetString_CommandNameNotFound(string commandName)
    {
        // The "##commandName##" token is replaced literally, not through string.Format, so braces
        // in the translated text or the command name need no escaping. If a translation omits the
        // token, the name is simply not shown; string.Replace throws on an empty old value but
        // accepts a null replacement, removing the token.
        return _resourceProvider.GetString("CommandNameNotFound").Replace("##commandName##", commandName);
    }

    /// <summary>
    /// Provides the pre-translated version of "Available commands:".
    /// </summary>
    /// <returns>Returns the string value as it is.</returns>
    public static string GetString_AvailableCommands()
    {
        return _resourceProvider.GetString("AvailableCommands");
    }

    /// <summary>
    /// Provides the pre-translated version of "Show this help.".
    /// </summary>
    /// <returns>Returns the string value as it is.</returns>
    public static string GetString_HelpDescription()
    {
        return _resourceProvider.GetString("HelpDescription");
    }

    /// <summary>
    /// Provides the pre-translated version of
    /// "Some of the command arguments are defined more then once. This will be an error in the next version of the library.".
    /// </summary>
    /// <returns>Returns the string value as it is.</returns>
    public static string GetString_ArgumentDefinedMoreThenOneTime()
    {
        return _resourceProvider.GetString("ArgumentDefinedMoreThenOneTime");
    }

    /// <summary>
    /// Provides the pre-translated version of "Some of the command arguments are either not defined or are incorrect.".
    /// </summary>
    /// <returns>Returns the string value as it is.</returns>
    public static string GetString_ArgumentMissingOrIncorrect()
    {
        return _resourceProvider.GetString("ArgumentMissingOrIncorrect");
    }

    /// <summary>
    /// Provides the pre-translated version of "Some of the parameters don't have the value defined.".
    /// </summary>
    /// <returns>Returns the string value as it is.</returns>
    public static string GetString_ArgumentWithoutValue()
    {
        return _resourceProvider.GetString("ArgumentWithoutValue");
    }

    /// <summary>
    /// Provides the pre-translated version of "Parsing command line arguments thrown an unexpected exception:".
    /// </summary>
    /// <returns>Returns the string value as it is.</returns>
    public static string GetString_ArgumentsParseUnhandledException()
    {
        return _resourceProvider.GetString("ArgumentsParseUnhandledException");
    }

    /// <summary>
    /// Provides the pre-translated version of "Unknown argument: '{argument}'".
    /// </summary>
    /// <returns>Returns the string value with the argument filled in.</returns>
    public static string GetString_UnknownArgument(string argument)
    {
        // Same literal token scheme as the command-name message: "##argument##" must appear
        // verbatim in every translation, or the offending argument is silently dropped from the
        // message.
        return _resourceProvider.GetString("UnknownArgument").Replace("##argument##", argument);
    }

    /// <summary>
    /// Provides the pre-translated version of "Available parameters:".
    /// </summary>
    /// <returns>Returns the string value as it is.</returns>
    public static string GetString_AvailableParameters()
    {
        return _resourceProvider.GetString("AvailableParameters");
    }
}
