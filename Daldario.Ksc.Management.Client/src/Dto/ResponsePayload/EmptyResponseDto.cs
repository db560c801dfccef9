/*
 * Response type with no payload of its own, used where only the inherited error fields matter.
 */
namespace Daldario.Ksc.Management.Client.Dto.ResponsePayload;

public class EmptyResponseDto : KscErrorDto
{
}
