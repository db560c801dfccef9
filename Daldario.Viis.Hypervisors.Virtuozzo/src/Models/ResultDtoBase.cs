namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// Dto model response base class.
    /// </summary>
    /// <typeparam name="T">Dto type.</typeparam>
    public abstract class ResultDtoBase<T> : ResponseDto
    {
        /// <summary>
        /// Gets or sets dto result.
        /// </summary>
        public abstract T Result { get; set; }
    }
}
