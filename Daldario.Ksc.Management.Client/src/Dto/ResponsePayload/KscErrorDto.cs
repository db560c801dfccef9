namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

using System.Text.Json.Serialization;

/// <summary>
/// Base of every response: a failed call answers with its error in PxgError.
/// </summary>
public class KscErrorDto : IKscErrorDto, IResponseDto
{
    [JsonPropertyName("PxgError")]
    public PxgErrorDto Error { get; set; }
}
