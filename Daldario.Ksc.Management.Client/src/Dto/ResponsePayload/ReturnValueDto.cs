/*
 * Generic response that reads its payload of type T from the PxgRetVal key.
 */
namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

using System.Text.Json.Serialization;

public class ReturnValueDto<T> : KscErrorDto
{
    [JsonPropertyName("PxgRetVal")]
    public T ReturnValue { get; set; }
}
