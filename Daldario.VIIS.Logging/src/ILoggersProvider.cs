/*
 * Hands out the root component logger from which child loggers are made.
 */
namespace Daldario.VIIS.Logging;

public interface ILoggersProvider
{
    IComponentLogger CreateDefaultLogger();
}
