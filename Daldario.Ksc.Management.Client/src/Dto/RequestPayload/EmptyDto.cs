/*
 * An empty payload type that serializes to a JSON object with no properties.
 */
namespace Daldario.Ksc.Management.Client.Dto.RequestPayload;

public class EmptyDto
{
}
