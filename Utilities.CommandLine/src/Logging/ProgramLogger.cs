/*
 * Sends each message to the component logger and, when interactive is true, also to the
 * interactive writer. Every level follows this same pattern. The overloads that take an exception
 * pass it only to the logger, and the writer receives just the message text.
 */
using System;
using Daldario.VIIS.Logging;
using Utilities.CommandLine.Interactive.Logging;

namespace Utilities.CommandLine.Logging;

public class ProgramLogger
{
    private readonly IComponentLogger _logger;
    /// <summary>
    /// Receives the user-facing copies; a NullWriter here silences console output while logging
    /// continues.
    /// </summary>
    private readonly IInteractiveWriter _interactiveWriter;

    public ProgramLogger ( IComponentLogger logger , IInteractiveWriter interactiveWriter )
    {
        _interactiveWriter = interactiveWriter;
        _logger = logger;
    }

    /// <summary>
    /// Passes message to logger
    /// </summary>
    public void Debug ( string log, bool interactive = false )
    {
        _logger.Debug ( log );
        // The log entry is written before the interactive copy, so the log keeps the message even
        // if the writer throws.
        if ( interactive )
        {
            _interactiveWriter.Write ( log );
        }
    }

    /// <summary>
    /// Passes message to logger
    /// </summary>
    public void Error ( string log, bool interactive = false )
    {
        _logger.Error ( log );
        if ( interactive )
        {
            _interactiveWriter.Write ( log );
        }
    }

    /// <summary>
    /// Passes message to logger
    /// </summary>
    public void Error ( string log, Exception e, bool interactive = false )
    {
        // The component logger takes the exception first, then the message.
        _logger.Error ( e, log );
        if ( interactive )
        {
            _interactiveWriter.Write ( log );
        }
    }

    /// <summary>
    /// Passes message to logger
    /// </summary>
    public void Info ( string log, bool interactive = false )
    {
        _logger.Info ( log );
        if ( interactive )
        {
            _interactiveWriter.Write ( log );
        }
    }

    /// <summary>
    /// Passes message to logger
    /// </summary>
    public void Trace ( string log, bool interactive = false )
    {
        _logger.Trace ( log );
        if ( interactive )
        {
            _interactiveWriter.Write ( log );
        }
    }

    /// <summary>
    /// Passes message to logger
    /// </summary>
    public void Warn ( string log, bool interactive = false )
    {
        _logger.Warn ( log );
        if ( interactive )
        {
            _interactiveWriter.Write ( log );
        }
    }

    /// <summary>
    /// Passes message to logger
    /// </summary>
    public void Warn ( string log, Exception e, bool interactive = false )
    {
        _logger.Warn ( e, log );
        if ( interactive )
        {
            _interactiveWriter.Write ( log );
        }
    }
}
