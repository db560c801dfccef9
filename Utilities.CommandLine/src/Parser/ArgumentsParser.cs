/*
 * Turns raw arguments into name/value pairs and runs caller-supplied readers over them. The
 * constructor parses right away: it skips the first element, makes each token starting with two
 * dashes and more into a named argument whose value is the next token, and keeps stray tokens as
 * unknown. Read calls every reader with an ArgumentReader over the parsed list, collects
 * validation errors, flags arguments no reader names, and returns the errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Utilities.CommandLine.Exceptions;
using Utilities.CommandLine.Model;
using Utilities.CommandLine.Reader;

namespace Utilities.CommandLine.Parser;

public class ArgumentsParser
{
    private readonly string[] _arguments;
    private readonly List<Argument> _parsedArguments;

    public ArgumentsParser ( string[] arguments )
    {
        _arguments = arguments;
        _parsedArguments = new List<Argument> ();
        Parse ();
    }
    
    public ArgumentsReadResult Read ( Dictionary<string , Action<string , IArgumentReader>> argumentReaders )
    {
        List<string> readersKeys = argumentReaders.Keys.ToList ();
        ArgumentReader reader = new ArgumentReader ( arguments: _parsedArguments );

        // This is a lazy query, evaluated only in the loop below after all readers have run.
        IEnumerable<Argument> unknownArguments = _parsedArguments.Where ( a => !readersKeys.Contains (a.Name) );
        foreach ( KeyValuePair<string , Action<string , IArgumentReader>> readerEntry in argumentReaders )
        {
            try
            {
                readerEntry.Value ( readerEntry.Key , reader );
            }
            catch ( ArgumentValidationException e )
            {
                // A validation failure is recorded against the reader's key and reading continues.
                // Any other exception stops Read, wrapped in ArgumentsParsingException.
                reader.AddParameterError ( readerEntry.Key , exception: e );
            }
            catch ( Exception e )
            {
                throw new ArgumentsParsingException (innerException: e );
            }
        }

        // Each parsed argument whose name is not a reader key gets an unknown-argument error,
        // stray values included; for example "--verbose" when no reader has that key.
        foreach ( Argument unknownArgument in unknownArguments )
        {
            unknownArgument.ArgumentType = ArgumentType.Unknown;
            reader.MarkAsUnknown ( argumentName: unknownArgument.Name );
        }

        return new ArgumentsReadResult ( argumentsErrors: reader.ArgumentsErrors );
    }

    private void Parse ()
    {
        try
        {
            // Parsing starts at the second element because the first is treated as the command
            // name. Indexes below count only the remaining tokens.
            string[] parsingArguments = _arguments.Skip ( 1 ).ToArray ();
            IEnumerable<( int Index , string Value )> parsingArgumentsWithIndexes = parsingArguments.Select ( ( Value , Index ) => ( Index , Value ) );

            foreach ( ( int Index , string Value ) indexValue in parsingArgumentsWithIndexes )
            {
                if ( Utils.IsArgumentSetter ( argumentName: indexValue.Value ) )
                {
                    int valueIndex = indexValue.Index + 1;
                    // The check valueIndex + 1 <= Length means valueIndex is in range, so a setter
                    // that is the last token gets a null value.
                    string value = valueIndex + 1 <= parsingArguments.Length
                                       ? parsingArguments[valueIndex]
                                       : null;

                    // If the next token is itself a setter, this one has no value; for example
                    // "--a --b x" gives a with null and b with x.
                    if ( Utils.IsArgumentSetter ( value) )
                    {
                        _parsedArguments.Add ( new Argument { Name = indexValue.Value , Value = null , ArgumentType = ArgumentType.Known } );
                    }
                    else
                    {
                        // Surrounding double quotes, single quotes and spaces are stripped, so a
                        // quoted token such as 'my file' becomes my file.
                        value = value?.Trim ( '"' , ' ' , '\'' );
                        _parsedArguments.Add ( new Argument { Name = indexValue.Value , Value = value , ArgumentType = ArgumentType.Known } );
                    }
                }
                else
                {
                    int valueIndex = indexValue.Index - 1;
                    // A token right after a setter has already been taken as that setter's value.
                    // Any other token becomes an Unknown argument, named "Argument n" when blank.
                    // For example, cmd --a 1 x keeps only x as unknown.
                    if ( !Utils.IsArgumentSetter ( valueIndex >= 0 ? parsingArguments[valueIndex] : null ) )
                    {
                        _parsedArguments.Add ( new Argument { Name = string.IsNullOrWhiteSpace ( indexValue.Value ) ? $"Argument {indexValue.Index + 1}" : indexValue.Value , Value = null , ArgumentType = ArgumentType.Unknown } );
                    }
                }
            }
        }
        catch ( Exception exception )
        {
            // Any failure while parsing leaves the constructor as an ArgumentsParsingException
            // carrying the general message.
            throw new ArgumentsParsingException ( innerException: exception );
        }
    }
}
