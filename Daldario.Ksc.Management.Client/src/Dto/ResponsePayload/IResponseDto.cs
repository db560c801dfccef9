namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

/// <summary>
/// Marks the types a response body is read into.
/// </summary>
public interface IResponseDto
{
}
