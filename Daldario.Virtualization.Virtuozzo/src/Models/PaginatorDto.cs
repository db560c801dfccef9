/*
 * One page of a list: the total count across all pages and this page's items.
 */
using System.Text.Json.Serialization;

namespace Daldario.Virtualization.Virtuozzo.Models;

public class PaginatorDto<T>
{
    [JsonPropertyName("total")]
    public int Total { get; set; }

    [JsonPropertyName("items")]
    public T[] Items { get; set; } = null!;
}
