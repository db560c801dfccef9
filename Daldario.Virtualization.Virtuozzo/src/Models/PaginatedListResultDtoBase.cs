/*
 * Envelope base exposing a paginator whose JSON name each subclass sets.
 */
namespace Daldario.Virtualization.Virtuozzo.Models;

public abstract class PaginatedListResultDtoBase<T> : ResponseDto
{
    public abstract PaginatorDto<T> Paginator { get; set; }
}
