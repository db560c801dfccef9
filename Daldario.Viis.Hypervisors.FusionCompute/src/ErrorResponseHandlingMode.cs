/*
 * Modes for the generic PostAsync; None is its default.
 */
namespace Daldario.Viis.Hypervisors.FusionCompute;

public enum ErrorResponseHandlingMode
{
    None = 1,
    ConvertErrorToException = 2
}
