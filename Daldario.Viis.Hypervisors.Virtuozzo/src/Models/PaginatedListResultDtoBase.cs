namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// Represents base class for pagination result.
    /// </summary>
    /// <typeparam name="T">Pagination list item type.</typeparam>
    public abstract class PaginatedListResultDtoBase<T> : ResponseDto
    {
        /// <summary>
        /// Gets or sets paginator result.
        /// </summary>
        public abstract PaginatorDto<T> Paginator { get; set; }
    }
}
