using System.Text.Json.Serialization;

namespace Daldario.Viis.Hypervisors.Virtuozzo.Models
{
    /// <summary>
    /// One page of a list; Total counts the items of all pages.
    /// </summary>
    public class PaginatorDto<T>
    {
        [JsonPropertyName("total")]
        public int Total { get; set; }

        [JsonPropertyName("items")]
        public T[] Items { get; set; } = null!;
    }
}
