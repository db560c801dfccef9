namespace Daldario.Ksc.Management.Client.Dto.Common;

using System.Text.Json.Serialization;

/// <summary>
/// A typed value as the server wraps it: {"type": "params", "value": {...}}.
/// </summary>
public class ParamsDto<T>
{
    [JsonPropertyName("type")]
    public string Type { get; set; }

    [JsonPropertyName("value")]
    public T Value { get; set; }
}
