/*
 * Envelope base for single results, with the JSON name set by subclasses.
 */
namespace Daldario.Virtualization.Virtuozzo.Models;

public abstract class ResultDtoBase<T> : ResponseDto
{
    public abstract T Result { get; set; }
}
