using System;
using System.Text;

namespace Utilities.CommandLine.Interactive.Logging;

/// <summary>
/// Console prompts, with optional hidden input.
/// </summary>
public static class CommandLineInput
{
    /// <summary>
    ///     Write the supplied query text to the output.
    /// </summary>
    /// <param name="secureInput">Hides typed characters while printing.</param>
    /// <returns>The input from the terminal.</returns>
    public static string Query(string text, bool secureInput = false)
    {
        Console.WriteLine(text);
        return secureInput ? ReadLineSecure() : Console.ReadLine();
    }

    /// <summary>
    /// Shows a space for each accepted character, so the cursor moves while the text stays hidden.
    /// </summary>
    private static string ReadLineSecure()
    {
        StringBuilder sb = new StringBuilder();
        ConsoleKeyInfo key;
        do
        {
            int left = Console.CursorLeft;
            int top = Console.CursorTop;
            // Interception keeps the typed character off the screen; echoing is done by hand.
            key = Console.ReadKey(intercept: true); // to be able to implement backspace we do not output characters directly to the console, thus we need to switch to intercept mode
            if (key.Key == ConsoleKey.Backspace && sb.Length > 0)
            {
                sb.Remove(sb.Length - 1, 1);
                // Moves back one column, blanks the placeholder and moves back again for the next
                // key.
                Console.SetCursorPosition(left - 1, top);
                Console.Write(" ");
                Console.SetCursorPosition(left - 1, top);
            }
            else if (char.IsPunctuation(key.KeyChar)
                     || char.IsNumber(key.KeyChar)
                     || char.IsLetterOrDigit(key.KeyChar)
                     || char.IsSymbol(key.KeyChar))
            {
                if (key.Key != ConsoleKey.Backspace)
                {
                    sb.Append(key.KeyChar);
                    Console.Write(" ");
                }
            }
        } while (key.Key != ConsoleKey.Enter);
        Console.Write(Environment.NewLine);
        // An empty entry returns null rather than an empty string.
        return sb.Length > 0 ? sb.ToString() : null;
    }
}
