/*
 * Maps one page of a paged JSON list reply: its items, the cursor for fetching the next page, and
 * an optional total count.
 */
using System.Text.Json.Serialization;

namespace Daldario.Viis.Infrastructures.NsxT.Dto;

public class PageDto<T>
{
    [JsonPropertyName("cursor")]
    public string Cursor { get; set; }

    [JsonPropertyName("sort_ascending")]
    public bool SortAscending { get; set; }

    [JsonPropertyName("result_count")]
    public int? ResultCount { get; set; }

    [JsonPropertyName("results")]
    public T[] Results { get; set; }
}
